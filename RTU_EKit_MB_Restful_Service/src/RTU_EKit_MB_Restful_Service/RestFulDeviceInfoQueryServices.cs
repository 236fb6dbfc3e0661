/*
 * Exposes the Modbus modules attached to RTU stations over REST by turning each request into calls
 * to the M2M_RTU library. Each operation first reads the station count and walks the stations by
 * index with GET_StationID_Total_Info, matching on the station ID each record reports. GetInfo and
 * SetInfo then find a Modbus slave ID within that station and build the module-name bytes that the
 * per-module read and write calls take. GetInfo reads DI, DO, AI, AO, counter, GPS and clock
 * values into comma-separated strings, and GetNum summarizes every station. SetInfo checks a
 * request key against the one given to the constructor before it writes any outputs.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Activation;
using M2M_RTU_NET;

namespace RTU_EKit_MB_Restful_Service
{
    /// <summary>
    /// One instance serves every request and handles calls one at a time, so all callers share the
    /// WebKey field and the methods never run concurrently. Exception details are passed back to
    /// clients in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults=true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class RestFulDeviceInfoQueryServices : RestFulDeviceInfoQuery
    {
        /// <summary>
        /// SetInfo compares this key against RestFulSInfo.WebKey. Only the constructor assigns it.
        /// </summary>
        private string WebKey = "";

        public RestFulDeviceInfoQueryServices(string Key)
        {
            WebKey = Key;
        }

        /// <summary>
        /// Expects sid as "stationID,slaveID", so "5,2" reads Modbus slave 2 on station 5. The
        /// result starts with Status "invalid" and every data field "null". It comes back unchanged
        /// when the input is malformed, when the station or slave is not found, or when the station
        /// lookup fails with a code other than NOT_CONN.
        /// </summary>
        public RestFulGInfo GetInfo(string sid)
        {
            int i,j,rc;
            UInt32 StationIdx;
            UInt32 Total_Station_Num = 0;
            bool find_flag = false;
            M2M_RTU.OPC_Total_Info Total_Info = new M2M_RTU.OPC_Total_Info();
            
            RestFulGInfo ginfoR = new RestFulGInfo();

            ginfoR.Status = "invalid";
            ginfoR.DI = "null";
            ginfoR.DO = "null";
            ginfoR.AI = "null";
            ginfoR.AO = "null";
            ginfoR.Counter = "null";
            ginfoR.GPS = "null";
            ginfoR.ModbusName = "null";
            ginfoR.DateTime = "null";

            // Split on ','; each part must parse as a number (UInt32.TryParse allows spaces around
            // it, so "5, 2" reads as 5 and 2).
            String[] qid = sid.Split(',');
            // Exactly two parts are required, so "5" or "5,2,1" returns the invalid result.
            if (qid.Length!=2) return ginfoR; 

            UInt32 id1,id2;
            if ((UInt32.TryParse(qid[0], out id1)==false)||(UInt32.TryParse(qid[1], out id2)==false)) return ginfoR;

            // Stations are addressed by index 0..count-1, and the ID inside each record is what is
            // matched against id1. Index and ID therefore need not agree.
            M2M_RTU.GET_Total_Station_NUM(ref Total_Station_Num);
            for (StationIdx=0; StationIdx<Total_Station_Num; StationIdx++)
            {
                rc=M2M_RTU.GET_StationID_Total_Info(StationIdx, ref Total_Info);
                // Only the first station with a matching ID is used, because the break after the
                // switch ends the scan.
                if (Total_Info.uiStationID==id1)
                {
                    switch (rc)
                    {
                        case M2M_RTU.NOERROR:
                            string name;
                            byte[] name_byte;
                            byte[] GPS_Data=new byte[512];
                            UInt64 IO_Data=0;
                            UInt32 Ctr=0;
                            ushort A2DData = 0;
                            byte AIFaultType = 0;
                            byte AISensorStatus = 0;
                            int F_year = 0, F_month = 0, F_day = 0, F_hour = 0, F_minute = 0, F_second = 0;
                            // On a match, i keeps the module's index, which then indexes every
                            // per-module array below. Without a match, i equals uiModbus_Num,
                            // nothing is read and Status stays "invalid".
                            for (i=0; i<Total_Info.uiModbus_Num; i++)
                            {
                                if (Total_Info.bSlave_ID[i]==id2)
                                {
                                    find_flag = true;
                                    break;
                                }
                            }

                            if (find_flag==true)
                            {
                                name = Program.GetModbus_Module_Name(Total_Info.bModbus_Module_Name, i);
                                // The per-module calls identify a module by this name, in the
                                // system default encoding, together with the station ID and the
                                // slave ID.
                                name_byte = System.Text.Encoding.Default.GetBytes(name);

                                // Every read below sets Status in turn: NOERROR makes it "online",
                                // NOT_CONN makes it "offline", and any other code leaves it as it
                                // was. The final value therefore reflects the last read that
                                // returned one of those two codes.
                                if (Total_Info.bDI_Num[i]>0)
                                {
                                    rc = M2M_RTU.GET_Modbus_DI(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], ref IO_Data);
                                    if (rc==M2M_RTU.NOERROR)
                                    {
                                        ginfoR.Status = "online";

                                        ginfoR.DI = "";
                                        for (j=0; j<Total_Info.bDI_Num[i]; j++)
                                        {
                                            if (j!=0) ginfoR.DI+=",";

                                            // Bits are taken least significant first, so IO_Data
                                            // 0b101 with three inputs gives "1,0,1". Bits beyond
                                            // the channel count are ignored.
                                            if ((IO_Data&0x1)!=0)
                                                ginfoR.DI+="1";
                                            else
                                                ginfoR.DI+="0";

                                            IO_Data=IO_Data>>1;
                                        }
                                    }
                                    else if (rc==M2M_RTU.NOT_CONN)
                                        ginfoR.Status = "offline";
                                }


                                // Uses the same encoding as DI, with one character per output
                                // channel.
                                if (Total_Info.bDO_Num[i]>0)
                                {
                                    rc=M2M_RTU.GET_Modbus_DO(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], ref IO_Data);
                                    if (rc==M2M_RTU.NOERROR)
                                    {
                                        ginfoR.Status = "online";

                                        ginfoR.DO="";
                                        for (j=0; j<Total_Info.bDO_Num[i]; j++)
                                        {
                                            if (j!=0) ginfoR.DO+=",";

                                            if ((IO_Data&0x1)!=0)
                                                ginfoR.DO+="1";
                                            else
                                                ginfoR.DO+="0";

                                            IO_Data=IO_Data>>1;
                                        }
                                    }
                                    else if (rc==M2M_RTU.NOT_CONN)
                                        ginfoR.Status = "offline";
                                }

                                // Each analog channel is read separately by index, and its raw
                                // A2DData is appended in decimal. Fault type and sensor status are
                                // read but not reported.
                                if (Total_Info.bAI_Num[i]>0)
                                {
                                    ginfoR.AI="";
                                    for (j=0; j<Total_Info.bAI_Num[i]; j++)
                                    {
                                        rc=M2M_RTU.GET_Modbus_AI_Channel(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], (byte)j, ref AIFaultType, ref AISensorStatus, ref A2DData);
                                        if (rc==M2M_RTU.NOERROR)
                                        {
                                            ginfoR.Status = "online";

                                            if (j!=0) ginfoR.AI+=",";

                                            ginfoR.AI+=A2DData.ToString();
                                        }
                                        else if (rc==M2M_RTU.NOT_CONN)
                                        {
                                            // Discards the channels already collected, so a
                                            // disconnected module reports "null" rather than a
                                            // partial list, and skips the remaining channels.
                                            ginfoR.Status = "offline";
                                            ginfoR.AI="null";
                                            break;
                                        }
                                    }
                                }
                                    
                                if (Total_Info.bAO_Num[i]>0)
                                {
                                    ginfoR.AO="";
                                    for (j=0; j<Total_Info.bAO_Num[i]; j++)
                                    {
                                        // AO channels reuse the AI variables and follow the same
                                        // rules, including the reset to "null" on NOT_CONN.
                                        rc=M2M_RTU.GET_Modbus_AO_Channel(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], (byte)j, ref AIFaultType, ref AISensorStatus, ref A2DData);
                                        if (rc==M2M_RTU.NOERROR)
                                        {
                                            ginfoR.Status = "online";

                                            if (j!=0) ginfoR.AO+=",";

                                            ginfoR.AO+=A2DData.ToString();
                                        }
                                        else if (rc==M2M_RTU.NOT_CONN)
                                        {
                                            ginfoR.Status = "offline";
                                            ginfoR.AO="null";
                                            break;
                                        }
                                    }
                                }

                                if (Total_Info.bCounter_Num[i]>0)
                                {
                                    ginfoR.Counter = "";
                                    for (j=0; j<Total_Info.bCounter_Num[i]; j++)
                                    {
                                        // Each counter is a 32-bit value appended in decimal, one
                                        // per channel, and it also resets to "null" on NOT_CONN.
                                        rc=M2M_RTU.GET_Modbus_Counter_Channel(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], (byte)j, ref Ctr);
                                        if (rc==M2M_RTU.NOERROR)
                                        {
                                            ginfoR.Status = "online";

                                            if (j!=0) ginfoR.Counter+=",";

                                            ginfoR.Counter+=Ctr.ToString();
                                        }
                                        else if (rc==M2M_RTU.NOT_CONN)
                                        {
                                            ginfoR.Status = "offline";
                                            ginfoR.Counter = "null";
                                            break;
                                        }
                                    }
                                }

                                // GPS is read only for modules whose usEnGPS entry is nonzero.
                                if (Total_Info.usEnGPS[i]>0)
                                {
                                    rc=M2M_RTU.GET_Modbus_GPS(Total_Info.uiStationID, name_byte, Total_Info.bSlave_ID[i], GPS_Data);
                                    if (rc==M2M_RTU.NOERROR)
                                    {
                                        ginfoR.Status = "online";

                                        // The whole 512-byte buffer is decoded with the default
                                        // encoding, and NUL characters are trimmed from both ends.
                                        ginfoR.GPS=System.Text.Encoding.Default.GetString(GPS_Data).Trim('\0');
                                    }
                                    else if (rc==M2M_RTU.NOT_CONN)
                                        ginfoR.Status = "offline";
                                }

                                // The name is set whenever the module is found, even if every read
                                // failed.
                                ginfoR.ModbusName = name;

                                // The clock is read per station, not per module. Its parts are
                                // joined without zero padding, so minute 4 appears as "4". On
                                // failure DateTime stays "null".
                                rc=M2M_RTU.GET_DateTime(Total_Info.uiStationID,ref F_year, ref F_month, ref F_day, ref F_hour, ref F_minute, ref F_second);
                                if (rc == M2M_RTU.NOERROR)
                                {
                                    ginfoR.DateTime = F_year.ToString() + "/" + F_month.ToString() + "/" + F_day.ToString() + " " + F_hour.ToString() + ":" + F_minute.ToString() + ":" + F_second.ToString();
                                }

                            }
                            break;
                        // The station lookup reported no connection, so only Status changes and no
                        // module data is read.
                        case M2M_RTU.NOT_CONN:
                            ginfoR.Status = "offline";
                            break;
                        default:
                            // Any other code from the station lookup returns the result as it
                            // stands, with Status "invalid".
                            return ginfoR;
                    }
                    break;
                }
            }


            return ginfoR;
        }

        /// <summary>
        /// Builds one entry per station index in parallel arrays. For a station whose modules are
        /// named A and B at slave IDs 1 and 3, ModbusName is "A,B" and SlaveID is "1,3". With no
        /// stations, only DeviceNum is set, to "0", and the arrays are not allocated here.
        /// </summary>
        public RestFulGDevNum GetNum()
        {
            UInt32 i, j;
            UInt32 Total_Station_Num=0;
            String lastGSlaveID="";
            String StationMName = "";
            String GAllMName = "";
            int rc = 0;
            M2M_RTU.OPC_Total_Info Total_Info = new M2M_RTU.OPC_Total_Info();
            
            RestFulGDevNum ngetR = new RestFulGDevNum();
            ngetR.DeviceNum = "0";

            // DeviceNum reports the station count even if some stations fail to return their info.
            M2M_RTU.GET_Total_Station_NUM(ref Total_Station_Num);
            ngetR.DeviceNum = Total_Station_Num.ToString();
            if (Total_Station_Num != 0)
            {
                ngetR.StationID = new Int32[Total_Station_Num];
                ngetR.ModbusNum = new Int32[Total_Station_Num];
                ngetR.ModbusName = new String[Total_Station_Num];
                ngetR.ModuleName = new String[Total_Station_Num];
                ngetR.ModuleNameLength = new Int32[Total_Station_Num];
                ngetR.SlaveID = new string[Total_Station_Num];
                ngetR.Status = new string[Total_Station_Num];
            }
            for (i = 0; i < Total_Station_Num; ++i)
            {
                // The record is copied into the arrays whatever rc is; only Status depends on it.
                rc = M2M_RTU.GET_StationID_Total_Info(i, ref Total_Info);
                ngetR.StationID[i] = (Int32)Total_Info.uiStationID;
                ngetR.ModbusNum[i] = (Int32)Total_Info.uiModbus_Num;
                // The name bytes are decoded with the default encoding, then NULs are removed and
                // surrounding whitespace trimmed.
                ngetR.ModuleName[i] = System.Text.Encoding.Default.GetString(Total_Info.bModule_Name).Replace("\0", string.Empty).Trim();
                ngetR.ModuleNameLength[i] = (Int32)Total_Info.uiModule_Name_Len;
                  // Both accumulators must start empty for each station, otherwise names and IDs
                  // would carry into the next station's lists. GAllMName is cleared here and
                  // lastGSlaveID after use below.
                  GAllMName="";
                for (j = 0; j < Total_Info.uiModbus_Num; ++j)
                {
                    StationMName = Program.GetModbus_Module_Name(Total_Info.bModbus_Module_Name, (int)j);
                    if (GAllMName == "")
                        GAllMName = StationMName;
                    else
                        GAllMName = GAllMName + ","+ StationMName;
                    if (lastGSlaveID == "")
                        lastGSlaveID = Total_Info.bSlave_ID[j].ToString();
                    else
                        lastGSlaveID = lastGSlaveID + "," + Total_Info.bSlave_ID[j].ToString();
                }
                ngetR.ModbusName[i] = GAllMName;
                ngetR.SlaveID[i] = lastGSlaveID;
                lastGSlaveID = "";
                // Codes other than NOERROR and NOT_CONN leave this station's Status entry
                // unassigned.
                if (rc == M2M_RTU.NOERROR)
                {
                    ngetR.Status[i] = "online";
                }
                else if (rc == M2M_RTU.NOT_CONN)
                {
                    ngetR.Status[i] = "offline";
                }
            }
            return ngetR;
        }

        public RestFulGKey GetKey()
        {
            int i;
            RestFulGKey key = new RestFulGKey();
            key.RestfulKey = "null";
            byte[] storebuff = new byte[40];
            for (i = 0; i < 40; i++)
                storebuff[i] = 0;
            Console.WriteLine("Call RestFulGKey...");
            key.RestfulKey = System.Text.Encoding.Default.GetString(storebuff);
            Console.WriteLine("Key=" + key.RestfulKey);
            return key;
        }

        /// <summary>
        /// Writes to one module's outputs, chosen by SID (station ID) and MID (slave ID). Type "DO"
        /// sets consecutive digital outputs from a comma list starting at Offset, "DOCH" sets one
        /// digital output channel and "AOCH" sets one analog output channel; any other type fails.
        /// The result is "ok" only when the library write returns NOERROR, and "failed" otherwise.
        /// </summary>
        public RestFulSInfoR SetInfo(RestFulSInfo info)
        {
            int i,rc;
            UInt32 ii;
            UInt32 Total_Station_Num = 0;
            UInt64 DOStatus = 0, Mask;
            // Holds parsed DO values indexed by channel number, with room for 32 channels.
            UInt16[] DOValue = new UInt16[8*4];
            String[] DOValueStr = null;
            M2M_RTU.OPC_Total_Info Total_Info = new M2M_RTU.OPC_Total_Info();
            String name;
            byte[] name_byte;
            bool find_flag = false;

            RestFulSInfoR sinfoR = new RestFulSInfoR();
            sinfoR.Status = "failed";

            // A request is rejected before any library call when SID is outside 1..1024, MID is
            // outside 1..255, Offset is negative, or the key differs from the one given to the
            // constructor.
            if (info.SID < 1 || info.SID > 1024)
                return sinfoR;
            if (info.MID < 1 || info.MID > 255)
                return sinfoR;
            if (info.Offset < 0)
                return sinfoR;
            
            if (info.WebKey != WebKey) 
                return sinfoR;

            M2M_RTU.GET_Total_Station_NUM(ref Total_Station_Num);
            // i needs a definite value here because the loops that set it may not run. After a
            // match it holds the module's index.
            i = 0;
            for (ii = 0; ii < Total_Station_Num; ++ii)
            {
                rc = M2M_RTU.GET_StationID_Total_Info(ii, ref Total_Info);
                if (Total_Info.uiStationID == info.SID)
                {
                    // A matching station that reports any error, including no connection, fails
                    // the request.
                    if (rc!=M2M_RTU.NOERROR) return sinfoR;
                    for (i = 0; i < Total_Info.uiModbus_Num; ++i)
                    {
                        if (Total_Info.bSlave_ID[i] == info.MID)
                        {
                            find_flag = true;
                            break;
                        }
                    }
                    // Only the first station with the requested ID is searched.
                    break;
                }
            }

            if (find_flag==false) return sinfoR;
            name = Program.GetModbus_Module_Name(Total_Info.bModbus_Module_Name, i);
            name_byte= System.Text.Encoding.Default.GetBytes(name);
            
            // The first switch checks channel bounds against the module's counts, and the second
            // performs the write. For Offset 2 and Value "1,0,1", 2+3 must not exceed bDO_Num, so
            // a module with 4 outputs rejects the request.
            switch (info.Type)
            {
                case "DO":
                    DOValueStr=info.Value.Split(',');
                    if (DOValueStr.Length+info.Offset>Total_Info.bDO_Num[i]) return sinfoR;
                    break;
                case "DOCH":
                    if (1+info.Offset>Total_Info.bDO_Num[i])
                        return sinfoR;
                    break;
                case "AOCH":
                    if (1+info.Offset>Total_Info.bAO_Num[i])
                        return sinfoR;
                    break;
                default:
                    return sinfoR;
            }

            UInt16 Value;
            switch (info.Type)
            {
                case "DO":
                    for (i=0; i<DOValueStr.Length; i++)
                    {
                        // One unparsable entry fails the whole request before anything is written.
                        if (UInt16.TryParse(DOValueStr[i],out Value)==false) return sinfoR;
                        DOValue[info.Offset+i]=Value;
                    }

                    // The current outputs are read first so that a full-word write changes only
                    // the bits at Offset..Offset+n-1; for Offset 2 and "1,0" bit 2 is set and bit
                    // 3 cleared. Without them nothing is written.
                    rc = M2M_RTU.GET_Modbus_DO((UInt32)info.SID, name_byte, (byte)info.MID, ref DOStatus);
                    if (rc != M2M_RTU.NOERROR)
                    {
                        return sinfoR;
                    }

                    for (i=0; i<DOValueStr.Length; i++)
                    {
                        // Any nonzero value turns its bit on and zero turns it off. Bits outside
                        // the requested range keep the state just read.
                        Mask = 0x1;
                        Mask=Mask<<(i+info.Offset);
                        if (DOValue[info.Offset+i]==0)
                            DOStatus=DOStatus&(~Mask);
                        else
                            DOStatus=DOStatus|Mask;
                    }

                    rc = M2M_RTU.WRITE_Modbus_DO((UInt32)info.SID, name_byte, (byte)info.MID, DOStatus);

                    if (rc != M2M_RTU.NOERROR)
                    {
                        return sinfoR;
                    }

                    sinfoR.Status="ok";
                    break;
                case "DOCH":
                    // The parsed value is cast to byte for the channel write, as is Offset.
                    if (UInt16.TryParse(info.Value,out Value)==false) return sinfoR;

                    rc = M2M_RTU.WRITE_Modbus_DO_Channel((UInt32)info.SID, name_byte, (byte)info.MID, (byte)info.Offset, (byte)Value);

                    if (rc != M2M_RTU.NOERROR)
                    {
                        return sinfoR;
                    }

                    sinfoR.Status="ok";
                    break;
                case "AOCH":
                    if (UInt16.TryParse(info.Value,out Value)==false) return sinfoR;
                    
                    // The analog value is passed as the full 16-bit number.
                    rc = M2M_RTU.WRITE_Modbus_AO_Channel((UInt32)info.SID, name_byte, (byte)info.MID, (byte)info.Offset, Value);
                    
                    if (rc != M2M_RTU.NOERROR)
                    {
                        return sinfoR;
                    }

                    sinfoR.Status="ok";
                    break;
            }

            return sinfoR;
        }
    }
}
