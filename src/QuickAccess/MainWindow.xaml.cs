/*
 * Fills in the Quick Access menu's toggles and rows from registry values and from replies a
 * background service sends over named pipes. MenuItem_Load first reads the tablet-only features
 * when platform is OEMPLATFORM.Tablet, then reads themes, sunlight, sign-in and network sharing on
 * every platform. Each feature is gated by a value under QUICKACCESS_FEATURES_REG_PATH, and its
 * row is revealed with VisibleBorderItem. Pipe requests run inside Task.Run and are awaited, so
 * the UI thread is not held while the service answers, and controls are updated after each await.
 * ReadUserEvent instead blocks on a peripheral query and, when the service returns no devices,
 * restores the USB charge row.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using Library;
using System.Windows.Interop;
using Microsoft.Win32;



namespace QuickAccess
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowProc
    {
        /// <summary>
        /// Async void handler, so nothing can await it and every exception must be handled here;
        /// the outer catch logs it, and the remaining reads after the failing step are skipped,
        /// leaving those controls as they were.
        /// </summary>
        public async void MenuItem_Load(object sender, RoutedEventArgs e)
		{
			try
			{
				// One command struct is reused for every request, but each block assigns a fresh
				// NAMEDPIPE_COMMAND before setting Command, so fields from an earlier reply never
				// leak into the next request.
				NAMEDPIPE_COMMAND infodata;
                int iRequestState;

				if (platform == OEMPLATFORM.Tablet)
                {
                    #region OEM_PLATFORM_TABLET
                    #region ReadAirplanMode
                    // A result of -1 leaves the airplane toggle untouched; otherwise 1 checks it
                    // and any other value unchecks it.
                    iRequestState = CSMethods.RegistryCheckLM("SYSTEM\\CurrentControlSet\\Control\\RadioManagement\\SystemRadioState", "");
                    if (iRequestState != -1)
                    {
                        radiobutton_AirplanMode.IsChecked =  iRequestState == 1;
                        // The 3G toggle is disabled while airplane mode is checked.
                        radiobutton_3G.IsEnabled = !radiobutton_AirplanMode.IsChecked;
                    }
                    #endregion ReadAirplanMode

                    #region ReadUSBCharge
                    // Feature gate: any nonzero result, not only 1, lets this block run; the same
                    // pattern gates every feature below.
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "USBCharge") != 0)
                    {
                        iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "USBCharge");
                        if (iRequestState == 1)
                        {
                            infodata = new NAMEDPIPE_COMMAND();
                            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_USBCHARGE_GET);
                            // The lambda passes the captured infodata by ref to the pipe call and
                            // returns it, and the await copies the reply back into the local so
                            // the checks below see the service's answer.
                            infodata = await Task.Run(() => {
                                CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND , null, null, 10000);
                                return infodata;
                            });
                            // On success, State 0xF means USB charge is on, and Data holds the
                            // value to select in the combo box.
                            if (infodata.Command == (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                            {
                                radiobutton_USBCharge.IsChecked = infodata.State == 0xF;
                                // The SelectionChanged handler is detached while the selection is
                                // set in code, so loading the saved value does not run
                                // combobox_USBCharge_SelectionChanged; it is attached again right
                                // after.
                                combobox_USBCharge.SelectionChanged -= new SelectionChangedEventHandler(this.combobox_USBCharge_SelectionChanged);
                                combobox_USBCharge.SelectedValue = infodata.Data;
                                combobox_USBCharge.SelectionChanged += new SelectionChangedEventHandler(this.combobox_USBCharge_SelectionChanged);
                                VisibleBorderItem(border_USBCharge);
                            }
                            else
                            {
                                // Failure shows the MUI_RadioControlError text in this row's error
                                // area; if that resource is absent, ToString throws and the outer
                                // catch logs it, ending the load.
                                ShowErrorInfo(border_USBCharge_ErrorInfo, textblock_USBCharge_ErrorInfo, Application.Current.Resources["MUI_RadioControlError"].ToString());
                            }
                        }
                    }
                    #endregion ReadUSBCharge

                    #region ReadAdaptiveBrightness
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "AdaptiveBrightness") != 0)
                    {
                        iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "LightSensor");
                        if (iRequestState == 1)
                        {
                            UInt32 value = 0;
                            // value starts at 0, so if PowerOptionGet leaves it unchanged the
                            // toggle reads as off; only 1 checks it.
                            PowerOptionGet(NativeMethods.GUID_VIDEO_SUBGROUP, NativeMethods.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS, ref value);
                            radiobutton_AdaptiveBrightness.IsChecked = value == 1;
                            VisibleBorderItem(border_AdaptiveBrightness);
                        }
                    }
                    #endregion ReadAdaptiveBrightness

                    #region ReadWireless
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_WiFi") != 0)
                    {
                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WIFI_GET);
                        infodata = await Task.Run(() => {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND , null, null, 10000);
                            return infodata;
                        });
                        // For the radio queries, State 0 means the radio is on, and a reply
                        // Command of 1 is what reveals the row; the toggle is set even when the
                        // row stays hidden.
                        radiobutton_WiFi.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1) { VisibleBorderItem(border_WiFi); }
                    }

                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_BT") != 0)
                    {
                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_BT_GET);
                        infodata = await Task.Run(() => {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND , null, null, 10000);
                            return infodata;
                        });
                        radiobutton_BT.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1) { VisibleBorderItem(border_BT); }
                    }

                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_3G") != 0)
                    {
                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_3G_GET);
                        infodata = await Task.Run(() => {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND , null, null, 10000);
                            return infodata;
                        });
                        radiobutton_3G.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1) { VisibleBorderItem(border_3G); }
                    }

                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_GPS") != 0)
                    {
                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GPS_GET);
                        infodata = await Task.Run(() => {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND , null, null, 10000);
                            return infodata;
                        });
                        radiobutton_GPS.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1) { VisibleBorderItem(border_GPS); }
                    }

                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_NFC") != 0)
                    {
                        infodata = new NAMEDPIPE_COMMAND();
                        infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_NFC_GET);
                        infodata = await Task.Run(() => {
                            CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND , null, null, 10000);
                            return infodata;
                        });
                        radiobutton_NFC.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1) { VisibleBorderItem(border_NFC); }
                    }
                    // Hides the divider when none of the five wireless rows has been given a
                    // height.
                    if ( (border_WiFi.Height == 0.0) &&  (border_BT.Height == 0.0) &&  (border_3G.Height == 0.0) && (border_GPS.Height == 0.0) &&  (border_NFC.Height == 0.0) )
                    {
                         HiddenBorderItem(border_FunctionLine);
                    }
                    #endregion ReadWireless

                    #region ReadFanTable
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "FAN") != 0)
                    {
                        iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "FanTableEnable");
                        // Any value below 2 shows the row, including 0, 1 and negative results;
                        // showing the fan row also hides border_CleanNow_Line.
                        if (iRequestState < 2)
                        {
                            VisibleBorderItem(border_FanTable);
                            HiddenBorderItem(border_CleanNow_Line);
                            infodata = new NAMEDPIPE_COMMAND();
                            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WMI_GETFUNCTION);
                            // The request mask is 1 | 2 | 4 | 512 = 519, sent as Data.
                            infodata.Data = 1 | 2 | 4 | 512;
                            infodata = await Task.Run(() => {
                                CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND , null, null, 10000);
                                return infodata;
                            });
                            // The toggle is set only when State is 0 and the low byte of Data is
                            // 0; then the second byte decides, e.g. Data 0x0100 gives (0x0100 &
                            // 0xff00) >> 8 = 1, which checks it, while 0x0000 unchecks it.
                            if ( infodata.State == 0 && (infodata.Data & 0xff) == 0 )
                            {
                                radiobutton_FanTable.IsChecked = ( (infodata.Data & 0xff00) >> 8 ) == 1;
                            }
                        }
                    }
                    #endregion ReadFanTable

                    #region ReadCleanNow
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "CleanNow") != 0)
                    {
                        iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "CleanNowEnable");
                        // Same rule as the fan table: below 2 shows the row.
                        if (iRequestState < 2)
                        {
                            VisibleBorderItem(border_CleanNow);
                            infodata = new NAMEDPIPE_COMMAND();
                            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WMI_GETFUNCTION);
                            // Mask 1 | 2 | 4 | 256 | 512 = 775; a successful reply whose second
                            // byte of Data is 1 disables the button and starts the loading
                            // indicator instead of leaving the button usable.
                            infodata.Data = 1 | 2 | 4 | 256 | 512;
                            infodata = await Task.Run(() => {
                                CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND , null, null, 10000);
                                return infodata;
                            });
                            if ( infodata.State == 0 && (infodata.Data & 0xff) == 0 && ( (infodata.Data & 0xff00) >> 8 ) == 1 )
                            {
                                button_CleanNow.IsEnabled = false;
                                loading_CleanNow.Visibility = Visibility.Visible;
                                loading_CleanNow.Start();
                            }
                        }
                    }
                    #endregion #ReadCleanNow
                    #endregion OEM_PLATFORM_TABLET
                }

                #region ReadThemes
                // From here the reads run on every platform, not only tablets.
                infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GETSENSORUSAGEMODE);
                infodata = await Task.Run(() => {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND , null, null, 10000);
                    return infodata;
                });
                // The DiscreteTablet bit of State switches the themes label text. When the resource
                // is missing, the exception is swallowed and the default text stays.
                if (infodata.Command == (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS && (infodata.State & (int)SensorUsageMode.DiscreteTablet) > 0)
                {
                    try
                    {
                        TextBlock_Themes.Text = TryFindResource("MUI_Themes_Switch").ToString();
                    }
                    catch
                    {
                    }
                }
                if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Themes") != 0)
                {
                    iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "ThemesEnable");
                    // Values below 2 show the row, and exactly 1 checks the toggle.
                    if (iRequestState < 2)
                    {
                        VisibleBorderItem(border_Themes);
                        radiobutton_Themes.IsChecked = iRequestState == 1;
                    }
                }
                #endregion ReadThemes

                #region ReadSunlight
                if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Sunlight") != 0)
                {
                    iRequestState = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "SunlightReadingEnable");
                    // Same rule as themes: below 2 shows the row, 1 checks the toggle.
                    if (iRequestState < 2)
                    {
                        VisibleBorderItem(border_Sunlight);
                        radiobutton_Sunlight.IsChecked = iRequestState == 1;
                    }
                }
                #endregion ReadSunlight

                #region ReadSignIn
                if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "BootToDesktop") != 0)
                {
                    // This value is read from the current user's hive, and the sense is inverted:
                    // 0 checks the toggle, any other result unchecks it.
                    iRequestState = CSMethods.RegistryCheckCU(REG_KEY_USER_STARTPAGE, REG_VALU_SIGN_IN_DESKTOP);
                    radiobutton_SignInDesktop.IsChecked = iRequestState == 0;
                    VisibleBorderItem(border_SignInDesktop);
                }
                // This hides the same border_FunctionLine as the wireless check above, so on
                // tablets either condition alone is enough to hide it.
                if ( (border_DPI.Height == 0.0) &&  (border_OSD.Height == 0.0) && (border_SignInDesktop.Height == 0.0) &&  (border_AdaptiveBrightness.Height == 0.0) && (border_Themes.Height == 0.0) && (border_Sunlight.Height == 0.0))
                {
                     HiddenBorderItem(border_FunctionLine);
                }
                #endregion ReadSignIn

                #region ReadNetworkSharing
                // This block never changes row visibility; it only sets the toggle, checked when
                // the value is exactly 1.
                if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "NetworkSharing") != 0)
                {
                    int state = CSMethods.RegistryCheckLM("SOFTWARE\\OEM\\Quick Access", "NetsharingState");
                    radiobutton_NetworkSharing.IsChecked = state == 1;
                }
                #endregion ReadNetworkSharing
			}
			catch (Exception err)
			{
				
					Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + err.Message);
				
			}
		}

		/// <summary>
		/// Runs synchronously: .Result blocks the calling thread until the pipe call returns, and
		/// an exception from the call surfaces here wrapped in an AggregateException, since nothing
		/// in this method catches it.
		/// </summary>
		protected void ReadUserEvent()
		{
			List<DEVICEINFO> devInfoList;
			NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();

			infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GETPERIPHERAL);
			// The lambda creates the list the pipe call fills with devices and returns it as the
			// task's result.
			devInfoList = Task.Run(() => {
				devInfoList = new List<DEVICEINFO>();
				CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_EVENT_CCOMMAND , null, devInfoList, 10000);
				return devInfoList;
			}).Result;

            // Only a non-null list that is empty acts; when devices are returned nothing here
            // changes.
            if ( devInfoList != null )
            {
                if ( devInfoList.Count == 0 )
                {
                    if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "USBCharge") != 0)
                    {
                        // When the saved USB charge value is 1, the row is shown and the selection
                        // is set to "DisableSleep" with the change handler detached, so the
                        // handler does not run for this update.
                        if ( CSMethods.RegistryCheckLM(REG_KEY_OEM_QUICKACCESS, REG_VALU_USBCHARGE) == 1)
                        {
                            VisibleBorderItem(border_USBCharge);
                            combobox_USBCharge.SelectionChanged -= new SelectionChangedEventHandler(this.combobox_USBCharge_SelectionChanged);
                            combobox_USBCharge.SelectedValue = "DisableSleep";
                            combobox_USBCharge.SelectionChanged += new SelectionChangedEventHandler(this.combobox_USBCharge_SelectionChanged);
                        }
                    }
                }
            }
        }
    }
}
