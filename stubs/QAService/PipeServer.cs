// Stand-in for the OEM service that drives the laptop's hardware. It is not that service: it
// serves the same named-pipe protocol, keeps each setting it is sent and answers each GET from
// it, and reads the network adapters of this machine. Nothing reaches the hardware.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Library;

namespace QAService
{
    /// <summary>
    /// A request is one NAMEDPIPE_COMMAND; the reply is one NAMEDPIPE_COMMAND, or one
    /// HOSTEDNETWORKINFO for CMD_HOSTEDNETWORK_INFO_GET. Every pipe name shares one state.
    /// </summary>
    public class PipeServer
    {
        readonly string[] pipeNames;
        readonly object stateLock = new object();
        // The last State and Data sent with each command.
        readonly Dictionary<SERVICE_COMMAND, NAMEDPIPE_COMMAND> settings = new Dictionary<SERVICE_COMMAND, NAMEDPIPE_COMMAND>();
        // WMI function (low 9 bits of Data) to its state.
        readonly Dictionary<int, int> wmiFunctions = new Dictionary<int, int>();
        HOSTEDNETWORKINFO hostedNetwork = new HOSTEDNETWORKINFO { netSSID = "", netPWD = "" };

        public PipeServer(params string[] pipeNames)
        {
            this.pipeNames = pipeNames;
        }

        public void Start()
        {
            foreach (string name in pipeNames)
                Task.Run(() => Listen(name));
        }

        async Task Listen(string name)
        {
            while (true)
            {
                // Buffers larger than one reply, so a reply reaches the client in one read.
                NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 16384, 16384);
                await pipe.WaitForConnectionAsync();
                _ = Task.Run(() => Serve(pipe));
            }
        }

        void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    byte[] request = new byte[Marshal.SizeOf(typeof(NAMEDPIPE_COMMAND))];
                    pipe.ReadExactly(request, 0, request.Length);
                    byte[] reply = Answer(NativeMethods.BytesToStruct<NAMEDPIPE_COMMAND>(request));
                    pipe.Write(reply, 0, reply.Length);
                    pipe.Flush();
                    // The client closes its end once it has read the reply; anything it sent
                    // after the request is read and dropped.
                    while (pipe.Read(request, 0, request.Length) > 0) { }
                }
                catch (Exception) { }
            }
        }

        byte[] Answer(NAMEDPIPE_COMMAND request)
        {
            SERVICE_COMMAND command = (SERVICE_COMMAND)request.Command;
            NAMEDPIPE_COMMAND reply = new NAMEDPIPE_COMMAND();
            lock (stateLock)
            {
                switch (command)
                {
                    case SERVICE_COMMAND.CMD_WIFI_GET:
                    case SERVICE_COMMAND.CMD_BT_GET:
                    case SERVICE_COMMAND.CMD_3G_GET:
                    case SERVICE_COMMAND.CMD_GPS_GET:
                    case SERVICE_COMMAND.CMD_NFC_GET:
                        // Every radio is present (Command 1); State 0 means on. Each SET follows
                        // its GET.
                        reply.Command = 1;
                        reply.State = Setting(command + 1).State == 1 ? 0 : 1;
                        break;
                    case SERVICE_COMMAND.CMD_WIFI_SET:
                    case SERVICE_COMMAND.CMD_BT_SET:
                    case SERVICE_COMMAND.CMD_3G_SET:
                    case SERVICE_COMMAND.CMD_GPS_SET:
                    case SERVICE_COMMAND.CMD_NFC_SET:
                        // A SET's State 1 means on.
                        settings[command] = request;
                        reply.Command = 1;
                        reply.State = request.State == 1 ? 0 : 1;
                        break;
                    case SERVICE_COMMAND.CMD_USBCHARGE_GET:
                        reply.State = Setting(SERVICE_COMMAND.CMD_USBCHARGE_SET).State == 1 ? 0xF : 0;
                        reply.Data = Setting(SERVICE_COMMAND.CMD_USBCHARGE_SET).Data;
                        break;
                    case SERVICE_COMMAND.CMD_NETWORKSHARING_GET:
                        reply.State = Setting(SERVICE_COMMAND.CMD_NETWORKSHARING_SET).State;
                        reply.Data = Setting(SERVICE_COMMAND.CMD_NETWORKSHARING_SET).Data;
                        break;
                    case SERVICE_COMMAND.CMD_WMI_GETFUNCTION:
                    case SERVICE_COMMAND.CMD_WMI_SETFUNCTION:
                        // Low 9 bits: the function; bit 16 of a SET: its new state. The reply's low
                        // byte 0 is success and its second byte the function's state.
                        int function = request.Data & 0x1FF;
                        if (command == SERVICE_COMMAND.CMD_WMI_SETFUNCTION)
                            wmiFunctions[function] = (request.Data >> 16) & 1;
                        int state;
                        wmiFunctions.TryGetValue(function, out state);
                        reply.Data = state << 8;
                        break;
                    case SERVICE_COMMAND.CMD_GET_DEVICEINFO:
                        reply.DeviceInfoData = new byte[NAMEDPIPE_COMMAND.DeviceInfoDataLength];
                        byte[] json = DeviceInfoJson(reply.DeviceInfoData.Length);
                        json.CopyTo(reply.DeviceInfoData, 0);
                        reply.DataSize = json.Length;
                        break;
                    case SERVICE_COMMAND.CMD_GETPERIPHERAL:
                        // Command 0 and Data N would be followed by N DEVICEINFO records; no
                        // peripheral is attached here.
                        reply.Data = 0;
                        break;
                    case SERVICE_COMMAND.CMD_HOSTEDNETWORK_INFO_GET:
                        return NativeMethods.StructToBytes(hostedNetwork);
                    default:
                        // Any other command is a setting: kept, and answered with success.
                        settings[command] = request;
                        reply.State = request.State;
                        reply.Data = request.Data;
                        break;
                }
            }
            return NativeMethods.StructToBytes(reply);
        }

        NAMEDPIPE_COMMAND Setting(SERVICE_COMMAND command)
        {
            NAMEDPIPE_COMMAND setting;
            settings.TryGetValue(command, out setting);
            return setting;
        }

        /// <summary>
        /// This machine's network interfaces, loopback left out, as DEVICEINFO JSON of at most
        /// limit bytes (the last interfaces are dropped until it fits). An interface with a
        /// gateway has internet; the one shared is the one sharing was last switched on with.
        /// </summary>
        byte[] DeviceInfoJson(int limit)
        {
            NAMEDPIPE_COMMAND sharing = Setting(SERVICE_COMMAND.CMD_NETWORKSHARING_SET);
            List<DEVICEINFO> list = new List<DEVICEINFO>();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < interfaces.Length; i++)
            {
                NetworkInterface ni = interfaces[i];
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                Guid guid;
                Guid.TryParse(ni.Id, out guid);
                list.Add(new DEVICEINFO
                {
                    MediaType = (uint)(ni.NetworkInterfaceType == NetworkInterfaceType.Ppp ? NETCON_MEDIATYPE.NCM_PPPOE : ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel ? NETCON_MEDIATYPE.NCM_TUNNEL : NETCON_MEDIATYPE.NCM_LAN),
                    devGuid = guid,
                    devName = ni.Name,
                    Index = i,
                    IsInternetAvailable = ni.OperationalStatus == OperationalStatus.Up && ni.GetIPProperties().GatewayAddresses.Count > 0,
                    IsShareEnalbe = sharing.State == 1 && sharing.Data == i
                });
            }
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(list, options);
            while (json.Length > limit)
            {
                list.RemoveAt(list.Count - 1);
                json = JsonSerializer.SerializeToUtf8Bytes(list, options);
            }
            return json;
        }
    }
}
