/*
 * Bridges an RTU station network to Modbus TCP and hosts a REST web service beside it. Main reads
 * settings from an INI file, opens the web service host and a Modbus TCP slave, then polls every
 * station through M2M_RTU and copies the digital inputs, analog inputs, counters and online status
 * of the stations in the current group into the slave's data store. Two event handlers run
 * alongside that loop: one refreshes coils and holding registers from the devices when a client
 * reads them, the other forwards client writes to device outputs or switches the group. All three
 * share the static station table, the group number and the data store.
 */
using System;
using System.Text;
using System.Timers;
using System.Threading;
using System.Diagnostics;
using System.IO;
/**************************************************/
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
/**************************************************/
using System.ServiceModel;
using System.ServiceModel.Web;
/**************************************************/
using Ini;
using Modbus.Data;
using Modbus.Device;
using M2M_RTU_NET;
using System.IO.Pipes;

namespace RTU_EKit_MB_Restful_Service
{
    class Program
    {
        /// <summary>
        /// Version text printed and logged at start-up as both the server version and the MB server
        /// version.
        /// </summary>
        private const string revsion_str = "1.00 B6";
        /// <summary>
        /// Set only after the host is built. Shutdown checks it for null so that a failed start can
        /// still reach the cleanup code.
        /// </summary>
        private static WebServiceHost webserviceHost = null;
        private static TcpListener slaveTcpListener = null;
        /// <summary>
        /// The Modbus TCP slave whose data store is the register image that the polling loop and
        /// both event handlers read and write.
        /// </summary>
        private static ModbusSlave slave;
        /// <summary>
        /// Kept as text because it is only joined into the base URI of the web service.
        /// </summary>
        private static string Web_Service_Port;
        private static byte Modbus_Station_ID;
        private static UInt16 Modbus_Station_Port;
        /// <summary>
        /// Station count reported by the RTU API. It sizes cstation and bounds every station loop.
        /// </summary>
        private static uint stationN = 0;
        private static string listener_ip;
        /// <summary>
        /// Timer that makes read-coil requests refresh the DO state at most once per 100 ms.
        /// </summary>
        private static Stopwatch DO_stopWatch;
        /// <summary>
        /// Same throttle as DO_stopWatch, applied to holding-register (AO) reads.
        /// </summary>
        private static Stopwatch AO_stopWatch;
        /// <summary>
        /// Page of stations exposed over Modbus. A station belongs to group (StationID - 1) /
        /// max_station_per_page. Clients change it by writing holding register 0.
        /// </summary>
        private static UInt16 cur_group = 0;
        /// <summary>
        /// One online flag per slot of the current group. It is rebuilt on every pass of the
        /// polling loop and published at discrete inputs 0 onward.
        /// </summary>
        private static Boolean[] grp_station_status = new Boolean[M2M_RTU.max_station_per_page];
        /// <summary>
        /// Per-slot, per-module reachability flags for the current group, published from discrete
        /// input address 100 onward.
        /// </summary>
        private static Boolean[,] grp_modbus_status = new Boolean[M2M_RTU.max_station_per_page, M2M_RTU.MAX_MODBUS_MODULE];
        /// <summary>
        /// Cached station data indexed by the order the RTU API enumerates stations, not by station
        /// ID. The event handlers read only this cache to find module names, slave IDs and channel
        /// counts.
        /// </summary>
        private static CStation[] cstation;

        /// <summary>
        /// Passed as the key argument to EnDecrypt.Decrypt when the WebService Key value is
        /// decoded.
        /// </summary>
        public static String KeyEncryp_key = "ENCRYPTION_KEY_PLACEHOLDER";
        public static String ReadKeyValue;
        /// <summary>
        /// Result of decrypting the INI key. It is handed to the REST service and only masked in
        /// the log.
        /// </summary>
        public static String DecryptKey;

        /// <summary>
        /// Both pipe servers are created when the class is first used. One is inbound-only and the
        /// other outbound-only.
        /// </summary>
        public static NamedPipeServerStream RestPipeInServer = new NamedPipeServerStream("RestPipeInServer", PipeDirection.In);
        public static NamedPipeServerStream RestPipeOutServer = new NamedPipeServerStream("RestPipeOutServer", PipeDirection.Out);

        private static IniFile ini;
        /// <summary>
        /// Appends one entry to a file named by the current date under logger\MB_Restful_Service: a
        /// line with the time and milliseconds, then the message and a blank line. The folder must
        /// already exist, which is why Main creates it before logging anything.
        /// </summary>
        public static void Log(string logMessage)
        {
            using (StreamWriter w = File.AppendText("logger\\MB_Restful_Service\\" + string.Format("{0:yyyy-MM-dd}.txt", DateTime.Now)))
            {
                w.WriteLine("[{0}_{1}]", DateTime.Now.ToLongTimeString(), DateTime.Now.Millisecond.ToString());
                w.WriteLine("{0}\r\n", logMessage);
            }
        }

        /// <summary>
        /// Blocks until a key is waiting, checking every 250 ms. The key is never read, so it stays
        /// in the console input buffer.
        /// </summary>
        public static void input_anykey_return()
        {
            // 停在主畫面
            Console.WriteLine("\r\nPress any key to quit.");
            // Polling KeyAvailable instead of calling ReadKey keeps the wait interruptible between
            // sleeps.
            while (true)
            {
                if (Console.KeyAvailable)
                    break;
                else
                    Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Module names arrive packed in one buffer of fixed-size slots. Slot n starts at n *
        /// MAX_MODBUS_MODULE_SIZE, so n = 2 reads the third slot.
        /// </summary>
        public static String GetModbus_Module_Name(byte[] bSrc, int n)
        {
            String str;

            // Decodes with the system default code page. The resulting name is later re-encoded
            // with the same encoding before it is passed back to the RTU API.
            str = Encoding.Default.GetString(bSrc, n * M2M_RTU.MAX_MODBUS_MODULE_SIZE, M2M_RTU.MAX_MODBUS_MODULE_SIZE);
            // Strips the NUL padding that fills unused bytes of each slot.
            str = str.Trim((char)0);
            return str;
        }

        /// <summary>
        /// Runs setup in a fixed order: log folders, network address, INI settings, RTU station
        /// count, web service, station cache, Modbus listener and slave. It then polls until 'x' is
        /// pressed. Any setup failure after the station count jumps to __end, where whatever was
        /// opened gets closed.
        /// </summary>
        static void Main(string[] args)
        {
            String logmsg;
            int intv;
            UInt32 i, j, k;
            IPAddress ipv4;
            Boolean boSleep = true;
            ///////////
            ConsoleKeyInfo ReadValue = new ConsoleKeyInfo();
            ///////////
            UInt32 modv, channel, locationInfo;
            UInt64 ulData = 0;
            UInt32 ulCounter = 0;
            UInt16 usAI = 0;
            Byte ucAI_Sensor_Type = 0, ucAI_Range = 0;

            #region 建立log資料夾
            // Both log folders must exist before Log is called. Log appends to a path inside them
            // and does not create folders.
            try
            {
                if (!Directory.Exists("logger"))
                    Directory.CreateDirectory("logger");
            }
            catch (Exception e)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nCreate logger directory failed: " + e.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                goto __end;
            }

            try
            {
                if (!Directory.Exists("logger\\MB_Restful_Service"))
                    Directory.CreateDirectory("logger\\MB_Restful_Service");
            }
            catch (Exception e)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nCreate MB_Restful_Service directory failed: " + e.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                goto __end;
            }
            #endregion

            #region 自動取得主機的IPv4位置
            // The first IPv4 address of this host is the fallback listening address. If none is
            // found, ipIdx stays 0 and the first address of any family is used.
            IPHostEntry host;
            IPAddress[] TargetAddressList;
            uint ipIdx = 0;

            //自動取得主機的IPv4位置
            host = Dns.GetHostEntry(Dns.GetHostName());
            TargetAddressList = host.AddressList;
            // Stops at the first InterNetwork (IPv4) entry, so the order of the DNS results
            // decides which interface is picked.
            for (i = 0; i < TargetAddressList.Length; i++)
            {
                if (TargetAddressList[(int)i].AddressFamily == AddressFamily.InterNetwork)
                {
                    ipIdx = i;
                    break;
                }
            }
            // The DLL version packs the major number in bits 8–15 and the minor in bits 0–7. For
            // example, 0x0203 gives major 2 and minor 3, printed as "2.03".
            modv = M2M_RTU.GetDllVersion();
            uint iMajorVersion = (modv & 0x0000FF00) >> 8;
            uint iMinorVersion = (modv & 0x000000FF);
            #endregion

            /////////////////
            String NowPath = System.IO.Directory.GetCurrentDirectory();
            // The settings file is looked up in the current working directory, not the
            // executable's folder.
            ini = new IniFile(NowPath + "\\rtu_ekit_configure.ini");

            // An empty HOST_IP selects the detected IPv4 address. A non-empty value must parse as
            // an IP address, or IPAddress.Parse throws.
            listener_ip = ini.IniReadValue("SYSTEM", "HOST_IP");
            if (listener_ip == "") listener_ip = TargetAddressList[ipIdx].ToString();
            ipv4 = IPAddress.Parse(listener_ip);

            ///Restful
            logmsg = ini.IniReadValue("WebService", "Port");
            // Default web service port when the INI leaves it empty.
            if (logmsg == "") logmsg = "7788";
            Web_Service_Port = logmsg;
            
            ///Modbus
            logmsg = ini.IniReadValue("MODBUS", "Station_ID");
            // Defaults are station ID 1 and port 502. A value outside the byte or UInt16 range
            // makes Convert throw.
            if (logmsg == "") logmsg = "1";
            Modbus_Station_ID = Convert.ToByte(logmsg);
            logmsg = ini.IniReadValue("MODBUS", "Port");
            if (logmsg == "") logmsg = "502";
            Modbus_Station_Port = Convert.ToUInt16(logmsg);

            ReadKeyValue = ini.IniReadValue("WebService", "Key");
            // The key is stored encrypted in the INI. The decrypted form is what the REST service
            // receives.
            DecryptKey = EnDecrypt.Decrypt(ReadKeyValue, KeyEncryp_key);

            //取得總站點數
            intv = M2M_RTU.GET_Total_Station_NUM(ref stationN);
            // Nothing has been opened yet, so this failure returns directly instead of jumping to
            // __end.
            if (intv != M2M_RTU.NOERROR)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nGET_Total_Station_NUM Failed !! Error code = " + intv;
                logmsg += "\r\nPlease make sure that the RTU Center has been started.";
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                return;
            }

            ////////////////////////////////////
            logmsg = "==== System ====" + "\r\n" +
                     "Server Version = " + revsion_str + "\r\n" +
                     "Host IP = " + listener_ip + "\r\n" +
                     "=============================" + "\r\n";

            logmsg += "\r\n" + "==== Web_Service ====" + "\r\n" +
            "Port Number = " + Web_Service_Port.ToString() + "\r\n" +
            "=============================" + "\r\n";
            ////////////////////////////////////
            logmsg += "\r\n" + "==== RTU_EKit_MB_Restful_Service start ====" + "\r\n" +
            "RTU MB Server Version = " + revsion_str + "\r\n" +
            "RTU API Version = " + iMajorVersion.ToString("X") + "." + iMinorVersion.ToString("X02") + "\r\n" +
            "RTU Station Number = " + stationN.ToString() + "\r\n" +
            "Modbus Station ID = " + Modbus_Station_ID.ToString() + "\r\n" +
            "Modbus Port Number = " + Modbus_Station_Port.ToString() + "\r\n" +
            //////////////////////
            "ReadKey = " + ReadKeyValue + " & \r\n" + 
            "DecryptKey = " + (String.IsNullOrEmpty(DecryptKey) ? "" : "******") + "\r\n" +
            "=============================" + "\r\n";
            Log(logmsg);
            Console.WriteLine(logmsg);
            ////////////////////////////////////
            #region 建立Web Service
            try
            {
                RestFulDeviceInfoQueryServices restfulservice = new RestFulDeviceInfoQueryServices(DecryptKey);
                webserviceHost = new WebServiceHost(restfulservice, new Uri("http://" + listener_ip + ":" + Web_Service_Port + "/"));
                webserviceHost.Open();
            }
            catch (Exception socketException) when (socketException is SocketException || socketException is CommunicationException)
            {
                // Only socket and communication errors are caught here and routed to cleanup. Any
                // other exception from opening the host ends the program.
                logmsg = "[ERROR]";
                logmsg += "\r\nCreate Web Service Exception: " + socketException.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                goto __end;
            }
            #endregion

            //* 開始一個計時器
            DO_stopWatch = new Stopwatch();
            AO_stopWatch = new Stopwatch();
            // Both timers start now, so the first read request after 100 ms triggers a refresh.
            DO_stopWatch.Start();
            AO_stopWatch.Start();

            ////////////////////////////////////
            cstation = new CStation[stationN];
            for (i = 0; i < stationN; i++)
            {
                cstation[i] = new CStation();
            }
            ////////////////////////////////////


            ////////////////////////////////////
            #region 建立指定port號的Modbus Server
            try
            {
                // The Modbus listener binds to the same address as the web service, on the
                // configured Modbus port.
                slaveTcpListener = new TcpListener(ipv4, Modbus_Station_Port);
                slaveTcpListener.Start();
            }
            catch (SocketException socketException)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nCreate TCP Listener Exception: " + socketException.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                goto __end;
            }
            #endregion

            #region 建立Modbus Service
            try
            {
                // The slave answers only requests for the configured unit ID.
                slave = ModbusTcpSlave.CreateTcp(Modbus_Station_ID, slaveTcpListener);
                // Read requests trigger Modbus_Request_Event so coils and holding registers can be
                // refreshed from the devices.
                slave.ModbusSlaveRequestReceived += new EventHandler<ModbusSlaveRequestEventArgs>(Modbus_Request_Event);
                slave.DataStore = DataStoreFactory.CreateDefaultDataStore();
                // Client writes raise Modbus_DataStoreWriteTo, which forwards them to device
                // outputs.
                slave.DataStore.DataStoreWrittenTo += new EventHandler<DataStoreEventArgs>(Modbus_DataStoreWriteTo);
                slave.Listen();
                /////////////////
            }
            catch (SocketException socketException)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nCreate Modbus Service Exception: " + socketException.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
                input_anykey_return();
                goto __end;
            }
            #endregion

            Console.WriteLine("\nPress the 'x' key to quit.");
            M2M_RTU.OPC_Total_Info OPCinfo = new M2M_RTU.OPC_Total_Info();

            // Each pass rebuilds the status flags, polls every station, publishes the group's
            // inputs into the data store, checks for the quit key and then sleeps 100 ms.
            while (boSleep)
            {
                // Flags are cleared first, so slots and modules not confirmed in this pass show as
                // false.
                for (i = 0; i < M2M_RTU.max_station_per_page; i++)
                {
                    grp_station_status[i] = false;
                    for (j = 0; j < M2M_RTU.MAX_MODBUS_MODULE; j++)
                        grp_modbus_status[i, j] = false;
                }
                // Station indexes run from 0 to stationN - 1. Query failures mark a station
                // offline; stations of other groups are skipped.
                for (i = 0; i < stationN; i++)
                {
                    // A successful query both refreshes the cache and counts as the station being
                    // online.
                    if (M2M_RTU.GET_StationID_Total_Info(i, ref OPCinfo) == M2M_RTU.NOERROR)
                    {
                        /////////////////////////////
                        if (cur_group != ((OPCinfo.uiStationID - 1) / M2M_RTU.max_station_per_page))
                            continue;
                        // Slot of the station within its group. With page size P, StationID P + 1
                        // falls in group 1, slot 0.
                        k = (OPCinfo.uiStationID - 1) % M2M_RTU.max_station_per_page;
                        grp_station_status[k] = true;
                        /////////////////////////////
                        if (cstation[i].station_info.online_flag == false)
                        {
                            logmsg = "[INFO]";
                            logmsg += "\r\nStation[" + i.ToString() + "](ID=" + OPCinfo.uiStationID.ToString() + ") is online.";
                            Log(logmsg);

                            cstation[i].station_info.online_flag = true;
                        }
                        cstation[i].station_info.StationID = OPCinfo.uiStationID;
                        cstation[i].station_info.Modbus_Num = OPCinfo.uiModbus_Num;
                        // The cache is overwritten with fresh module data on every pass. The
                        // Modbus event handlers rely on it for names, slave IDs and channel
                        // counts.
                        for (j = 0; j < OPCinfo.uiModbus_Num; j++)
                        {
                            cstation[i].station_info.mod[j].Modbus_Name = GetModbus_Module_Name(OPCinfo.bModbus_Module_Name, (int)j);
                            // RTU calls take the module name as bytes, so the trimmed name is
                            // re-encoded here.
                            byte[] mname = Encoding.Default.GetBytes(cstation[i].station_info.mod[j].Modbus_Name);

                            cstation[i].station_info.mod[j].Slave_ID = OPCinfo.bSlave_ID[j];
                            cstation[i].station_info.mod[j].DI_Num = OPCinfo.bDI_Num[j];
                            cstation[i].station_info.mod[j].DO_Num = OPCinfo.bDO_Num[j];
                            cstation[i].station_info.mod[j].AI_Num = OPCinfo.bAI_Num[j];
                            cstation[i].station_info.mod[j].AO_Num = OPCinfo.bAO_Num[j];
                            cstation[i].station_info.mod[j].Counter_Num = OPCinfo.bCounter_Num[j];
                            //////////
                            if (j != 0)
                            {
                                if (M2M_RTU.GET_Modbus_DI(OPCinfo.uiStationID,
                                                               mname,
                                                               OPCinfo.bSlave_ID[j],
                                                               ref ulData) == M2M_RTU.NOERROR)
                                {
                                    // k here is the slot computed above for the current station.
                                    grp_modbus_status[k, j - 1] = true;
                                }
                            }
                            /////////////////
                            locationInfo = 0x3E8 + ((k * M2M_RTU.MODBUS_DEVICE_MAX_SIZE) * 64) + (j * 64);
                            /////////////////
                            if (OPCinfo.bDI_Num[j] > 0)
                            {
                                // One DI read returns all channels as bits, with channel 0 in bit
                                // 0.
                                if (M2M_RTU.GET_Modbus_DI(OPCinfo.uiStationID,
                                                               mname,
                                                               OPCinfo.bSlave_ID[j],
                                                               ref ulData) == M2M_RTU.NOERROR)
                                {
                                    for (channel = 0; channel < OPCinfo.bDI_Num[j]; channel++)
                                    {
                                        // For example, ulData = 0b101 with 3 channels sets
                                        // addresses base+0 and base+2 true and base+1 false. Each
                                        // index is the Modbus address plus one, matching how the
                                        // data store is indexed.
                                        if (((ulData >> (int)channel) & 0x1) != 0)
                                            slave.DataStore.InputDiscretes[(int)(locationInfo + channel) + 1] = true;
                                        else
                                            slave.DataStore.InputDiscretes[(int)(locationInfo + channel) + 1] = false;
                                    }
                                }
                            }

                            // AI values go to input registers at the same base as the DIs. They
                            // are read one channel at a time; sensor type and range are fetched
                            // but not stored.
                            if (OPCinfo.bAI_Num[j] > 0)
                            {
                                for (channel = 0; channel < OPCinfo.bAI_Num[j]; channel++)
                                {
                                    if (M2M_RTU.GET_Modbus_AI_Channel(OPCinfo.uiStationID,
                                                                           mname,
                                                                           OPCinfo.bSlave_ID[j],
                                                                           (byte)channel,
                                                                           ref ucAI_Sensor_Type,
                                                                           ref ucAI_Range,
                                                                           ref usAI) == M2M_RTU.NOERROR)
                                    {
                                        // A failed channel read leaves the register at its
                                        // previous value.
                                        slave.DataStore.InputRegisters[(int)(locationInfo + channel) + 1] = usAI;
                                    }
                                }
                            }
                            // Counters take input registers 32 (0x20) past the module base, so AI
                            // channels up to 32 do not collide with them.
                            if (OPCinfo.bCounter_Num[j] > 0)
                            {
                                // This changes locationInfo only for the rest of this module's
                                // iteration; the next module recomputes its base.
                                locationInfo += 0x20;
                                for (channel = 0; channel < OPCinfo.bCounter_Num[j]; channel++)
                                {
                                    if (M2M_RTU.GET_Modbus_Counter_Channel(OPCinfo.uiStationID,
                                                                           mname,
                                                                           OPCinfo.bSlave_ID[j],
                                                                           (byte)channel,
                                                                           ref ulCounter) == M2M_RTU.NOERROR)
                                    {
                                        // Each 32-bit counter takes two registers, high word
                                        // first. For example, 0x00012345 on channel 1 writes
                                        // 0x0001 at base+34 and 0x2345 at base+35, with the usual
                                        // plus-one index.
                                        slave.DataStore.InputRegisters[(int)locationInfo + ((int)channel * 2) + 1] = (UInt16)(ulCounter >> 16);
                                        slave.DataStore.InputRegisters[(int)locationInfo + ((int)channel * 2) + 2] = (UInt16)(ulCounter);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        /////////////////////////////
                        if (cstation[i].station_info.online_flag == true)
                        {
                            logmsg = "[INFO]";
                            logmsg += "\r\nStation[" + i.ToString() + "] is offline.";
                            Log(logmsg);
                            
                            cstation[i].station_info.online_flag = false;
                        }
                    }
                }
                // Slot status is published at discrete input addresses 0 to max_station_per_page -
                // 1, one bit per slot of the current group.
                for (i = 0; i < M2M_RTU.max_station_per_page; i++)
                    slave.DataStore.InputDiscretes[(int)i + 1] = grp_station_status[i];

                // Module status follows at address 100 + slot * MAX_MODBUS_MODULE + module column.
                for (i = 0; i < M2M_RTU.max_station_per_page; i++)
                    for (j = 0; j < M2M_RTU.MAX_MODBUS_MODULE; j++)
                        slave.DataStore.InputDiscretes[(int)i * M2M_RTU.MAX_MODBUS_MODULE + (int)j + 100 + 1] = grp_modbus_status[i, j];

                // 等待使用者輸入'X'要求中斷程式 
                if (Console.KeyAvailable)
                {
                    ReadValue = Console.ReadKey(true);
                    switch (ReadValue.Key)
                    {
                        case ConsoleKey.X:
                            boSleep = false;
                            break;
                        default:
                            Console.WriteLine("unknow command : '{0}'", ReadValue.Key);
                            break;
                    }
                }
                // Sets the pace of the polling loop; each pass queries every station.
                Thread.Sleep(100);
            }

        // Reached after the loop ends or through goto from a setup failure. Every step checks for
        // null, so it works whatever was opened before.
        __end:
            #region Stop Modbus Service
            try
            {
                // The slave is disposed before the listener it was built on is stopped.
                if (slaveTcpListener != null)
                {
                    if (slave != null)
                        slave.Dispose();
                    slaveTcpListener.Stop();
                    /////////////////
                    slaveTcpListener = null;
                }
            }
            catch (SocketException socketException)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nStop Modbus Service Exception: " + socketException.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
            }
            #endregion
            ////////////////////////////////
            logmsg = "==== RTU_EKit_MB_Restful_Service stop ====";
            Log(logmsg);
            Console.WriteLine(logmsg);
            ////////////////////////////////
            #region Stop Web Service
            try
            {
                // Closing is attempted only on an opened host. A host that failed to open is left
                // as it is.
                if (webserviceHost != null && webserviceHost.State == CommunicationState.Opened)
                    webserviceHost.Close();
            }
            catch (SocketException socketException)
            {
                logmsg = "[ERROR]";
                logmsg += "\r\nStop Web Service Exception: " + socketException.ToString();
                Log(logmsg);
                Console.WriteLine(logmsg);
            }
            #endregion
            logmsg = "==== Web Service stop ====";
            Log(logmsg);
            Console.WriteLine(logmsg);
            ////////////////////////////////
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Runs for each incoming request before the reply is built. Only read-coils and
        /// read-holding-registers are handled. Other function codes are answered from whatever the
        /// polling loop last stored.
        /// </summary>
        private static void Modbus_Request_Event(object sender, ModbusSlaveRequestEventArgs e)
        {
            byte func = e.Message.FunctionCode;

            byte[] tmp = e.Message.MessageFrame;
            // A frame shorter than six bytes cannot carry both the start address and the quantity.
            if (tmp.Length < 6) return;

            // Bytes 2–3 and 4–5 of the frame are copied in reversed order, turning the big-endian
            // fields into little-endian pairs.
            byte[] Addr = new byte[2] { tmp[3], tmp[2] };
            byte[] Count = new byte[2] { tmp[5], tmp[4] };

            uint i, j, k, locationInfo;
            ulong ulData = 0;
            UInt16 usData = 0;
            Byte bType = 0, bRange = 0;

            switch (func)
            {
                //*不使用 Function code 04-07 找指標方式, 而是使用區塊更新機制  */
                //*限定IO卡內每一個模組每一個Page刷新的時間不得小於0.1秒   */
                case Modbus.Message.FunctionCodes.ReadCoils:
                    // Refreshes all DO coils of the current group at most once per 100 ms, however
                    // many reads arrive. Faster reads get the previous values.
                    if (DO_stopWatch.ElapsedMilliseconds > 100)
                        {
                            // The timer restarts before the device reads, so a slow refresh still
                            // counts from its own start.
                            DO_stopWatch.Reset();
                            DO_stopWatch.Start();
                            // Uses only the cached station data from the polling loop, so stations
                            // not yet seen online or from other groups are skipped.
                            for (i = 0; i < stationN; i++)
                            {
                                //從小站編號0開始
                                if (cstation[i].station_info.online_flag == false)
                                    continue;
                                if (cur_group != ((cstation[i].station_info.StationID - 1) / M2M_RTU.max_station_per_page))
                                    continue;
                                // Same slot-and-module addressing as the DI, AI and counter
                                // inputs: 1000 + slot * MODBUS_DEVICE_MAX_SIZE * 64 + module * 64.
                                k = (cstation[i].station_info.StationID - 1) % M2M_RTU.max_station_per_page;

                                for (j = 0; j < cstation[i].station_info.Modbus_Num; j++)
                                {
                                    if (cstation[i].station_info.mod[j].DO_Num > 0)
                                    {
                                        ////////////////////
                                        byte[] mname = Encoding.Default.GetBytes(cstation[i].station_info.mod[j].Modbus_Name);
                                        /////////////////
                                        locationInfo = 0x3E8 + k * M2M_RTU.MODBUS_DEVICE_MAX_SIZE * 64 + j * 64;
                                        // If the DO read fails, this module's coils keep their
                                        // previous values.
                                        if (M2M_RTU.GET_Modbus_DO(cstation[i].station_info.StationID,
                                                                       mname,
                                                                       cstation[i].station_info.mod[j].Slave_ID,
                                                                       ref ulData) != M2M_RTU.NOERROR)
                                            continue;
                                        // Shifts ulData right after each channel, so bit 0 always
                                        // holds channel z. Coils are stored at the Modbus address
                                        // plus one.
                                        for (uint z = 0; z < cstation[i].station_info.mod[j].DO_Num; z++)
                                        {
                                            if ((ulData & 0x1) != 0)
                                                slave.DataStore.CoilDiscretes[(int)(locationInfo + z) + 1] = true;
                                            else
                                                slave.DataStore.CoilDiscretes[(int)(locationInfo + z) + 1] = false;

                                            ulData >>= 1;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                        case Modbus.Message.FunctionCodes.ReadHoldingRegisters:
                        // Same 100 ms throttle as the DO refresh, applied to the AO holding
                        // registers.
                        if (AO_stopWatch.ElapsedMilliseconds > 100)
                        {
                            AO_stopWatch.Reset();
                            AO_stopWatch.Start();
                            for (i = 0; i < stationN; i++)
                            {
                                //從小站編號0開始
                                if (cstation[i].station_info.online_flag == false)
                                    continue;
                                if (cur_group != ((cstation[i].station_info.StationID - 1) / M2M_RTU.max_station_per_page))
                                    continue;
                                k = (cstation[i].station_info.StationID - 1) % M2M_RTU.max_station_per_page;

                                for (j = 0; j < cstation[i].station_info.Modbus_Num; j++)
                                {
                                    if (cstation[i].station_info.mod[j].AO_Num > 0)
                                    {
                                        locationInfo = 0x3E8 + k * M2M_RTU.MODBUS_DEVICE_MAX_SIZE * 64 + j * 64;
                                        ////////////////////
                                        byte[] mname = Encoding.Default.GetBytes(cstation[i].station_info.mod[j].Modbus_Name);
                                        /////////////////
                                        for (uint z = 0; z < cstation[i].station_info.mod[j].AO_Num; z++)
                                        {
                                            // AO values are read one channel at a time. A failed
                                            // channel skips only that register.
                                            if (M2M_RTU.GET_Modbus_AO_Channel(cstation[i].station_info.StationID,
                                                                                   mname,
                                                                                   cstation[i].station_info.mod[j].Slave_ID,
                                                                                   (byte)z,
                                                                                   ref bType,
                                                                                   ref bRange,
                                                                                   ref usData) != M2M_RTU.NOERROR)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                // Holding register base+z, stored with the usual
                                                // plus-one index, gets the AO value; the type and
                                                // range read alongside it are not stored.
                                                slave.DataStore.HoldingRegisters[(int)(locationInfo + z) + 1] = usData;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
            }
        }

        /// <summary>
        /// Runs after a client write has reached the data store. It maps the written addresses back
        /// to station, module and channel, then writes device outputs. Holding register 0 is
        /// reserved as the group selector.
        /// </summary>
        private static void Modbus_DataStoreWriteTo(object sender, DataStoreEventArgs e)
        {
            // StartAddress is the zero-based Modbus address, so it compares directly with the
            // block bases, which carry no plus-one.
            int sa = e.StartAddress;
            UInt32 j, k, l, LocationInfo;
            int iRet;
            Byte bValue = 0;
            UInt16 usValue = 0;

            try
            {
                switch (e.ModbusDataType)
                {
                    // A write starting at register 0 with a new value switches the group. If the
                    // value equals the current group, the write falls through and is treated like
                    // an AO write.
                    case ModbusDataType.HoldingRegister:
                        /////////////
                        if (sa == 0)
                            if (e.Data.B[0] != cur_group)
                            {
                                cur_group = e.Data.B[0];
                                // Clears indexes 1 to 65535 of all four areas, so no value from
                                // the previous group stays visible.
                                for (j = 0; j < 65535; j++)
                                {
                                    slave.DataStore.CoilDiscretes[(int)j + 1] = false;
                                    slave.DataStore.InputDiscretes[(int)j + 1] = false;
                                    slave.DataStore.HoldingRegisters[(int)j + 1] = 0;
                                    slave.DataStore.InputRegisters[(int)j + 1] = 0;
                                }
                                // The new group number is echoed at address 0 of both register
                                // areas, so clients can read back which group is active.
                                slave.DataStore.HoldingRegisters[1] = cur_group;
                                slave.DataStore.InputRegisters[1] = cur_group;
                                // A group switch writes no outputs, even if the same request
                                // carried more registers.
                                return;
                            }
                        /////////////
                        for (j = 0; j < stationN; j++)
                        {
                            //從小站編號0開始
                            if (cstation[j].station_info.online_flag == false)
                                continue;
                            // Writes reach only online stations in the current group, found
                            // through the cache filled by the polling loop.
                            if (cur_group != ((cstation[j].station_info.StationID - 1) / M2M_RTU.max_station_per_page))
                                continue;
                            k = (cstation[j].station_info.StationID - 1) % M2M_RTU.max_station_per_page;

                            for (l = 0; l < cstation[j].station_info.Modbus_Num; l++)
                            {
                                if (cstation[j].station_info.mod[l].AO_Num > 0)
                                {
                                    ////////////////////
                                    byte[] mname = Encoding.Default.GetBytes(cstation[j].station_info.mod[l].Modbus_Name);
                                    /////////////////
                                    LocationInfo = 0x3E8 + k * M2M_RTU.MODBUS_DEVICE_MAX_SIZE * 64 + l * 64;
                                    // Rough overlap test between the written range and this
                                    // module's AO block. The exact channel is chosen by the
                                    // address match below.
                                    if (((LocationInfo <= sa) &&
                                         ((LocationInfo + cstation[j].station_info.mod[l].AO_Num) >= sa)) ||
                                        ((LocationInfo >= sa) &&
                                         (LocationInfo <= (sa + e.Data.B.Count))))
                                        for (uint z = 0; z < cstation[j].station_info.mod[l].AO_Num; z++)
                                        {
                                            for (int v = 0; v < e.Data.B.Count; ++v)
                                            {
                                                // Matches each channel to a written register. For
                                                // example, with a block at 1064, AO_Num 4 and two
                                                // registers written at 1065, channel 1 gets B[0] and
                                                // channel 2 gets B[1].
                                                if ((LocationInfo + z) == (sa + v))
                                                {
                                                    usValue = e.Data.B[v];
                                                    iRet = M2M_RTU.WRITE_Modbus_AO_Channel(cstation[j].station_info.StationID,
                                                                                           mname,
                                                                                           cstation[j].station_info.mod[l].Slave_ID,
                                                                                           (byte)z,
                                                                                           usValue);
                                                    // A failed channel write is logged and the remaining
                                                    // channels are still written.
                                                    if (iRet != M2M_RTU.NOERROR)
                                                        Log("[ERROR]\r\nWRITE_Modbus_AO_Channel Failed !! Error code = " + iRet);
                                                    // Each channel takes at most one value per request.
                                                    break;
                                                }
                                            }
                                        }
                                }
                            }
                        }
                        break;
                    // Coil writes follow the same lookup as AO writes, using DO blocks and the
                    // boolean values in e.Data.A.
                    case ModbusDataType.Coil:
                        for (j = 0; j < stationN; j++)
                        {
                            //從小站編號0開始
                            if (cstation[j].station_info.online_flag == false)
                                continue;
                            if (cur_group != ((cstation[j].station_info.StationID - 1) / M2M_RTU.max_station_per_page))
                                continue;
                            k = (cstation[j].station_info.StationID - 1) % M2M_RTU.max_station_per_page;

                            for (l = 0; l < cstation[j].station_info.Modbus_Num; l++)
                            {
                                if (cstation[j].station_info.mod[l].DO_Num > 0)
                                {
                                    ////////////////////
                                    byte[] mname = Encoding.Default.GetBytes(cstation[j].station_info.mod[l].Modbus_Name);
                                    /////////////////
                                    LocationInfo = 0x3E8 + k * M2M_RTU.MODBUS_DEVICE_MAX_SIZE * 64 + l * 64;
                                    // Same overlap filter as for registers, sized by DO_Num and
                                    // the number of coils written.
                                    if (((LocationInfo <= sa) &&
                                         ((LocationInfo + cstation[j].station_info.mod[l].DO_Num) >= sa)) ||
                                        ((LocationInfo >= sa) &&
                                         (LocationInfo <= (sa + e.Data.A.Count))))
                                        for (uint z = 0; z < cstation[j].station_info.mod[l].DO_Num; z++)
                                        {
                                            for (int v = 0; v < e.Data.A.Count; ++v)
                                            {
                                                if ((LocationInfo + z) == (sa + v))
                                                {
                                                    // The device call takes the output state as a byte:
                                                    // 1 for on, 0 for off.
                                                    if (e.Data.A[v] == true)
                                                        bValue = 1;
                                                    else
                                                        bValue = 0;
                                                    iRet = M2M_RTU.WRITE_Modbus_DO_Channel(cstation[j].station_info.StationID,
                                                                                           mname,
                                                                                           cstation[j].station_info.mod[l].Slave_ID,
                                                                                           (byte)z,
                                                                                           bValue);
                                                    // As with AO writes, a failure is logged and the
                                                    // loop continues.
                                                    if (iRet != M2M_RTU.NOERROR)
                                                        Log("[ERROR]\r\nWRITE_Modbus_DO_Channel Failed !! Error code = " + iRet);
                                                    break;
                                                }
                                            }
                                        }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the handler is reported to both the console and the log, so a
                // failed write does not escape into the Modbus slave.
                Console.WriteLine(ex.Message);
                Log("[ERROR]\r\nModbus write Exception: " + ex.ToString());
            }
        }
    }
}
