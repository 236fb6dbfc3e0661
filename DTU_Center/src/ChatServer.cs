/*
 * Runs the TCP side of the station center: Start listens on Global.myIP and Global.iPort,
 * AcceptCallback wraps each connection in an AsyncClient kept in ClientList, and EndRead cuts its
 * byte stream into packets with PacketLength. Each packet must pass CheckPacketHeader, which also
 * strips SMS4 encryption in place, and CheckPacketModbusData; it is then held in the Global.RTData
 * slot found through its station ID. A held packet goes to ProcStationBuffer before a newer one
 * for that station overwrites it, and that method copies header and Modbus fields into RTData,
 * forwards them through vc2net, and writes database rows or follows an SD file upload. delClient
 * and CheckClientStatus close connections and clear their slot, and Start must fill sms4_key
 * before any packet is encoded or decoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Data.SqlClient;
using MySql.Data;

using System.Data;
using System.Windows.Forms;

using System.IO;
using System.Diagnostics;

namespace DTU_Center
{
    /// <summary>
    /// Sockets, the client list and the cipher key are static and shared by every instance, while
    /// dBActor, SDFileTemp and strStoreSDFileTemp belong to the instance whose callbacks run. So
    /// packet checks and processing started from different instances would each fill their own
    /// SDFileTemp.
    /// </summary>
    class ChatServer
    {
        //Encrypt 32 bit : SMS-4_DLL.dll
        private static readonly byte[] SMS4_Secret = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, //placeholder key
                                               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                               0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Passed unchanged as the last argument of every sms4_encrypt and sms4_decrypt call in
        /// this class, so encoding and decoding always use the same value.
        /// </summary>
        private const int SMS4_CRYPT_CYCLE = 2;
        /// <summary>
        /// Only Start writes this array. PacketLength, CheckPacketHeader and SendData read it, so
        /// Start must run before any encrypted packet is handled or sent.
        /// </summary>
        private static uint[] sms4_key = new uint[8];
        /// <summary>
        /// sms4_encode_data and sms4_decode_data read the result back from the same four-word array
        /// they pass in, so these native functions must work on the block in place.
        /// </summary>
        [DllImport("SMS4_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void sms4_encrypt(uint[] plaintext, uint[] key, int cycle);
        [DllImport("SMS4_DLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void sms4_decrypt(uint[] ciphertext, uint[] key, int cycle);

        /// <summary>
        /// The listening socket. Start creates it, AcceptCallback and reBeginAccept post accepts on
        /// it, and Close shuts it down. All are static, so there is one listener per process.
        /// </summary>
        public static Socket ServerSock;
        /// <summary>
        /// Receives status text from Start, Close and DefaultIP. It is set by Start or DefaultIP,
        /// whichever runs first.
        /// </summary>
        public static MainForm Frm;
        /// <summary>
        /// Overwritten by ProcStationBuffer for each file-list name it appends to
        /// Global.strStoreSDFileList, and for each size it writes back.
        /// </summary>
        public MainForm.strSTORESDFILE strStoreSDFileTemp;
        /// <summary>
        /// Written by CheckPacketModbusData for type 3 packets and again by ProcStationBuffer when
        /// it handles them, so it always holds the most recently parsed SD header.
        /// </summary>
        public MainForm.SDFILE SDFileTemp;
        /// <summary>
        /// Builds the SQL text that ProcStationBuffer runs for realtime packets.
        /// </summary>
        DBActor dBActor = new DBActor();

        /// <summary>
        /// True while an accept is posted on ServerSock. AcceptCallback clears it between EndAccept
        /// and the next BeginAccept, and reBeginAccept only reposts while it is false.
        /// </summary>
        public static bool isAcceptFlag = false;
        /// <summary>
        /// Every accepted socket is added here at accept time and removed by delClient. Code in
        /// this class touches it under lock(ClientList).
        /// </summary>
        public static List<AsyncClient> ClientList = new List<AsyncClient>();
        private static Mutex mutex_ClientList = new Mutex(true, "mutex_ClientList");

        /// <summary>
        /// Return codes of CheckPacketHeader and CheckPacketModbusData. EndRead treats 0 (NoError)
        /// as a pass and every other value as a failed packet.
        /// </summary>
        public class CPackErrorCode
        {
            public const int NoError = 0;
            public const int HeaderError = 1;
            public const int VerError = 2;
            public const int PacketTypeError = 3;
            public const int StationIdError = 4;
            public const int ModuleTypeError = 5;
            public const int NetInterfaceError = 6;
            public const int LengthError = 7;
            public const int TimeError = 8;
            public const int DataTimeError = 9;
            public const int HeartbeatTimeError = 10;
            public const int ModbusNumberError = 11;
            public const int GpsFlagError = 12;
            public const int CannotFindStaId = 13;

            public const int MBSlaveIdError = 20;
            public const int DiNumberError = 21;
            public const int DoNumberError = 22;
            public const int AiNumberError = 23;
            public const int AoNumberError = 24;
            public const int CounterNumberError = 25;

            public const int SDCmdTypeError = 30;
            public const int SDTotalPacketError = 31;
            public const int SDPacketIndexError = 32;
            public const int SDTotalFileError = 33;
            public const int SDFileCounterError = 34;

            public const int IsOnLine = 40;

            public const int CRC16Error = 50;
        }



        /// <summary>
        /// First drops every connected station (bConStatus 1, set by ProcStationBuffer for an
        /// initial packet), then every remaining entry in ClientList, and last closes the listener.
        /// </summary>
        public static void Close()
        {
            //delete all client connection
            for (int i = 0; i < Global.uiDeviceNum; ++i)
            {
                if (Global.RTData[i].bConStatus == 1)
                {
                    delClient(Global.RTData[i].ptrClient);
                }
            }
            //and the clients that never sent an initial packet
            lock (ClientList)
            {
                // The walk runs backward because delClient removes the entry from ClientList. lock
                // is re-entrant on the same thread, so delClient's own lock(ClientList) does not
                // block here.
                for (int i = ClientList.Count - 1; i >= 0; --i)
                {
                    delClient(ClientList[i]);
                }
            }
            // A failure closing the listener is only logged, so Close always returns normally once
            // the clients are gone.
            try
            {
                // Shutdown throws on a socket that is not connected, so it is only tried when
                // Connected is true; Close runs either way.
                if (ServerSock.Connected)
                {
                    ServerSock.Shutdown(SocketShutdown.Both);
                }

                ServerSock.Close();
                Frm.SetConStatus("Server closed");
            }
            catch (System.Exception ex)
            {
                LogMessage.addLogMsg("Warning<1-1> Close Server Socket Fails: " + ex.Message, (int)LogMessage.LogVerbType.Warning);
            }

        }

        /// <summary>
        /// Fills the cipher key, then binds, listens and posts one accept. The endpoint comes from
        /// Global.myIP and Global.iPort, which DefaultIP sets.
        /// </summary>
        public void Start(MainForm F)
        {
            //Encrypt 32 bit
            for (int i = 0; i < 8; i++)
            {
                // Little-endian packing: if bytes 4i to 4i+3 were 01 02 03 04, word i would be
                // 0x04030201. PacketLength, CheckPacketHeader and SendData depend on this word
                // order matching the stations.
                sms4_key[i] = (uint)SMS4_Secret[i * 4 + 3] << 24 | (uint)SMS4_Secret[i * 4 + 2] << 16 | (uint)SMS4_Secret[i * 4 + 1] << 8 | (uint)SMS4_Secret[i * 4];
            }

            Frm = F;
            ServerSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Bind fails with a SocketException if Global.myIP is not an address of this machine
            // or the port is taken. That error is caught below and leaves the server unstarted.
            IPEndPoint iep = new IPEndPoint(Global.myIP, Global.iPort);
            try
            {
                ServerSock.Bind(iep);
                ServerSock.Listen(Global.iListenSize);
                // The flag is set only after BeginAccept returns, so a throw here leaves it as it
                // was, and the catch blocks only log.
                ServerSock.BeginAccept(new AsyncCallback(AcceptCallback), null);
                isAcceptFlag = true;
                Frm.SetConStatus("Server Started");
                LogMessage.addLogMsg("Server Started (Local IP: " + Global.myIP.ToString() +
                    ", Local PORT: " + Global.iPort.ToString() + ")", (int)LogMessage.LogVerbType.Info);
            }
            catch (SocketException ex)
            {
                Frm.SetConStatus("Server closed");
                LogMessage.addLogMsg("Error<1-3-1> Fails to Start Server, IP maybe error (Local IP: " + Global.myIP.ToString() +
                    ", Local PORT: " + Global.iPort.ToString() + "), Err= " + ex.Message,
                    (int)LogMessage.LogVerbType.Error);
            }
            catch (System.Exception ex)
            {
                LogMessage.addLogMsg("Error<1-3-2> Fails to Start Server: " + ex.Message,
                    (int)LogMessage.LogVerbType.Error);
            }
        }

        /// <summary>
        /// Each finished accept wraps the socket in an AsyncClient, lists it, posts its first
        /// 1460-byte receive into socketBuffer, and then posts the next accept. So at most one
        /// accept is outstanding at a time.
        /// </summary>
        private void AcceptCallback(IAsyncResult Result)
        {
            try
            {
                Socket Sock = ServerSock.EndAccept(Result);
                // From here until BeginAccept is posted again, isServerAccept reports false, and
                // reBeginAccept would post a new accept.
                isAcceptFlag = false;
                Sock.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                AsyncClient newClient = new AsyncClient(Sock);
                lock (ClientList)
                {
                    ClientList.Add(newClient);
                }
                // The receive starts at offset 0 because a new client holds no partial packet yet.
                // EndRead later receives at iHeld with room 1460 - iHeld, so socketBuffer must
                // hold at least 1460 bytes.
                newClient.Sock.BeginReceive(newClient.socketBuffer, 0, 1460, SocketFlags.None,
                    new AsyncCallback(EndRead), newClient);
                // Re-posting the accept after the receive means a failure in the lines above skips
                // it, and the catch below tries again.
                ServerSock.BeginAccept(new AsyncCallback(AcceptCallback), null);
                isAcceptFlag = true;
            }
            catch (System.Exception ex)
            {
                LogMessage.addLogMsg("Warning<1-4> : " + ex.Message, (int)LogMessage.LogVerbType.Warning);
                // The cast throws for any exception that is not a SocketException. In that case
                // the inner catch runs and BeginAccept is not reposted here.
                try
                {
                    SocketException se = (SocketException)ex;
                    LogMessage.addLogMsg("Warning<1-4-1> : se.NativeErrorCode=" + se.NativeErrorCode.ToString() +
                        " / se.SocketErrorCode=" + se.SocketErrorCode.ToString(), (int)LogMessage.LogVerbType.Warning);
                    LogMessage.addLogMsg("Warning<1-4-2> : AcceptCallback exception, restart BeginAccept()", (int)LogMessage.LogVerbType.Warning);
                    ServerSock.BeginAccept(new AsyncCallback(AcceptCallback), null);
                    isAcceptFlag = true;
                }
                catch (System.Exception ex2)
                {
                    LogMessage.addLogMsg("Warning<1-4-4> : ServerSock.BeginAccept Error: " + ex2.Message, (int)LogMessage.LogVerbType.Warning);
                }
            }
        }

        /// <summary>
        /// Reports isAcceptFlag as last set by Start, AcceptCallback or reBeginAccept.
        /// </summary>
        public bool isServerAccept()
        {
            return isAcceptFlag;
        }

        /// <summary>
        /// Posts a new accept only when the flag says none is pending; calling it while one is
        /// pending does nothing. A failure is logged and the flag stays false, so a later call
        /// tries again.
        /// </summary>
        public void reBeginAccept()
        {
            if (isAcceptFlag == false)
            {
                try
                {
                    LogMessage.addLogMsg("Warning<1-4-5> : restart BeginAccept()", (int)LogMessage.LogVerbType.Warning);
                    ServerSock.BeginAccept(new AsyncCallback(AcceptCallback), null);
                    isAcceptFlag = true;
                }
                catch (System.Exception e)
                {
                    LogMessage.addLogMsg("Warning<1-4-6> : ServerSock.BeginAccept Error: " + e.Message, (int)LogMessage.LogVerbType.Warning);
                }
            }
        }

        /// <summary>
        /// Receive callback for one client. It adds the new bytes to those held from earlier reads,
        /// takes every complete packet in turn, checks it, stores it in the station slot, and then
        /// receives again after the bytes still held. CodecType reports which header
        /// CheckPacketHeader saw, 0 or 1.
        /// </summary>
        private void EndRead(IAsyncResult Result)
        {
            int CodecType = 0;  //0:一般/1:SMS4
            AsyncClient hdClient = (AsyncClient)Result.AsyncState;
            // delClient sets Sock to null, so a receive that completes after the client was
            // dropped returns here without touching the socket.
            if (hdClient.Sock == null)
            {
                return;
            }
            try
            {
                if (hdClient.Sock.Connected)
                {
                    // The remote address is read before EndReceive and passed to the checks only
                    // for their log messages.
                    string strAddr = hdClient.Sock.RemoteEndPoint.ToString();
                    // Size counts only the bytes new in this read; they sit after the iRecvLen
                    // bytes already held at the front of socketBuffer.
                    int Size = hdClient.Sock.EndReceive(Result);
                    if (Size > 0)
                    {
                        //A packet may come in pieces or share a read with the next: the bytes of an
                        //unfinished packet wait at the start of socketBuffer, whole ones are processed in turn.
                        int iPackLen, iHeld = hdClient.iRecvLen + Size;
                        // The loop ends when PacketLength returns 0 (no complete packet held) or
                        // when delClient inside it nulled the socket. Example: 120 held bytes with
                        // an 80-byte first packet give one pass, leave 40 bytes, and the loop ends
                        // unless those 40 form a whole packet.
                        while (hdClient.Sock != null && (iPackLen = PacketLength(hdClient.socketBuffer, iHeld)) > 0)
                        {
                            // Size becomes this packet's own length, which CheckPacketHeader may
                            // shrink by the fill of an encrypted packet. iPackLen keeps the length
                            // on the wire for the shift below.
                            Size = iPackLen;
                            // Passing -1 makes CheckPacketHeader find the slot from the packet's
                            // station ID in the configured device list.
                            int iRTIndex = -1;
                            ///////////////////////  Connecting Station Initial Packet
                            if (hdClient.RTindex < 0)
                            {
                                // A client with no slot yet is only accepted if its first packet
                                // passes both checks and the station's slot has no client. Any
                                // other first packet drops the connection.
                                if (CheckPacketHeader(ref hdClient.socketBuffer, ref Size, ref iRTIndex, strAddr, ref CodecType) == 0 &&
                                    CheckPacketModbusData(hdClient.socketBuffer, Size, ref iRTIndex, strAddr) == 0 &&
                                    Global.RTData[iRTIndex].ptrClient == null)
                                {
                                    //Station ID found and the data checked, copy data into array.
                                    Array.Copy(hdClient.socketBuffer, Global.RTData[iRTIndex].bBuffer, Size);
                                    // The packet waits in bBuffer with bufLen set;
                                    // ProcStationBuffer handles it later and clears bufLen.
                                    Global.RTData[iRTIndex].bufLen = Size;
                                    Global.RTData[iRTIndex].ptrClient = hdClient;
                                    // Binding RTindex moves every later packet from this client to
                                    // the branch below.
                                    hdClient.RTindex = iRTIndex;
                                    hdClient.codec_type = CodecType;
                                }
                                else
                                {
                                    LogMessage.addLogMsg("Warning<1-5-1> Init. Packet Error, Delete a unknown client", (int)LogMessage.LogVerbType.Warning);
                                    delClient(hdClient);
                                }
                            }
                            //////////////////////   Normal Packet
                            else
                            {
                                // A packet that fails a check here is skipped but the connection
                                // stays. The slot again comes from the packet's own station ID,
                                // not from hdClient.RTindex.
                                if (CheckPacketHeader(ref hdClient.socketBuffer, ref Size, ref iRTIndex, strAddr, ref CodecType) == 0 &&
                                    CheckPacketModbusData(hdClient.socketBuffer, Size, ref iRTIndex, strAddr) == 0)
                                {
                                    hdClient.codec_type = CodecType;
                                    //Station ID is the same but client one is not legal
                                    if (Global.RTData[iRTIndex].ptrClient == null)
                                    {
                                        // Links the station's slot to this client again when the
                                        // slot has no client.
                                        Global.RTData[iRTIndex].ptrClient = hdClient;
                                    }
                                    //Old packet is processed so write the new data into buffer
                                    if (Global.RTData[iRTIndex].bufLen <= 0)
                                    {
                                        // bufLen of 0 means ProcStationBuffer has already handled
                                        // the held packet, so the new one can overwrite bBuffer.
                                        Array.Copy(hdClient.socketBuffer, Global.RTData[iRTIndex].bBuffer, Size);
                                        Global.RTData[iRTIndex].bufLen = Size;
                                    }
                                    else  //Dispose old packet and then write the new data into buffer
                                    {
                                        // ProcStationBuffer reads bBuffer and clears bufLen, so it
                                        // must run before the copy, or the held packet would be
                                        // lost unprocessed.
                                        ProcStationBuffer(iRTIndex);
                                        Array.Copy(hdClient.socketBuffer, Global.RTData[iRTIndex].bBuffer, Size);
                                        Global.RTData[iRTIndex].bufLen = Size;
                                    }
                                }
                            }
                            // Array.Copy handles a source and target in the same array correctly,
                            // so the unread bytes after this packet move to the front. Example:
                            // 120 held bytes, 80 used, leaves 40 at offsets 0 to 39.
                            iHeld -= iPackLen;
                            Array.Copy(hdClient.socketBuffer, iPackLen, hdClient.socketBuffer, 0, iHeld);
                        }
                        // iRecvLen carries the held byte count into the next callback. The receive
                        // appends after those bytes, in the 1460 - iHeld bytes still free.
                        hdClient.iRecvLen = iHeld;
                        hdClient.Sock.BeginReceive(hdClient.socketBuffer, iHeld, 1460 - iHeld, SocketFlags.None,
                            new AsyncCallback(EndRead), hdClient);

                    }
                    //If sockBuffer = 0, client was disconnected
                    else
                    {
                        // A read of zero bytes means the peer closed the connection; the client is
                        // logged with its station ID if it had a slot, and then dropped.
                        int iStationID = 0;
                        if (hdClient.RTindex >= 0)
                        {
                            iStationID = Global.RTData[hdClient.RTindex].usStationID;
                            LogMessage.addLogMsg("Station [" + iStationID.ToString() + "] close the connection (Packet Len = " + Size.ToString() + ")", (int)LogMessage.LogVerbType.Info);
                        }
                        else
                        {
                            LogMessage.addLogMsg("Warning<1-5-2> Unknown Station close the connection : Packet Len = " + Size.ToString(), (int)LogMessage.LogVerbType.Warning);
                        }
                        delClient(hdClient);
                    }
                }
            }
            catch (SocketException ex)
            {
                // NativeErrorCode 10054 is the Winsock code for a connection reset by the peer. It
                // is logged at Info for a known station, and every other socket error as a
                // warning.
                if (ex.NativeErrorCode == 10054)
                {
                    int iStationID = 0;
                    if (hdClient.RTindex >= 0)
                    {
                        iStationID = Global.RTData[hdClient.RTindex].usStationID;
                        LogMessage.addLogMsg("Station [" + iStationID.ToString() + "] connection may be broken : " + ex.Message, (int)LogMessage.LogVerbType.Info);
                    }
                    else
                    {
                        LogMessage.addLogMsg("Warning<1-5-3> Unknown Station connection may be broken : " + ex.Message, (int)LogMessage.LogVerbType.Warning);
                    }
                }
                else
                {
                    LogMessage.addLogMsg("Warning<1-5-6> : " + ex.Message, (int)LogMessage.LogVerbType.Warning);
                }
                // Every socket error drops the client, and so does any other exception in the
                // catch below.
                delClient(hdClient);
            }
            catch (System.Exception e)
            {
                LogMessage.addLogMsg("Warning<1-5-4> : " + e.Message, (int)LogMessage.LogVerbType.Warning);
                delClient(hdClient);
            }
        }

        /// <summary>
        /// Closes the client socket, frees the station slot bound through RTindex, and removes the
        /// client from ClientList. A second call for the same client returns at the Sock null
        /// check.
        /// </summary>
        public static void delClient(AsyncClient hdClient)
        {
            int iStationIDIndex;
            try
            {
                if (hdClient == null)
                {
                    return;
                }
                if (hdClient.Sock == null)
                {
                    return;
                }
                if (hdClient.Sock.Connected)
                {
                    hdClient.Sock.Shutdown(SocketShutdown.Both);
                }
                hdClient.Sock.Close();
                // A null Sock marks the client as dead for EndRead, ProcStationBuffer and any
                // later delClient call.
                hdClient.Sock = null;
                

            }
            catch (System.Exception e)
            {
                LogMessage.addLogMsg("Warning<1-5-5> delete client fails: " + e.Message, (int)LogMessage.LogVerbType.Warning);
            }

            //Device Station is closed.
            iStationIDIndex = hdClient.RTindex;
            // The slot is cleared even when closing the socket threw. vc2net is told first because
            // it needs usStationID, which is zeroed next, so SearchStationIDIndex mode 1 no longer
            // finds the slot.
            if (iStationIDIndex >= 0)
            {
                vc2net.Set_ConStatus(Global.RTData[iStationIDIndex].usStationID, 0);
                Global.RTData[iStationIDIndex].bConStatus = 0;
                Global.RTData[iStationIDIndex].bTreeDisplayStatus = 0;
                Global.RTData[iStationIDIndex].usStationID = 0;
                Global.RTData[iStationIDIndex].ptrClient = null;
            }


            // Same lock as Close, AcceptCallback and CheckClientStatus, so the list is never
            // changed while one of them walks it.
            lock (ClientList)
            {
                ClientList.Remove(hdClient);
            }

            // When the message type is 2 and its slot index is the one being freed, the type drops
            // to 1; the index assignment keeps the same value.
            if (Global.iMsgType == 2)
            {
                if (Global.ilvStationIDIndex == iStationIDIndex)
                {
                    Global.iMsgType = 1;
                    Global.ilvStationIDIndex = iStationIDIndex;
                }
            }
        }

        /// <summary>
        /// Drops each connected station that has been silent past its limit, then each listed
        /// client whose isTimeout returns true. oldDateTime, the time of the last packet, is set by
        /// ProcStationBuffer.
        /// </summary>
        public static void CheckClientStatus()
        {
            //Check each device status
            int i = 0;
            long lCloseTime = 0;
            DateTime curDateTime = DateTime.Now;

            for (i = 0; i < Global.uiDeviceNum; ++i)
            {
                if (Global.RTData[i].bConStatus == 1)
                {
                    // Measures the time since the last processed packet; it is compared in seconds
                    // below.
                    TimeSpan timeSpan = curDateTime.Subtract(Global.RTData[i].oldDateTime);
                    // The limit is the smaller of heartbeat time and send time plus
                    // Global.iCloseTime, or send time plus iCloseTime when there is no heartbeat.
                    // Example: heartbeat 30, send 60, close 10 gives 40 seconds.
                    if (Global.RTData[i].usHeartbeatTime > 0)
                    {
                        if (Global.RTData[i].usHeartbeatTime < Global.RTData[i].uiSendTime)
                        {
                            lCloseTime = Global.RTData[i].usHeartbeatTime + Global.iCloseTime;
                        }
                        else
                        {
                            lCloseTime = Global.RTData[i].uiSendTime + Global.iCloseTime;
                        }
                    }
                    else
                    {
                        lCloseTime = Global.RTData[i].uiSendTime + Global.iCloseTime;
                    }

                    // Only a gap strictly longer than the limit drops the station. Example: with a
                    // 40-second limit, 40.5 seconds since the last packet is a timeout, 40 is not.
                    if (timeSpan.TotalSeconds > lCloseTime)
                    {
                        string RemoteEndPoint = Global.RTData[i].ptrClient.Sock.RemoteEndPoint.ToString();
                        LogMessage.addLogMsg("Error <1-6-1> : Station [" + Global.RTData[i].usStationID.ToString() +
                                             "] Time-out, disconnect it!! (" + RemoteEndPoint + ")",
                                             (int)LogMessage.LogVerbType.Error);
                        delClient(Global.RTData[i].ptrClient);
                    }
                }
            }
            // The walk runs backward because delClient removes entries. Each entry has its own
            // try, so one failure does not stop the rest.
            lock (ClientList)
            {
                for (i = ClientList.Count - 1; i >= 0; --i)
                {
                    try
                    {
                        if (ClientList[i] == null)
                        {
                            delClient(ClientList[i]);
                            continue;
                        }
                        //It's a unknown client and out of timer.
                        if (ClientList[i].isTimeout() == true)
                        {
                            // The endpoint is read before delClient closes the socket, because
                            // RemoteEndPoint throws on a closed socket.
                            string RemoteEndPoint = ClientList[i].Sock.RemoteEndPoint.ToString();
                            delClient(ClientList[i]);
                            LogMessage.addLogMsg("Warning <1-6-2> : Timeout, Close unknown client [no initial packet] :(" + RemoteEndPoint + ")",
                                                 (int)LogMessage.LogVerbType.Warning);
                        }
                    }
                    catch (System.Exception e)
                    {
                        LogMessage.addLogMsg("Warning<1-6-3> Client time-out & but del fail " + e.Message, (int)LogMessage.LogVerbType.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Plain packets are sent as given. For codec 1 the first 16 bytes become a header with the
        /// fill count at byte 15, the CRC is recomputed, and the rest is zero-padded to whole
        /// 16-byte blocks and encrypted. Example: 60 bytes give a fill of 4, a 48-byte encrypted
        /// body, and 64 bytes sent.
        /// </summary>
        public static void SendData(Socket Sock, byte[] bData, int iDataLen, int iCDCType)
        {
            if (Sock.Connected)
            {
                //SMS-4
                if (iCDCType == 1)
                {
                    // bData must hold at least 16 bytes, and iDataLen must include the two
                    // trailing CRC bytes.
                    ushort usCRC;
                    int i, iModBusLen;
                    byte bFill = 0;
                    // The caller's array is changed in place: its first 16 bytes and its last two
                    // bytes are overwritten before the copy is made.
                    for (i = 0; i < 16; ++i)
                    {
                        bData[i] = 0x23;
                    }

                    // The body length iDataLen - 16 has the same remainder modulo 16 as iDataLen,
                    // so this gives the zero padding the body needs. Example: 64 bytes give 0, 65
                    // give 15.
                    iModBusLen = iDataLen % 16;
                    if (iModBusLen > 0)
                    {
                        bFill = (byte)(16 - iModBusLen);
                    }

                    // Byte 15 carries the fill so the receiver can strip it. PacketLength and
                    // CheckPacketHeader read it at the same offset.
                    bData[15] = bFill;
                    // The CRC covers the new header and the unpadded body, and is stored low byte
                    // first in the last two bytes.
                    usCRC = CRC16.getCRC16(bData, 0, iDataLen - 2);
                    bData[iDataLen - 2] = (byte)(usCRC & 0xFF);
                    bData[iDataLen - 1] = (byte)((usCRC >> 8) & 0xFF);

                    byte[] modbusData;
                    // The new array starts zeroed, so its last bFill bytes stay zero and act as
                    // the padding.
                    byte[] bModbusTemp = new byte[(iDataLen + bFill - 16)];
                    Array.Copy(bData, 16, bModbusTemp, 0, iDataLen - 16);
                    // The body is now a whole number of 16-byte blocks, so sms4_encode_data
                    // encrypts all of it and leaves no bytes unencrypted.
                    modbusData = sms4_encode_data(sms4_key, bModbusTemp);
                    bModbusTemp = new byte[modbusData.Length + 16];
                    Array.Copy(bData, bModbusTemp, 16);
                    Array.Copy(modbusData, 0, bModbusTemp, 16, modbusData.Length);

                    // The local bData now refers to the new array, so the caller's array keeps the
                    // plain body.
                    bData = bModbusTemp;
                    iDataLen = bModbusTemp.Length;
                }

                // A socket that is not Connected gets nothing sent and no log entry. Send errors
                // appear only in EndSend.
                Sock.BeginSend(bData, 0, iDataLen, SocketFlags.None, new AsyncCallback(EndSend), Sock);
            }
        }


        /// <summary>
        /// Ends the asynchronous send started by SendData and logs a failure instead of throwing.
        /// </summary>
        public static void EndSend(IAsyncResult Result)
        {
            Socket Sock = (Socket)Result.AsyncState;
            try
            {
                Sock.EndSend(Result);
            }
            catch (System.Exception e)
            {
                LogMessage.addLogMsg("Warning<1-5-7> Send fails: " + e.Message, (int)LogMessage.LogVerbType.Warning);
            }
        }

        /// <summary>
        /// Mode 0 searches the configured device list, parsing each szStationID text
        /// (Convert.ToUInt32 throws on non-numeric text). Mode 1 searches the live RTData slots.
        /// Both return the first match, and any other mode returns -1.
        /// </summary>
        public static int SearchStationIDIndex(UInt32 uiStationID, int iMode)
        {
            //search table setting station id
            int i = 0;
            if (iMode == 0)
            {
                // CheckPacketHeader uses a mode 0 result directly as an RTData index, so
                // configured devices and RTData slots must share positions.
                for (i = 0; i < Global.strStoreDeviceList.Count; ++i)
                {
                    if (uiStationID == Convert.ToUInt32(Global.strStoreDeviceList[i].szStationID))
                    {
                        return i;
                    }
                }
            }
            else if (iMode == 1)
            {
                //search real time station id
                for (i = 0; i < Global.uiDeviceNum; ++i)
                {
                    if (uiStationID == Global.RTData[i].usStationID)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Copies a marshalled struct into a new array of exactly Marshal.SizeOf bytes; the project
        /// must allow unsafe code for the fixed block.
        /// </summary>
        public static byte[] Struct2Bytes(object obj)
        {
            int size = Marshal.SizeOf(obj);

            //create new array
            byte[] bytes = new byte[size];
            // fixed pins the array so the garbage collector cannot move it while StructureToPtr
            // writes through the pointer.
            unsafe
            {
                fixed (byte* pByte = &bytes[0])
                {
                    Marshal.StructureToPtr(obj, new IntPtr(pByte), true);
                }
            }

            return bytes;
        }



        /// <summary>
        /// Reads a struct of type t1 starting at index. Nothing here checks bounds, so the array
        /// must hold Marshal.SizeOf(t1) bytes from index.
        /// </summary>
        public static object Bytes2Struct(byte[] bytes, int index, Type t1)
        {
            unsafe
            {
                fixed (byte* pOnePacket = &bytes[index])
                {
                    return (Marshal.PtrToStructure(new IntPtr(pOnePacket), t1));
                }
            }
        }

        /// <summary>
        /// Reads the packet header from offset 0; every packet stage uses it to get length, type,
        /// station and module count.
        /// </summary>
        public static object Bytes2Struct(byte[] bytes)
        {
            unsafe
            {
                fixed (byte* pOnePacket = &bytes[0])
                {
                    return (Marshal.PtrToStructure(new IntPtr(pOnePacket), typeof(MainForm.STR_RTU_HEADER)));
                }
            }
        }

        /// <summary>
        /// Reads one module descriptor at iStartIndex; CopyMBData and CheckPacketModbusData step
        /// past it with Marshal.SizeOf.
        /// </summary>
        public static object Bytes2StructMB(byte[] bytes, int iStartIndex)
        {
            unsafe
            {
                fixed (byte* pOnePacket = &bytes[iStartIndex])
                {
                    return (Marshal.PtrToStructure(new IntPtr(pOnePacket), typeof(MainForm.MBINITDATATEMP)));
                }
            }
        }

        /// <summary>
        /// Reads the SD transfer header that follows the packet header in type 3 packets.
        /// </summary>
        public static object Bytes2StructSDFile(byte[] bytes, int iStartIndex)
        {
            unsafe
            {
                fixed (byte* pOnePacket = &bytes[iStartIndex])
                {
                    return (Marshal.PtrToStructure(new IntPtr(pOnePacket), typeof(MainForm.SDFILE)));
                }
            }
        }

        /// <summary>
        /// Picks the machine's first address whose text has no colon, that is the first IPv4 one,
        /// and always sets the port to 10000. If the lookup fails or finds no addresses, a message
        /// box is shown and Global.myIP keeps its earlier value.
        /// </summary>
        public static void DefaultIP(MainForm F)
        {
            Frm = F;

            //defaut ip settings
            try
            {
                // Resolving the machine's own name lists its IPv4 and IPv6 addresses.
                IPHostEntry ipHostInfo = Dns.GetHostEntry(Environment.MachineName);
                int i;
                if (ipHostInfo.AddressList.Length > 0)
                {
                    for (i = 0; i < ipHostInfo.AddressList.Length; ++i)
                    {
                        // IPv6 text always contains a colon. Each IPv6 entry seen before an IPv4
                        // one sets loopback, and an IPv4 entry found later replaces it, so a host
                        // with only IPv6 entries ends on loopback.
                        if (ipHostInfo.AddressList[i].ToString().IndexOf(":") == -1)
                        {
                            Global.myIP = ipHostInfo.AddressList[i];
                            break;
                        }
                        Global.myIP = IPAddress.Parse("127.0.0.1");
                    }
                }
                else
                {
                    MessageBox.Show("Get Local IP failed, please reset Local IP !(Toolbar -> Settings -> Local IP)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (SocketException se)
            {
                MessageBox.Show("Get Local IP failed, please reset Local IP !!(Toolbar -> Settings -> Local IP)", "Error:" + se.SocketErrorCode.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The port is fixed here no matter how the address lookup went.
            Global.iPort = 10000;
            Frm.SetIPStatus("Local IP: " + Global.myIP.ToString());
            Frm.SetPortStatus("Local PORT: " + Global.iPort.ToString());
        }

        /// <summary>
        /// Passes the number of configured devices to vc2net.
        /// </summary>
        public static void SetTotalStationNum()
        {
            //event table init station size
            vc2net.SET_Total_Station_NUM((uint)Global.strStoreDeviceList.Count);
        }

        //init station info (connected and disconnected)
        public static void SetStationTotalInfo(int StaIndex, int actionID)
        {
            // Arrays of 11 rows match the limit of 11 modules that CheckPacketHeader enforces.
            // Module names have 24 columns and AI and AO type tables 32.
            int i = 0, j = 0;
            UInt32 uiStationNameLength;
            byte[] tempData;
            //init station info
            byte[] SlaveId = new byte[11];
            byte[] DI_CNT = new byte[11];
            byte[] DO_CNT = new byte[11];
            byte[] AI_CNT = new byte[11];
            byte[] AO_CNT = new byte[11];
            byte[] COUNTER_CNT = new byte[11];
            UInt16[] Option = new UInt16[11];
            byte[,] MBModuleName = new byte[11, 24];
            byte[,] AIType = new byte[11, 32];
            byte[,] AOType = new byte[11, 32];
            byte[] AIDataFormat = new byte[11];
            byte[] AODataFormat = new byte[11];
            // On disconnect the station keeps its configured ID and name, but its module count,
            // module type and every table are sent as zero.
            if (actionID == 0)  //disconnect
            {
                // An index outside the device list sends nothing.
                if (StaIndex < Global.strStoreDeviceList.Count)
                {
                    //get name length
                    MainForm.strSTOREDEVICE DevInfoTemp = Global.strStoreDeviceList[StaIndex];
                    // UTF-16 bytes, so half their count is the name length in UTF-16 code units.
                    // Example: "AB" gives 4 bytes and a length of 2.
                    tempData = System.Text.Encoding.Unicode.GetBytes(DevInfoTemp.aliasName);
                    uiStationNameLength = (UInt32)tempData.Length / 2;

                    // UInt32.Parse throws if szStationID is not a number.
                    UInt32 uiStationID = UInt32.Parse(DevInfoTemp.szStationID);

                    for (i = 0; i < 11; ++i)
                    {
                        SlaveId[i] = 0;
                        DI_CNT[i] = 0;
                        DO_CNT[i] = 0;
                        AI_CNT[i] = 0;
                        AO_CNT[i] = 0;
                        COUNTER_CNT[i] = 0;
                        Option[i] = 0;
                        for (j = 0; j < 24; ++j)
                        {
                            MBModuleName[i, j] = 0;
                        }
                        for (j = 0; j < 32; ++j)
                        {
                            AIType[i, j] = 0;
                            AOType[i, j] = 0;
                        }
                        AIDataFormat[i] = 0;
                        AODataFormat[i] = 0;
                    }
                    vc2net._SET_StationID_Total_Info((uint)StaIndex, uiStationID, 0, 0, tempData, uiStationNameLength, SlaveId, DO_CNT, DI_CNT, AO_CNT, AI_CNT, COUNTER_CNT, Option, MBModuleName, AOType, AIType, AODataFormat, AIDataFormat);
                }
            }
            else    //connect
            {
                // Uses the module descriptors CopyMBData stored for the last initial packet. Rows
                // past bMBNum stay zero.
                MainForm.MBREALTIMEDATA[] MBDataTemp = Global.RTData[StaIndex].MBData;
                for (i = 0; i < Global.RTData[StaIndex].bMBNum; ++i)
                {
                    SlaveId[i] = MBDataTemp[i].bSlaveID;
                    DI_CNT[i] = MBDataTemp[i].bDICount;
                    DO_CNT[i] = MBDataTemp[i].bDOCount;
                    AI_CNT[i] = MBDataTemp[i].bAICount;
                    AO_CNT[i] = MBDataTemp[i].bAOCount;
                    COUNTER_CNT[i] = MBDataTemp[i].bCount;
                    // Only row 0 carries the GPS flag from the initial packet; all other rows get
                    // 0.
                    if (i == 0)
                    {
                        Option[i] = Global.RTData[StaIndex].usIsGPS;
                    }
                    else
                    {
                        Option[i] = 0;
                    }
                    // Only the first 20 of the 24 name columns are filled, matching the 20 bytes
                    // CopyMBData stores.
                    OneD2TwoDBytes(MBModuleName, i, MBDataTemp[i].bMBModuleName, 20);
                    OneD2TwoDBytes(AIType, i, MBDataTemp[i].bAIType, 32);
                    OneD2TwoDBytes(AOType, i, MBDataTemp[i].bAOType, 32);
                    AIDataFormat[i] = MBDataTemp[i].bAIDataFormat;
                    AODataFormat[i] = MBDataTemp[i].bAODataFormat;
                }

                tempData = System.Text.Encoding.Unicode.GetBytes(Global.strStoreDeviceList[StaIndex].aliasName);
                uiStationNameLength = (UInt32)tempData.Length / 2;
                // Both calls pass the DO counts before DI, AO before AI, and AO types before AI
                // types; any change must keep the two calls in the same order.
                vc2net._SET_StationID_Total_Info((UInt32)StaIndex, Global.RTData[StaIndex].usStationID, Global.RTData[StaIndex].bMBNum, Global.RTData[StaIndex].bModuleType,
                                                 tempData, uiStationNameLength, SlaveId, DO_CNT, DI_CNT, AO_CNT, AI_CNT, COUNTER_CNT, Option, MBModuleName, AOType, AIType,
                                                 AODataFormat, AIDataFormat);

            }
        }

        /// <summary>
        /// Copies header fields into the station slot. The packet type decides how usGPS is read:
        /// in type 0 it is the GPS flag, in type 1 the GPS data length, and types 2 and 3 leave
        /// both GPS fields alone.
        /// </summary>
        public static void CopyHeaderData(int iStationIDIndex, MainForm.STR_RTU_HEADER HeaderData)
        {
            Global.RTData[iStationIDIndex].bPacketVersion = HeaderData.bPacketVersion;
            Global.RTData[iStationIDIndex].usStationID = HeaderData.usStationID;
            Global.RTData[iStationIDIndex].bModuleType = HeaderData.bModuleType;
            // High nibble is the priority and low nibble the link method. Example: 0x21 gives
            // priority 2 and Ethernet, and any low nibble above 1 gives WiFi.
            Global.RTData[iStationIDIndex].bPriority = Convert.ToByte((HeaderData.bPriorityConMethod >> 4) & 0x0F);
            switch (HeaderData.bPriorityConMethod & 0x0F)
            {
                case 0:
                    Global.RTData[iStationIDIndex].linkMethod = "GPRS";
                    break;
                case 1:
                    Global.RTData[iStationIDIndex].linkMethod = "Ethernet";
                    break;
                default:
                    Global.RTData[iStationIDIndex].linkMethod = "WiFi";
                    break;
            }

            Global.RTData[iStationIDIndex].usPacketLen = HeaderData.usPacketLen;
            Global.RTData[iStationIDIndex].bYear = HeaderData.bYear;
            Global.RTData[iStationIDIndex].bMonth = HeaderData.bMonth;
            Global.RTData[iStationIDIndex].bDay = HeaderData.bDay;
            Global.RTData[iStationIDIndex].bHour = HeaderData.bHour;
            Global.RTData[iStationIDIndex].bMinute = HeaderData.bMinute;
            Global.RTData[iStationIDIndex].bSecond = HeaderData.bSecond;
            Global.RTData[iStationIDIndex].uiSendTime = HeaderData.uiSendTime;
            Global.RTData[iStationIDIndex].usHeartbeatTime = HeaderData.usHeartbeatTime;
            Global.RTData[iStationIDIndex].bMBNum = HeaderData.bMBNum;
            // usIsGPS keeps the flag from the last initial packet, so CopyMBData knows whether
            // later realtime packets carry GPS data.
            if (HeaderData.bPacketType == 0)
            {
                Global.RTData[iStationIDIndex].usIsGPS = HeaderData.usGPS;
                Global.RTData[iStationIDIndex].usGPS = 0;
            }
            else if (HeaderData.bPacketType == 1)
            {
                Global.RTData[iStationIDIndex].usGPS = HeaderData.usGPS;
            }
            Global.RTData[iStationIDIndex].bErrCode = HeaderData.bErrCode;
        }

        /// <summary>
        /// Walks the module blocks after the header, filling the station's MBData rows and pushing
        /// each data block to vc2net. The byte layout must stay in step with CheckPacketModbusData,
        /// which checked that this walk stays inside the packet.
        /// </summary>
        public void CopyMBData(int StaIndex, byte[] bData, int iDataLen)
        {
            int iPacketIndex = 0;
            MainForm.STR_RTU_HEADER HeaderData = (MainForm.STR_RTU_HEADER)(ChatServer.Bytes2Struct(bData));
            // Module blocks start right after the marshalled header.
            iPacketIndex = Marshal.SizeOf(HeaderData);
            int iMBModuleNum = HeaderData.bMBNum;
            UInt16 usPacketType = HeaderData.bPacketType;

            MainForm.MBINITDATATEMP Model = new MainForm.MBINITDATATEMP();
            //temp data storage
            MainForm.MBREALTIMEDATA[] RTDataTemp = Global.RTData[StaIndex].MBData;

            // Each module block is a descriptor, then in type 0 its AI and AO type bytes each
            // followed by one format byte, or in type 1 its DI, DO, AI, AO and counter data in
            // that order.
            for (int i = 0; i < iMBModuleNum; ++i)
            {
                Model = (MainForm.MBINITDATATEMP)Bytes2StructMB(bData, iPacketIndex);
                iPacketIndex += Marshal.SizeOf(Model);
                Array.Copy(Model.bMBModuleName, RTDataTemp[i].bMBModuleName, 20);
                RTDataTemp[i].bSlaveID = Model.bSlaveID;
                RTDataTemp[i].bValid = Model.bValid;
                RTDataTemp[i].bDICount = Model.bDICount;
                RTDataTemp[i].bDOCount = Model.bDOCount;
                RTDataTemp[i].bAICount = Model.bAICount;
                RTDataTemp[i].bAOCount = Model.bAOCount;
                RTDataTemp[i].bCount = Model.bCount;
                // Type 0 carries setup: one type byte per channel plus one format byte. Example: 4
                // AI channels take 5 bytes.
                if (usPacketType == 0)
                {
                    if (Model.bAICount > 0)
                    {
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bAIType, 0, Model.bAICount);
                        iPacketIndex += Model.bAICount;
                        RTDataTemp[i].bAIDataFormat = bData[iPacketIndex];
                        iPacketIndex += 1;
                    }
                    if (Model.bAOCount > 0)
                    {
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bAOType, 0, Model.bAOCount);
                        iPacketIndex += Model.bAOCount;
                        RTDataTemp[i].bAODataFormat = bData[iPacketIndex];
                        iPacketIndex += 1;
                    }
                }
                else if (usPacketType == 1)
                {
                    // Type 1 carries values: one bit per DI or DO, two bytes per AI or AO, four
                    // per counter. Example: 10 DI take 2 bytes, 3 AI take 6.
                    if (Model.bDICount > 0)
                    {
                        // CheckPacketModbusData caps each count at 32, so bit data never takes
                        // more than 4 bytes.
                        int NumOfByte = (((Model.bDICount + 7) >> 3) & 0xff);
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bDIData, 0, NumOfByte);
                        //buffer process for modbus DI
                        SetModbusDI(StaIndex, i);
                        iPacketIndex += NumOfByte;
                    }
                    if (Model.bDOCount > 0)
                    {
                        int NumOfByte = (((Model.bDOCount + 7) >> 3) & 0xff);
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bDOData, 0, NumOfByte);
                        //buffer process for modbus DO
                        SetModbusDO(StaIndex, i);
                        iPacketIndex += NumOfByte;
                    }
                    if (Model.bAICount > 0)
                    {
                        // Each AI value takes two bytes, so 32 channels take 64.
                        int NumOfByte = Model.bAICount << 1;
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bAIData, 0, NumOfByte);
                        //buffer process for modbus AI
                        SetModbusAI(StaIndex, i);
                        iPacketIndex += NumOfByte;
                    }
                    if (Model.bAOCount > 0)
                    {
                        int NumOfByte = Model.bAOCount << 1;
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bAOData, 0, NumOfByte);
                        //buffer process for modbus AO
                        SetModbusAO(StaIndex, i);
                        iPacketIndex += NumOfByte;
                    }
                    if (Model.bCount > 0)
                    {
                        // Each counter value takes four bytes.
                        int NumOfByte = Model.bCount << 2;
                        Array.Copy(bData, iPacketIndex, RTDataTemp[i].bCountData, 0, NumOfByte);
                        //buffer process for modbus Counter
                        SetModbusCounter(StaIndex, i);
                        iPacketIndex += NumOfByte;
                    }
                }
            }
            // GPS text follows the last module only in realtime packets from a station whose
            // initial packet set the flag. Its length is the header's usGPS, which
            // CheckPacketHeader keeps below 512.
            if (usPacketType == 1 && Global.RTData[StaIndex].usIsGPS == 1)
            {
                // The bytes after the copied text are zeroed so no text from an earlier longer fix
                // remains in the 512-byte buffer.
                Array.Copy(bData, iPacketIndex, Global.RTData[StaIndex].bGPRMCData, 0, HeaderData.usGPS);
                for (int i = HeaderData.usGPS; i < 512; ++i)
                {
                    Global.RTData[StaIndex].bGPRMCData[i] = 0;
                }
                //buffer process for GPS
                SetModbusGPS(StaIndex, 0);
            }
        }

        /// <summary>
        /// Returns the position of the first configured device whose alias equals SearchName
        /// exactly, or -1 when none does.
        /// </summary>
        public static int SearchDeviceName(string SearchName)
        {
            int i = 0;
            foreach (MainForm.strSTOREDEVICE DevInfoTemp in Global.strStoreDeviceList)
            {
                if (DevInfoTemp.aliasName == SearchName)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Each SetModbus method below forwards the station ID and one module's name, slave ID and
        /// valid flag to vc2net, with the data array of its own kind.
        /// </summary>
        public void SetModbusDI(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_DI(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].MBData[iMBIndex].bDIData);
        }

        public void SetModbusDO(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_DO(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].MBData[iMBIndex].bDOData);
        }
        public void SetModbusAI(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_AI(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].MBData[iMBIndex].bAIData);
        }
        public void SetModbusAO(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_AO(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].MBData[iMBIndex].bAOData);
        }
        public void SetModbusCounter(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_Counter(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].MBData[iMBIndex].bCountData);
        }

        /// <summary>
        /// GPS uses module 0's name, slave ID and valid flag (CopyMBData passes 0) together with
        /// the station's GPS buffer.
        /// </summary>
        public static void SetModbusGPS(int iStationIDIndex, int iMBIndex)
        {
            vc2net._SET_Modbus_GPS(Global.RTData[iStationIDIndex].usStationID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bMBModuleName, Global.RTData[iStationIDIndex].MBData[iMBIndex].bSlaveID, Global.RTData[iStationIDIndex].MBData[iMBIndex].bValid, Global.RTData[iStationIDIndex].bGPRMCData);
        }

        /// <summary>
        /// Copies len bytes of source into one row. source must hold len bytes, and len must not
        /// exceed the row width, or the indexing throws.
        /// </summary>
        public static void OneD2TwoDBytes(byte[,] destination, int destination_row, byte[] source, int len)
        {
            int i = 0;
            for (i = 0; i < len; ++i)
            {
                destination[destination_row, i] = source[i];
            }
        }

        //Encrypt 32-bit
        public static byte[] sms4_encode_data(uint[] key, byte[] bytes)
        {
            // Splits the input into 16-byte blocks of four words each, read in the machine's byte
            // order by BitConverter, and encrypts each block in place. Bytes past the last whole
            // block come back as zero. Example: 20 input bytes give one encrypted block and four
            // zero bytes.
            int i, j, cycles;
            uint[] plaintext = new uint[4];
            cycles = bytes.Length / 16;
            // Holds the encrypted words for every block before they are turned back into bytes.
            uint[] temp = new uint[bytes.Length / 4];
            for (i = 0; i < cycles; i++)
            {
                plaintext[0] = BitConverter.ToUInt32(bytes, i * 16);
                plaintext[1] = BitConverter.ToUInt32(bytes, i * 16 + 4);
                plaintext[2] = BitConverter.ToUInt32(bytes, i * 16 + 8);
                plaintext[3] = BitConverter.ToUInt32(bytes, i * 16 + 12);
                sms4_encrypt(plaintext, key, SMS4_CRYPT_CYCLE);
                for (j = 0; j < 4; j++)
                {
                    temp[i * 4 + j] = plaintext[j];
                }
            }

            // The second pass writes each word back in the same byte order, so decoding with
            // sms4_decode_data gives back the original blocks.
            byte[] ret = new byte[bytes.Length];
            for (i = 0; i < cycles; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    plaintext[j] = temp[i * 4 + j];
                    BitConverter.GetBytes(plaintext[j]).CopyTo(ret, i * 16 + j * 4);
                }
            }
            return ret;
        }
        //Decrypt 32-bit
        public static byte[] sms4_decode_data(uint[] key, byte[] bytes)
        {
            // Mirror of sms4_encode_data using sms4_decrypt. The caller's array is left unchanged,
            // and trailing bytes past whole blocks come back as zero.
            int i, j, cycles;
            uint[] ciphertext = new uint[4];
            // Only whole 16-byte blocks are decrypted.
            cycles = bytes.Length / 16;
            uint[] temp = new uint[bytes.Length / 4];
            for (i = 0; i < cycles; i++)
            {
                ciphertext[0] = BitConverter.ToUInt32(bytes, i * 16);
                ciphertext[1] = BitConverter.ToUInt32(bytes, i * 16 + 4);
                ciphertext[2] = BitConverter.ToUInt32(bytes, i * 16 + 8);
                ciphertext[3] = BitConverter.ToUInt32(bytes, i * 16 + 12);
                sms4_decrypt(ciphertext, key, SMS4_CRYPT_CYCLE);
                for (j = 0; j < 4; j++)
                {
                    temp[i * 4 + j] = ciphertext[j];
                }
            }

            byte[] ret = new byte[bytes.Length];
            for (i = 0; i < cycles; i++)
            {
                for (j = 0; j < 4; j++)
                {
                    ciphertext[j] = temp[i * 4 + j];
                    BitConverter.GetBytes(ciphertext[j]).CopyTo(ret, i * 16 + j * 4);
                }
            }
            return ret;
        }

        //Length of the first packet held in bData, 0 until all of it has come. Plain packets carry it at
        //offset 21, encrypted ones in their first SMS4 block, plus the fill at offset 15. A length no
        //packet can have gives all that is held, for the checks to refuse.
        public static int PacketLength(byte[] bData, int iHeld)
        {
            // While a packet is incomplete, iLen cannot exceed bData.Length (1460 for
            // socketBuffer), so EndRead's buffer always has room for the rest of it.
            int iLen;
            // The first byte alone decides the format, the same test CheckPacketHeader uses.
            bool bSMS4 = (bData[0] == Global.FixSMS4Header[0]);
            if (iHeld < (bSMS4 ? 32 : 23))
            {
                return 0;
            }
            // An encrypted length field sits in the first block after the 16-byte plain header, so
            // 32 bytes must be held. A plain one sits at offsets 21 and 22, so 23 must be held.
            if (bSMS4)
            {
                byte[] bBlock = new byte[16];
                Array.Copy(bData, 16, bBlock, 0, 16);
                // A copy of the block is decoded, so socketBuffer stays encrypted for
                // CheckPacketHeader. Offset 5 of the block is offset 21 of the packet, and adding
                // the fill gives the length on the wire. Example: 100 plus a fill of 12 gives 112.
                iLen = BitConverter.ToUInt16(sms4_decode_data(sms4_key, bBlock), 5) + bData[15];
            }
            else
            {
                iLen = BitConverter.ToUInt16(bData, 21);
            }
            // Giving back everything held makes EndRead pass all of it to the checks, which reject
            // it, and the buffer then empties.
            if (iLen < 49 || iLen > bData.Length)
            {
                return iHeld;
            }
            // Example: 60 bytes held of an 80-byte packet returns 0, and the next read appends the
            // missing 20.
            return (iLen <= iHeld) ? iLen : 0;
        }

        /// <summary>
        /// Checks one packet and returns 0 or a CPackErrorCode. An encrypted packet is decrypted in
        /// place, iDataLen loses the fill, and its header and CRC are rewritten in plain form, so
        /// CheckPacketModbusData and ProcStationBuffer see it like a plain packet. iStaIdIndex
        /// returns the matched slot.
        /// </summary>
        public int CheckPacketHeader(ref byte[] bData, ref int iDataLen, ref int iStaIdIndex, string strAddr, ref int iCDCType)
        {
            int i;
            ushort usCRC = 0;
            byte bFill = 0;
            // The caller stores this value as the client's codec type.
            iCDCType = 0; //0.一般/1.SMS4

            //Select fixed header type
            if (bData[0] == Global.FixHeader[0])
            {
                iCDCType = 0;   //General Header
            }
            if (bData[0] == Global.FixSMS4Header[0])
            {
                iCDCType = 1;   //Encrypted Header
            }

            //Compare header
            for (i = 0; i < Global.FixHeader.Length; i++)
            {
                // Byte 15 of an encrypted header is the fill count, so the comparison stops there.
                if (iCDCType == 1 && i == 15)    //bFill
                {
                    bFill = bData[i];
                    break;
                }
                // Each header byte may match either fixed header, so a mix of both is also
                // accepted.
                if (bData[i] != Global.FixHeader[i] && bData[i] != Global.FixSMS4Header[i])
                {
                    LogMessage.addLogMsg("Error<1-7-0> : The Protocol Error: Packet Header Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.HeaderError);
                }
            }

            //for SMS4
            if (iCDCType == 1)
            {
                //Compare length and CRC16
                if ((iDataLen < (49 + bFill)) || ((iDataLen % 4) != 0))
                {
                    LogMessage.addLogMsg("Error<1-7-2> : The Protocol Error: The Data Length Error, PacketLen=" + iDataLen.ToString() + "(" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.LengthError);
                }

                // Everything after the 16-byte header is decrypted back into bData, which is the
                // caller's socketBuffer. EndRead still advances by the wire length from
                // PacketLength, so the change in length here does not affect how far it moves.
                byte[] temp = new byte[iDataLen - 16];
                Array.Copy(bData, 16, temp, 0, iDataLen - 16);
                Array.Copy(sms4_decode_data(sms4_key, temp), 0, bData, 16, temp.Length);
                // The fill is removed from the length, so the CRC below is read from the end of
                // the real data. Example: 112 bytes with a fill of 12 leave 100.
                iDataLen = iDataLen - bFill;

                // The CRC covers every byte before its own two, and the stored value is read low
                // byte first.
                usCRC = CRC16.getCRC16(bData, 0, iDataLen - 2);
                if (usCRC != (((bData[iDataLen - 1] << 8) + bData[iDataLen - 2])))
                {
                    LogMessage.addLogMsg("Error<1-7-6> : The Protocol Error: CRC Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.CRC16Error);
                }

                // Putting the plain header in place changes covered bytes, so the CRC is
                // recomputed and the general check below passes on this rewritten packet.
                for (i = 0; i < Global.FixHeader.Length; i++)
                {
                    bData[i] = Global.FixHeader[i];
                }
                usCRC = CRC16.getCRC16(bData, 0, iDataLen - 2);
                bData[iDataLen - 2] = (byte)(usCRC & 0xFF);
                bData[iDataLen - 1] = (byte)((usCRC >> 8) & 0xFF);
            }

            MainForm.STR_RTU_HEADER HeaderData = (MainForm.STR_RTU_HEADER)(ChatServer.Bytes2Struct(bData));
            // 49 bytes is the smallest packet length accepted, the same bound PacketLength uses.
            if (HeaderData.usPacketLen < 49)
            {
                LogMessage.addLogMsg("Error<1-7-1> : The Protocol Error: The Data Length Error, PacketLen=" + HeaderData.usPacketLen.ToString() + " <49 (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.LengthError);
            }

            // Two packet versions are accepted, Global.bPacketVersion and Global.bPacketVersion_4.
            if ((HeaderData.bPacketVersion != Global.bPacketVersion) &&
               (HeaderData.bPacketVersion != Global.bPacketVersion_4))
            {
                LogMessage.addLogMsg("Error<1-7-3> : The Packet Version Error: must be 4 or 5 !!(" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.VerError);
            }

            // A length field larger than the bytes received fails. A smaller one is only logged
            // when Global.debugFlag is 1, and the CRC is then taken over the length field.
            if (HeaderData.usPacketLen > iDataLen)
            {
                LogMessage.addLogMsg("Error<1-7-4> : The Protocol Error: Packet_Len Field > Socket_Len(" + HeaderData.usPacketLen.ToString() + "/" + iDataLen.ToString() + ")(" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.LengthError);
            }
            if (HeaderData.usPacketLen < iDataLen)
            {
                if (Global.debugFlag == 1)
                {
                    LogMessage.addLogMsg("Warning<1-7-5> : Packet_Len Field < Socket_Len (" + HeaderData.usPacketLen.ToString() + "/" + iDataLen.ToString() + ")(" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                }
            }

            // Example: a CRC of 0x1234 must be stored as 0x34 at usPacketLen - 2 and 0x12 at
            // usPacketLen - 1.
            usCRC = CRC16.getCRC16(bData, 0, HeaderData.usPacketLen - 2);
            if (usCRC != (((bData[HeaderData.usPacketLen - 1] << 8) + bData[HeaderData.usPacketLen - 2])))
            {
                LogMessage.addLogMsg("Error<1-7-6> : The Protocol Error: CRC Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.CRC16Error);
            }

            if (HeaderData.bPacketType < 0 || HeaderData.bPacketType > 3)
            {
                LogMessage.addLogMsg("Error<1-7-7> : The Protocol Error: The Packet Type Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.PacketTypeError);
            }

            // Station ID 0 is refused; delClient also uses 0 to mark an empty slot.
            if (HeaderData.usStationID == 0)
            {
                LogMessage.addLogMsg("Error<1-7-8> : The Protocol Error: Station ID Error, Station ID = " + HeaderData.usStationID.ToString() + "(" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.StationIdError);
            }

            // EndRead always passes -1, so the slot is looked up by position in the configured
            // device list.
            if (iStaIdIndex < 0)
            {
                iStaIdIndex = SearchStationIDIndex(HeaderData.usStationID, 0);
            }
            if (iStaIdIndex < 0)
            {
                LogMessage.addLogMsg("Error<1-7-9> : The Protocol Error: can't find Station [" + HeaderData.usStationID.ToString() + "](" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.StationIdError);
            }

            // More than 11 modules would overflow the 11-row tables in SetStationTotalInfo.
            if (HeaderData.bMBNum > 11)
            {
                LogMessage.addLogMsg("Error<1-7-13> : The Protocol Error: Modbus Device Number>11 ,Station [" + HeaderData.usStationID.ToString() + "](" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.ModbusNumberError);
            }
            // usGPS must stay below 512 because CopyMBData copies that many bytes into the
            // 512-byte GPS buffer.
            if (HeaderData.usGPS >= 512)
            {
                LogMessage.addLogMsg("Error<1-7-12> : The Protocol Error: GPS Flag or Length Error ,Station [" + HeaderData.usStationID.ToString() + "](" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                return (CPackErrorCode.GpsFlagError);
            }
            return 0;
        }

        /// <summary>
        /// Walks the module blocks with the same layout as CopyMBData, without copying, to prove
        /// they fit in iDataLen and that every channel count is at most 32. For type 3 it checks
        /// the SD header instead and keeps it in SDFileTemp.
        /// </summary>
        public int CheckPacketModbusData(byte[] bData, int iDataLen, ref int iStaIdIndex, string strAddr)
        {
            int iPacketIndex = 0;
            int NumOfByte = 0;
            MainForm.STR_RTU_HEADER HeaderData = (MainForm.STR_RTU_HEADER)(ChatServer.Bytes2Struct(bData));
            iPacketIndex = Marshal.SizeOf(HeaderData);
            int iMBModuleNum = HeaderData.bMBNum;
            UInt16 usPacketType = HeaderData.bPacketType;

            // Only packet types 0 and 1 carry module blocks.
            if (usPacketType == 0 || usPacketType == 1)
            {
                MainForm.MBINITDATATEMP bMBInfoSizeTemp = new MainForm.MBINITDATATEMP();
                for (int i = 0; i < iMBModuleNum; ++i)
                {
                    // Each descriptor is checked to fit before Bytes2StructMB reads it, so a short
                    // packet fails here instead of reading past iDataLen.
                    if (iPacketIndex + Marshal.SizeOf(bMBInfoSizeTemp) > iDataLen)
                    {
                        LogMessage.addLogMsg("Error<1-8-6> : The Protocol Error: Modbus Data Length Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.LengthError;
                    }
                    bMBInfoSizeTemp = (MainForm.MBINITDATATEMP)Bytes2StructMB(bData, iPacketIndex);
                    // A limit of 32 keeps bit data within 4 bytes and type tables within their 32
                    // columns.
                    if (bMBInfoSizeTemp.bDICount > 32)
                    {
                        LogMessage.addLogMsg("Error<1-8-1> : The Protocol Error: DI Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.DiNumberError;
                    }
                    if (bMBInfoSizeTemp.bDOCount > 32)
                    {
                        LogMessage.addLogMsg("Error<1-8-2> : The Protocol Error: DO Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.DoNumberError;
                    }
                    if (bMBInfoSizeTemp.bAICount > 32)
                    {
                        LogMessage.addLogMsg("Error<1-8-3> : The Protocol Error: AI Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.AiNumberError;
                    }
                    if (bMBInfoSizeTemp.bAOCount > 32)
                    {
                        LogMessage.addLogMsg("Error<1-8-4> : The Protocol Error: AO Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.AoNumberError;
                    }
                    if (bMBInfoSizeTemp.bCount > 32)
                    {
                        LogMessage.addLogMsg("Error<1-8-5> : The Protocol Error: Counter Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                        return CPackErrorCode.CounterNumberError;
                    }
                    // These steps must add up the same bytes CopyMBData later reads. Example: type
                    // 0 with 4 AI and 2 AO adds 5 plus 3 after the descriptor.
                    iPacketIndex += Marshal.SizeOf(bMBInfoSizeTemp);
                    // Type 0 counts one type byte per channel plus one format byte each for AI and
                    // AO.
                    if (usPacketType == 0)
                    {
                        if (bMBInfoSizeTemp.bAICount > 0)
                        {
                            NumOfByte = bMBInfoSizeTemp.bAICount + 1;
                            iPacketIndex += NumOfByte;
                        }
                        if (bMBInfoSizeTemp.bAOCount > 0)
                        {
                            NumOfByte = bMBInfoSizeTemp.bAOCount + 1;
                            iPacketIndex += NumOfByte;
                        }
                    }
                    else if (usPacketType == 1)
                    {
                        if (bMBInfoSizeTemp.bDICount > 0)
                        {
                            NumOfByte = (((bMBInfoSizeTemp.bDICount + 7) >> 3) & 0xff);
                            iPacketIndex += NumOfByte;
                        }
                        if (bMBInfoSizeTemp.bDOCount > 0)
                        {
                            NumOfByte = (((bMBInfoSizeTemp.bDOCount + 7) >> 3) & 0xff);
                            iPacketIndex += NumOfByte;
                        }
                        if (bMBInfoSizeTemp.bAICount > 0)
                        {
                            NumOfByte = bMBInfoSizeTemp.bAICount << 1;
                            iPacketIndex += NumOfByte;
                        }
                        if (bMBInfoSizeTemp.bAOCount > 0)
                        {
                            NumOfByte = bMBInfoSizeTemp.bAOCount << 1;
                            iPacketIndex += NumOfByte;
                        }
                        if (bMBInfoSizeTemp.bCount > 0)
                        {
                            NumOfByte = bMBInfoSizeTemp.bCount << 2;
                            iPacketIndex += NumOfByte;
                        }
                    }
                }
                // The total is checked once after the last module, against a length that still
                // includes the two CRC bytes.
                if (iPacketIndex > iDataLen)
                {
                    LogMessage.addLogMsg("Error<1-8-6> : The Protocol Error: Modbus Data Length Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return CPackErrorCode.LengthError;
                }
            }
            else if (usPacketType == 2)
            {
                // A heartbeat carries only the header, so there is nothing more to check.
                return (CPackErrorCode.NoError);
            }
            else if (usPacketType == 3)
            {
                // The SD header is read at the end of the packet header. Its command must be 0 to
                // 7, the package total nonzero, the index no greater than the total, and the file
                // number no greater than the file total.
                SDFileTemp = (MainForm.SDFILE)(ChatServer.Bytes2StructSDFile(bData, iPacketIndex));
                iPacketIndex += Marshal.SizeOf(SDFileTemp);
                if (SDFileTemp.bCmd < 0 || SDFileTemp.bCmd > 7)
                {
                    LogMessage.addLogMsg("Error<1-8-10> : The Protocol Error: Command Type Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.SDCmdTypeError);
                }

                // A total of zero would make any index check meaningless, so it is refused first.
                if (SDFileTemp.uiPackageTotal == 0)
                {
                    LogMessage.addLogMsg("Error<1-8-11> : The Protocol Error: SD Packet Total Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.SDTotalPacketError);
                }

                // The index may equal the total, so the last package of N carries index N.
                if (SDFileTemp.uiPackageIndex > SDFileTemp.uiPackageTotal)
                {
                    LogMessage.addLogMsg("Error<1-8-12> : The Protocol Error: SD Packet Index Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.SDPacketIndexError);
                }

                if (SDFileTemp.usFileNum > SDFileTemp.uiFileTotalNum)
                {
                    LogMessage.addLogMsg("Error<1-8-14> : The Protocol Error: SD File Number Error (" + strAddr + ")", (int)LogMessage.LogVerbType.Debug);
                    return (CPackErrorCode.SDFileCounterError);
                }


            }
            return (CPackErrorCode.NoError);
        }

        /// <summary>
        /// Handles the packet held in the station's bBuffer by its type, then sets bufLen to 0 so
        /// EndRead can store the next one directly. Without a live client the packet is dropped and
        /// only bufLen is cleared.
        /// </summary>
        public void ProcStationBuffer(int StaIndex)
        {
            EndPoint ClientEP = null;
            byte[] bData = Global.RTData[StaIndex].bBuffer;
            MainForm.STR_RTU_HEADER HeaderData = new MainForm.STR_RTU_HEADER();
            AsyncClient hdClient = Global.RTData[StaIndex].ptrClient;
            try
            {
                // Each early return clears bufLen, so EndRead stops calling this method for a
                // packet that cannot be processed.
                if (hdClient == null)
                {
                    Global.RTData[StaIndex].bufLen = 0;
                    return;
                }
                if (hdClient.Sock == null)
                {
                    Global.RTData[StaIndex].bufLen = 0;
                    return;
                }
                if (hdClient.Sock.Connected == false)
                {
                    Global.RTData[StaIndex].bufLen = 0;
                    return;
                }
                ClientEP = hdClient.Sock.RemoteEndPoint;
            }
            catch (System.Exception)
            {
                Global.RTData[StaIndex].bufLen = 0;
                return;
            }

            // The listener is IPv4, so the endpoint text is address:port and splitting at the
            // single colon gives both parts.
            string[] RemoteIPinfo = ClientEP.ToString().Trim().Split(':');
            string szRemoteIP = RemoteIPinfo[0];
            string szRemotePort = RemoteIPinfo[1];
            HeaderData = (MainForm.STR_RTU_HEADER)ChatServer.Bytes2Struct(bData);
            // Every processed packet, heartbeats included, resets the time CheckClientStatus uses
            // for its timeout.
            Global.RTData[StaIndex].oldDateTime = DateTime.Now;
            // Type 0 sets up the station, type 1 stores realtime values, type 2 only refreshes the
            // header, and type 3 carries SD file traffic.
            switch (HeaderData.bPacketType)
            {
                //normal : 0
                case 0:
                    // The header is copied before the module blocks because CopyMBData reads
                    // usIsGPS, which this packet type sets.
                    CopyHeaderData(StaIndex, HeaderData);
                    CopyMBData(StaIndex, bData, Global.RTData[StaIndex].bufLen);
                    Global.RTData[StaIndex].szIP = szRemoteIP;
                    Global.RTData[StaIndex].szPORT = szRemotePort;
                    LogMessage.addLogMsg("Station [" + Global.RTData[StaIndex].usStationID.ToString() +
                        "] established the connection!!(" + Global.RTData[StaIndex].linkMethod +
                        ") (IP: " + szRemoteIP + ", PORT: " + szRemotePort + ")", (int)LogMessage.LogVerbType.Info);

                    //COM connection : 
                    SetStationTotalInfo(StaIndex, 1);
                    // bConStatus 1 is what Close and CheckClientStatus look for; it is set only
                    // after vc2net has the station's full description.
                    Global.RTData[StaIndex].bConStatus = 1;
                    vc2net.Set_ConStatus(Global.RTData[StaIndex].usStationID, 1);
                    Global.RTData[StaIndex].bTreeDisplayStatus = 0;
                    break;

                //realtime : 
                case 1:
                    // Realtime values go into RTData and vc2net before any database write, so a
                    // database failure does not lose the live values.
                    CopyHeaderData(StaIndex, HeaderData);
                    CopyMBData(StaIndex, bData, Global.RTData[StaIndex].bufLen);
                    if (Global.RTData[StaIndex].bErrCode == 1)
                    {
                        LogMessage.addLogMsg("Error<1-9-1> : Station [" + Global.RTData[StaIndex].usStationID.ToString() +
                                             "] SD card had no space!! (IP: " + szRemoteIP + ", PORT: " + szRemotePort + ")", (int)LogMessage.LogVerbType.Warning);
                    }
                    int iMBNum = 0;

                    // The packet year is counted from 2000, so a bYear of 24 gives 2024.
                    vc2net.SET_DateTime(Global.RTData[StaIndex].usStationID, 2000 + Global.RTData[StaIndex].bYear, Global.RTData[StaIndex].bMonth, Global.RTData[StaIndex].bDay,
                                Global.RTData[StaIndex].bHour, Global.RTData[StaIndex].bMinute, Global.RTData[StaIndex].bSecond);

                    
                    iMBNum = Global.RTData[StaIndex].bMBNum;
                    // Rows are written only when both Global flags are false; otherwise the
                    // realtime packet updates only memory and vc2net.
                    if (Global.SqlIfDisconnected == false && Global.SqlIfOverwrite == false)
                    {
                        if (Global.SqlType == "mssql")  //SQL
                        {
                            // A new connection is opened for each realtime packet and disposed in
                            // the finally block below.
                            SqlConnection DatabaseCon = new SqlConnection("Data Source=" + Global.SqlIpAddr +
                                                                            "," + Global.SqlPortNumber +
                                                                           ";Network Library=DBMSSOCN" +
                                                                           ";Initial Catalog=" + Global.SqlDbName +
                                                                           ";User ID=" + Global.SqlUserName +
                                                                           ";Password=" + Global.SqlPass);
                            SqlCommand Cmd = null;
                            try
                            {
                                DatabaseCon.Open();
                                Cmd = DatabaseCon.CreateCommand();
                                string CommString;
                                // One row for the station, then one for each module, built by
                                // dBActor from the values just copied into RTData.
                                CommString = dBActor.getSqlStrComm(StaIndex);
                                Cmd.CommandText = CommString;
                                Cmd.ExecuteNonQuery();
                                // iMBNum is bMBNum from this packet's header, so there is one
                                // module row for each module block it carried.
                                for (int k = 0; k < iMBNum; ++k)
                                {
                                    CommString = dBActor.getSqlStrModbus(StaIndex, k);
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                }
                                
                                // The last-record row is updated if one exists for the station, or
                                // else inserted as a placeholder. So a station's first realtime
                                // packet only creates the row, and the next one fills it.
                                string szStationID = Global.RTData[StaIndex].usStationID.ToString();
                                int last_record_num = 0;
                                CommString = "SELECT station_id FROM station_last_record WHERE station_id = " + szStationID;
                                Cmd.CommandText = CommString;
                                SqlDataReader last_record_Reader = Cmd.ExecuteReader();
                                while (last_record_Reader.Read())
                                {
                                    if (false == last_record_Reader[0].Equals(System.DBNull.Value))
                                    {
                                        last_record_num = 1;
                                    }
                                }
                                last_record_Reader.Close();


                                // io_data is the text of every module's last values joined inside
                                // one pair of quotes.
                                if (last_record_num == 1)   //process REPLACE
                                {
                                    CommString = "UPDATE station_last_record SET ";

                                    string SqlCmdLastComm = dBActor.getMsSqlStrLastComm(StaIndex);
                                    CommString += SqlCmdLastComm;

                                    string szIOData = "'";
                                    string SqlCmdLastMODBUS = "";
                                    for (int k = 0; k < iMBNum; ++k)
                                    {
                                        SqlCmdLastMODBUS = dBActor.getSqlStrLastModbus(StaIndex, k);
                                        szIOData += SqlCmdLastMODBUS;
                                    }
                                    szIOData += "'";
                                    CommString = CommString + ",io_data = " + szIOData;
                                    CommString = CommString + " WHERE station_id='" + szStationID + "'";
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                }
                                else    //process INSERT
                                {
                                    // The placeholder row has empty fields and a fixed time, and
                                    // is overwritten by the UPDATE branch on the next realtime
                                    // packet.
                                    CommString = "Insert into station_last_record values('" + szStationID + "','','','2000-01-01 00:00:00')";
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                }



                                DatabaseCon.Close();
                            }
                            catch (SqlException ex)
                            {
                                LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                            }
                            catch (System.Exception e)
                            {
                                LogMessage.addLogMsg("SQL Error: " + e.ToString(), (int)LogMessage.LogVerbType.Error);
                            }
                            finally
                            {
                                // Dispose closes the connection even when a statement threw before
                                // the Close above.
                                if (DatabaseCon != null)
                                {
                                    DatabaseCon.Dispose();
                                }
                            }
                            // The same writes go to a second server when its database name,
                            // address and user are all set. A failure there is logged without
                            // affecting the first write.
                            if (String.IsNullOrWhiteSpace(Global.SqlDbNameBackup) == false &&
                                String.IsNullOrWhiteSpace(Global.SqlIpAddrBackup) == false &&
                                String.IsNullOrWhiteSpace(Global.SqlUserNameBackup) == false)
                            {
                                DatabaseCon = new SqlConnection("Data Source=" + Global.SqlIpAddrBackup +
                                                                            "," + Global.SqlPortNumberBackup +
                                                                           ";Network Library=DBMSSOCN" +
                                                                           ";Initial Catalog=" + Global.SqlDbNameBackup +
                                                                           ";User ID=" + Global.SqlUserNameBackup +
                                                                           ";Password=" + Global.SqlPassBackup);

                                try
                                {
                                    DatabaseCon.Open();
                                    Cmd = DatabaseCon.CreateCommand();
                                    string CommString;
                                    CommString = dBActor.getSqlStrComm(StaIndex);
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                    for (int k = 0; k < iMBNum; ++k)
                                    {
                                        CommString = dBActor.getSqlStrModbus(StaIndex, k);
                                        Cmd.CommandText = CommString;
                                        Cmd.ExecuteNonQuery();
                                    }
                                    
                                    string szStationID = Global.RTData[StaIndex].usStationID.ToString();
                                    int last_record_num = 0;
                                    CommString = "SELECT station_id FROM station_last_record WHERE station_id = " + szStationID;
                                    Cmd.CommandText = CommString;
                                    SqlDataReader last_record_Reader = Cmd.ExecuteReader();
                                    while (last_record_Reader.Read())
                                    {
                                        if (false == last_record_Reader[0].Equals(System.DBNull.Value))
                                        {
                                            last_record_num = 1;
                                        }
                                    }
                                    last_record_Reader.Close();


                                    if (last_record_num == 1)   //process REPLACE
                                    {
                                        CommString = "UPDATE station_last_record SET ";

                                        string SqlCmdLastComm = dBActor.getMsSqlStrLastComm(StaIndex);
                                        CommString += SqlCmdLastComm;

                                        string szIOData = "'";
                                        string SqlCmdLastMODBUS = "";
                                        for (int k = 0; k < iMBNum; ++k)
                                        {
                                            SqlCmdLastMODBUS = dBActor.getSqlStrLastModbus(StaIndex, k);
                                            szIOData += SqlCmdLastMODBUS;
                                        }
                                        szIOData += "'";
                                        CommString = CommString + ",io_data = " + szIOData;
                                        CommString = CommString + " WHERE station_id='" + szStationID + "'";
                                        Cmd.CommandText = CommString;
                                        Cmd.ExecuteNonQuery();
                                    }
                                    else    //process INSERT
                                    {
                                        CommString = "Insert into station_last_record values('" + szStationID + "','','','2000-01-01 00:00:00')";
                                        Cmd.CommandText = CommString;
                                        Cmd.ExecuteNonQuery();
                                    }



                                    DatabaseCon.Close();
                                }
                                catch (SqlException ex)
                                {
                                    LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                }
                                catch (System.Exception e)
                                {
                                    LogMessage.addLogMsg("SQL Error: " + e.ToString(), (int)LogMessage.LogVerbType.Error);
                                }
                                finally
                                {
                                    if (DatabaseCon != null)
                                    {
                                        DatabaseCon.Dispose();
                                    }
                                }
                            }
                        }
                        else if (Global.SqlType == "mysql")  //MySql
                        {
                            // MySQL uses one REPLACE statement for the last-record row, so this
                            // path needs no SELECT to check whether the row exists.
                            MySql.Data.MySqlClient.MySqlConnection DatabaseCon = new MySql.Data.MySqlClient.MySqlConnection("server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName);
                            MySql.Data.MySqlClient.MySqlCommand Cmd = null;
                            try
                            {
                                DatabaseCon.Open();
                                Cmd = DatabaseCon.CreateCommand();
                                string CommString;
                                CommString = dBActor.getSqlStrComm(StaIndex);
                                Cmd.CommandText = CommString;
                                Cmd.ExecuteNonQuery();
                                for (int k = 0; k < iMBNum; ++k)
                                {
                                    CommString = dBActor.getSqlStrModbus(StaIndex, k);
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                }

                                
                                // REPLACE inserts the row or replaces the one with the same key,
                                // so every packet rewrites the station's last record.
                                CommString = "REPLACE station_last_record SET ";
                                string SqlCmdLastComm = dBActor.getSqlStrLastComm(StaIndex);
                                CommString += SqlCmdLastComm;

                                string szIOData = "'";
                                string SqlCmdLastMODBUS = "";
                                for (int k = 0; k < iMBNum; ++k)
                                {
                                    SqlCmdLastMODBUS = dBActor.getSqlStrLastModbus(StaIndex, k);
                                    szIOData += SqlCmdLastMODBUS;
                                }
                                szIOData += "'";
                                CommString = CommString + ",`io_data` = " + szIOData;

                                // Every statement built here is logged at Warning level before it
                                // runs.
                                LogMessage.addLogMsg("SQL LAST: " + CommString, (int)LogMessage.LogVerbType.Warning);
                                Cmd.CommandText = CommString;
                                Cmd.ExecuteNonQuery();

                                DatabaseCon.Close();
                            }
                            catch (MySql.Data.MySqlClient.MySqlException ex)
                            {
                                LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                            }
                            catch (System.Exception e)
                            {
                                LogMessage.addLogMsg("SQL Error: " + e.ToString(), (int)LogMessage.LogVerbType.Error);
                            }
                            finally
                            {
                                if (DatabaseCon != null)
                                {
                                    DatabaseCon.Dispose();
                                }
                            }

                            // Same rule as the SQL Server path: the backup write runs only when
                            // name, address and user are all set.
                            if (String.IsNullOrWhiteSpace(Global.SqlDbNameBackup) == false &&
                                String.IsNullOrWhiteSpace(Global.SqlIpAddrBackup) == false &&
                                String.IsNullOrWhiteSpace(Global.SqlUserNameBackup) == false)
                            {
                                DatabaseCon = new MySql.Data.MySqlClient.MySqlConnection("server=" + Global.SqlIpAddrBackup +
                                                                                        ";port=" + Global.SqlPortNumberBackup +
                                                                                        ";uid=" + Global.SqlUserNameBackup +
                                                                                        ";pwd=" + Global.SqlPassBackup +
                                                                                        ";database=" + Global.SqlDbNameBackup);
                                try
                                {
                                    DatabaseCon.Open();
                                    Cmd = DatabaseCon.CreateCommand();
                                    string CommString;
                                    CommString = dBActor.getSqlStrComm(StaIndex);
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();
                                    for (int k = 0; k < iMBNum; ++k)
                                    {
                                        CommString = dBActor.getSqlStrModbus(StaIndex, k);
                                        Cmd.CommandText = CommString;
                                        Cmd.ExecuteNonQuery();
                                    }
                                    
                                    CommString = "REPLACE station_last_record SET ";
                                    string SqlCmdLastComm = dBActor.getSqlStrLastComm(StaIndex);
                                    CommString += SqlCmdLastComm;

                                    string szIOData = "'";
                                    string SqlCmdLastMODBUS = "";
                                    for (int k = 0; k < iMBNum; ++k)
                                    {
                                        SqlCmdLastMODBUS = dBActor.getSqlStrLastModbus(StaIndex, k);
                                        szIOData += SqlCmdLastMODBUS;
                                    }
                                    szIOData += "'";
                                    CommString = CommString + ",`io_data` = " + szIOData;

                                    LogMessage.addLogMsg("SQL LAST: " + CommString, (int)LogMessage.LogVerbType.Warning);
                                    Cmd.CommandText = CommString;
                                    Cmd.ExecuteNonQuery();

                                    DatabaseCon.Close();
                                }
                                catch (MySql.Data.MySqlClient.MySqlException ex)
                                {
                                    LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                }
                                catch (System.Exception e)
                                {
                                    LogMessage.addLogMsg("SQL Error: " + e.ToString(), (int)LogMessage.LogVerbType.Error);
                                }
                                finally
                                {
                                    if (DatabaseCon != null)
                                    {
                                        DatabaseCon.Dispose();
                                    }
                                }
                            }
                        }
                    }
                    break;

                //heartbeat : 2
                case 2:
                    // Heartbeats refresh header fields such as the heartbeat and send times that
                    // CheckClientStatus uses.
                    CopyHeaderData(StaIndex, HeaderData);
                    break;
                //SD : 3
                case 3:
                    // SD packets are handled only from the station in Global.usSDStationID.
                    // Packets from any other station count toward dropping that station's
                    // connection.
                    CopyHeaderData(StaIndex, HeaderData);
                    // Every accepted SD packet refreshes Global.dtUploadSDTimeOut and resets the
                    // shared error counter.
                    if (Global.RTData[StaIndex].usStationID == Global.usSDStationID)
                    {
                        int ieachloc = 0;
                        // One extra byte holds a terminating zero after each fixed-size name.
                        byte[] bFileNameTemp = new byte[Global.iSDFileNameSize + 1];
                        int iPacketIndex = Marshal.SizeOf(HeaderData);
                        SDFileTemp = (MainForm.SDFILE)(ChatServer.Bytes2StructSDFile(bData, iPacketIndex));
                        iPacketIndex += Marshal.SizeOf(SDFileTemp);
                        // The SD header is read again at the same offset CheckPacketModbusData
                        // used, and the data after it starts at iPacketIndex.
                        Global.dtUploadSDTimeOut = System.DateTime.Now;
                        switch (SDFileTemp.bCmd)
                        {
                            // Command 0 carries usFileNum names of Global.iSDFileNameSize bytes
                            // each, appended to the file list. tsSDFileTime measures from the
                            // first package, the one with index 0.
                            case 0:
                                if (Global.uiSDPacketIndex == 0)
                                {
                                    Global.dtOldTime = System.DateTime.Now;
                                }
                                Global.tsSDFileTime = DateTime.Now - Global.dtOldTime;
                                Global.uiSDPackageTotal = SDFileTemp.uiPackageTotal;
                                Global.uiSDPacketIndex = SDFileTemp.uiPackageIndex;
                                Global.uiTotalFiles = SDFileTemp.uiFileTotalNum;
                                for (int i = 0; i < SDFileTemp.usFileNum; ++i)
                                {
                                    ieachloc = Global.iSDFileNameSize * i;
                                    Array.Copy(bData, iPacketIndex + ieachloc, bFileNameTemp, 0, Global.iSDFileNameSize);
                                    bFileNameTemp[Global.iSDFileNameSize] = 0;
                                    // The decoded name keeps the trailing zero character. Commands
                                    // 1 and 2 build their names the same way, so the comparisons
                                    // still match.
                                    strStoreSDFileTemp.szSDFileName = System.Text.Encoding.Default.GetString(bFileNameTemp);
                                    strStoreSDFileTemp.szSDFileSize = null;
                                    strStoreSDFileTemp.bIsReadFileName = false;
                                    Global.strStoreSDFileList.Add(strStoreSDFileTemp);
                                }
                                break;
                            // Command 1 reports a file's size in the uiFileTotalNum field. The
                            // matching list entry is rebuilt with the size, keeping its read flag.
                            case 1:
                                Array.Copy(bData, iPacketIndex, bFileNameTemp, 0, Global.iSDFileNameSize);
                                bFileNameTemp[Global.iSDFileNameSize] = 0;
                                for (int i = 0; i < Global.strStoreSDFileList.Count; ++i)
                                {
                                    if (Global.strStoreSDFileList[i].szSDFileName.CompareTo(System.Text.Encoding.Default.GetString(bFileNameTemp)) == 0)
                                    {
                                        strStoreSDFileTemp.szSDFileName = Global.strStoreSDFileList[i].szSDFileName;
                                        strStoreSDFileTemp.bIsReadFileName = Global.strStoreSDFileList[i].bIsReadFileName;
                                        strStoreSDFileTemp.szSDFileSize = SDFileTemp.uiFileTotalNum.ToString();
                                        // The list element is assigned again as a whole, so the
                                        // new size is stored in the list.
                                        Global.strStoreSDFileList[i] = strStoreSDFileTemp;
                                        break;
                                    }
                                }
                                break;
                            // Command 2 carries one data chunk. A total that changed, or an index
                            // that is not the previous one plus 1, is logged but still taken.
                            // Example: after index 4, index 6 warns and is stored.
                            case 2:
                                if (SDFileTemp.uiPackageIndex != 0)
                                {
                                    if (Global.uiSDPackageTotal != SDFileTemp.uiPackageTotal)
                                    {
                                        LogMessage.addLogMsg("WARNING<1-9-2> : Station [" + Global.RTData[StaIndex].usStationID.ToString() +
                                                             "] SD total package number is not match!(" + Global.uiSDPackageTotal.ToString() +
                                                             "!=" + SDFileTemp.uiPackageTotal.ToString() +
                                                             ") (IP: " + szRemoteIP + ", PORT: " + szRemotePort + ")", (int)LogMessage.LogVerbType.Warning);
                                    }
                                    // Index 0 skips the sequence checks, so a transfer can start
                                    // over from the beginning.
                                    if ((Global.uiSDPacketIndex + 1) != SDFileTemp.uiPackageIndex)
                                    {
                                        LogMessage.addLogMsg("WARNING<1-9-3> : Station [" + Global.RTData[StaIndex].usStationID.ToString() +
                                                             "] SD package index not +1 !!(" + Global.uiSDPacketIndex.ToString() +
                                                             "!=" + SDFileTemp.uiPackageIndex.ToString() +
                                                             " in " + Global.uiSDPackageTotal.ToString() + ") (IP: " + szRemoteIP +
                                                             ", PORT: " + szRemotePort + ")", (int)LogMessage.LogVerbType.Warning);
                                    }

                                }
                                if (Global.uiSDPacketIndex == 0)
                                {
                                    Global.dtOldTime = System.DateTime.Now;
                                }
                                Global.tsSDFileTime = DateTime.Now - Global.dtOldTime;
                                Global.uiSDPackageTotal = SDFileTemp.uiPackageTotal;
                                Global.uiSDPacketIndex = SDFileTemp.uiPackageIndex;
                                // In this command usFileNum holds the chunk's data length, and the
                                // data follows the file name.
                                Global.iSDDataSize = SDFileTemp.usFileNum;
                                Array.Copy(bData, iPacketIndex, bFileNameTemp, 0, Global.iSDFileNameSize);
                                bFileNameTemp[Global.iSDFileNameSize] = 0;
                                iPacketIndex += Global.iSDFileNameSize;
                                for (int i = 0; i < Global.strStoreSDFileList.Count; ++i)
                                {
                                    if (Global.strStoreSDFileList[i].szSDFileName.CompareTo(System.Text.Encoding.Default.GetString(bFileNameTemp)) == 0)
                                    {
                                        // The chunk is copied only when its file name is in the
                                        // list, and a zero is written after it.
                                        Array.Copy(bData, iPacketIndex, Global.bUploadSDFileData, 0, Global.iSDDataSize);
                                        Global.bUploadSDFileData[Global.iSDDataSize] = 0;
                                        break;
                                    }
                                }
                                break;
                            // Commands 3 to 7 only record the command value in Global.bSDFileErr.
                            case 3:
                                Global.bSDFileErr = SDFileTemp.bCmd;
                                break;
                            case 4:
                                Global.bSDFileErr = SDFileTemp.bCmd;
                                break;
                            case 5:
                                Global.bSDFileErr = SDFileTemp.bCmd;
                                break;
                            case 6:
                                Global.bSDFileErr = SDFileTemp.bCmd;
                                break;
                            case 7:
                                Global.bSDFileErr = SDFileTemp.bCmd;
                                break;
                        }
                        // A good SD packet resets the counter of SD packets from other stations.
                        Global.iSDErrorCounter = 0;
                    }
                    else
                    {
                        // The counter is shared by all stations. From zero, four stray packets
                        // raise it to 4, and the fifth drops that connection and resets it.
                        if (Global.iSDErrorCounter > 3)
                        {
                            Global.iSDErrorCounter = 0;
                            LogMessage.addLogMsg("WARNING<1-9-4> : Station [" + Global.RTData[StaIndex].usStationID.ToString() +
                                                 "] Close this connection. Upload SD packet Error! (IP: " + szRemoteIP + ", PORT: " +
                                                 szRemotePort + ")", (int)LogMessage.LogVerbType.Error);
                            delClient(hdClient);
                        }
                        else
                        {
                            ++Global.iSDErrorCounter;
                        }
                    }
                    break;
            }
            // Cleared after every packet type, so EndRead can store the next packet without
            // calling this method first.
            Global.RTData[StaIndex].bufLen = 0;
        }

        /// <summary>
        /// Formats the first len bytes as &lt;XX&gt; pairs, for example 0x0A and 0xFF give
        /// "&lt;0A&gt;&lt;FF&gt;". len must not exceed the array length.
        /// </summary>
        public static string ByteArr2HexStr(byte[] byteArray, int len)
        {
            StringBuilder sb = new StringBuilder(byteArray.Length * 2);
            for (int i = 0; i < len; i++)
            {
                byte b = byteArray[i];
                sb.AppendFormat("<{0:X2}>", b);
            }
            return sb.ToString();
        }
    }
}
