using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DTU_Center;
using M2M_RTU_NET;
using Xunit;

namespace RTU.Tests
{
    /// <summary>Stations served by the RTU Center: ChatServer as MainForm runs it.</summary>
    public class StationTests : IDisposable
    {
        private readonly Center center = new Center(true, 2, 3);
        private readonly Packets packets = new Packets();

        public void Dispose()
        {
            center.Dispose();
            Global.iCloseTime = 30;
            Global.usSDStationID = 0;
        }

        private Socket Connect()
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(IPAddress.Loopback, Global.iPort);
            return s;
        }

        private Socket Connected(Packets p = null)
        {
            Socket s = Connect();
            s.Send((p ?? packets).Init());
            Assert.True(center.WaitFor(() => Global.RTData[0].bConStatus == 1), "station not connected");
            return s;
        }

        private void Send(Socket s, byte[] packet, Func<bool> processed)
        {
            s.Send(packet);
            Assert.True(center.WaitFor(processed), "packet not processed");
        }

        private static bool Closed(Socket s)
        {
            s.ReceiveTimeout = 5000;
            try
            {
                return s.Receive(new byte[16]) == 0;
            }
            catch (SocketException)
            {
                return true;
            }
        }

        private static int Read(uint id, string name, byte slave, out ulong di)
        {
            di = 0;
            return M2M_RTU.GET_Modbus_DI(id, Encoding.Default.GetBytes(name), slave, ref di);
        }

        [Fact]
        public void ConnectAndInit_MarkTheStationConnectedForClients()
        {
            using (Socket s = Connected())
            {
                string port = ((IPEndPoint)s.LocalEndPoint).Port.ToString();
                Assert.True(center.WaitFor(() => center.ListLines().Any(l => l.EndsWith(
                    "Station [2] established the connection!!(Ethernet) (IP: 127.0.0.1, PORT: " + port + ")"))));
                Assert.Equal("ST2 [2] connected", center.TreeLines()[0]);
                M2M_RTU.OPC_Total_Info info = new M2M_RTU.OPC_Total_Info();
                Assert.Equal(0, M2M_RTU.GET_StationID_Total_Info(0, ref info));
                Assert.Equal(2u, info.uiModbus_Num);
                Assert.Equal(new byte[] { 255, 33 }, info.bSlave_ID.Take(2));
                Assert.Equal(0, Read(2, "MB_33", 33, out ulong di));
            }
        }

        [Fact]
        public void Realtime_ValuesReachTheStationViewAndTheEventTable()
        {
            packets.Gps = "$GPRMC,123519,A,4807.038,N";
            using (Socket s = Connected())
            {
                Send(s, packets.Realtime(), () => Global.RTData[0].bGPRMCData[0] != 0);
                Assert.Equal(0, Read(2, "Local IO", 255, out ulong di));
                Assert.Equal(5ul, di);
                byte[] local = Encoding.Default.GetBytes("Local IO"), mb = Encoding.Default.GetBytes("MB_33");
                ulong dout = 0; ushort ai = 0, ao = 0; uint counter = 0; byte f = 0, t = 0;
                int y = 0, mo = 0, d = 0, h = 0, mi = 0, sec = 0;
                byte[] gps = new byte[512];
                Assert.Equal(0, M2M_RTU.GET_Modbus_DO(2, mb, 33, ref dout));
                Assert.Equal(0, M2M_RTU.GET_Modbus_AI_Channel(2, mb, 33, 0, ref f, ref t, ref ai));
                Assert.Equal(0, M2M_RTU.GET_Modbus_AO_Channel(2, mb, 33, 1, ref f, ref t, ref ao));
                Assert.Equal(0, M2M_RTU.GET_Modbus_Counter_Channel(2, local, 255, 1, ref counter));
                Assert.Equal(0, M2M_RTU.GET_DateTime(2, ref y, ref mo, ref d, ref h, ref mi, ref sec));
                Assert.Equal(0, M2M_RTU.GET_Modbus_GPS(2, local, 255, gps));
                Assert.Equal(new object[] { 3ul, (ushort)2048, (ushort)2, 8u, 2026, 12, 13, 10, 20, 30, packets.Gps },
                    new object[] { dout, ai, ao, counter, y, mo, d, h, mi, sec, Encoding.Default.GetString(gps).Trim('\0') });

                center.WaitFor(() => false, 100);
                Global.iMsgType = 2;
                Global.ilvStationIDIndex = 0;
                center.Tick();
                string[] view = center.ListLines();
                Assert.Contains("Date Time 2026/12/13 10:20:30", view);
                Assert.Contains("MB_33 (33) DI=<05> DO=<03> AI=<00><08><64><00><00><00><00><00> AO=<01><00><02><00><00><00><00><00> Counter=<07><00><00><00><08><00><00><00><00><00><00><00><00><00><00><00>", view);
                Assert.Contains("GPS " + packets.Gps, view);
            }
        }

        [Fact]
        public void Refused_ConnectionClosesAndTheCheckIsLogged()
        {
            foreach (var bad in new (Action<Packets> change, Func<byte[], byte[]> edit, string error)[]
            {
                (p => p.StationID = 9, null, "Error<1-7-9> : The Protocol Error: can't find Station [9]"),
                (null, b => { b[b.Length - 1] ^= 0xFF; return b; }, "Error<1-7-6> : The Protocol Error: CRC Error"),
                (p => p.Version = 3, null, "Error<1-7-3> : The Packet Version Error: must be 4 or 5"),
                (null, b => { b[3] = 0x30; return Packets.WithCrc(b); }, "Error<1-7-0> : The Protocol Error: Packet Header Error"),
                (p => p.Modules.AddRange(Enumerable.Repeat(EventTable.M(1, "M", 1), 10)), null, "Error<1-7-13> : The Protocol Error: Modbus Device Number>11"),
                (p => p.Modules[1] = EventTable.M(33, "MB_33", 33), null, "Error<1-8-1> : The Protocol Error: DI Number Error"),
                (null, b => { b[36] = 11; return Packets.WithCrc(b); }, "Error<1-8-6> : The Protocol Error: Modbus Data Length Error"),
            })
            {
                Packets p = new Packets();
                bad.change?.Invoke(p);
                byte[] packet = p.Init();
                using (Socket s = Connect())
                {
                    s.Send(bad.edit == null ? packet : bad.edit(packet));
                    Assert.True(Closed(s), bad.error);
                }
                center.Tick();
                string log = Center.LogFile();
                int error = log.LastIndexOf(bad.error);
                Assert.True(error >= 0, bad.error);
                Assert.Contains("Warning<1-5-1> Init. Packet Error, Delete a unknown client", log.Substring(error));
            }
            Global.iMsgType = 1;
            center.Tick();
            Assert.Contains(center.ListLines(), l => l.Contains("Error<1-8-6>"));
            Assert.Contains(center.ListLines(), l => l.Contains("Warning<1-5-1>"));
        }

        [Fact]
        public void PacketsSplitAcrossOrSharingReads_AreEachRead()
        {
            byte[] init = packets.Init();
            using (Socket s = Connect())
            {
                s.Send(init.Take(30).ToArray());
                center.WaitFor(() => false, 300);
                s.Send(init.Skip(30).ToArray());
                Assert.True(center.WaitFor(() => Global.RTData[0].bConStatus == 1), "split init packet not read");
                packets.DI = 6;
                s.Send(packets.Heartbeat().Concat(packets.Realtime()).ToArray());
                Assert.True(center.WaitFor(() => Read(2, "Local IO", 255, out ulong di) == 0 && di == 6), "second packet of a read lost");
            }
        }

        [Fact]
        public void HeartbeatsKeepAStation_SilenceDropsIt()
        {
            Global.iCloseTime = 1;
            packets.SendTime = 3;
            packets.HeartbeatTime = 1;
            using (Socket s = Connected())
            {
                for (int i = 0; i < 4; i++)
                {
                    Thread.Sleep(700);
                    s.Send(packets.Heartbeat());
                    center.WaitFor(() => false, 100);
                    Assert.Equal(1, Global.RTData[0].bConStatus);
                }
                Assert.True(center.WaitFor(() => Global.RTData[0].bConStatus == 0, 4000));
                Assert.Contains("Station [2] Time-out, disconnect it!!", Center.LogFile());
                Assert.True(Closed(s));
                Assert.Equal(M2M_RTU.NOT_CONN, Read(2, "Local IO", 255, out ulong di));
            }
        }

        [Fact]
        public void ClientWithoutInitPacket_IsClosedAfterFiveSeconds()
        {
            using (Socket s = Connect())
            {
                Assert.True(center.WaitFor(() => Center.LogFile().Contains("Close unknown client [no initial packet] :(127.0.0.1:" + ((IPEndPoint)s.LocalEndPoint).Port + ")"), 8000));
                Assert.True(Closed(s));
            }
        }

        [Fact]
        public void StationClosingItsSide_IsShownOffline_ASecondConnectionIsRefused()
        {
            Socket s = Connected();
            using (Socket second = Connect())
            {
                second.Send(packets.Init());
                Assert.True(Closed(second));
            }
            Assert.Equal(1, Global.RTData[0].bConStatus);
            s.Close();
            Assert.True(center.WaitFor(() => Global.RTData[0].bConStatus == 0));
            center.Tick();
            Assert.Contains(center.ListLines(), l => l.Contains("Station [2] close the connection"));
            Assert.Equal("ST2 [2] disconnected", center.TreeLines()[0]);
            Assert.Equal(M2M_RTU.NOT_CONN, Read(2, "Local IO", 255, out ulong di));
        }

        [Fact]
        public void EncryptedStation_IsServedAsAPlainOne()
        {
            string station = Path.Combine(TestEnv.RepoDir, "stubs", "station", "station.py");
            var psi = new ProcessStartInfo("python3", "\"" + station + "\" --port " + Global.iPort + " --id 3 --encrypt --module \"255:Local IO:8:8:2:2:2\" " +
                "--di 6 --realtime 1 --heartbeats 1 --interval 0.3 --hold 2 --sms4-lib \"" + Path.Combine(TestEnv.BinDir, "libSMS4_DLL.so") + "\"")
            { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                Assert.True(center.WaitFor(() => Read(3, "Local IO", 255, out ulong v) == 0 && v == 6), "encrypted realtime data not seen");
                Assert.Equal(1, Global.RTData[1].ptrClient.codec_type);
                p.WaitForExit(10000);
                Assert.True(center.WaitFor(() => Global.RTData[1].bConStatus == 0));
            }
        }

        [Fact]
        public void Sms4_SendDataOutputPassesCheckPacketHeader()
        {
            byte[] plain = packets.Realtime();
            using (Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                listener.Listen(1);
                using (Socket a = Connect(listener), b = listener.Accept())
                {
                    byte[] data = new byte[plain.Length + 16];
                    Array.Copy(plain, data, plain.Length);
                    ChatServer.SendData(a, data, plain.Length, 1);
                    byte[] got = new byte[1460];
                    Thread.Sleep(200);
                    int len = b.Receive(got);
                    Assert.Equal(0x23, got[0]);
                    Assert.Equal((plain.Length + 15) / 16 * 16, len);
                    Assert.NotEqual(plain.Skip(16).Take(16), got.Skip(16).Take(16));
                    int index = -1, codec = 0;
                    Assert.Equal(0, new ChatServer().CheckPacketHeader(ref got, ref len, ref index, "test", ref codec));
                    Assert.Equal(1, codec);
                    Assert.Equal(plain, got.Take(len));
                }
            }
        }

        private static Socket Connect(Socket listener)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(listener.LocalEndPoint);
            return s;
        }

        [Fact]
        public void SDPackets_FillTheFileListOnlyFromTheChosenStation()
        {
            using (Socket s = Connected())
            {
                Global.strStoreSDFileList.Clear();
                Global.usSDStationID = 2;
                Send(s, packets.SDFileList("20261213.csv", "20261212.csv"), () => Global.strStoreSDFileList.Count == 2);
                Assert.Equal("20261212.csv", Global.strStoreSDFileList[1].szSDFileName.TrimEnd('\0'));

                Global.usSDStationID = 3;
                Global.iSDErrorCounter = 0;
                for (int i = 1; i <= 4; i++)
                    Send(s, packets.SDFileList("x"), () => Global.iSDErrorCounter == Math.Min(i, 4));
                Assert.Equal(1, Global.RTData[0].bConStatus);
                s.Send(packets.SDFileList("x"));
                Assert.True(Closed(s));
                center.Tick();
                Assert.Contains("Station [2] Close this connection. Upload SD packet Error!", Center.LogFile());
            }
        }
    }
}

namespace RTU.Tests
{
    /// <summary>Station packets stored in MariaDB, and the value lists DBActor builds.</summary>
    public class StationDatabaseTests : IDisposable
    {
        private readonly Center center = new Center(true, 2);
        private readonly Packets packets = new Packets();

        public void Dispose()
        {
            center.Dispose();
            Global.SqlType = "none";
        }

        [Fact]
        public void Realtime_WithMySql_AddsRowsAndReplacesTheStationsLastRecord()
        {
            Db.ChooseMySql();
            Db.Execute("DELETE FROM station_data_comm; DELETE FROM station_data_modbus; DELETE FROM station_last_record");
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Connect(IPAddress.Loopback, Global.iPort);
                s.Send(packets.Init());
                Assert.True(center.WaitFor(() => Global.RTData[0].bConStatus == 1));
                s.Send(packets.Realtime());
                Assert.True(center.WaitFor(() => Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_last_record")) == 1));
                packets.Valid = 0;
                s.Send(packets.Realtime());
                Assert.True(center.WaitFor(() => Convert.ToString(Db.Scalar("SELECT io_data FROM station_last_record")).Contains("Bad")));
            }
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_comm")));
            Assert.Equal(4L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_modbus")));
            Assert.Equal("1,0,1,0,0,0,0,0", Db.Scalar("SELECT di_data FROM station_data_modbus WHERE slave_id = 255 AND is_valid = 1"));
            Assert.Equal("Bad,Bad,Bad,Bad", Db.Scalar("SELECT do_data FROM station_data_modbus WHERE slave_id = 33 AND is_valid = 0"));
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_last_record")));
            Assert.Equal("255:Bad,Bad,Bad,Bad,Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad,Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad,Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad,Bad,Bad,Bad,Bad#33:Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad;Bad,Bad,Bad,Bad#",
                Db.Scalar("SELECT io_data FROM station_last_record WHERE station_id = 2"));
        }

        [Fact]
        public void ValueLists_BitsWordsCountersAndBad()
        {
            MainForm.RTDATA rt = Global.RTData[5];
            rt.usStationID = 9;
            rt.bYear = 26; rt.bMonth = 3; rt.bDay = 5; rt.bHour = 7; rt.bMinute = 8; rt.bSecond = 9;
            MainForm.MBREALTIMEDATA mb = rt.MBData[0];
            Array.Copy(EventTable.Name("MB_1"), mb.bMBModuleName, 20);
            mb.bSlaveID = 1; mb.bValid = 1; mb.bDICount = 3; mb.bDOCount = 33; mb.bAICount = 2; mb.bAOCount = 1; mb.bCount = 2;
            mb.bDIData = new byte[] { 5, 0, 0, 0 };
            mb.bDOData = new byte[] { 0, 0, 0, 0x80 };
            mb.bAIData[0] = 0x34; mb.bAIData[1] = 0x12; mb.bAIData[2] = 0xFF; mb.bAIData[3] = 0xFF;
            mb.bAOData[0] = 1;
            BitConverter.GetBytes(4294967295u).CopyTo(mb.bCountData, 0);
            BitConverter.GetBytes(7u).CopyTo(mb.bCountData, 4);
            DBActor db = new DBActor();
            string sql = db.getSqlStrModbus(5, 0);
            Assert.StartsWith("Insert into station_data_modbus values('MB_1',1,1,'1,0,1','" + string.Join(",", Enumerable.Repeat("0", 31)) + ",1,0','4660,65535','1','4294967295,7','9','2026-3-5 7:8:9')", sql);
            Assert.Equal("1:1,0,1;" + string.Join(",", Enumerable.Repeat("0", 31)) + ",1,0;4660,65535;1#", db.getSqlStrLastModbus(5, 0));
            mb.bValid = 0;
            Assert.Contains("'Bad,Bad,Bad'", db.getSqlStrModbus(5, 0));
            Assert.Contains("'Bad,Bad'", db.getSqlStrModbus(5, 0));
            mb.bDICount = 0;
            Assert.StartsWith("1:;", db.getSqlStrLastModbus(5, 0));
        }

        [Fact]
        public void InsertAndBufferedStatements_ReachMySql_AFailingReplayStoresNone()
        {
            Db.ChooseMySql();
            Db.Execute("DELETE FROM station_data_comm");
            DBActor db = new DBActor();
            string insert = "Insert into station_data_comm values('6','1','GPRS','2026-1-2 3:4:5',0,0,'')";
            db.InsertDataMySQL(insert);
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_comm WHERE station_id = 6")));

            File.WriteAllText("bufferData\\bufferData.ini", insert + "\n" + "Insert into no_such_table values(1)\n");
            Assert.False(db.bufferDataToSQL());
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_comm WHERE station_id = 6")));
            File.WriteAllText("bufferData\\bufferData.ini", insert + "\n");
            Assert.True(db.bufferDataToSQL());
            Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_comm WHERE station_id = 6")));
            Assert.Equal("", File.ReadAllText("bufferData\\bufferData.ini"));
        }
    }
}
