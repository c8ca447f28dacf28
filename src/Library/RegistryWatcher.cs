using System;
using System.Management;
using Microsoft.Win32;

namespace Library
{
    public class RegistryValueChangeEventArgs : EventArgs
    {
        public RegistryValueChangeEventArgs(string keyPath)
        {
            KeyPath = keyPath;
        }

        /// <summary>
        /// The key path as the watcher was given it.
        /// </summary>
        public string KeyPath { get; private set; }
    }

    /// <summary>
    /// Watches one registry value through WMI's RegistryValueChangeEvent, which WMI serves for
    /// HKEY_LOCAL_MACHINE and HKEY_USERS. A null value name watches the key's default value.
    /// </summary>
    public class RegistryWatcher : ManagementEventWatcher
    {
        public event EventHandler<RegistryValueChangeEventArgs> RegistryValueChangeEvent;

        public RegistryWatcher(RegistryKey hive, string keyPath, string valueName)
        {
            // WQL string literals escape a backslash as a double backslash and a quote as \'.
            Scope = new ManagementScope(@"\\.\root\default");
            Query = new WqlEventQuery(string.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='{0}' AND KeyPath='{1}' AND ValueName='{2}'",
                hive.Name, Escape(keyPath), Escape(valueName ?? "")));
            EventArrived += (sender, e) => RegistryValueChangeEvent?.Invoke(this, new RegistryValueChangeEventArgs(keyPath));
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
