using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Management;
using System.Timers;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Library;

namespace QuickAccess
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowProc
    {
        private async void RadioButton_DPI_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
#if DEBUG
                Log.LogWrite(log, LogType.Debug, MethodBase.GetCurrentMethod().Name, "Enter");
#endif
                border_DPI_ErrorInfo.Height = 0;
                textblock_DPI_ErrorInfo.Text = "";

                StartLoading(radiobutton_DPI, loading_DPI);

                bool state = (sender as RadioButton).IsChecked;  // DPI Function : true

                int result = await Task.Run(() =>
                {
                    Process qadpi;
                    if (state) // true
                    {
                        qadpi = Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\QADPI.exe", "-mr");
                    }
                    else // false
                    {
                        qadpi = Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\QADPI.exe", "-d");
                    }
                    using (qadpi)
                    {
                        qadpi.WaitForExit();

                        return qadpi.ExitCode;
                    }
                });

                if (result != 1124) // DPI Setting Service Mode Warning
                {
                    // Get DPI From QAToasts
                    int currentDPI = await Task.Run(() =>
                    {
                        using Process process = Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\QAToasts.exe", "-getr");
                        process.WaitForExit();
                        if (process.ExitCode > 0)
                            return process.ExitCode - 1024;
                        else
                            return 0;
                    });

                    if (currentDPI > 0)
                        radiobutton_DPI.IsChecked = currentDPI == NativeMethods.GetDpiX;
                    else
                        radiobutton_DPI.IsChecked = false;
                }

                string brand = CSMethods.RegistryGetStringLM(@"SOFTWARE\OEM\Quick Access", "Manufacturer_Name");
                if (brand != null)
                {
                    textblock_DPI_info.Text = (sender as RadioButton).IsChecked ?
                       TryFindResource("MUI_DPI_Info_Default").ToString().Replace("[Brand]", brand) :
                       TryFindResource("MUI_DPI_Info_Recommend").ToString().Replace("[Brand]", brand);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
                ShowErrorInfo(border_DPI_ErrorInfo, textblock_DPI_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
            }
            finally
            {
                StopLoading(radiobutton_DPI, loading_DPI);
            }
        }

        private async void RadioButton_OSD_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
#if DEBUG
                Log.LogWrite(log, LogType.Debug, MethodBase.GetCurrentMethod().Name, "Enter");
#endif
                border_OSD_ErrorInfo.Height = 0;

                textblock_OSD_ErrorInfo.Text = "";

                StartLoading(radiobutton_OSD, loading_OSD);

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_SHOWOSD);
                infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;  //OSD功能打開

                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null, null, 10000);

                    return infodata;
                });

                if (infodata.Command != (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                {
                    // Operation Failure
                    ShowErrorInfo(border_OSD_ErrorInfo, textblock_OSD_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
            finally
            {
                StopLoading(radiobutton_OSD, loading_OSD);
            }
        }

        private async void RadioButton_USBCharge_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
#if DEBUG
                Log.LogWrite(log, LogType.Debug, MethodBase.GetCurrentMethod().Name, "Enter");
#endif
                border_USBCharge_ErrorInfo.Height = 0;
                textblock_USBCharge_ErrorInfo.Text = "";

                StartLoading(radiobutton_USBCharge, loading_USBCharge);

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_USBCHARGE_SET);
                infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;
                infodata.Data = int.Parse(combobox_USBCharge.SelectedValue.ToString());

                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null, null, 10000);

                    return infodata;
                });

                if (infodata.Command != (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                {
                    // Operation Failure
                    ShowErrorInfo(border_USBCharge_ErrorInfo, textblock_USBCharge_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
                ShowErrorInfo(border_USBCharge_ErrorInfo, textblock_USBCharge_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
            }
            finally
            {
                StopLoading(radiobutton_USBCharge, loading_USBCharge);
            }
        }

        private async void RadioButton_NetworkSharing_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
#if DEBUG
                Log.LogWrite(log, LogType.Debug, MethodBase.GetCurrentMethod().Name, "Enter");
#endif
                border_NetworkSharing_ErrorInfo.Height = 0;
                textblock_NetworkSharing_ErrorInfo.Text = "";

                if (AutoOnNS == false && combobox_NetworkSharing.SelectedIndex == -1)
                {
                    (sender as RadioButton).IsChecked = false;
                    return;
                }

                if (!radiobutton_WiFi.IsChecked && platform == OEMPLATFORM.Notebook)
                {
                    ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo, Application.Current.Resources["MUI_NetworkSharing_WiFi_ErrofInfo"].ToString());
                    (sender as RadioButton).IsChecked = false;
                    return;
                }

                if ((sender as RadioButton).IsChecked)
                {
                    // Set SSID and Password
                    if (textbox_SSID.Text.Length > 32 || textbox_SSID.Text.Length < 1 || Encoding.UTF8.GetByteCount(textbox_SSID.Text) != textbox_SSID.Text.Length)
                    {
                        ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo, Application.Current.Resources["MUI_SSID_ErrorInfo"].ToString());
                        (sender as RadioButton).IsChecked = false;
                        return;
                    }
                    if (textbox_PWD.Text.Length > 63 || textbox_PWD.Text.Length < 8)
                    {
                        ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo, Application.Current.Resources["MUI_Password_ErrorInfo"].ToString());
                        (sender as RadioButton).IsChecked = false;
                        return;
                    }

                    int result = 0;
                    NativeMethods.SetAdHocSSIDKey(textbox_SSID.Text, textbox_PWD.Text, ref result);
                }

                StartLoading(radiobutton_NetworkSharing, loading_NetworkSharing);

                if (!AutoOnNS)
                    combobox_NetworkSharing.IsEnabled = textbox_SSID.IsEnabled = textbox_PWD.IsEnabled = !(sender as RadioButton).IsChecked;
                else
                    textbox_SSID.IsEnabled = textbox_PWD.IsEnabled = !(sender as RadioButton).IsChecked;

                radiobutton_AirplanMode.IsEnabled = false;
                radiobutton_WiFi.IsEnabled = false;
                radiobutton_BT.IsEnabled = false;
                radiobutton_3G.IsEnabled = false;

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_NETWORKSHARING_SET);
                infodata.State = (sender as RadioButton).IsChecked ? 1 : 0;

                if (!AutoOnNS)
                    infodata.Data = int.Parse(combobox_NetworkSharing.SelectedValue.ToString());

                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_EVENT_CCOMMAND, null, null, 10000);

                    return infodata;
                });

                if (infodata.Command != (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                {
                    // Operation Failure
                    ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo, Application.Current.Resources["MUI_NetworkSharing_ErrofInfo"].ToString());
                    radiobutton_NetworkSharing.IsChecked = false;
                    combobox_NetworkSharing.IsEnabled = true; textbox_SSID.IsEnabled = true; textbox_PWD.IsEnabled = true;
                }
                else if (AutoOnNS && infodata.State == 1 && infodata.Data == 0) // Check Ethernet and Wi-Fi Network
                {
                    ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo, Application.Current.Resources["MUI_NetworkSharing_Internet_ErrofInfo"].ToString());
                }

                StopLoading(radiobutton_NetworkSharing, loading_NetworkSharing);

                radiobutton_AirplanMode.IsEnabled = true;
                radiobutton_WiFi.IsEnabled = true;
                radiobutton_BT.IsEnabled = true;
                radiobutton_3G.IsEnabled = !radiobutton_AirplanMode.IsChecked;
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }

        private async void RadioButton_SunlightReading_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
#if DEBUG
                Log.LogWrite(log, LogType.Debug, MethodBase.GetCurrentMethod().Name, "Enter");
#endif
                border_Sunlight_ErrorInfo.Height = 0;
                textblock_Sunlight_ErrorInfo.Text = "";

                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_SUNLIGHTREADING);
                infodata.State = radiobutton_Sunlight.IsChecked ? 1 : 0;

                infodata = await Task.Run(() =>
                {
                    if (infodata.State == 0)
                    {
                        IntPtr hWnd = NativeMethods.FindWindow("SUNLIGHTREADING", "Quick Access Sunlight Reading");
                        NativeMethods.PostMessage(hWnd, (uint)WM.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\SunlightReading.exe")?.Dispose();
                    }

                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null, null, 10000);

                    return infodata;
                });
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
    }
}
