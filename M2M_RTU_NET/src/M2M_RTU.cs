/*
 * Declares the P/Invoke bindings to M2M_RTU.dll for querying RTU stations and reading or writing
 * Modbus module channels. A caller gets a station count from GET_Total_Station_NUM and fills an
 * OPC_Total_Info per station with GET_StationID_Total_Info. It then passes a station number,
 * module name bytes and slave ID to the per-channel GET_ and WRITE_ calls. The class holds no
 * state, and it names codes 0 to 6 beside the int results.
 */
using System;
using System.Runtime.InteropServices;

namespace M2M_RTU_NET
{
    /// <summary>
    /// Holds only constants, one struct and static extern methods, so it is never instantiated to
    /// be used.
    /// </summary>
    public class M2M_RTU
    {

        /// <summary>
        /// Codes run 0 to 6 with NOERROR as 0, so any nonzero int result from the bindings is one
        /// of the named failures if it falls in that range.
        /// </summary>
        public const int NOERROR = 0;
        public const int NOT_CONN = 1;
        public const int MB_DATA_FAILED = 2;
        public const int INIT_FAILED = 3;
        public const int STATIONID_OR_SLAVEID_ERR = 4;
        public const int NO_GPS = 5;
        public const int CHANNEL_NUMBER_ERROR = 6;
        /// <summary>
        /// Sets the length of every per-device array in OPC_Total_Info, which is 11 entries each.
        /// </summary>
        public const int MODBUS_DEVICE_MAX_SIZE = 11;
        /// <summary>
        /// Stations on one Modbus page, remote modules beside Local IO, and the bytes of one
        /// module name slot in bModbus_Module_Name.
        /// </summary>
        public const int max_station_per_page = 90;
        public const int MAX_MODBUS_MODULE = 10;
        /// <summary>
        /// Multiplied by MODBUS_DEVICE_MAX_SIZE, this gives the name buffer size: 11 × 24 = 264
        /// bytes.
        /// </summary>
        public const int MAX_MODBUS_MODULE_SIZE = 24;

        //DLL library version
        [DllImport("M2M_RTU.dll")]
        public static extern UInt32 GetDllVersion();

        //DLL library date
        [DllImport("M2M_RTU.dll")]
        public static extern UInt32 GetDllDate([In, Out] byte[] libDate);

        /// <summary>
        /// Field order, types and SizeConst values fix the layout the DLL sees, so reordering
        /// fields or changing a size shifts every later field.
        /// </summary>
        public struct OPC_Total_Info
        {
            public UInt32 uiStationID;
            public UInt32 uiModbus_Num;
            public UInt32 uiModule;
            /// <summary>
            /// A fixed 40-byte buffer whose used length is reported separately in
            /// uiModule_Name_Len.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] bModule_Name;
            public UInt32 uiModule_Name_Len;
            /// <summary>
            /// MODBUS_DEVICE_MAX_SIZE names of MAX_MODBUS_MODULE_SIZE bytes each.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE * MAX_MODBUS_MODULE_SIZE)]
            public byte[] bModbus_Module_Name;
            /// <summary>
            /// Each of these arrays stores one byte per entry, so a stored value can only be 0 to
            /// 255.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bSlave_ID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bDI_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bDO_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bAI_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bAO_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] bCounter_Num;
            /// <summary>
            /// Declared as bytes like its neighbours, with 11 entries.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MODBUS_DEVICE_MAX_SIZE)]
            public byte[] usEnGPS;
        };

        //Get RTU station top structure data
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Total_Station_NUM(ref UInt32 iStation_Num);
        /// <summary>
        /// The struct goes by ref, so it is marshalled in and copied back with the DLL's values.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_StationID_Total_Info(UInt32 iStation_Num, ref OPC_Total_Info Total_Info);
        /// <summary>
        /// All six date parts come back through ref parameters, and the int result carries the
        /// status.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_DateTime(UInt32 iStation_Num,
        ref int YY,	// 19xx ~ 20xx
        ref int Mon,	// Jan. 1 ~ Dec. 12
        ref int DD,	// 1 ~ 31
        ref int hh,	// 0 ~ 23
        ref int mm,	// 0 ~ 59
        ref int ss	// 0 ~ 59
        );

        //Get M2M Modbus station all data
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_DI_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, ref byte Value);
        /// <summary>
        /// The whole-module forms return every point in one UInt64, while the _Channel forms return
        /// one byte per call. The name array is marshalled [In, Out], so the DLL can write back
        /// into it.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_DI(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, ref UInt64 Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_DO_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, ref byte Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_DO(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, ref UInt64 Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_Counter_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, ref UInt32 Value);
        /// <summary>
        /// Besides the 16-bit value, the call returns bDataFormat and bType through refs, and these
        /// describe how to read it.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_AI_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, ref byte bDataFormat, ref byte bType, ref UInt16 Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_AO_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, ref byte bDataFormat, ref byte bType, ref UInt16 Value);
        /// <summary>
        /// The result lands in the caller's array, and the binding sets no length, so the array
        /// must be sized before the call.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int GET_Modbus_GPS(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, [In, Out] byte[] Value);

        /// <summary>
        /// The write calls take the value by value and report only the int status.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int WRITE_Modbus_DO_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, byte Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int WRITE_Modbus_DO(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, UInt64 Value);
        [DllImport("M2M_RTU.dll")]
        public static extern int WRITE_Modbus_AO_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel, UInt16 Value);
        /// <summary>
        /// Takes no value, only the channel to reset.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern int WRITE_Modbus_CountZero_Channel(UInt32 iStation_Num, [In, Out] byte[] bModbus_Module_Name, byte bModbus_SlaveID, byte channel);
        
        [DllImport("M2M_RTU.dll")]
        public static extern int Get_RTUWDT();
        
        [DllImport("M2M_RTU.dll")]
        public static extern int RTU_WakeUpAP(int mode);
        /// <summary>
        /// Returns UInt32, unlike RTU_WakeUpAP and the station calls, which return int.
        /// </summary>
        [DllImport("M2M_RTU.dll")]
        public static extern UInt32 RTU_CloseAP();
    }
}
