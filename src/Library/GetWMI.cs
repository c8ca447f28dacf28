/*
 * Reads one network adapter's name, medium types and virtual flag from WMI's MSFT_NetAdapter class
 * in the root\Standardcimv2 namespace. The adapter is looked up by its GUID.
 * GetMSFTNetworkAdapterProperty writes defaults to every out parameter first, then overwrites them
 * from the first match returned by WQueryWMIObj. Any exception is swallowed, so callers get the
 * defaults or whatever was assigned before the failure.
 */
using System;
using System.Collections.Generic;
using System.Management;
namespace Library
{
    /// <summary>
    /// Holds the WMI namespace path and MSFT_NetAdapter property names so queries and reads use the
    /// same strings.
    /// </summary>
    class Win8StandardCimv2
    {
        public const string Scope = "root\\Standardcimv2";

        public class MSFT_NetAdapter
        {
            public const string Name = "Name";
            public const string NdisMedium = "NdisMedium";
            public const string NdisPhysicalMedium = "NdisPhysicalMedium";
            public const string Virtual = "Virtual";
            public const string ComponentID = "ComponentID";
        }
    }
    public class NetworkAdapterInfo
    {
        public void GetMSFTNetworkAdapterProperty(Guid deviceId, out string name, out  MSFT_NetAdapter_NdisMedium mediumType, out MSFT_NetAdapter_NdisPhysicalMedium phyMediumType, out bool bVirtual)
        {
            name = string.Empty;
            mediumType = MSFT_NetAdapter_NdisMedium.NotFound;
            phyMediumType = MSFT_NetAdapter_NdisPhysicalMedium.Unspecified;
            bVirtual = false;

            // The "B" format wraps the GUID in braces, e.g. "{0a1b...}", which is the form
            // compared against DeviceID.
            string WQL = string.Format("SELECT * FROM MSFT_NetAdapter WHERE DeviceID =\"{0}\"", deviceId.ToString("B"));
            if (null == WQL) WQL = string.Empty;

            try
            {
                List<ManagementObject> lstMO = WQueryWMIObj(Win8StandardCimv2.Scope, WQL);
                // Only the first match is used; with no match, all out values keep their defaults.
                if (lstMO.Count > 0)
                {
                    ManagementObject mo = lstMO[0];
                    name = mo.GetPropertyValue(Win8StandardCimv2.MSFT_NetAdapter.Name).ToString();
                    // The value comes back boxed as UInt32, so it is unboxed to that exact type
                    // before the int and enum casts; unboxing straight to the enum would throw.
                    mediumType = (MSFT_NetAdapter_NdisMedium)(int)(UInt32)mo.GetPropertyValue(Win8StandardCimv2.MSFT_NetAdapter.NdisMedium);

                    phyMediumType = (MSFT_NetAdapter_NdisPhysicalMedium)(int)(UInt32)mo.GetPropertyValue(Win8StandardCimv2.MSFT_NetAdapter.NdisPhysicalMedium);

                    bVirtual = (bool)mo.GetPropertyValue(Win8StandardCimv2.MSFT_NetAdapter.Virtual);
                    string strAdapterComponentID = mo.GetPropertyValue(Win8StandardCimv2.MSFT_NetAdapter.ComponentID).ToString();
                    // Takes the four characters after "ven_" and "dev_"; for
                    // "PCI\VEN_8086&DEV_15B8" this gives "8086" and "15b8".
                    string vendorId = strAdapterComponentID.Substring(strAdapterComponentID.ToLower().IndexOf(@"ven_") + 4, 4).ToLower();
                    string deviceDesc = strAdapterComponentID.Substring(strAdapterComponentID.ToLower().IndexOf("dev_") + 4, 4).ToLower();

                    // This one vendor and device pair is reported as virtual whatever WMI's
                    // Virtual property says.
                    if ("14E4".Equals(vendorId, StringComparison.CurrentCultureIgnoreCase) && "4727".Equals(deviceDesc, StringComparison.CurrentCultureIgnoreCase))
                        bVirtual = true;
                    //修正network adpater 也為virtual
                }
            }
            catch
            {
            }

            return;
        }

        /// <summary>
        /// Copies every result into a list; an empty list means no match. The searcher and
        /// collection are disposed, but the returned objects are still read afterwards.
        /// </summary>
        private List<ManagementObject> WQueryWMIObj(string wmiScope, string WQL)
        {
            List<ManagementObject> lstMO = new List<ManagementObject>();
            ManagementScope scope = new ManagementScope(wmiScope);
            using (ManagementObjectSearcher mosObject = new ManagementObjectSearcher(scope, new ObjectQuery(WQL)))
            {
                using (ManagementObjectCollection moCollection = mosObject.Get())
                {
                    foreach (ManagementObject mo in moCollection)
                    {
                        lstMO.Add(mo);
                    }
                }
            }
            return lstMO;
        }
    }
}
