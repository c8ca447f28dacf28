/*
 * Turns out-of-process notifications into WPF routed events on a window that subclasses derive
 * from. The notifications are registered window messages, adaptive-brightness power-setting
 * broadcasts and changes to the airplane-mode registry key. Setup runs in a fixed order. The
 * constructor registers two message ids. SourceInitialized then captures the HWND, optionally
 * opens the log and hooks MessageProc into the window's message loop. Loaded uses that HWND to
 * subscribe to power notifications and starts the registry watcher, and Closed undoes both. Each
 * incoming event overwrites fields of a long-lived TypeStatus object and then raises the matching
 * routed event, so handlers read the current state from those properties rather than from the
 * event arguments.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Reflection;
using Microsoft.Win32;
using Library;

namespace QuickAccess
{
    /// <summary>
    /// Derived windows get the hooked message loop, the status properties and the routed events.
    /// They also share the protected log, ProjectName and registry-path constants.
    /// </summary>
    public class WindowProc : Window
    {
        /// <summary>
        /// RegisterWindowMessage returns the same id system-wide for the same string, so any
        /// process that posts a message under either name reaches MessageProc here. The two ids are
        /// kept so MessageProc can tell the two families of messages apart.
        /// </summary>
        public WindowProc()
        {
            cMsg = NativeMethods.RegisterWindowMessage("QAEVENT");
            cMsg_INetwork = NativeMethods.RegisterWindowMessage("QAEVENT_INETWORK");
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The handlers are attached before the window is shown, so SourceInitialized, then
            // Loaded, then Closed each reach this class.
            this.SourceInitialized += new EventHandler(WindowProc_SourceInitialized);
            this.Loaded += new RoutedEventHandler(WindowProc_Loaded);
            this.Closed += new EventHandler(WindowProc_Closed);
            base.OnInitialized(e);
        }

        #region NetworkStatus

        /// <summary>
        /// A reusable, mutable pair of values. Each status property holds one instance whose Type
        /// and State are overwritten in place for every message, so a handler sees whatever values
        /// were last written when it reads them.
        /// </summary>
        public class TypeStatus
        {
            public int Type { get; set; }
            public bool State { get; set; }
        }

        /// <summary>
        /// WM_SYSCOMMAND and SC_MOVE are the Win32 system-command message and its move command.
        /// MessageProc uses them to stop the window from being moved.
        /// </summary>
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_MOVE = 0xF010;

        /// <summary>
        /// Watched by amWatcher, and read back through RegistryCheckLM when the watcher reports a
        /// change.
        /// </summary>
        protected const string AIRPLANE_MODE_REG_PATH = "SYSTEM\\CurrentControlSet\\Control\\RadioManagement\\SystemRadioState";
        protected const string AIRPLANE_MODE_REG_VALUE = "";
        /// <summary>
        /// In SourceInitialized, logging is turned on only when the value under this current-user
        /// key named after the project reads as 1.
        /// </summary>
        protected const string QUICKACCESS_REG_PATH = "SOFTWARE\\OEM\\Quick Access";
        protected const string USBCHARGE_REG_VALUE = "USBCharge";
        protected const string LIGHTSENSOR_REG_VALUE = "LightSensor";
        protected const string OSDENABLE_REG_VALUE = "OSDEnable";

        /// <summary>
        /// Written only by MessageProc, and only for messages carrying the cMsg_INetwork id.
        /// </summary>
        private TypeStatus _NetworkStatus = new TypeStatus();

        public TypeStatus NetworkStatus
        {
            get
            {
                return _NetworkStatus;
            }
            private set
            {
                _NetworkStatus = value;
            }
        }

        /// <summary>
        /// Bubbling has no effect beyond the window itself, because the event is raised on the
        /// window. Handlers must be added on this window through NetworkRadioChange or AddHandler.
        /// </summary>
        public static readonly RoutedEvent NetworkRadioChangeEvent = EventManager.RegisterRoutedEvent("NetworkRadioChangeEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler NetworkRadioChange
        {
            add
            {
                AddHandler(NetworkRadioChangeEvent, value);
            }
            remove
            {
                RemoveHandler(NetworkRadioChangeEvent, value);
            }
        }

        /// <summary>
        /// This is the raise pattern every event on this class repeats. On the UI thread the event
        /// fires synchronously, before this method returns. From any other thread it is queued at
        /// DataBind priority and fires later on the dispatcher. MessageProc runs on the UI thread,
        /// so its raises are synchronous.
        /// </summary>
        private void RaiseNetworkRadioChangeEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NetworkRadioChangeEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }


        /// <summary>
        /// Shared by all six wireless message cases and by the airplane-mode registry watcher. Type
        /// tells a handler which radio the current State belongs to.
        /// </summary>
        private TypeStatus _NetworkRadioStatus = new TypeStatus();

        public TypeStatus NetworkRadioStatus
        {
            get
            {
                return _NetworkRadioStatus;
            }
            private set
            {
                _NetworkRadioStatus = value;
            }
        }
        /// <summary>
        /// Raised only after NetworkStatus has been updated from a cMsg_INetwork message.
        /// </summary>
        public static readonly RoutedEvent NetworkChangeEvent = EventManager.RegisterRoutedEvent("NetworkChangeEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler NetworkChange
        {
            add
            {
                AddHandler(NetworkChangeEvent, value);
            }
            remove
            {
                RemoveHandler(NetworkChangeEvent, value);
            }
        }

        private void RaiseNetworkChangeEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NetworkChangeEvent, this);
            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion

        #region DisplaySetting

        /// <summary>
        /// Set by the display-setting message. State is true when the message's lParam is 0.
        /// </summary>
        private TypeStatus _DisplayOrientationMode = new TypeStatus();

        public TypeStatus DisplayOrientationMode
        {
            get
            {
                return _DisplayOrientationMode;
            }
            private set
            {
                _DisplayOrientationMode = value;
            }
        }

        public static readonly RoutedEvent DisplaySettingChangedEvent = EventManager.RegisterRoutedEvent("DisplaySettingChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler DisplaySettingChanged
        {
            add
            {
                AddHandler(DisplaySettingChangedEvent, value);
            }
            remove
            {
                RemoveHandler(DisplaySettingChangedEvent, value);
            }
        }

        private void RaiseDisplaySettingChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DisplaySettingChangedEvent, this);
            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion

        #region TabTipStatus

        /// <summary>
        /// Set by the TabTip message. Unlike most cases, State is true only when lParam is exactly
        /// 1.
        /// </summary>
        private TypeStatus _TabTipState = new TypeStatus();

        public TypeStatus TabTipState
        {
            get
            {
                return _TabTipState;
            }
            private set
            {
                _TabTipState = value;
            }
        }
        public static readonly RoutedEvent TabTipStateChangedEvent = EventManager.RegisterRoutedEvent("TabTipStateChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler TabTipStateChanged
        {
            add
            {
                AddHandler(TabTipStateChangedEvent, value);
            }
            remove
            {
                RemoveHandler(TabTipStateChangedEvent, value);
            }
        }

        private void RaiseTabTipStateChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TabTipStateChangedEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }


        #endregion


        #region DeviceNodeChange

        /// <summary>
        /// Type does not hold an event code here. It holds the lParam that came with the device
        /// message, while State tells arrival (true) from removal (false).
        /// </summary>
        private TypeStatus _DeviceNodeState = new TypeStatus();

        public TypeStatus DeviceNodeState
        {
            get
            {
                return _DeviceNodeState;
            }
            private set
            {
                _DeviceNodeState = value;
            }
        }
        /// <summary>
        /// One event covers both device arrival and removal; handlers check DeviceNodeState.State.
        /// </summary>
        public static readonly RoutedEvent DeviceNodeChangedEvent = EventManager.RegisterRoutedEvent("DeviceNodeChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler DeviceNodeChanged
        {
            add
            {
                AddHandler(DeviceNodeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(DeviceNodeChangedEvent, value);
            }
        }

        private void RaiseDeviceNodeChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DeviceNodeChangedEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion

        #region ColorThemeChange

        /// <summary>
        /// The event carries no status object, so handlers must query the current theme themselves.
        /// </summary>
        public static readonly RoutedEvent ThemeChangedEvent = EventManager.RegisterRoutedEvent("ThemeChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler ThemeChanged
        {
            add
            {
                AddHandler(ThemeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ThemeChangedEvent, value);
            }
        }

        private void RaiseThemeChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ThemeChangedEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion


        #region FanTableChange

        /// <summary>
        /// Set by the dust-clean message. Any nonzero lParam makes State true.
        /// </summary>
        private TypeStatus _FanTableState = new TypeStatus();

        public TypeStatus FanTableState
        {
            get
            {
                return _FanTableState;
            }
            private set
            {
                _FanTableState = value;
            }
        }
        public static readonly RoutedEvent FanTableStateChangedEvent = EventManager.RegisterRoutedEvent("FanTableStateChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler FanTableStateChanged
        {
            add
            {
                AddHandler(FanTableStateChangedEvent, value);
            }
            remove
            {
                RemoveHandler(FanTableStateChangedEvent, value);
            }
        }

        private void RaiseFanTableStateChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FanTableStateChangedEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion

        #region RadioButtonChange

        /// <summary>
        /// Raised with no payload, as a prompt for listeners to refresh.
        /// </summary>
        public static readonly RoutedEvent RadioButtonChangedEvent = EventManager.RegisterRoutedEvent("RadioButtonChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowProc));

        public event RoutedEventHandler RadioButtonChanged
        {
            add
            {
                AddHandler(RadioButtonChangedEvent, value);
            }
            remove
            {
                RemoveHandler(RadioButtonChangedEvent, value);
            }
        }

        private void RaiseRadioButtonChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(RadioButtonChangedEvent, this);

            if (Dispatcher.CheckAccess())
            {
                RaiseEvent(newEventArgs);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() => { RaiseEvent(newEventArgs); }));
            }

        }
        #endregion

        #region AdaptiveBrightnessSetting

        /// <summary>
        /// Read-only to the outside: only code holding this key, that is this class, can set the
        /// value. The default is false, and every change is routed through
        /// OnAdaptiveBrightnessEnableChanged.
        /// </summary>
        private static readonly DependencyPropertyKey AdaptiveBrightnessEnablePropertyKey =
            DependencyProperty.RegisterReadOnly("AdaptiveBrightnessEnable", typeof(bool), typeof(UIElement),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior | FrameworkPropertyMetadataOptions.Journal,
                    OnAdaptiveBrightnessEnableChanged));
        public static readonly DependencyProperty AdaptiveBrightnessEnableProperty = AdaptiveBrightnessEnablePropertyKey.DependencyProperty;

        /// <summary>
        /// The callback is static, so it finds the instance by casting. For any object that is not
        /// a WindowProc the cast yields null and nothing is invoked.
        /// </summary>
        private static void OnAdaptiveBrightnessEnableChanged(
                    DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WindowProc)?._AdaptiveBrightnessEnableChanged?.Invoke(d, e);
        }

        /// <summary>
        /// A plain multicast delegate rather than a routed event. Subscribers are called
        /// synchronously, with the dependency object and the old and new values.
        /// </summary>
        private DependencyPropertyChangedEventHandler _AdaptiveBrightnessEnableChanged;
        public event DependencyPropertyChangedEventHandler AdaptiveBrightnessEnableChanged
        {
            add { _AdaptiveBrightnessEnableChanged += value; }
            remove { _AdaptiveBrightnessEnableChanged -= value; }
        }

        /// <summary>
        /// The setter is private and is called only from OnPowerBroadcast, so the value changes
        /// only when a brightness power broadcast arrives.
        /// </summary>
        public bool AdaptiveBrightnessEnable
        {
            get => (bool)GetValue(AdaptiveBrightnessEnableProperty);
            private set => SetValue(AdaptiveBrightnessEnablePropertyKey, value);
        }

        /// <summary>
        /// Keeps the registration handle, because the same handle must be passed back when
        /// unregistering on Closed.
        /// </summary>
        IntPtr _hAdaptiveBrightness;

        /// <summary>
        /// hWnd must already be valid, so this is called from Loaded, after SourceInitialized has
        /// stored it. Once registered, changes to the adaptive-brightness setting arrive as
        /// WM_POWERBROADCAST messages in MessageProc.
        /// </summary>
        void RegisterPowerNotifications(IntPtr hWnd)
        {
            _hAdaptiveBrightness = NativeMethods.RegisterPowerSettingNotification(hWnd, ref NativeMethods.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS, NativeMethods.DEVICE_NOTIFY_WINDOW_HANDLE);

        }

        void UnregisterPowerNotifications()
        {
            NativeMethods.UnregisterPowerSettingNotification(_hAdaptiveBrightness);
        }

        #endregion

        /// <summary>
        /// Relies on hwnd captured in SourceInitialized, which fires before Loaded.
        /// AirplaneModeSuccess records whether the watcher started, so that Closed stops it only in
        /// that case.
        /// </summary>
        void WindowProc_Loaded(object sender, RoutedEventArgs e)
        {
            RegisterPowerNotifications(hwnd);

            AirplaneModeSuccess = StartMonitor(ref amWatcher, Registry.LocalMachine, AIRPLANE_MODE_REG_PATH, AIRPLANE_MODE_REG_VALUE);
        }

        /// <summary>
        /// The project name is the part of the assembly full name before the first comma, i.e. the
        /// simple name. For a full name of the form Name, Version=…, it yields Name. The log goes
        /// to %PROGRAMDATA%\OEM\Quick Access\Log\&lt;user&gt;_&lt;project&gt;.log, and log stays
        /// null unless the registry check returns 1.
        /// </summary>
        void WindowProc_SourceInitialized(object sender, EventArgs e)
        {
            string _projectName = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[0];
            string logPath = System.Environment.GetEnvironmentVariable("PROGRAMDATA") + "\\OEM\\Quick Access\\Log\\" + System.Environment.UserName + "_" + _projectName + ".log";
            if (CSMethods.RegistryCheckCU(QUICKACCESS_REG_PATH, _projectName) == 1)
                log = new Log(logPath, _projectName);

            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            this.hwnd = windowInteropHelper.Handle;
            // The hook lets MessageProc see each message sent to this window before WPF handles
            // it. It can only be added here, once the HwndSource exists.
            HwndSource hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hwndSource.AddHook(new HwndSourceHook(MessageProc));
        }

        /// <summary>
        /// The watcher is stopped only if StartMonitor succeeded. Clearing the flag afterwards
        /// keeps a second Closed from stopping it twice.
        /// </summary>
        void WindowProc_Closed(object sender, EventArgs e)
        {
            if (AirplaneModeSuccess)
            {
                StopMonitor(ref amWatcher);
                AirplaneModeSuccess = false;
            }

            UnregisterPowerNotifications();
        }

        /// <summary>
        /// Writes the same index for both the on-AC and on-battery values of the active scheme. It
        /// then sets the same scheme active again so the new value takes effect.
        /// </summary>
        public void PowerOptionSet(Guid subGrup, Guid targetGuid, uint value)
        {

            // PowerGetActiveScheme allocates the Guid; FreeHGlobal (LocalFree) releases it.
            IntPtr ptrPwrScheme = IntPtr.Zero;

            NativeMethods.PowerGetActiveScheme(IntPtr.Zero, ref ptrPwrScheme);

            Guid gPwrScheme = (Guid)Marshal.PtrToStructure(ptrPwrScheme, typeof(Guid));
            Marshal.FreeHGlobal(ptrPwrScheme);

            NativeMethods.SYSTEM_POWER_STATUS systemPowerState = new NativeMethods.SYSTEM_POWER_STATUS();
            NativeMethods.GetSystemPowerStatus(out systemPowerState);

            NativeMethods.PowerWriteACValueIndex(IntPtr.Zero, ref gPwrScheme, ref subGrup, ref targetGuid, value);
            NativeMethods.PowerWriteDCValueIndex(IntPtr.Zero, ref gPwrScheme, ref subGrup, ref targetGuid, value);

            NativeMethods.PowerSetActiveScheme(IntPtr.Zero, ref gPwrScheme);
        }

        /// <summary>
        /// Reads from the active scheme whichever index matches the current power source. If the AC
        /// line status is neither Online nor Offline, no read happens and value keeps what the
        /// caller passed in.
        /// </summary>
        public void PowerOptionGet(Guid subGrup, Guid targetGuid, ref uint value)
        {

            // PowerGetActiveScheme allocates the Guid; FreeHGlobal (LocalFree) releases it.
            IntPtr ptrPwrScheme = IntPtr.Zero;

            NativeMethods.PowerGetActiveScheme(IntPtr.Zero, ref ptrPwrScheme);

            Guid gPwrScheme = (Guid)Marshal.PtrToStructure(ptrPwrScheme, typeof(Guid));
            Marshal.FreeHGlobal(ptrPwrScheme);

            NativeMethods.SYSTEM_POWER_STATUS systemPowerState = new NativeMethods.SYSTEM_POWER_STATUS();
            NativeMethods.GetSystemPowerStatus(out systemPowerState);

            // Online selects the AC index and Offline the DC index. For example, a laptop on
            // battery reports Offline, so the DC value is returned.
            if (systemPowerState._ACLineStatus == NativeMethods.ACLineStatus.Online)
            {
                NativeMethods.PowerReadACValueIndex(IntPtr.Zero, ref gPwrScheme, ref subGrup, ref targetGuid, ref value);
            }
            else if (systemPowerState._ACLineStatus == NativeMethods.ACLineStatus.Offline)
            {
                NativeMethods.PowerReadDCValueIndex(IntPtr.Zero, ref gPwrScheme, ref subGrup, ref targetGuid, ref value);
            }
        }

        /// <summary>
        /// Zero until SourceInitialized has run.
        /// </summary>
        public IntPtr Handle
        {
            get { return hwnd; }
        }
        /// <summary>
        /// Derived the same way as the local name in WindowProc_SourceInitialized: the text before
        /// the first comma of the assembly full name.
        /// </summary>
        protected string ProjectName = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[0];
        /// <summary>
        /// Null unless logging was turned on in the registry when the window source was
        /// initialized.
        /// </summary>
        protected Log log;
        IntPtr hwnd;
        uint cMsg;
        uint cMsg_INetwork;

        RegistryWatcher amWatcher;
        /// <summary>
        /// True only between a successful StartMonitor and the stop in WindowProc_Closed.
        /// </summary>
        bool AirplaneModeSuccess;

        /// <summary>
        /// Sorts each message by its id: the two registered ids, WM_SYSCOMMAND and
        /// WM_POWERBROADCAST. It always returns zero, and it sets handled only for a move command,
        /// so every other message continues through WPF's normal processing.
        /// </summary>
        private IntPtr MessageProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == cMsg)
            {
                // For the cMsg family, wParam names the event and lParam carries its value.
                switch (wParam.ToInt64())
                {
                    case (long)EVENT_TYPE.WIRELESS_WIFI:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_WIFI;
                        // For the Wi-Fi, Bluetooth, 3G, GPS and NFC cases, lParam 0 means on. So
                        // lParam 0 gives State true, and any other value gives false.
                        NetworkRadioStatus.State = lParam.ToInt64() == 0;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.WIRELESS_BLUETOOTH:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_BLUETOOTH;
                        NetworkRadioStatus.State = lParam.ToInt64() == 0;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.WIRELESS_3G:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_3G;
                        NetworkRadioStatus.State = lParam.ToInt64() == 0;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.WIRELESS_HOSTEDNETWORK:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_HOSTEDNETWORK;
                        // Inverted compared with the other radios: only lParam 1 gives State true
                        // here, and 0 gives false.
                        NetworkRadioStatus.State = lParam.ToInt64() == 1;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.WIRELESS_GPS:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_GPS;
                        NetworkRadioStatus.State = lParam.ToInt64() == 0;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.WIRELESS_NFC:
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_NFC;
                        NetworkRadioStatus.State = lParam.ToInt64() == 0;
                        RaiseNetworkRadioChangeEvent();
                        break;
                    case (long)EVENT_TYPE.DISPLAY_SETTING_CHANGED:
                        DisplayOrientationMode.Type = (int)EVENT_TYPE.DISPLAY_SETTING_CHANGED;
                        DisplayOrientationMode.State = lParam.ToInt64() == 0;
                        RaiseDisplaySettingChangedEvent();
                        break;
                    case (long)EVENT_TYPE.TABTIP_STATECHANGE:
                        TabTipState.Type = (int)EVENT_TYPE.TABTIP_STATECHANGE;
                        TabTipState.State = lParam.ToInt64() == 1;
                        RaiseTabTipStateChangedEvent();
                        break;
                    case (long)EVENT_TYPE.DEVICE_CHANGED_NEW:
                        // The payload goes into Type unchanged. For example, lParam 5 makes Type 5
                        // with State true.
                        DeviceNodeState.Type = (int)lParam.ToInt64();
                        DeviceNodeState.State = true;
                        RaiseDeviceNodeChangedEvent();
                        break;
                    case (long)EVENT_TYPE.DEVICE_CHANGED_REMOVE:
                        DeviceNodeState.Type = (int)lParam.ToInt64();
                        DeviceNodeState.State = false;
                        RaiseDeviceNodeChangedEvent();
                        break;
                    case (long)EVENT_TYPE.THEME_CHANGED:
                        RaiseThemeChangedEvent();
                        break;
                    case (long)EVENT_TYPE.DUST_CLEAN:
                        FanTableState.Type = (int)EVENT_TYPE.DUST_CLEAN;
                        // Any nonzero lParam counts as on. For example, 2 gives true and only 0
                        // gives false.
                        FanTableState.State = lParam.ToInt64() != 0;
                        RaiseFanTableStateChangedEvent();
                        break;
                    case (long)EVENT_TYPE.UPDATE_RADIOBUTTON:
                        RaiseRadioButtonChangedEvent();
                        break;
                }
            }
            else if (msg == cMsg_INetwork)
            {
                // Only the connectivity-changed code is acted on. Other wParam values under this
                // id are ignored.
                switch (wParam.ToInt64())
                {
                    case (long)INETWORK_EVENT.EVENT_NETWORKCONNECTIONCONNECTIVITYCHANGED:
                        NetworkStatus.Type = (int)INETWORK_EVENT.EVENT_NETWORKCONNECTIONCONNECTIVITYCHANGED;
                        NetworkStatus.State = lParam.ToInt64() != 0;
                        RaiseNetworkChangeEvent();
                        break;
                }
            }
            else if (msg == WM_SYSCOMMAND)
            {
                // Windows uses the low four bits of a system-command wParam internally, so they
                // are masked off before comparing. For example, 0xF012 & 0xFFF0 gives 0xF010,
                // which is SC_MOVE.
                int command = wParam.ToInt32() & 0xfff0;
                // Marking the message handled keeps it from default processing, so the window
                // cannot be moved from the system menu or by dragging its caption.
                if (command == SC_MOVE)
                    handled = true;
            }
            else if (msg == NativeMethods.WM_POWERBROADCAST)
            {
                // The broadcast data behind lParam is read now, during the message. The needed
                // fields are copied into this struct so the deferred handler does not need the
                // pointer.
                var newPowerBroadcastSetting = new NativeMethods.my_POWERBROADCAST_SETTING();

                newPowerBroadcastSetting.wParam = wParam;

                if (wParam.ToInt64() == NativeMethods.PBT_POWERSETTINGCHANGE)
                {
                    var settings = (NativeMethods.POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(NativeMethods.POWERBROADCAST_SETTING));
                    newPowerBroadcastSetting.PowerSetting = settings.PowerSetting;
                    // The payload is read starting just past the managed header structure as
                    // marshalled, at lParam plus its size.
                    IntPtr pData = lParam + Marshal.SizeOf(settings);
                    // DataLength picks how the payload is read. Four bytes are read as an int and
                    // sixteen bytes as a Guid. Any other length leaves both fields at their
                    // defaults.
                    if (settings.DataLength == Marshal.SizeOf(typeof(int)))
                    {
                        newPowerBroadcastSetting.PowerChangeData = (int)Marshal.PtrToStructure(pData, typeof(int));
                    }
                    else if (settings.DataLength == Marshal.SizeOf(typeof(Guid)))
                    {
                        newPowerBroadcastSetting.PowerPlanGuid = (Guid)Marshal.PtrToStructure(pData, typeof(Guid));
                    }
                }
                // Every WM_POWERBROADCAST is queued, including ones that are not setting changes;
                // for those only wParam is set. The handler runs later at ApplicationIdle
                // priority, after MessageProc has returned.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new VoidDelegate(OnPowerBroadcast), newPowerBroadcastSetting);
            }

            return IntPtr.Zero;
        }

        private delegate void VoidDelegate(NativeMethods.my_POWERBROADCAST_SETTING myPBS);

        /// <summary>
        /// Reacts only to adaptive-brightness setting changes. A value of 0 clears
        /// AdaptiveBrightnessEnable and 1 sets it, while any other value, or any other setting,
        /// leaves the property unchanged.
        /// </summary>
        private void OnPowerBroadcast(NativeMethods.my_POWERBROADCAST_SETTING myPBS)
        {
            if (myPBS.wParam.ToInt64() == NativeMethods.PBT_POWERSETTINGCHANGE &&
                 myPBS.PowerSetting == NativeMethods.GUID_VIDEO_ADAPTIVE_DISPLAY_BRIGHTNESS)
            {
                switch (myPBS.PowerChangeData)
                {
                    case 0:
                    {
                        AdaptiveBrightnessEnable = false;
                            break;
                    }
                    case 1:
                    {
                        AdaptiveBrightnessEnable = true;
                        break;
                    }
                }
            }
        }


        #region Registry
        /// <summary>
        /// Returns false and writes to the log if the watcher cannot be created or started. If
        /// starting fails, the watcher already assigned is disposed.
        /// </summary>
        bool StartMonitor(ref RegistryWatcher watcher, RegistryKey hive, string keyPath, string valueName = null)
        {
            try
            {
                // If the constructor throws an ArgumentException or SecurityException, the error
                // is logged, false is returned and the caller's watcher reference is not assigned.
                watcher = new RegistryWatcher(hive, keyPath, valueName);
            }
            catch (ArgumentException ex)
            {
                Log.LogWrite(log, LogType.Error, MethodInfo.GetCurrentMethod().Name, ex.Message);
                return false;
            }
            catch (System.Security.SecurityException)
            {
                string message = string.Format("You do not have permission to access the key {0}\\{1}.", hive.Name, keyPath);
                Log.LogWrite(log, LogType.Error, MethodInfo.GetCurrentMethod().Name, message);
                return false;
            }
            try
            {
                // Listen for Registry changes. The watcher raises an event when a
                // Registry change occurs.
                watcher.RegistryValueChangeEvent += new EventHandler<RegistryValueChangeEventArgs>(watcher_RegistryValueChangeEvent);
                // The ref parameter has already been assigned by this point. On a COMException or
                // ManagementException the caller's field still refers to the watcher, which has
                // now been disposed.
                watcher.Start();
                return true;
            }
            catch (COMException e)
            {
                Log.LogWrite(log, LogType.Error, MethodInfo.GetCurrentMethod().Name, "An error occurred: " + e.Message);
                watcher.Dispose();
                return false;
            }
            catch (System.Management.ManagementException e)
            {
                Log.LogWrite(log, LogType.Error, MethodInfo.GetCurrentMethod().Name, "An error occurred: " + e.Message);
                watcher.Dispose();
                return false;
            }

        }
        /// <summary>
        /// Dispose runs in the finally whether Stop succeeds or throws. A ManagementException from
        /// Stop is logged and gives false, while any other exception propagates after the dispose.
        /// </summary>
        bool StopMonitor(ref RegistryWatcher watcher)
        {
            try
            {
                try
                {
                    // Stop the watcher.
                    watcher.Stop();
                }
                catch (System.Management.ManagementException e)
                {
                    Log.LogWrite(log, LogType.Error, MethodInfo.GetCurrentMethod().Name, "An error occurred: " + e.Message);
                    return false;
                }
            }
            finally
            {
                watcher.Dispose();
            }
            return true;
        }
        /// <summary>
        /// This runs off the UI thread, so the status is written and the event raised on the
        /// dispatcher, in turn with MessageProc.
        /// </summary>
        void watcher_RegistryValueChangeEvent(object sender, RegistryValueChangeEventArgs e)
        {
            // Only the airplane-mode key path is acted on; changes reported for any other path are
            // ignored.
            switch (e.KeyPath)
            {
                case AIRPLANE_MODE_REG_PATH:
                    Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                    {
                        // WIRELESS_AIRPLANEMODE in Type lets handlers of the shared radio event
                        // tell this report apart from the message-driven radio cases.
                        NetworkRadioStatus.Type = (int)EVENT_TYPE.WIRELESS_AIRPLANEMODE;
                        // The value is read again from the local-machine hive rather than taken
                        // from the event, and State is true only when it reads as 1.
                        NetworkRadioStatus.State = CSMethods.RegistryCheckLM(AIRPLANE_MODE_REG_PATH, AIRPLANE_MODE_REG_VALUE) == 1;
                        // The lambda already runs on the dispatcher, so this raise is synchronous.
                        RaiseNetworkRadioChangeEvent();
                    }));
                    break;
            }
        }
        #endregion
    }
}
