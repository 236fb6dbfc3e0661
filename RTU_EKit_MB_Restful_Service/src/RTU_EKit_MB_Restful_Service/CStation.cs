/*
 * Keeps one station's state: it starts offline and gets a module array whose length is the
 * library's maximum Modbus device count, so every module slot exists before use.
 */
using System;
/*********************************************************/
using System.Net.Sockets;
/*********************************************************/
using M2M_RTU_NET;

namespace RTU_EKit_MB_Restful_Service
{
    public class CStation
    {
        const UInt16 MAX_MODULE_NUM = M2M_RTU.MODBUS_DEVICE_MAX_SIZE;

        public STRUC_Station_Info station_info;

        public CStation()
        {
            station_info.online_flag = false;
            station_info.mod = new STRUC_Module_Info[MAX_MODULE_NUM];
        }
    }
}
