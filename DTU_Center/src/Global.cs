using System;
using System.Collections.Generic;
using System.Net;

namespace DTU_Center
{
    /// <summary>
    /// Settings and state shared by the center's screens, server and database code.
    /// </summary>
    public static class Global
    {
        //Server
        public static IPAddress myIP = IPAddress.Parse("127.0.0.1");
        public static int iPort = 10000;
        public static int iListenSize = 100;
        public static int iDataSize = 1024;
        public static int iCloseTime = 30;
        public static int debugFlag = 0;

        //Packet
        public static readonly byte[] FixHeader = { 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24, 0x24 };
        public static readonly byte[] FixSMS4Header = { 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23, 0x23 };
        public static byte bPacketVersion = 5;
        public static byte bPacketVersion_4 = 4;

        //Devices: one RTData entry per device-list index
        public const uint uiDeviceNum = 1024;
        public static List<MainForm.strSTOREDEVICE> strStoreDeviceList = new List<MainForm.strSTOREDEVICE>();
        public static MainForm.RTDATA[] RTData = new MainForm.RTDATA[uiDeviceNum];

        //Main list view: 1 log, 2 the station at ilvStationIDIndex
        public static int iMsgType = 1;
        public static int ilvStationIDIndex = -1;

        //SD card upload
        public static ushort usSDStationID = 0;
        public static int iSDFileNameSize = 32;
        public static int iSDErrorCounter = 0;
        public static int iSDDataSize = 0;
        public static uint uiSDPackageTotal = 0;
        public static uint uiSDPacketIndex = 0;
        public static uint uiTotalFiles = 0;
        public static byte bSDFileErr = 0;
        public static byte[] bUploadSDFileData = new byte[2048];
        public static DateTime dtOldTime;
        public static DateTime dtUploadSDTimeOut;
        public static TimeSpan tsSDFileTime;
        public static List<MainForm.strSTORESDFILE> strStoreSDFileList = new List<MainForm.strSTORESDFILE>();

        //Database
        public static string SqlType = "none";
        public static string SqlIpAddr = "";
        public static string SqlPortNumber = "";
        public static string SqlDbName = "";
        public static string SqlUserName = "";
        public static string SqlPass = "";
        public static string SqlTypeBackup = "none";
        public static string SqlIpAddrBackup = "";
        public static string SqlPortNumberBackup = "";
        public static string SqlDbNameBackup = "";
        public static string SqlUserNameBackup = "";
        public static string SqlPassBackup = "";
        public static bool SqlSizeLimitEnable = false;
        public static int SqlSizeLimit = 1024;
        public static int SqlThisSize = 0;
        public static int SqlDisConnectTimes = 0;
        public static bool SqlIfDisconnected = false;
        public static bool SqlIfOverwrite = false;

        static Global()
        {
            for (int i = 0; i < uiDeviceNum; ++i)
            {
                RTData[i] = new MainForm.RTDATA();
            }
        }
    }
}
