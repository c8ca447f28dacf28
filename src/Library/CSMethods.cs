/*
 * Reads numeric and text values from the Windows registry, writes user-level numbers, exchanges
 * fixed-size binary commands with a local service over named pipes, parses JSON adapter lists,
 * reads the display mode and DPI, and ends QAHandler processes. The helpers share no state. Each
 * pipe call opens its own connection, sends one request and reads the reply, then closes. Every
 * helper swallows its exceptions and reports trouble only through a fallback value: -1, null, an
 * empty list, or a struct left as it was.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Management;
using System.Text;
using System.Text.Json;

namespace Library
{
    public class CSMethods
    {
        #region common methods
        /// <summary>
        /// Reads a value under HKEY_LOCAL_MACHINE, read-only, as an int. It returns -1 when the key
        /// or value is missing, or when Convert.ToInt32 throws, for example on a non-numeric
        /// string.
        /// </summary>
        internal static int RegistryCheckLM(string RegPath, string RegValue)
        {
            int value = -1;
            try
            {
                using RegistryKey subKey = Registry.LocalMachine.OpenSubKey(RegPath, false);
                if (subKey != null)
                {
                    object regValue = subKey.GetValue(RegValue);
                    if (regValue != null) value = Convert.ToInt32(regValue);
                    subKey.Close();
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Same as RegistryCheckLM, but reads under HKEY_CURRENT_USER.
        /// </summary>
        internal static int RegistryCheckCU(string RegPath, string RegValue)
        {
            int value = -1;
            try
            {
                using RegistryKey subKey = Registry.CurrentUser.OpenSubKey(RegPath, false);
                if (subKey != null)
                {
                    object regValue = subKey.GetValue(RegValue);
                    if (regValue != null) value = Convert.ToInt32(regValue);
                    subKey.Close();
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Returns the value's ToString() text from HKEY_LOCAL_MACHINE, or null when the key, the
        /// value or the read is missing.
        /// </summary>
        internal static string RegistryGetStringLM(string RegPath, string RegValue)
        {
            string value = null;
            try
            {
                RegistryKey subKey = Registry.LocalMachine.OpenSubKey(RegPath, false);
                if (subKey != null)
                {
                    object regValue = subKey.GetValue(RegValue);
                    if (regValue != null) value = regValue.ToString();
                    subKey.Close();
                }
            }
            catch { }
            return value;
        }

        /// <summary>
        /// Sends the request struct, then str as UTF-16 bytes with no length prefix or terminator.
        /// It reads the reply into a buffer of the same size back into infodata. If a step throws,
        /// infodata keeps whatever it held before that step. Timeout is in milliseconds.
        /// </summary>
        internal static void SendNamedPipeCommand(ref NAMEDPIPE_COMMAND infodata, string namedPipeName, string str = null, List<DEVICEINFO> devInfoList = null, int timout = 10000)
        {
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", namedPipeName, PipeDirection.InOut);
            byte[] serilizedInfo = NativeMethods.StructToBytes(infodata);
            try
            {
                // Connect and both writes share one try. A failed connect skips the writes, and
                // the read below then fails too.
                pipe.Connect(timout);
                pipe.Write(serilizedInfo, 0, serilizedInfo.Length);
                if (str != null)
                {
                    byte[] strBytes = Encoding.Unicode.GetBytes(str);
                    pipe.Write(strBytes, 0, strBytes.Length);
                }
            }
            catch { }

            try
            {
                pipe.Read(serilizedInfo, 0, serilizedInfo.Length);
                infodata = NativeMethods.BytesToStruct<NAMEDPIPE_COMMAND>(serilizedInfo);
            }
            catch { }

            // Records follow only on a success reply. Data is then the record count: with Data =
            // 3, three DEVICEINFO-sized blocks are read in order.
            if (devInfoList != null && infodata.Command == (int)NAMEDPIPE_REPLY.NAMEDPIPE_RE_SUCCESS && infodata.Data > 0)
            {
                DEVICEINFO info = new DEVICEINFO();
                byte[] recordBytes = NativeMethods.StructToBytes(info);
                try
                {
                    for (int i = 0; i < infodata.Data; i++)
                    {
                        // Each record is read into the same buffer. Records added before an
                        // exception stay in devInfoList.
                        pipe.Read(recordBytes, 0, recordBytes.Length);
                        info = NativeMethods.BytesToStruct<DEVICEINFO>(recordBytes);
                        devInfoList.Add(info);
                    }
                }
                catch { }
            }
            pipe.Close();
        }

        /// <summary>
        /// Sends only the command struct. The reply is parsed as a HOSTEDNETWORKINFO, so the read
        /// buffer is sized from the struct passed in, not from the request.
        /// </summary>
        internal static void SendNamedPipeCommand(ref NAMEDPIPE_COMMAND infodata, string namedPipeName, ref HOSTEDNETWORKINFO hostednetworkinfo, int timout = 10000)
        {
            NamedPipeClientStream pipe = new NamedPipeClientStream(".", namedPipeName, PipeDirection.InOut);
            byte[] serilizedInfo = NativeMethods.StructToBytes(infodata);
            try
            {
                pipe.Connect(timout);
                pipe.Write(serilizedInfo, 0, serilizedInfo.Length);
            }
            catch { }

            byte[] replyBytes = NativeMethods.StructToBytes(hostednetworkinfo);
            try
            {
                pipe.Read(replyBytes, 0, replyBytes.Length);
                hostednetworkinfo = NativeMethods.BytesToStruct<HOSTEDNETWORKINFO>(replyBytes);
            }
            catch { }
            pipe.Close();
        }
        /// <summary>
        /// Writes a number under HKEY_CURRENT_USER as a DWORD, creating the key when missing.
        /// Errors are swallowed like the readers'.
        /// </summary>
        internal static void RegistryOptCU(string RegPath, string RegValue, RegType type, object data)
        {
            try
            {
                // CreateSubKey runs for every type, so the key is created even when no value is
                // written.
                using (RegistryKey subKey = Registry.CurrentUser.CreateSubKey(RegPath))
                {
                    // Only RegType.SetValue writes. Any other type leaves the values untouched.
                    if (type == RegType.SetValue)
                        subKey.SetValue(RegValue, Convert.ToInt32(data), RegistryValueKind.DWord);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the adapter list of a CMD_GET_DEVICEINFO reply: the first size bytes of data
        /// hold it as UTF-8 JSON. Empty or bad JSON gives an empty list.
        /// </summary>
        internal static List<DEVICEINFO> ConvertJsonToDeviceInfo(byte[] data, int size)
        {
            try
            {
                // If size is larger than data, GetString throws and the caller gets an empty list.
                string json = Encoding.UTF8.GetString(data, 0, size);
                // IncludeFields lets System.Text.Json fill public fields, which it skips by
                // default. A JSON null gives a null list, handled below.
                List<DEVICEINFO> list = JsonSerializer.Deserialize<List<DEVICEINFO>>(json, new JsonSerializerOptions { IncludeFields = true });
                if (list != null)
                    return list;
            }
            catch { }
            return new List<DEVICEINFO>();
        }

        /// <summary>
        /// Fills the current display mode's size. Returns 1 when the screen is scaled above
        /// 96 DPI, 0 when it is not, and -1 when the mode can't be read.
        /// </summary>
        internal static int GetCurrentDPIState(ref int? width, ref int? height)
        {
            DEVMODE devMode = new DEVMODE();
            // -1 asks Win32 for the current mode, not a stored one.
            if (!NativeMethods.EnumDisplaySettings(null, -1, ref devMode))
                return -1;
            // Width and height are set only after a successful read. On -1 the caller's values
            // stay as they were.
            width = devMode.dmPelsWidth;
            height = devMode.dmPelsHeight;
            // 96 DPI is the unscaled Windows baseline, so 120 returns 1 and 96 returns 0.
            return NativeMethods.GetDpiX > 96 ? 1 : 0;
        }

        /// <summary>
        /// Ends every running QAHandler process. One that can't be ended is left running.
        /// </summary>
        internal static void KillQAHandlerProcess()
        {
            // Matched by process name without the .exe extension. Kill throws for a process that
            // already exited or can't be opened; that process is skipped.
            foreach (Process process in Process.GetProcessesByName("QAHandler"))
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }
        #endregion
    }
}
