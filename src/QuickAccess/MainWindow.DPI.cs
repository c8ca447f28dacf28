/*
 * Runs the DPI handler executable off the UI thread and reports true only when its final exit code
 * is 1. A QAHandler_origin.* file, when present, replaces QAHandler.exe. When the current DPI
 * state is below 1, the handler is first run once, and its exit code is saved under the current
 * user's restart key before the handler processes are killed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Library;

namespace QuickAccess
{
    public partial class MainWindow : WindowProc
    {
        private async Task<bool> CheckDPIState()
        {
            int ret = await Task.Run(() =>
            {
                // This default path is used only if no origin file is found, and in that case the
                // method returns before running anything.
                string appPath = AppDomain.CurrentDomain.BaseDirectory + "QAHandler.exe";
                string strPID = "-1";
                int? iWidth = 0;
                int? iHeight = 0;
                int iCur = CSMethods.GetCurrentDPIState(ref iWidth, ref iHeight);

                // A result of -1 means false to the caller. It occurs when the registry check
                // returns 0 or the current state is already 1.
                if (CSMethods.RegistryCheckLM(REG_QUICKACCESS_SETTING, REG_QUICKACCESS_DPI_ARG) == 0 || iCur == 1)
                    return -1;

                bool bRestart = false;
                foreach (string file in Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory, "QAHandler_origin.*"))
                {
                    appPath = file;
                    bRestart = true;
                    break;
                }

                // If no QAHandler_origin.* file exists, the handler is not run at all and the
                // result is 0, which is also false.
                if (!bRestart)
                    return 0;

                if (iCur < 1)
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = appPath;
                    p.StartInfo.Arguments = "-nokill";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    p.WaitForExit();
                    // The first run's exit code is stored as text and written to the restart value
                    // once the handler processes have been killed.
                    strPID = p.ExitCode.ToString();

                    CSMethods.KillQAHandlerProcess();
                    CSMethods.RegistryOptCU(REG_RESTART_KEY, REG_RESTART_VALUE, RegType.SetValue, strPID);
                }

                System.Diagnostics.Process p1 = new System.Diagnostics.Process();
                p1.StartInfo.FileName = appPath;
                // The second run receives the width and height filled in by GetCurrentDPIState.
                // Its exit code becomes the result.
                p1.StartInfo.Arguments = "-nokill -w " + iWidth + " -h " + iHeight;
                p1.StartInfo.UseShellExecute = false;
                p1.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                p1.StartInfo.CreateNoWindow = true;
                p1.Start();
                p1.WaitForExit();
                return p1.ExitCode;
            });

            return ret == 1;
        }
    }
}
