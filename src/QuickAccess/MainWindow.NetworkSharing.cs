/*
 * Fills the network sharing controls from the service. It asks for the device list, ranks each
 * adapter by its physical medium, lists those with internet access in the combo box, and finally
 * reads the current sharing state. Work stops early when the feature check returns 0, when the
 * loading indicator becomes visible during the first pipe call, or when no usable device remains.
 * When AutoOnNS is set, the device list and combo box are left untouched; only the row's
 * visibility and the sharing state are updated. IsWiFiSupport is set to true by any native 802.11
 * adapter and decides whether the whole row is shown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Library;

namespace QuickAccess
{
    public partial class MainWindow : WindowProc
    {
        /// <summary>
        /// Because the method is async void, callers cannot await it. Exceptions inside the try
        /// block are logged instead of being thrown.
        /// </summary>
        private async void InitNetworkSharingInfo()
        {
            if (CSMethods.RegistryCheckLM(QUICKACCESS_FEATURES_REG_PATH, "NetworkSharing") == 0)
                return;

            try
            {
                NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GET_DEVICEINFO);

                List<DEVICEINFO> devInfoList;
                devInfoList = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null,
                    null, 10000);

                    // The device list is parsed from the JSON payload of the reply, using DataSize
                    // for its length.
                    devInfoList = CSMethods.ConvertJsonToDeviceInfo(infodata.DeviceInfoData, infodata.DataSize);

                    return devInfoList;
                });

                // If the loading indicator became visible while the pipe call ran, the results are
                // discarded and the controls are left as they are.
                if (loading_NetworkSharing.Visibility == Visibility.Visible)
                    return;

                if (!AutoOnNS)
                {
                    // An empty device list clears and disables the toggle and the combo box and
                    // shows the internet error text.
                    if (devInfoList.Count == 0)
                    {
                        ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo,
                            Application.Current.Resources["MUI_NetworkSharing_Internet_ErrofInfo"].ToString());

                        radiobutton_NetworkSharing.IsChecked = false;
                        radiobutton_NetworkSharing.IsEnabled = false;
                        combobox_NetworkSharing.IsEnabled = false;
                        combobox_NetworkSharing.Items.Clear();

                        return;
                    }
                    else
                    {
                        radiobutton_NetworkSharing.IsEnabled = true;
                        // The combo box is re-enabled only while the sharing toggle is unchecked.
                        // Once sharing reads as on, the code below disables it again.
                        if (!radiobutton_NetworkSharing.IsChecked)
                            combobox_NetworkSharing.IsEnabled = true;
                    }
                }

                // Lower priority sorts first, in NETWORKSHARING_PROVIDER order: PPPoE, then
                // Ethernet, native Wi-Fi, wireless WAN.
                List<DEVICEINFO_P> filtereddevInfoList = new List<DEVICEINFO_P>();
                foreach (DEVICEINFO devInfo in devInfoList)
                {
                    DEVICEINFO_P devInfoPriority = new DEVICEINFO_P();

                    if (devInfo.MediaType == (uint)NETCON_MEDIATYPE.NCM_PPPOE)
                    {
                        devInfoPriority.deviceinfo = devInfo;
                        devInfoPriority.priority = (uint)NETWORKSHARING_PROVIDER.PROVIDER_PPPOE;
                    }
                    else
                    {
                        NetworkAdapterInfo netadaptinfo = new NetworkAdapterInfo();
                        string userFriendlyName;
                        MSFT_NetAdapter_NdisMedium ndisMedium;
                        MSFT_NetAdapter_NdisPhysicalMedium ndisPhysicalMedium;
                        bool bVirtual = false;
                        // Every device other than PPPoE has its friendly name, media and virtual
                        // flag looked up by its GUID.
                        netadaptinfo.GetMSFTNetworkAdapterProperty(devInfo.devGuid, out userFriendlyName, out ndisMedium, out ndisPhysicalMedium, out bVirtual);
                        // Virtual adapters are left out of the list entirely.
                        if (bVirtual)
                            continue;

                        if (ndisPhysicalMedium == MSFT_NetAdapter_NdisPhysicalMedium.BlueTooth)
                        {
                            devInfoPriority.deviceinfo = devInfo;
                            devInfoPriority.priority = (uint)NETWORKSHARING_PROVIDER.PROVIDER_BT;
                            // Bluetooth adapters are always skipped, so the priority set here
                            // never reaches the list.
                            continue;
                        }
                        else if (ndisPhysicalMedium == MSFT_NetAdapter_NdisPhysicalMedium._802_3)
                        {
                            devInfoPriority.deviceinfo = devInfo;
                            devInfoPriority.priority = (uint)NETWORKSHARING_PROVIDER.PROVIDER_LAN;
                        }
                        else if (ndisPhysicalMedium == MSFT_NetAdapter_NdisPhysicalMedium.Native_802_11)
                        {
                            // This flag is set before the internet-availability test, so a Wi-Fi
                            // adapter without internet access still makes the row visible.
                            IsWiFiSupport = true;

                            devInfoPriority.deviceinfo = devInfo;
                            devInfoPriority.priority = (uint)NETWORKSHARING_PROVIDER.PROVIDER_WIFI;
                        }
                        else if (ndisPhysicalMedium == MSFT_NetAdapter_NdisPhysicalMedium.WirelessWAN)
                        {
                            devInfoPriority.deviceinfo = devInfo;
                            devInfoPriority.priority = (uint)NETWORKSHARING_PROVIDER.PROVIDER_3G;
                        }
                        else
                        {
                            // Other physical media are not offered as the share source.
                            continue;
                        }
                    }

                    // Only adapters reporting internet access can be offered as the share source.
                    if (!AutoOnNS && devInfo.IsInternetAvailable)
                        filtereddevInfoList.Add(devInfoPriority);
                }

                // Visibility depends only on whether Wi-Fi was seen, not on whether any source
                // adapter qualified.
                if (IsWiFiSupport)
                    VisibleBorderItem(border_NetworkSharing);
                else
                    HiddenBorderItem(border_NetworkSharing);

                if (!AutoOnNS)
                {
                    // Devices can exist while none qualify, for example a lone Wi-Fi adapter
                    // without internet. That case shows the same error and disables the controls.
                    if (filtereddevInfoList.Count == 0)
                    {
                        ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo,
                            Application.Current.Resources["MUI_NetworkSharing_Internet_ErrofInfo"].ToString());

                        radiobutton_NetworkSharing.IsChecked = false;
                        radiobutton_NetworkSharing.IsEnabled = false;
                        combobox_NetworkSharing.IsEnabled = false;
                        combobox_NetworkSharing.Items.Clear();

                        return;
                    }

                    combobox_NetworkSharing.Items.Clear();

                    // List.Sort is not stable, so entries with equal priority may change their
                    // relative order.
                    filtereddevInfoList.Sort(delegate (DEVICEINFO_P x, DEVICEINFO_P y) {
                        return x.priority.CompareTo(y.priority);
                    });

                    foreach (DEVICEINFO_P devinfoP in filtereddevInfoList)
                    {
                        // Each item is an anonymous object holding the device name as Text and its
                        // index as Value. An entry already flagged as shared becomes the
                        // selection, and if several are flagged, the last one wins.
                        int iIndex = combobox_NetworkSharing.Items.Add(new { Text = devinfoP.deviceinfo.devName, Value = devinfoP.deviceinfo.Index });
                        if (devinfoP.deviceinfo.IsShareEnalbe)
                            combobox_NetworkSharing.SelectedIndex = iIndex;
                    }

                    // Choose the best-priority adapter when none is already being shared.
                    if (combobox_NetworkSharing.SelectedIndex == -1)
                        combobox_NetworkSharing.SelectedIndex = 0;
                }

                // Any earlier error text is cleared before the current sharing state is read.
                border_NetworkSharing_ErrorInfo.Height = 0;
                textblock_NetworkSharing_ErrorInfo.Text = "";
                infodata = new NAMEDPIPE_COMMAND();
                infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_NETWORKSHARING_GET);

                infodata = await Task.Run(() =>
                {
                    CSMethods.SendNamedPipeCommand(ref infodata, NAMEDPIPE_SERVICE_CCOMMAND, null,
                        null, 10000);
                    return infodata;
                });

                // A reply that does not report success leaves the toggle and inputs as they were.
                if (infodata.Command == (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS)
                {
                    // In auto mode, a reply with State 1 and Data 0 shows the internet error text
                    // while the toggle still reads as on.
                    if (AutoOnNS && infodata.State == 1 && infodata.Data == 0)
                    {
                        ShowErrorInfo(border_NetworkSharing_ErrorInfo, textblock_NetworkSharing_ErrorInfo,
                            Application.Current.Resources["MUI_NetworkSharing_Internet_ErrofInfo"].ToString());
                    }
                    radiobutton_NetworkSharing.IsChecked = infodata.State == 1;
                    // While sharing is on (State 1), the source, SSID and password inputs are
                    // locked. Any other State unlocks them.
                    combobox_NetworkSharing.IsEnabled = infodata.State != 1;
                    textbox_SSID.IsEnabled = infodata.State != 1;
                    textbox_PWD.IsEnabled = infodata.State != 1;
                }
            }
            catch (Exception ex)
            {
                Log.LogWrite(log, LogType.Error, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
    }
}
