using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DTU_Center;
using M2M_RTU_NET;
using RTU_EKit_MB_Restful_Service;
using Xunit;
using static RTU.Tests.EventTable;

namespace RTU.Tests
{
    /// <summary>The Modbus/RESTful service over the event table the center fills.</summary>
    public class ServiceTests
    {
        private static readonly Module Local = M(255, "Local IO", 8, 1);
        private static readonly Module Remote = M(33, "MB_33", 4);
        private readonly RestFulDeviceInfoQueryServices service = new RestFulDeviceInfoQueryServices("secret");
        private readonly byte[] mb33 = Encoding.Default.GetBytes("MB_33");

        public ServiceTests()
        {
            Stations(2);
            Station(0, 2, true, Local, Remote);
            Station(1, 7, false, Local);
            Values(2, Local, 5, 3, new ushort[] { 2048 }, new ushort[] { 1 }, new uint[] { 7 });
            Values(2, Remote, 1, 3, new ushort[] { 10, 11 }, new ushort[] { 20 }, new uint[] { 70000 });
            byte[] gps = new byte[512];
            Encoding.Default.GetBytes("$GPRMC,1").CopyTo(gps, 0);
            vc2net._SET_Modbus_GPS(2, Name("Local IO"), 255, 1, gps);
            vc2net.SET_DateTime(2, 2026, 12, 13, 10, 20, 30);
        }

        private static string Info(RestFulGInfo i)
        {
            return string.Join("|", i.Status, i.DI, i.DO, i.AI, i.AO, i.Counter, i.GPS, i.ModbusName, i.DateTime);
        }

        private RestFulSInfo Set(string type, int offset, string value, int sid = 2, int mid = 33, string key = "secret")
        {
            return new RestFulSInfo { SID = sid, MID = mid, Type = type, Offset = offset, Value = value, WebKey = key };
        }

        [Fact]
        public void GetInfo_ReturnsTheModulesValues_InvalidOrOfflineOtherwise()
        {
            Assert.Equal("online|1,0,0,0|1,1,0,0|10,11,0,0|20,0,0,0|70000,0,0,0|null|MB_33|2026/12/13 10:20:30", Info(service.GetInfo("2,33")));
            Assert.Equal("$GPRMC,1", service.GetInfo("2,255").GPS);
            Assert.Equal("offline|null|null|null|null|null|null|null|null", Info(service.GetInfo("7,255")));
            foreach (string bad in new[] { "2", "2,33,1", "2,", "x,33", "9,255" })
                Assert.Equal("invalid|null|null|null|null|null|null|null|null", Info(service.GetInfo(bad)));
        }

        [Fact]
        public void GetNum_ListsEveryStation_GetKey_TheCodesReply()
        {
            RestFulGDevNum n = service.GetNum();
            Assert.Equal("2", n.DeviceNum);
            Assert.Equal(new[] { 2, 7 }, n.StationID);
            Assert.Equal(new[] { 2, 1 }, n.ModbusNum);
            Assert.Equal(new[] { "ST2", "ST7" }, n.ModuleName);
            Assert.Equal(new[] { 3, 3 }, n.ModuleNameLength);
            Assert.Equal(new[] { "255,33", "255" }, n.SlaveID);
            Assert.Equal(new[] { "Local IO,MB_33", "Local IO" }, n.ModbusName);
            Assert.Equal(new[] { "online", "offline" }, n.Status);
            Assert.Equal(new string('\0', 40), service.GetKey().RestfulKey);
        }

        [Fact]
        public void SetInfo_WritesTheOutputs()
        {
            ulong dout = 0; byte f = 0, t = 0; ushort ao = 0;
            Assert.Equal("ok", service.SetInfo(Set("DO", 1, "0,1,1")).Status);
            M2M_RTU.GET_Modbus_DO(2, mb33, 33, ref dout);
            Assert.Equal(0b1101ul, dout);
            Assert.Equal("ok", service.SetInfo(Set("DOCH", 3, "0")).Status);
            M2M_RTU.GET_Modbus_DO(2, mb33, 33, ref dout);
            Assert.Equal(0b0101ul, dout);
            Assert.Equal("ok", service.SetInfo(Set("AOCH", 2, "1234")).Status);
            M2M_RTU.GET_Modbus_AO_Channel(2, mb33, 33, 2, ref f, ref t, ref ao);
            Assert.Equal(1234, ao);
            Assert.Equal("1,0,1,0", service.GetInfo("2,33").DO);
        }

        [Fact]
        public void SetInfo_FailsOnEveryCheck()
        {
            foreach (RestFulSInfo bad in new[]
            {
                Set("DOCH", 0, "1", key: "wrong"), Set("DOCH", 0, "1", sid: 0), Set("DOCH", 0, "1", sid: 1025),
                Set("DOCH", 0, "1", mid: 0), Set("DOCH", 0, "1", mid: 256), Set("DOCH", -1, "1"), Set("DOCH", 4, "1"),
                Set("DO", 2, "1,1,1"), Set("AOCH", 4, "1"), Set("AI", 0, "1"), Set("DO", 0, "1,x"), Set("AOCH", 0, "-1"),
                Set("DOCH", 0, "1", sid: 7, mid: 255), Set("DOCH", 0, "1", mid: 34)
            })
                Assert.Equal("failed", service.SetInfo(bad).Status);
            vc2net._SET_Modbus_DO(2, Name("MB_33"), 33, 0, BitConverter.GetBytes(3u));
            Assert.Equal("failed", service.SetInfo(Set("DO", 0, "1")).Status);
            vc2net._SET_Modbus_DI(2, Name("MB_33"), 33, 1, BitConverter.GetBytes(1u));
            ulong dout = 0;
            M2M_RTU.GET_Modbus_DO(2, mb33, 33, ref dout);
            Assert.Equal(3ul, dout);
        }

        private static string Ini(string dir, int webPort, int modbusPort, string key)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "rtu_ekit_configure.ini"), "[SYSTEM]\nHOST_IP=127.0.0.1\n[WebService]\nPort=" + webPort +
                "\nKey=" + key + "\n[MODBUS]\nStation_ID=3\nPort=" + modbusPort + "\n");
            return "mono \"" + Path.Combine(TestEnv.BinDir, "RTU_EKit_MB_Restful_Service.exe") + "\"";
        }

        private static byte[] Modbus(Socket s, params byte[] pdu)
        {
            byte[] request = new byte[] { 0, 1, 0, 0, 0, (byte)(pdu.Length + 1), 3 }.Concat(pdu).ToArray();
            s.Send(request);
            byte[] reply = new byte[300];
            int n = s.Receive(reply);
            return reply.Skip(7).Take(n - 7).ToArray();
        }

        [Fact]
        public void Program_ServesHttpAndModbus_UntilX()
        {
            string dir = Path.Combine(TestEnv.Root, "service");
            int web = Center.FreePort(), mb = Center.FreePort();
            string key = EnDecrypt.Encrypt("secret", "ENCRYPTION_KEY_PLACEHOLDER");
            using (Proc p = new Proc(dir, Ini(dir, web, mb, key)))
            {
                Assert.True(p.WaitForOutput("Press the 'x' key to quit."), p.Output);
                Assert.Contains("RTU Station Number = 2", p.Output);
                Assert.Contains("Modbus Station ID = 3", p.Output);
                Assert.Contains("Modbus Port Number = " + mb, p.Output);
                Assert.Contains("DecryptKey = ******", p.Output);
                Assert.Contains("==== RTU_EKit_MB_Restful_Service start ====", File.ReadAllText(Path.Combine(dir, "logger\\MB_Restful_Service\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt")));

                WebClient http = new WebClient();
                string url = "http://127.0.0.1:" + web + "/DeviceInfoQuery/";
                Assert.Contains("\"Status\":\"online\",\"DI\":\"1,0,1,0,0,0,0,0\"", http.DownloadString(url + "2,255"));
                Assert.Contains("\"DeviceNum\":\"2\"", http.DownloadString(url + "DeviceNum"));
                Assert.Contains("\"RestfulKey\":", http.DownloadString(url + "RestfulKey"));
                http.Headers[HttpRequestHeader.ContentType] = "application/json";
                Assert.Contains("\"ok\"", http.UploadString(url + "SetInfo", "{\"SID\":2,\"MID\":33,\"Type\":\"DOCH\",\"Offset\":2,\"Value\":\"1\",\"WebKey\":\"secret\"}"));
                Assert.Contains("\"DO\":\"1,1,1,0\"", http.DownloadString(url + "2,33"));

                using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    s.Connect(IPAddress.Loopback, mb);
                    // discrete inputs: station 2 online (bit 1), its module MB_33 (bit 110), Local IO's DI from 1000 + 1 * 704
                    Assert.Equal(new byte[] { 2, 1, 2 }, Modbus(s, 2, 0, 0, 0, 8));
                    Assert.Equal(new byte[] { 2, 1, 1 }, Modbus(s, 2, 0, 110, 0, 1));
                    Assert.Equal(new byte[] { 2, 1, 5 }, Modbus(s, 2, 0x06, 0xA8, 0, 8));
                    // input registers: AI from 1704, counters from 1704 + 0x20, high word first
                    Assert.Equal(new byte[] { 4, 2, 0x08, 0x00 }, Modbus(s, 4, 0x06, 0xA8, 0, 1));
                    Assert.Equal(new byte[] { 4, 4, 0, 0, 0, 7 }, Modbus(s, 4, 0x06, 0xC8, 0, 2));
                    // coils: DO, refreshed on read; writing one writes the station's output
                    System.Threading.Thread.Sleep(150);
                    Assert.Equal(new byte[] { 1, 1, 3 }, Modbus(s, 1, 0x06, 0xA8, 0, 8));
                    Modbus(s, 5, 0x06, 0xA9, 0, 0);
                    byte b = 9;
                    M2M_RTU.GET_Modbus_DO_Channel(2, Encoding.Default.GetBytes("Local IO"), 255, 1, ref b);
                    Assert.Equal(0, b);
                    // holding registers: AO; writing one writes the station's output
                    Modbus(s, 6, 0x06, 0xA8, 0x01, 0x02);
                    ushort ao = 0; byte f = 0, t = 0;
                    M2M_RTU.GET_Modbus_AO_Channel(2, Encoding.Default.GetBytes("Local IO"), 255, 0, ref f, ref t, ref ao);
                    Assert.Equal(0x0102, ao);
                    // holding register 0 selects the page of 90 stations
                    Modbus(s, 6, 0, 0, 0, 1);
                    Assert.Equal(new byte[] { 3, 2, 0, 1 }, Modbus(s, 3, 0, 0, 0, 1));
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal(new byte[] { 2, 1, 0 }, Modbus(s, 2, 0, 0, 0, 8));
                }

                p.Type("q");
                Assert.True(p.WaitForOutput("unknow command : 'Q'"), p.Output);
                p.Type("x");
                Assert.True(p.WaitForExit(), p.Output);
                Assert.Contains("==== RTU_EKit_MB_Restful_Service stop ====", p.Output);
                Assert.Contains("==== Web Service stop ====", p.Output);
            }
        }

        [Fact]
        public void Program_WithoutCenter_SaysSoAndWaitsForAKey()
        {
            string dir = Path.Combine(TestEnv.Root, "service_nocenter");
            Action restore = WithoutCenter();
            try
            {
                using (Proc p = new Proc(dir, Ini(dir, Center.FreePort(), Center.FreePort(), "")))
                {
                    Assert.True(p.WaitForOutput("Press any key to quit."), p.Output);
                    Assert.Contains("GET_Total_Station_NUM Failed !! Error code = 3", p.Output);
                    Assert.Contains("Please make sure that the RTU Center has been started.", p.Output);
                    p.Type("k");
                    Assert.True(p.WaitForExit(), p.Output);
                }
            }
            finally
            {
                restore();
            }
        }
    }
}
