/*
 * Sets up the Quick Access panel window. The constructor reads the platform and the AutoOnNS flag
 * from HKEY_LOCAL_MACHINE and subscribes to change events that the WindowProc base raises, and
 * each handler copies the new status onto a toggle or a row. InitMenuSize reads feature flags and
 * radio states, including the WiFi state over a named pipe, off the UI thread, and then shows rows
 * through the dispatcher. Rows are shown and hidden by changing their height, and a busy toggle is
 * swapped for a spinner until its work ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Library;

namespace QuickAccess
{
    public partial class MainWindow : WindowProc
    {
        #region constants
        // A feature whose value here is 0 is hidden; an absent value shows it.
        const string QUICKACCESS_FEATURES_REG_PATH = "SOFTWARE\\OEM\\Quick Access\\Features";
        const string REG_KEY_OEM_QUICKACCESS = "SOFTWARE\\OEM\\Quick Access";
        const string REG_VALU_USBCHARGE = "USBCharge";
        const string REG_KEY_USER_STARTPAGE = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartPage";
        const string REG_VALU_SIGN_IN_DESKTOP = "OpenAtLogon";
        const string REG_QUICKACCESS_SETTING = "SOFTWARE\\OEM\\Quick Access\\Setting";
        const string REG_QUICKACCESS_DPI_ARG = "DPI";
        /// <summary>
        /// Names the same key as REG_KEY_OEM_QUICKACCESS with different letter case; registry key
        /// names are case-insensitive, so both reach one key.
        /// </summary>
        const string REG_RESTART_KEY = "Software\\OEM\\Quick Access";
        const string REG_RESTART_VALUE = "RestartPID";

        /// <summary>
        /// These are the three pipe names that QAService serves; the WiFi query in InitMenuSize
        /// goes over NAMEDPIPE_RMSERVICE_CCOMMAND.
        /// </summary>
        const string NAMEDPIPE_SERVICE_CCOMMAND = "QAServiceCommand";
        const string NAMEDPIPE_RMSERVICE_CCOMMAND = "QARMServiceCommand";
        const string NAMEDPIPE_EVENT_CCOMMAND = "QAEventCommand";
        #endregion

        #region fields
        bool AutoOnNS;
        bool IsWiFiSupport;
        OEMPLATFORM platform;

        struct DEVICEINFO_P
        {
            public DEVICEINFO deviceinfo;
            public uint priority;
        }
        #endregion

        public MainWindow()
        {
            InitializeComponent();

            // 0 Notebook, 1 Desktop, 2 Tablet; absent means Notebook.
            int iPlatform = CSMethods.RegistryCheckLM(REG_KEY_OEM_QUICKACCESS, "Platform");
            // RegistryCheckLM gives -1 for an absent value, so -1 maps to Notebook and any other
            // number is cast as it stands, e.g. 2 gives Tablet.
            platform = iPlatform == -1 ? OEMPLATFORM.Notebook : (OEMPLATFORM)iPlatform;
            // Only an exact 1 turns AutoOnNS on; an absent value (-1) or 0 leaves it off.
            AutoOnNS = CSMethods.RegistryCheckLM(REG_KEY_OEM_QUICKACCESS, "AutoOnNS") == 1;
            ShowActivated = Startup.IsActivate;

            NetworkRadioChange += MainWindow_NetworkRadioChange;
            NetworkChange += (s, e) => InitNetworkSharingInfo();
            DeviceNodeChanged += (s, e) => ReadUserEvent();
            RadioButtonChanged += MenuItem_Load;
            FanTableStateChanged += MainWindow_FanTableStateChanged;
            AdaptiveBrightnessEnableChanged += (s, e) => radiobutton_AdaptiveBrightness.IsChecked = AdaptiveBrightnessEnable;
            DisplaySettingChanged += MainWindow_DisplaySettingChanged;

            CheckUpdate(7);
        }

        #region menu
        /// <summary>
        /// Runs on a worker thread, so controls are touched only through the dispatcher.
        /// </summary>
        private void InitMenuSize()
        {
            // Other platforms, such as Tablet, leave every row and toggle here unchanged.
            if (platform == OEMPLATFORM.Notebook || platform == OEMPLATFORM.Desktop)
            {
                // A feature counts as present unless its value is exactly 0, so an absent value
                // (-1) shows the row. By contrast, bOSDEnable below needs an exact 1.
                bool bWiFi = CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_WiFi") != 0;
                bool bBT = CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "Wireless_BT") != 0;
                bool bUSBCharge = CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "USBCharge") != 0;
                bool bOSD = CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "OSD") != 0;
                bool bOSDEnable = CSMethods.RegistryCheckLM(QUICKACCESS_REG_PATH, OSDENABLE_REG_VALUE) == 1;
                int iAirplanMode = CSMethods.RegistryCheckLM(AIRPLANE_MODE_REG_PATH, AIRPLANE_MODE_REG_VALUE);
                // One struct serves as both request and reply: SendNamedPipeCommand fills it in
                // place through ref, and the dispatcher lambda reads the reply from it.
                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                if (bWiFi)
                {
                    infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WIFI_GET);
                    // This call waits until the service answers or the 10000 timeout runs out.
                    // That is why the registry and pipe reads happen here, before the dispatcher
                    // call, and not on the UI thread.
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_RMSERVICE_CCOMMAND, null, null, 10000);
                }

                // Invoke blocks this worker until the UI thread has run the lambda, which only
                // reads the locals gathered above.
                Dispatcher.Invoke(() =>
                {
                    // -1 means the value is absent; the airplane toggle then keeps its current
                    // state.
                    if (iAirplanMode != -1)
                        radiobutton_AirplanMode.IsChecked = iAirplanMode == 1;
                    if (bWiFi)
                    {
                        // The service answers a radio GET with State 0 for on and Command 1 when
                        // the radio is present. So the toggle is set either way, but the WiFi row
                        // is shown only for a present radio.
                        radiobutton_WiFi.IsChecked = infodata.State == 0;
                        if (infodata.Command == 1)
                            VisibleBorderItem(border_WiFi);
                    }
                    if (bBT)
                        VisibleBorderItem(border_BT);
                    if (bUSBCharge)
                        VisibleBorderItem(border_USBCharge);
                    if (bOSD)
                    {
                        radiobutton_OSD.IsChecked = bOSDEnable;
                        VisibleBorderItem(border_OSD);
                    }
                });
            }
        }

        private void VisibleBorderItem(Border border)
        {
            // NaN makes the height automatic, so the row again takes the height of its content.
            border.Height = double.NaN;
        }

        private void HiddenBorderItem(Border border)
        {
            // Height 0 collapses the row but leaves its Visibility unchanged; VisibleBorderItem
            // undoes this.
            border.Height = 0;
        }

        private void ShowErrorInfo(Border border, TextBlock textblock, string info)
        {
            textblock.Text = info;
            VisibleBorderItem(border);
        }

        private void StartLoading(RadioButton radiobutton, Loading loading)
        {
            // Hidden, unlike Collapsed, keeps the toggle's layout space, so the row keeps its size
            // while the spinner runs.
            radiobutton.Visibility = Visibility.Hidden;
            loading.Visibility = Visibility.Visible;
            loading.Start();
        }

        private void StopLoading(RadioButton radiobutton, Loading loading)
        {
            // Reverses StartLoading: the spinner is stopped before it is hidden, and then the
            // toggle is shown again.
            loading.Stop();
            loading.Visibility = Visibility.Hidden;
            radiobutton.Visibility = Visibility.Visible;
        }
        #endregion

        #region toggle handlers
        private void radiobutton_AirplanMode_RadioChanged(object sender, RoutedEventArgs e)
        {
            AirplanControl();
        }

        private void radiobutton_WiFi_RadioChanged(object sender, RoutedEventArgs e)
        {
            WifiControl(sender);
        }

        private void radiobutton_BT_RadioChanged(object sender, RoutedEventArgs e)
        {
            BTControl(sender);
        }

        private void radiobutton_3G_RadioChanged(object sender, RoutedEventArgs e)
        {
            G3Control(sender);
        }

        private void radiobutton_GPS_RadioChanged(object sender, RoutedEventArgs e)
        {
            GPSControl(sender);
        }

        private void radiobutton_NFC_RadioChanged(object sender, RoutedEventArgs e)
        {
            NFCControl(sender);
        }

        private void radiobutton_AdaptiveBrightness_RadioChanged(object sender, RoutedEventArgs e)
        {
            // The power setting takes 1 for adaptive brightness on and 0 for off.
            PowerOptionSet(NativeMethods.GUID_VIDEO_SUBGROUP, NativeMethods.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS, radiobutton_AdaptiveBrightness.IsChecked ? 1u : 0u);
        }

        private void radiobutton_SignInDesktop_RadioChanged(object sender, RoutedEventArgs e)
        {
            // 0 is read back as checked.
            CSMethods.RegistryOptCU(REG_KEY_USER_STARTPAGE, REG_VALU_SIGN_IN_DESKTOP, RegType.SetValue, radiobutton_SignInDesktop.IsChecked ? 0 : 1);
        }

        private void combobox_USBCharge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new selection is applied through the USB charge toggle's handler, passing this
            // event's args on.
            RadioButton_USBCharge_Checked(radiobutton_USBCharge, e);
        }
        #endregion

        #region WindowProc events
        private void MainWindow_NetworkRadioChange(object sender, RoutedEventArgs e)
        {
            // Indexed by the EVENT_TYPE number the status carries.
            RadioButton[] toggles = { radiobutton_AirplanMode, radiobutton_WiFi, radiobutton_BT, radiobutton_3G, radiobutton_NetworkSharing, radiobutton_GPS, radiobutton_NFC };
            // Types outside the array are ignored. For example, Type 1 sets radiobutton_WiFi, Type
            // 4 sets radiobutton_NetworkSharing, and Type 7 or -1 sets nothing.
            if (NetworkRadioStatus.Type >= 0 && NetworkRadioStatus.Type < toggles.Length)
                toggles[NetworkRadioStatus.Type].IsChecked = NetworkRadioStatus.State;
        }

        private void MainWindow_FanTableStateChanged(object sender, RoutedEventArgs e)
        {
            // True while clean now runs.
            if (FanTableState.State)
            {
                // The button stays disabled, so clean now can't be started again, until
                // FanTableState reports false.
                button_CleanNow.IsEnabled = false;
                loading_CleanNow.Visibility = Visibility.Visible;
                loading_CleanNow.Start();
            }
            else
            {
                button_CleanNow.IsEnabled = true;
                loading_CleanNow.Visibility = Visibility.Hidden;
                loading_CleanNow.Stop();
            }
        }

        /// <summary>
        /// async void fits an event handler. The continuation after the await resumes on the UI
        /// thread, so the row height can be set there. The DPI row is shown only when NotifyRun
        /// yields true.
        /// </summary>
        private async void MainWindow_DisplaySettingChanged(object sender, RoutedEventArgs e)
        {
            if (await NotifyRun())
                VisibleBorderItem(border_DPI);
            else
                HiddenBorderItem(border_DPI);
        }
        #endregion
    }
}
