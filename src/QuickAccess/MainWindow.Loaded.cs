/*
 * Positions the window against the right edge of the primary screen's working area when the window
 * loads. It then fills the window's controls from the registry and from service replies over named
 * pipes. Menu sizing runs on a worker thread while the sign-in option is read, and it is awaited
 * before any later step. Each pipe call runs inside Task.Run with a 10000 timeout, and its reply
 * is applied to the controls after the await. An exception outside the hosted-network block is
 * logged and skips every remaining step.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Interop;
using Library;

namespace QuickAccess
{
    public partial class MainWindow : WindowProc
    {
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the process is DPI aware, Screen reports physical pixels and
                // SystemParameters reports device-independent units, so these ratios convert
                // between them. For example, at 150% scaling a 1920-pixel width becomes 1280
                // units, giving a ratio of about 0.667.
                double scaleW = SystemParameters.PrimaryScreenWidth / Screen.PrimaryScreen.Bounds.Width;
                double scaleH = SystemParameters.PrimaryScreenHeight / Screen.PrimaryScreen.Bounds.Height;
                // The window fills the working-area height less 10 units. Its right edge sits 5
                // units in from the working area's right side, matching the 5-unit top margin.
                double dbScrrenHeight = Screen.PrimaryScreen.WorkingArea.Height * scaleH - 10;
                double dbLeft = (Screen.PrimaryScreen.WorkingArea.Left + Screen.PrimaryScreen.WorkingArea.Width) * scaleW - this.Width - 5;

                this.Height = dbScrrenHeight;
                this.Left = dbLeft;
                this.Top = 5;
                this.Visibility = Visibility.Visible;

                Task initMenuTask = Task.Run(() => { InitMenuSize(); });

                int iCheck = CSMethods.RegistryCheckCU(REG_KEY_USER_STARTPAGE, REG_VALU_SIGN_IN_DESKTOP);
                // A registry check result of 0 marks the sign-in-to-desktop option as checked.
                radiobutton_SignInDesktop.IsChecked = (iCheck == 0);

                await initMenuTask;

                // Network sharing info is loaded here only when its loading indicator is not
                // already visible.
                if (loading_NetworkSharing.Visibility != Visibility.Visible)
                    InitNetworkSharingInfo();

                // A row with zero height is treated as hidden, so its Bluetooth state is not
                // queried.
                if (border_BT.Height != 0)
                {
                    NAMEDPIPE_COMMAND infodata;

                    infodata = new NAMEDPIPE_COMMAND();
                    infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_BT_GET);

                    infodata = await Task.Run(() =>
                    {
                        CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND, null,
                            null, 10000);
                        return infodata;
                    });

                    // The reply comes back in the same struct that carried the request. A State of
                    // 0 checks the Bluetooth option.
                    radiobutton_BT.IsChecked = infodata.State == 0;
                }

                if (border_USBCharge.Height != 0)
                {
                    // The USB charge state is queried only when this feature value checks as 1.
                    iCheck = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "USBCharge");
                    if (iCheck == 1)
                    {
                        NAMEDPIPE_COMMAND infodata;

                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_USBCHARGE_GET);

                        infodata = await Task.Run(() =>
                        {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null,
                                null, 10000);
                            return infodata;
                        });

                        if (infodata.Command == (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                        {
                            // On a successful reply, State 15 checks the option and Data picks the
                            // matching combo box value.
                            radiobutton_USBCharge.IsChecked = infodata.State == 15;
                            // The handler is detached while the value is set, so the programmatic
                            // selection does not run combobox_USBCharge_SelectionChanged. It is
                            // attached again right after.
                            combobox_USBCharge.SelectionChanged -= new SelectionChangedEventHandler(combobox_USBCharge_SelectionChanged);
                            combobox_USBCharge.SelectedValue = infodata.Data;
                            combobox_USBCharge.SelectionChanged += new SelectionChangedEventHandler(combobox_USBCharge_SelectionChanged);
                        }
                        else
                        {
                            ShowErrorInfo(border_USBCharge_ErrorInfo, textblock_USBCharge_ErrorInfo,
                            System.Windows.Application.Current.Resources["MUI_RadioControlError"].ToString());
                        }
                    }
                }

                // Failures while reading the hosted network SSID and password are swallowed, so
                // the steps after this block still run.
                try
                {
                    HOSTEDNETWORKINFO hostednetworkinfo = new HOSTEDNETWORKINFO();

                    var NetHostinfodata = new NAMEDPIPE_COMMAND();
                    NetHostinfodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_HOSTEDNETWORK_INFO_GET);

                    hostednetworkinfo = await Task.Run(() =>
                    {
                        CSMethods.SendNamedPipeCommand(ref NetHostinfodata, NAMEDPIPE_EVENT_CCOMMAND, ref hostednetworkinfo,
                        10000);
                        return hostednetworkinfo;
                    });

                    textbox_SSID.Text = hostednetworkinfo.netSSID;
                    textbox_PWD.Text = hostednetworkinfo.netPWD;
                }
                catch { }

                {
                    NAMEDPIPE_COMMAND infodata;

                    infodata = new NAMEDPIPE_COMMAND();
                    // This request is sent and its reply is not read.
                    infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_HOOKTABTIP);
                    await Task.Run(() =>
                    {
                        CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_EVENT_CCOMMAND, null,
                        null, 10000);
                    });
                }

                // The DPI row is handled only on notebooks where the DPI feature check is nonzero
                // and the DPI loading indicator is hidden. It is then shown only when
                // CheckDPIState reports exit code 1.
                if (platform == OEMPLATFORM.Notebook && CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "DPI") != 0 && loading_DPI.Visibility == Visibility.Hidden)
                {
                    if (await CheckDPIState())
                        VisibleBorderItem(border_DPI);
                    else
                        HiddenBorderItem(border_DPI);
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
    }
}
