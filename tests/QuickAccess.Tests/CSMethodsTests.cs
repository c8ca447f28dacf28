/*
 * Checks CSMethods' named-pipe round trips against a PipeServer running in the test process, and
 * checks its JSON parsing of device records. Each test that needs a server starts its own
 * PipeServer on a fresh pipe name, so no test sees settings that another test sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Library;
using QAService;
using Xunit;

namespace QuickAccess.Tests
{
    public class CSMethodsTests
    {
        static string StartServer()
        {
            // The "N" format gives 32 hex digits without dashes, so each call yields a unique pipe
            // name.
            string name = "QATest_" + Guid.NewGuid().ToString("N");
            // Start returns at once; the listener loops keep running on the thread pool for the
            // rest of the test run.
            new PipeServer(name).Start();
            return name;
        }

        [Fact]
        public void RadioSetThenGet_ReadsBackTheStateSent()
        {
            string pipe = StartServer();
            NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WIFI_SET);
            // For a SET, State 1 means on; the server stores this request as the WiFi setting.
            infodata.State = 1;
            CSMethods.SendNamedPipeCommand(ref infodata, pipe);
            Assert.NotEqual(0, infodata.Command);

            infodata = new NAMEDPIPE_COMMAND();
            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_WIFI_GET);
            // The GET reply is derived from the stored SET: Command 1 marks the radio present, and
            // State 1 in the SET is read back as State 0, meaning on.
            CSMethods.SendNamedPipeCommand(ref infodata, pipe, null, null, 10000);
            Assert.Equal(1, infodata.Command);
            Assert.Equal(0, infodata.State);
        }

        [Fact]
        public void HostedNetworkOverload_ReadsTheInfoAndLeavesTheCommand()
        {
            string pipe = StartServer();
            NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_HOSTEDNETWORK_INFO_GET);
            HOSTEDNETWORKINFO info = new HOSTEDNETWORKINFO { netSSID = "before", netPWD = "before" };
            // This overload takes the reply as a HOSTEDNETWORKINFO. The server's info starts with
            // empty strings, so "before" is overwritten, while infodata gets no reply and keeps
            // its Command.
            CSMethods.SendNamedPipeCommand(ref infodata, pipe, ref info, 10000);
            Assert.Equal("", info.netSSID);
            Assert.Equal("", info.netPWD);
            Assert.Equal(Convert.ToInt32(SERVICE_COMMAND.CMD_HOSTEDNETWORK_INFO_GET), infodata.Command);
        }

        [Fact]
        public void DeviceInfoReply_CarriesThisMachinesAdaptersAsJson()
        {
            string pipe = StartServer();
            NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_GET_DEVICEINFO);
            CSMethods.SendNamedPipeCommand(ref infodata, pipe, null, null, 10000);
            // Only the first DataSize bytes of the fixed buffer hold JSON; the rest is zero
            // padding.
            List<DEVICEINFO> list = CSMethods.ConvertJsonToDeviceInfo(infodata.DeviceInfoData, infodata.DataSize);
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            Assert.Equal(interfaces.Count(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback), list.Count);
            // Index is the position in GetAllNetworkInterfaces including loopback, so it indexes
            // back into that array even though loopback is left out of the list.
            Assert.All(list, info => Assert.Equal(interfaces[info.Index].Name, info.devName));
        }

        [Fact]
        public void NoServer_RequestComesBackAsSent()
        {
            NAMEDPIPE_COMMAND infodata = new NAMEDPIPE_COMMAND();
            infodata.Command = Convert.ToInt32(SERVICE_COMMAND.CMD_BT_GET);
            infodata.State = 5;
            infodata.Data = 7;
            // No server listens on this name. After the 200 timeout, every field comes back as it
            // was sent.
            CSMethods.SendNamedPipeCommand(ref infodata, "QATest_none_" + Guid.NewGuid().ToString("N"), null, null, 200);
            Assert.Equal(Convert.ToInt32(SERVICE_COMMAND.CMD_BT_GET), infodata.Command);
            Assert.Equal(5, infodata.State);
            Assert.Equal(7, infodata.Data);
        }

        [Fact]
        public void ConvertJsonToDeviceInfo_ReadsGoodJsonAndEmptiesBadJson()
        {
            Guid guid = Guid.NewGuid();
            byte[] data = new byte[NAMEDPIPE_COMMAND.DeviceInfoDataLength];
            // Writes the JSON into the fixed-size buffer and returns the byte count; the bytes
            // after it stay zero, and size tells the parser where the JSON ends.
            int size = Encoding.UTF8.GetBytes("[{\"MediaType\":3,\"devGuid\":\"" + guid + "\",\"devName\":\"Ethernet\",\"Index\":2,\"IsInternetAvailable\":true,\"IsShareEnalbe\":false}]", data);
            List<DEVICEINFO> list = CSMethods.ConvertJsonToDeviceInfo(data, size);
            Assert.Single(list);
            Assert.Equal(3u, list[0].MediaType);
            Assert.Equal(guid, list[0].devGuid);
            Assert.Equal("Ethernet", list[0].devName);
            Assert.Equal(2, list[0].Index);
            Assert.True(list[0].IsInternetAvailable);

            // Truncated JSON and a size of 0 each give an empty list rather than an exception.
            Assert.Empty(CSMethods.ConvertJsonToDeviceInfo(Encoding.UTF8.GetBytes("[{\"MediaType\":"), 13));
            Assert.Empty(CSMethods.ConvertJsonToDeviceInfo(data, 0));
        }
    }
}
