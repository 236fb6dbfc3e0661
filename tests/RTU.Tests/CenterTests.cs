using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DTU_Center;
using M2M_RTU_NET;
using Microsoft.Win32;
using Xunit;

namespace RTU.Tests
{
    /// <summary>The RTU Center's main window as the program runs it.</summary>
    public class CenterTests
    {
        [Fact]
        public void StartListensAndStopCloses_TheStatusBarSaysSo()
        {
            using (Center c = new Center(false))
            {
                Global.iPort = 10000;
                TestEnv.Call(c.Form, "startToolStripMenuItem_Click");
                Assert.Equal("Server Started | Local IP: 127.0.0.1 | Local PORT: 10000", c.StatusBar());
                using (TcpClient client = new TcpClient())
                    client.Connect(IPAddress.Loopback, 10000);
                TestEnv.Call(c.Form, "stopToolStripMenuItem_Click");
                Assert.StartsWith("Server closed", c.StatusBar());
                Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, 10000));
            }
        }

        [Fact]
        public void LocalIP_ChangesTheAddressShownAndBound()
        {
            using (Center c = new Center(false))
            {
                c.SetLocalIP("127.0.0.2");
                Assert.Contains("Local IP: 127.0.0.2", c.StatusBar());
                TestEnv.Call(c.Form, "startToolStripMenuItem_Click");
                using (TcpClient client = new TcpClient())
                    client.Connect(IPAddress.Parse("127.0.0.2"), Global.iPort);
            }
        }

        [Fact]
        public void OpenAndSave_RoundTripTheDeviceList_ShownOfflineToClients()
        {
            using (Center c = new Center(false, 2, 5))
            {
                Assert.Equal(c.DeviceFile, Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center", "FilePath", "-1"));
                Assert.Equal(new[] { "ST2 [2] disconnected", "ST5 [5] disconnected" }, c.TreeLines());
                uint n = 0;
                M2M_RTU.OPC_Total_Info info = new M2M_RTU.OPC_Total_Info();
                Assert.Equal(0, M2M_RTU.GET_Total_Station_NUM(ref n));
                Assert.Equal(2u, n);
                Assert.Equal(M2M_RTU.NOT_CONN, M2M_RTU.GET_StationID_Total_Info(1, ref info));
                Assert.Equal(5u, info.uiStationID);
                Assert.Equal("ST5", System.Text.Encoding.Unicode.GetString(info.bModule_Name).Trim('\0'));

                string before = File.ReadAllText(c.DeviceFile);
                TestEnv.AnswerDialogs(() => TestEnv.Call(c.Form, "openToolStripMenuItem_Click"));
                Assert.Equal(2, Global.strStoreDeviceList.Count);

                File.Delete(c.DeviceFile);
                TestEnv.Call(c.Form, "saveToolStripMenuItem_Click");
                Assert.Equal(before, File.ReadAllText(c.DeviceFile));
                c.Form.ofdMainForm_FileOk(null, null);
                Assert.Equal("M5", Global.strStoreDeviceList[1].szModuleID);
                Assert.Equal("station 5", Global.strStoreDeviceList[1].szDescribe);
            }
        }

        [Fact]
        public void LogLines_ShowInTheListAndReachTheDaysFile()
        {
            using (Center c = new Center(false))
            {
                LogMessage.addLogMsg("hello from the test", (int)LogMessage.LogVerbType.Info);
                LogMessage.addLogMsg("a warning from the test", (int)LogMessage.LogVerbType.Warning);
                c.Tick();
                Assert.Contains(c.ListLines(), l => l.EndsWith(" hello from the test"));
                Assert.Contains("OK   hello from the test", Center.LogFile());
                Assert.Contains("Err  a warning from the test", Center.LogFile());
            }
        }

        [Fact]
        public void LogRingBuffer_KeepsTheFirst999AndHandsOut250AtATime()
        {
            var list = new System.Collections.Generic.List<ListViewItem>();
            do LogMessage.getLogMsg(ref list); while (LogMessage.isLogMsg() > 0);
            for (int i = 0; i < 1200; i++)
                LogMessage.addLogMsg("line " + i, 0);
            Assert.Equal(250, LogMessage.isLogMsg());
            int total = 0;
            string last = null;
            do
            {
                LogMessage.getLogMsg(ref list);
                total += list.Count;
                if (list.Count > 0) last = list[list.Count - 1].SubItems[1].Text;
                Assert.True(list.Count <= 250);
            } while (LogMessage.isLogMsg() > 0);
            Assert.Equal(999, total);
            Assert.Equal("line 998", last);
        }

        [Fact]
        public void Crc16_IsModbusCrc()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("x123456789");
            Assert.Equal(0x4B37, CRC16.getCRC16(data, 1, 9));
        }
    }
}
