using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.Win32;

namespace DTU_Center
{
    /// <summary>
    /// Static ring buffer of log entries shared by all threads; ptr_in is the next write slot,
    /// ptr_out the next slot to output.
    /// </summary>
    public class LogMessage
    {
        public const int NO_ERROR = 0;
        public const int ERROR = 1;
        public const int WARNING = 2;
        public const int PROTOCOL_ERROR = 3;
        public enum LogVerbType { Info = NO_ERROR, Error = ERROR, Warning = WARNING, Debug = PROTOCOL_ERROR }
        private static object lockObj = new object();
        public const int LogNumberMax = 1000;
        public const int MaxOutputNum = 250;
        private static string[] logTime = new string[LogNumberMax];
        private static string[] logMsg = new string[LogNumberMax];
        private static int[] logType = new int[LogNumberMax];
        private static int ptr_in = 0, ptr_out = 0;

        public static void addLogMsgWithT(string strTime, string strMsg, int iType)
        {
            lock (lockObj)
            {
                logTime[ptr_in] = strTime;
                logMsg[ptr_in] = strMsg;
                logType[ptr_in] = iType;

                // One slot always stays empty so that ptr_in == ptr_out can mean "empty". When the
                // buffer is full, ptr_in is moved back. The next message then overwrites that same
                // slot, so at most 999 entries are held.
                int old_ptr_in = ptr_in++;
                if (ptr_in >= LogNumberMax)
                {
                    ptr_in = 0;
                }
                if (ptr_out == ptr_in)
                {
                    ptr_in = old_ptr_in;
                }
            }
        }

        //用log紀錄每一件事，並儲存在log陣列中
        public static void addLogMsg(string strMsg, int iType)
        {
            addLogMsgWithT(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), strMsg, iType);
        }

        /// <summary>
        /// Drains up to MaxOutputNum entries into logList and appends each one to the day's file
        /// under logger\year\month.
        /// </summary>
        public static void getLogMsg(ref List<ListViewItem> logList)
        {
            StreamWriter logFile = null;
            string strFilePath = null;

            string strPath = (String)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center\\Path", "Path", "-1");
            
            //log檔的存檔路徑
            if (strPath == null || strPath == "-1")
                strFilePath = "logger\\"+DateTime.Now.Year.ToString()+"\\"+DateTime.Now.Month.ToString();
            else
                strFilePath = strPath + "\\" + "logger" + "\\"+DateTime.Now.Year.ToString()+"\\"+DateTime.Now.Month.ToString();
            // If the directory or file cannot be opened, logFile stays null. Each write below then
            // throws and is ignored, so entries are still drained.
            try
            {
                //new一個存檔所需的目錄
                Directory.CreateDirectory(strFilePath);
                //將要存放的資料以文字格式存至名為date格式之檔案中
                logFile = new StreamWriter(strFilePath + "\\" + DateTime.Now.ToString("yyyyMMdd")+".ini", true);
                logFile.AutoFlush = true;
            }
            catch
            {
            }
            
            logList.Clear();
            // The writers hold the same lock, so ptr_in, ptr_out and the arrays are read as one.
            lock (lockObj)
            {
                for (int i = 0; i < MaxOutputNum; i++)
                {
                    // Stops when the buffer is empty.
                    if (ptr_out == ptr_in)
                        break; //在O ~ ptr_in沒有其他的記錄中斷
                    ListViewItem item = new ListViewItem(new string[] { logTime[ptr_out], logMsg[ptr_out] });
                    item.Tag = logType[ptr_out];
                    //依error訊息改變背景顏色
                    if (logType[ptr_out] == ERROR)
                        item.BackColor = Color.Red;
                    else if (logType[ptr_out] == WARNING)
                        item.BackColor = Color.LightPink;
                    else if (logType[ptr_out] == PROTOCOL_ERROR)
                        item.BackColor = Color.LightBlue;
                    logList.Add(item);

                    //log file把message存進log檔裡，並且一行一行寫入
                    try
                    {
                        logFile.Write(logTime[ptr_out]+ "   ");
                        // Every non-zero type is written to the file as "Err".
                        if (logType[ptr_out] != NO_ERROR)
                        {
                            logFile.Write("Err  ");
                        }
                        else
                        {
                            logFile.Write("OK   ");
                        }
                        logFile.WriteLine(logMsg[ptr_out]);
                    }
                    catch
                    {
                    
                    }

                
                    // The entry counts as consumed whether or not it was listed or written.
                    ptr_out++;
                
                    //判斷指標是不是指到最後一行
                    if (ptr_out >= LogNumberMax) //從log尾端由輸出指標輸出log訊息
                    {
                        ptr_out = 0;
                    }
                }
            }

            try
            {
                //關閉log檔
                logFile.Close();
            }
            catch
            {
                // The warning is queued in the buffer and appears on the next call.
                addLogMsg("Warning<2-10-1> : Close log file Error ", (int)LogVerbType.Warning);
            }
            
        }

        /// <summary>
        /// Returns the number of pending entries, capped at MaxOutputNum. If ptr_out=990 and
        /// ptr_in=10, the count wraps to 1000-990+10 = 20.
        /// </summary>
        public static int isLogMsg()
        {
            int data_num = 0;
            if (ptr_in >= ptr_out)
                data_num = ptr_in - ptr_out;
            else
                data_num = LogNumberMax - ptr_out + ptr_in;

            if (data_num > MaxOutputNum)
                return MaxOutputNum;
            else
                return data_num;
        }

    }
}
