using System;
using System.Runtime.InteropServices;

namespace DTU_Center
{
    /// <summary>
    /// The center's side of the RTU event table in M2M_RTU.dll: what it sets here, the clients
    /// read through M2M_RTU_NET.M2M_RTU.
    /// </summary>
    public class vc2net
    {
        [DllImport("M2M_RTU.dll")]
        public static extern int SET_Total_Station_NUM(UInt32 uiStation_Num);

        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_StationID_Total_Info(UInt32 uiIndex, UInt32 uiStationID, UInt32 uiModbus_Num, UInt32 uiModule,
            byte[] bModule_Name, UInt32 uiModule_Name_Len, byte[] bSlave_ID, byte[] bDO_Num, byte[] bDI_Num, byte[] bAO_Num,
            byte[] bAI_Num, byte[] bCounter_Num, UInt16[] usOption, byte[,] bModbus_Module_Name, byte[,] bAO_Type, byte[,] bAI_Type,
            byte[] bAO_DataFormat, byte[] bAI_DataFormat);

        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_DI(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);
        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_DO(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);
        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_AI(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);
        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_AO(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);
        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_Counter(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);
        [DllImport("M2M_RTU.dll")]
        public static extern int _SET_Modbus_GPS(UInt32 uiStationID, byte[] bModbus_Module_Name, byte bSlaveID, byte bValid, byte[] bData);

        [DllImport("M2M_RTU.dll")]
        public static extern int SET_DateTime(UInt32 uiStationID, int YY, int Mon, int DD, int hh, int mm, int ss);

        [DllImport("M2M_RTU.dll")]
        public static extern int Set_ConStatus(UInt32 uiStationID, int iStatus);
    }
}
