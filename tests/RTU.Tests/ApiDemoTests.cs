using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using M2M_RTU_NET;
using Microsoft.Win32;
using RTU_CS_demo;
using Xunit;
using static RTU.Tests.EventTable;

namespace RTU.Tests
{
    /// <summary>The RTU API demo through Form1's handlers, over the RTU API library.</summary>
    public class ApiDemoTests : IDisposable
    {
        private readonly Form1 form = new Form1();
        private static readonly Module Local = M(255, "Local IO", 8, 1);
        private static readonly Module Remote = M(33, "MB_33", 8);

        public ApiDemoTests()
        {
            Stations(2);
            Station(0, 2, true, Local, Remote);
            Station(1, 7, false, Local);
            Values(2, Local, 5, 3, new ushort[] { 2048 }, new ushort[] { 1 }, new uint[] { 7 });
            Values(2, Remote, 1, 3, new ushort[] { 10 }, new ushort[] { 20 }, new uint[] { 30 });
            vc2net_SetGps(2, "$GPRMC,123519,A");
            DTU_Center.vc2net.SET_DateTime(2, 2026, 12, 13, 10, 20, 30);
        }

        private static void vc2net_SetGps(uint id, string gps)
        {
            byte[] data = new byte[512];
            Encoding.Default.GetBytes(gps).CopyTo(data, 0);
            DTU_Center.vc2net._SET_Modbus_GPS(id, Name("Local IO"), 255, 1, data);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private string Text(string box)
        {
            return TestEnv.Field<TextBox>(form, box).Text;
        }

        [Fact]
        public void GetInformation_ListsEveryStationWithItsModules()
        {
            TestEnv.Call(form, "btn_start_Click");
            Assert.Equal("Initial Success", Text("txtStatus"));
            Assert.Equal("2", Text("txtStationN"));
            Assert.Equal("V351 2026/12/13", Text("txtVersion"));
            string info = Text("txtInformation");
            Assert.Contains("Station ID = 2\n  device type = 1\n  Module Name = ST2\n  Modbus Number = 2\n", info);
            Assert.Contains("\tName = Local IO\n\tsID = 255\n\tDI x8\n\tDO x8\n\tAI x8\n\tAO x8\n\tCount x8\n\tenGPS = 1\n", info);
            Assert.Contains("\tName = MB_33\n\tsID = 33\n", info);
            Assert.Contains("!!!! cannot get Staintion Information !!!!, Error: 1\n  device type = 1\n  Module Name = ST7", info);

            TestEnv.Call(form, "Button1_Click");
            Assert.Equal("", Text("txtInformation"));
        }

        [Fact]
        public void GetInformation_WithoutCenter_ShowsInitialFails()
        {
            Action restore = WithoutCenter();
            try
            {
                TestEnv.Call(form, "btn_start_Click");
            }
            finally
            {
                restore();
            }
            Assert.Equal("Initial Fails, Error: 3", Text("txtStatus"));
        }

        private static int CenterPid()
        {
            using (FileStream fs = new FileStream(TestEnv.TablePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new BinaryReader(fs).ReadInt32();
        }

        [Fact]
        public void RunRTU_StartsOneCenter_WDTRises_CloseRTU_ClosesIt()
        {
            string list = Path.Combine(TestEnv.Root, "demo_devices.ini");
            File.WriteAllText(list, "[ST4]\nMODULE=RTU\nMODULEID=M4\nSTATIONID=4\nDESCRIBE=started by the demo\n");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\LANNOTRA\\RTU_Center"))
            {
                key.SetValue("FilePath", list);
                key.Flush();
            }
            WithoutCenter();
            try
            {
                DateTime start = DateTime.Now;
                TestEnv.Call(form, "btnRunRTU_Click");
                int center = 0;
                Assert.True(SpinWait.SpinUntil(() => (center = CenterPid()) != 0, 30000));
                TestEnv.Call(form, "btnRunRTU_Click");
                Thread.Sleep(DateTime.Now - start);
                Assert.Equal(center, CenterPid());
                TestEnv.Call(form, "btn_start_Click");
                Assert.Equal("1", Text("txtStationN"));
                Assert.Contains("Module Name = ST4\n", Text("txtInformation"));

                TestEnv.Call(form, "btnWDT_Click");
                Thread.Sleep(2000);
                TestEnv.Call(form, "btnWDT_Click");
                TestEnv.Call(form, "btnCloseRTU_Click");
                TestEnv.Call(form, "btn_start_Click");
                Assert.Equal("Initial Fails, Error: 3", Text("txtStatus"));
                TestEnv.Call(form, "btnWDT_Click");
                int[] wdt = Regex.Matches(Text("txtInformation"), @"Soft WDT Value = (\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
                Assert.True(wdt[1] > wdt[0], string.Join(",", wdt));
                Assert.Equal(0, wdt[2]);
            }
            finally
            {
                M2M_RTU.RTU_CloseAP();
            }
        }

        [Fact]
        public void LocalIO_ReadData_ShowsTheStationsValues()
        {
            TestEnv.Call(form, "btnRead_Click");
            Assert.Equal("----------\n---2026/12/13 10:20:30\nStation ID:2, mbSlave ID:255, Modbus Name=Local IO\n" +
                "DI ch0 =1\nDIs =101\nDO ch0 =1\nDOs =11\nCounter ch0 =7\nAI ch0 Hex :2048\n  Hex --> mA :10.002 mA\nAO ch0 :1\n" +
                "GPS :\n$GPRMC,123519,A\n----------\n", Text("txtIOData"));
        }

        [Fact]
        public void Reads_ShowAMaskWithItsHighestChannelSet()
        {
            Module local = M(255, "Local IO", 32, 1), remote = M(33, "MB_33", 32);
            Station(0, 2, true, local, remote);
            Values(2, local, 0x80000005, 0x80000003, new ushort[] { 1 }, new ushort[] { 2 }, new uint[] { 3 });
            Values(2, remote, 0x80000001, 0x80000000, new ushort[] { 4 }, new ushort[] { 5 }, new uint[] { 6 });
            TestEnv.Call(form, "btnRead_Click");
            TestEnv.Call(form, "btnReadRemote_Click");
            Assert.Contains("DIs =10000000000000000000000000000101\n", Text("txtIOData"));
            Assert.Contains("DOs =10000000000000000000000000000011\nCounter ch0 =3\n", Text("txtIOData"));
            Assert.Contains("AO ch0 :2\nGPS :", Text("txtIOData"));
            Assert.Contains("DIs =10000000000000000000000000000001\n", Text("txtRemoteIOData"));
            Assert.Contains("DOs =10000000000000000000000000000000\nCounter ch0 =6\n", Text("txtRemoteIOData"));
            Assert.EndsWith("AO ch0 :5\n----------\n", Text("txtRemoteIOData"));
        }

        [Fact]
        public void LocalIO_Writes_AreSeenByTheNextRead()
        {
            var dialogs = TestEnv.AnswerDialogs(() =>
            {
                TestEnv.Call(form, "btnWriteDo_Click");
                TestEnv.Call(form, "btnWriteAO_Click");
            });
            Assert.StartsWith(": success to write DO as 0", dialogs[0]);
            Assert.StartsWith(": success to write AO_0 as 0", dialogs[1]);
            TestEnv.Call(form, "btnRead_Click");
            Assert.Contains("DO ch0 =0\nDOs =10\n", Text("txtIOData"));
            Assert.Contains("AO ch0 :0\n", Text("txtIOData"));
        }

        [Fact]
        public void RemoteIO_ReadAndWrites()
        {
            TestEnv.Call(form, "btnReadRemote_Click");
            Assert.Contains("Station ID:2, mbSlave ID:33, Modbus Name=MB_33\nDI ch0 =1\nDIs =1\nDO ch0 =1\nDOs =11\nCounter ch0 =30\nAI ch0 Hex :10\n", Text("txtRemoteIOData"));
            var dialogs = TestEnv.AnswerDialogs(() =>
            {
                TestEnv.Call(form, "btnWriteDoRemote_Click");
                TestEnv.Call(form, "btnWriteDosRemote_Click");
                TestEnv.Call(form, "btnWriteAoRemote_Click");
                TestEnv.Call(form, "btnWriteCounterRemote_Click");
            });
            Assert.Equal(4, dialogs.Count);
            Assert.StartsWith(": success to write DO as 3", dialogs[1]);
            TestEnv.Field<TextBox>(form, "txtRemoteIOData").Text = "";
            TestEnv.Call(form, "btnReadRemote_Click");
            Assert.Contains("DO ch0 =1\nDOs =11\nCounter ch0 =0\n", Text("txtRemoteIOData"));
            Assert.Contains("AO ch0 :21\n", Text("txtRemoteIOData"));
        }

        [Fact]
        public void Reads_ReportTheTablesErrorCodes()
        {
            byte[] local = Encoding.Default.GetBytes("Local IO");
            byte[] remote = Encoding.Default.GetBytes("MB_33");
            byte b = 0;
            ulong mask = 0;
            byte[] gps = new byte[256];
            Assert.Equal(M2M_RTU.STATIONID_OR_SLAVEID_ERR, M2M_RTU.GET_Modbus_DI(2, remote, 34, ref mask));
            Assert.Equal(M2M_RTU.STATIONID_OR_SLAVEID_ERR, M2M_RTU.GET_Modbus_DI(2, Encoding.Default.GetBytes("MB_34"), 33, ref mask));
            Assert.Equal(M2M_RTU.STATIONID_OR_SLAVEID_ERR, M2M_RTU.GET_Modbus_DI(9, local, 255, ref mask));
            Assert.Equal(M2M_RTU.NOT_CONN, M2M_RTU.GET_Modbus_DI(7, local, 255, ref mask));
            Assert.Equal(M2M_RTU.CHANNEL_NUMBER_ERROR, M2M_RTU.GET_Modbus_DI_Channel(2, local, 255, 8, ref b));
            Assert.Equal(M2M_RTU.CHANNEL_NUMBER_ERROR, M2M_RTU.WRITE_Modbus_DO_Channel(2, local, 255, 8, 1));
            Assert.Equal(M2M_RTU.NO_GPS, M2M_RTU.GET_Modbus_GPS(2, remote, 33, gps));
            Values(2, Remote, 1, 3, new ushort[0], new ushort[0], new uint[0], 0);
            Assert.Equal(M2M_RTU.MB_DATA_FAILED, M2M_RTU.GET_Modbus_DO(2, remote, 33, ref mask));

            TestEnv.Field<TextBox>(form, "txtMbID").Text = "34";
            TestEnv.Call(form, "btnReadRemote_Click");
            Assert.Contains("DI ch0 =0, Error=4\n", Text("txtRemoteIOData"));
            TestEnv.Field<TextBox>(form, "txtStationID").Text = "7";
            TestEnv.Call(form, "btnRead_Click");
            Assert.Contains("DI ch0 =0, Error=1\n", Text("txtIOData"));
            Assert.Contains("GPS :Error = 1\n", Text("txtIOData"));
        }
    }
}
