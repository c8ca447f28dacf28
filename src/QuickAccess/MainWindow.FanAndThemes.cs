/*
 * Click handlers for the themes, fan-table and clean-now controls. Each builds a
 * NAMEDPIPE_COMMAND, runs the blocking CSMethods pipe call inside Task.Run so the UI thread stays
 * free, and assigns the returned copy back to its local. Back on the UI thread, it reads State and
 * the low byte of Data to decide whether to show the control's error text.
 */
using Library;
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace QuickAccess
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowProc
    {
        #region structs and enums
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left, top, right, bottom;
        }
        /// <summary>
        /// The enums and the RECT struct in this region are declared but not referenced by the
        /// handlers here.
        /// </summary>
        public enum OEMPLATFORM
        {
            Notebook,
            Desktop,
            Tablet
        }
        /// <summary>
        /// The values are single bits, so they can be combined as flags.
        /// </summary>
        public enum SensorUsageMode
        {
            Laptop = 0x01,
            NonDiscreteTablet = 0x02,
            DiscreteTablet = 0x04,
            Stand = 0x08,
            Tent = 0x10,
            Floating = 0x20,
            Viewing = 0x40
        }
        #endregion

        private async void radiobutton_Themes_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier error before the new request.
            border_Themes_ErrorInfo.Height = 0;
            textblock_Themes_ErrorInfo.Text = "";

            NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();

            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_THEMES);
            infodata.State = radiobutton_Themes.IsChecked ? 1 : 0;
            // The lambda returns the struct that the ref call updated, because the await needs a
            // value to hand back.
            infodata = await Task.Run(() =>
            {
                CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND);
                return infodata;
            });

            // When the button is now checked, a second CMD_THEMES request follows with State left
            // at its default 0. Neither reply is checked.
            if (radiobutton_Themes.IsChecked)
            {
                infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_THEMES);
                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND);
                    return infodata;
                });
            }
        }

        private async void radiobutton_FanTable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                border_FanTable_ErrorInfo.Height = 0;
                textblock_FanTable_ErrorInfo.Text = "";
                // The finally block below stops the loading indicator whether the call succeeds or
                // throws.
                StartLoading(radiobutton_FanTable, loading_FanTable);

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();

                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WMI_SETFUNCTION);
                // The checked state goes into bit 16 with 0x07 in the low bits. Checked gives
                // 0x00010007; unchecked gives 0x00000007.
                infodata.Data = 0x00000007 | ((radiobutton_FanTable.IsChecked ? 1 : 0) << 16);
                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND);
                    return infodata;
                });

                // A nonzero State or a nonzero low byte of Data both count as failure. For
                // example, Data 0x00010003 has low byte 0x03 and shows the error.
                if (infodata.State != 0)
                {
                    ShowErrorInfo(border_FanTable_ErrorInfo, textblock_FanTable_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
                }
                else if ((infodata.Data & 0x0FF) != 0)
                {
                    ShowErrorInfo(border_FanTable_ErrorInfo, textblock_FanTable_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
            finally
            {
                StopLoading(radiobutton_FanTable, loading_FanTable);
            }
        }

        private async void button_CleanNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                border_CleanNow_ErrorInfo.Height = 0;
                textblock_CleanNow_ErrorInfo.Text = "";

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();

                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_SETNOTOAST);
                infodata = await Task.Run(() =>
                {
                    // The first request goes to the event pipe, not the service pipe, and its
                    // reply is ignored before the set-function request is sent.
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_EVENT_CCOMMAND);
                    return infodata;
                });

                infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WMI_SETFUNCTION);
                infodata.Data = 0x00010107;
                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND);
                    return infodata;
                });
                // This is the same as State != 0 or a nonzero low byte of Data. Only on failure
                // are the button re-enabled and the loading indicator stopped; success leaves both
                // as they are.
                if (infodata.State != 0 || (infodata.State == 0 && (infodata.Data & 0xFF) != 0))
                {
                    button_CleanNow.IsEnabled = true;
                    loading_CleanNow.Visibility = Visibility.Hidden;
                    loading_CleanNow.Stop();

                    // Only the low byte 0xE5 shows a message. Other failure codes just restore the
                    // controls.
                    if ((infodata.Data & 0xFF) == 0xE5)
                    {
                        ShowErrorInfo(border_CleanNow_ErrorInfo, textblock_CleanNow_ErrorInfo, Application.Current.Resources["MUI_CleanNow_Error"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
    }
}
