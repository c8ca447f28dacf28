/*
 * Decides whether an update check is due from a stored last-check date and a day interval. When it
 * is due, it asks the service over a named pipe to check for updates and then starts the updater
 * executable. Any exception is logged rather than thrown.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Library;

namespace QuickAccess
{
    public partial class MainWindow : WindowProc
    {
        private async void CheckUpdate(int checkDay)
        {
            try
            {
                // A checkDay of zero or less skips the interval test. A missing registry value
                // also lets the check run, but a value that fails to parse ends the method.
                if (checkDay > 0)
                {
                    string strCheckDate = CSMethods.RegistryGetStringLM("SOFTWARE\\OEM\\Quick Access", "LastCheckDate");
                    if (strCheckDate != null)
                    {
                        DateTime checkDate;
                        if (!DateTime.TryParse(strCheckDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out checkDate))
                            return;

                        DateTime dtCheckDate = DateTime.Now.Date;
                        // Example: with checkDay 7 and a stored date three days before today,
                        // ts.Days is 3, so the method returns without checking.
                        TimeSpan ts = new TimeSpan(dtCheckDate.Ticks - checkDate.Ticks);
                        if (ts.Days < checkDay)
                            return;
                    }
                }

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_CHECKUPDATE);
                infodata.State = 0;
                // The pipe call runs on a worker thread, and the updater starts only after that
                // call has returned.
                await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null,
                    null, 10000);
                });

                System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\QAUpdate.exe", "-p QA -d 1");
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
    }
}
