using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DTU_Center
{
    /// <summary>
    /// The RTU Center's main window: the station tree, the log or station view, the status bar,
    /// and the menus that open the device list, the settings screens and start the server.
    /// </summary>
    public class MainForm : Form
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct STR_RTU_HEADER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] bFixHeader;
            public byte bPacketVersion;
            public ushort usStationID;
            public byte bModuleType;
            public byte bPriorityConMethod;
            public ushort usPacketLen;
            public byte bPacketType;
            public byte bYear;
            public byte bMonth;
            public byte bDay;
            public byte bHour;
            public byte bMinute;
            public byte bSecond;
            public uint uiSendTime;
            public ushort usHeartbeatTime;
            public byte bMBNum;
            public ushort usGPS;
            public byte bErrCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public byte[] bReserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MBINITDATATEMP
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] bMBModuleName;
            public byte bSlaveID;
            public byte bValid;
            public byte bDICount;
            public byte bDOCount;
            public byte bAICount;
            public byte bAOCount;
            public byte bCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SDFILE
        {
            public byte bCmd;
            public uint uiPackageTotal;
            public uint uiPackageIndex;
            public uint uiFileTotalNum;
            public ushort usFileNum;
        }

        public struct strSTOREDEVICE
        {
            public string aliasName;
            public string szModule;
            public string szModuleID;
            public string szStationID;
            public string szDescribe;
        }

        public struct strSTORESDFILE
        {
            public string szSDFileName;
            public string szSDFileSize;
            public bool bIsReadFileName;
        }

        public class MBREALTIMEDATA
        {
            public byte[] bMBModuleName = new byte[20];
            public byte bSlaveID;
            public byte bValid;
            public byte bDICount;
            public byte bDOCount;
            public byte bAICount;
            public byte bAOCount;
            public byte bCount;
            public byte[] bAIType = new byte[32];
            public byte[] bAOType = new byte[32];
            public byte bAIDataFormat;
            public byte bAODataFormat;
            public byte[] bDIData = new byte[4];
            public byte[] bDOData = new byte[4];
            public byte[] bAIData = new byte[64];
            public byte[] bAOData = new byte[64];
            public byte[] bCountData = new byte[128];
        }

        public class RTDATA
        {
            public AsyncClient ptrClient;
            public byte[] bBuffer = new byte[1460];
            public int bufLen;
            public byte bConStatus;
            public byte bTreeDisplayStatus;
            public DateTime oldDateTime;
            public string szIP;
            public string szPORT;
            public byte bPacketVersion;
            public ushort usStationID;
            public byte bModuleType;
            public byte bPriority;
            public string linkMethod;
            public ushort usPacketLen;
            public byte bYear;
            public byte bMonth;
            public byte bDay;
            public byte bHour;
            public byte bMinute;
            public byte bSecond;
            public uint uiSendTime;
            public ushort usHeartbeatTime;
            public byte bMBNum;
            public ushort usIsGPS;
            public ushort usGPS;
            public byte bErrCode;
            public byte[] bGPRMCData = new byte[512];
            public MBREALTIMEDATA[] MBData = new MBREALTIMEDATA[11];

            public RTDATA()
            {
                for (int i = 0; i < MBData.Length; ++i)
                {
                    MBData[i] = new MBREALTIMEDATA();
                }
            }
        }

        private const string RegKey = "HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center";

        public OpenFileDialog ofdMainForm = new OpenFileDialog();
        private ChatServer chatServer = new ChatServer();
        private DBActor dBActor = new DBActor();
        private bool bServerStarted = false;
        private DateTime dtSqlCheck = DateTime.MinValue;
        private List<ListViewItem> logItems = new List<ListViewItem>();

        private MenuStrip menuMain = new MenuStrip();
        private TreeView tvStation = new TreeView();
        private ListView lvMain = new ListView();
        private StatusStrip ssMain = new StatusStrip();
        private ToolStripStatusLabel tsslCon = new ToolStripStatusLabel("Server closed");
        private ToolStripStatusLabel tsslIP = new ToolStripStatusLabel();
        private ToolStripStatusLabel tsslPort = new ToolStripStatusLabel();
        private Timer tmMain = new Timer();

        public MainForm()
        {
            Text = "M2M RTU Center";
            Size = new Size(900, 600);

            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Open", null, openToolStripMenuItem_Click);
            fileMenu.DropDownItems.Add("Save", null, saveToolStripMenuItem_Click);
            fileMenu.DropDownItems.Add("Exit", null, (s, e) => Close());
            ToolStripMenuItem settingsMenu = new ToolStripMenuItem("Settings");
            settingsMenu.DropDownItems.Add("Local IP", null, localIPToolStripMenuItem_Click);
            settingsMenu.DropDownItems.Add("Database", null, databaseToolStripMenuItem_Click);
            settingsMenu.DropDownItems.Add("Backup/restore", null, backupToolStripMenuItem_Click);
            ToolStripMenuItem serverMenu = new ToolStripMenuItem("Server");
            serverMenu.DropDownItems.Add("Start", null, startToolStripMenuItem_Click);
            serverMenu.DropDownItems.Add("Stop", null, stopToolStripMenuItem_Click);
            menuMain.Items.AddRange(new ToolStripItem[] { fileMenu, settingsMenu, serverMenu });

            tvStation.Dock = DockStyle.Left;
            tvStation.Width = 240;
            tvStation.HideSelection = false;
            tvStation.AfterSelect += tvStation_AfterSelect;

            lvMain.Dock = DockStyle.Fill;
            lvMain.View = View.Details;
            lvMain.FullRowSelect = true;
            lvMain.Columns.Add("Time", 180);
            lvMain.Columns.Add("Message", 640);

            ssMain.Items.AddRange(new ToolStripItem[] { tsslCon, tsslIP, tsslPort });

            Controls.Add(lvMain);
            Controls.Add(tvStation);
            Controls.Add(ssMain);
            Controls.Add(menuMain);
            MainMenuStrip = menuMain;

            ofdMainForm.Filter = "Device list (*.ini)|*.ini|All files (*.*)|*.*";
            ofdMainForm.FileOk += ofdMainForm_FileOk;
            tmMain.Interval = 500;
            tmMain.Tick += tmMain_Tick;

            Load += MainForm_Load;
            FormClosing += MainForm_FormClosing;
        }

        public void SetConStatus(string strStatus)
        {
            tsslCon.Text = strStatus;
        }

        public void SetIPStatus(string strStatus)
        {
            tsslIP.Text = strStatus;
        }

        public void SetPortStatus(string strStatus)
        {
            tsslPort.Text = strStatus;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            ChatServer.DefaultIP(this);
            string filepath = (string)Registry.GetValue(RegKey, "FilePath", "-1");
            if (filepath != null && filepath != "-1" && File.Exists(filepath))
            {
                ofdMainForm.FileName = filepath;
                ofdMainForm_FileOk(null, null);
            }
            RefreshStationTree();
            tmMain.Start();
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            tmMain.Stop();
            if (bServerStarted)
            {
                ChatServer.Close();
                bServerStarted = false;
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ofdMainForm.ShowDialog(this);
        }

        /// <summary>
        /// Loads the device list that ofdMainForm names, remembers its path, and puts the devices
        /// into the event table as offline stations.
        /// </summary>
        public void ofdMainForm_FileOk(object sender, CancelEventArgs e)
        {
            List<strSTOREDEVICE> deviceList = new List<strSTOREDEVICE>();
            strSTOREDEVICE device = new strSTOREDEVICE();
            bool bInDevice = false;
            try
            {
                foreach (string strLine in File.ReadAllLines(ofdMainForm.FileName))
                {
                    string s = strLine.Trim();
                    if (s.StartsWith("[") && s.EndsWith("]"))
                    {
                        if (bInDevice)
                            deviceList.Add(device);
                        device = new strSTOREDEVICE();
                        device.aliasName = s.Substring(1, s.Length - 2);
                        bInDevice = true;
                    }
                    else if (bInDevice && s.StartsWith("MODULE="))
                        device.szModule = s.Substring(7);
                    else if (bInDevice && s.StartsWith("MODULEID="))
                        device.szModuleID = s.Substring(9);
                    else if (bInDevice && s.StartsWith("STATIONID="))
                        device.szStationID = s.Substring(10);
                    else if (bInDevice && s.StartsWith("DESCRIBE="))
                        device.szDescribe = s.Substring(9);
                }
                if (bInDevice)
                    deviceList.Add(device);
            }
            catch (Exception ex)
            {
                LogMessage.addLogMsg("Error<2-8-1> : Open device list file fails: " + ex.Message, (int)LogMessage.LogVerbType.Error);
                return;
            }
            if (deviceList.Count > Global.uiDeviceNum)
            {
                LogMessage.addLogMsg("Error<2-8-4> : Device number is over Maximum (Max. = " + Global.uiDeviceNum + ")", (int)LogMessage.LogVerbType.Error);
                deviceList.RemoveRange((int)Global.uiDeviceNum, deviceList.Count - (int)Global.uiDeviceNum);
            }

            Global.strStoreDeviceList.Clear();
            Global.strStoreDeviceList.AddRange(deviceList);
            Registry.SetValue(RegKey, "FilePath", ofdMainForm.FileName);

            ChatServer.SetTotalStationNum();
            for (int i = 0; i < Global.strStoreDeviceList.Count; ++i)
            {
                ChatServer.SetStationTotalInfo(i, 0);
            }
            LogMessage.addLogMsg("Load device list: " + ofdMainForm.FileName + " (" + Global.strStoreDeviceList.Count + " devices)", (int)LogMessage.LogVerbType.Info);
            RefreshStationTree();
        }

        /// <summary>
        /// Saves the device list into the file it was loaded from, or one the user picks.
        /// </summary>
        public void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string filepath = (string)Registry.GetValue(RegKey, "FilePath", "-1");
            if (filepath == null || filepath == "-1")
            {
                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    sfd.Filter = ofdMainForm.Filter;
                    if (sfd.ShowDialog(this) != DialogResult.OK)
                        return;
                    filepath = sfd.FileName;
                }
                Registry.SetValue(RegKey, "FilePath", filepath);
            }

            StringBuilder sb = new StringBuilder();
            foreach (strSTOREDEVICE device in Global.strStoreDeviceList)
            {
                sb.Append("[" + device.aliasName + "]\n");
                sb.Append("MODULE=" + device.szModule + "\n");
                sb.Append("MODULEID=" + device.szModuleID + "\n");
                sb.Append("STATIONID=" + device.szStationID + "\n");
                sb.Append("DESCRIBE=" + device.szDescribe + "\n\n");
            }
            File.WriteAllText(filepath, sb.ToString());
            LogMessage.addLogMsg("Save device list: " + filepath, (int)LogMessage.LogVerbType.Info);
        }

        private void localIPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (Form dlg = new Form())
            {
                TextBox tbIP = new TextBox { Text = Global.myIP.ToString(), Location = new Point(12, 12), Width = 200 };
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, 44) };
                Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(100, 44) };
                dlg.Text = "Local IP";
                dlg.ClientSize = new Size(230, 80);
                dlg.Controls.AddRange(new Control[] { tbIP, btnOK, btnCancel });
                dlg.AcceptButton = btnOK;
                dlg.CancelButton = btnCancel;
                IPAddress ip;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    if (DataBaseSetting.IsIP(tbIP.Text) && IPAddress.TryParse(tbIP.Text, out ip))
                    {
                        Global.myIP = ip;
                        SetIPStatus("Local IP: " + Global.myIP.ToString());
                    }
                    else
                        MessageBox.Show("IP Address Error, Please Check It!!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void databaseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (DataBaseSetting dlg = new DataBaseSetting())
            {
                dlg.ShowDialog(this);
            }
        }

        private void backupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (RemoteFile_UD dlg = new RemoteFile_UD(this))
            {
                dlg.ShowDialog(this);
            }
        }

        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (bServerStarted)
                return;
            chatServer.Start(this);
            bServerStarted = ChatServer.isAcceptFlag;
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!bServerStarted)
                return;
            ChatServer.Close();
            ChatServer.isAcceptFlag = false;
            bServerStarted = false;
        }

        private void tvStation_AfterSelect(object sender, TreeViewEventArgs e)
        {
            int index = (int)e.Node.Tag;
            if (index < 0)
            {
                Global.iMsgType = 1;
            }
            else
            {
                Global.iMsgType = 2;
                Global.ilvStationIDIndex = index;
            }
            ShowMainList();
        }

        private void tmMain_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < Global.strStoreDeviceList.Count; ++i)
            {
                if (Global.RTData[i].bufLen > 0)
                    chatServer.ProcStationBuffer(i);
            }
            ChatServer.CheckClientStatus();
            if (bServerStarted)
                chatServer.reBeginAccept();

            List<ListViewItem> newItems = new List<ListViewItem>();
            LogMessage.getLogMsg(ref newItems);
            logItems.AddRange(newItems);
            if (logItems.Count > LogMessage.LogNumberMax)
                logItems.RemoveRange(0, logItems.Count - LogMessage.LogNumberMax);

            if (Global.SqlSizeLimitEnable && (Global.SqlType == "mysql" || Global.SqlType == "mssql") &&
                DateTime.Now.Subtract(dtSqlCheck).TotalSeconds > 60)
            {
                dtSqlCheck = DateTime.Now;
                if (dBActor.checkSqlSize() && Global.SqlThisSize > Global.SqlSizeLimit)
                {
                    LogMessage.addLogMsg("SQL size " + Global.SqlThisSize + " MB is over the limit " + Global.SqlSizeLimit + " MB, delete the oldest 30% data", (int)LogMessage.LogVerbType.Info);
                    if (Global.SqlType == "mysql")
                        dBActor.deleteMySQLByPercentage();
                    else
                        dBActor.deleteMsSQLByPercentage();
                }
            }

            RefreshStationTree();
            if (newItems.Count > 0 || Global.iMsgType == 2)
                ShowMainList();
        }

        /// <summary>
        /// One node per device under the center; a node is redrawn where its station's
        /// bTreeDisplayStatus is 0.
        /// </summary>
        private void RefreshStationTree()
        {
            if (tvStation.Nodes.Count == 0)
                tvStation.Nodes.Add(new TreeNode("RTU Center") { Tag = -1 });
            TreeNodeCollection nodes = tvStation.Nodes[0].Nodes;
            if (nodes.Count != Global.strStoreDeviceList.Count)
            {
                nodes.Clear();
                for (int i = 0; i < Global.strStoreDeviceList.Count; ++i)
                {
                    nodes.Add(new TreeNode() { Tag = i });
                    Global.RTData[i].bTreeDisplayStatus = 0;
                }
                tvStation.Nodes[0].Expand();
            }
            for (int i = 0; i < nodes.Count; ++i)
            {
                if (Global.RTData[i].bTreeDisplayStatus != 0 && nodes[i].Text != "")
                    continue;
                bool bConnected = Global.RTData[i].bConStatus == 1;
                nodes[i].Text = Global.strStoreDeviceList[i].aliasName + " [" + Global.strStoreDeviceList[i].szStationID + "] " +
                    (bConnected ? "connected" : "disconnected");
                nodes[i].ForeColor = bConnected ? Color.Green : Color.Gray;
                Global.RTData[i].bTreeDisplayStatus = 1;
            }
        }

        private void ShowMainList()
        {
            lvMain.BeginUpdate();
            lvMain.Items.Clear();
            if (Global.iMsgType == 2 && Global.ilvStationIDIndex >= 0 && Global.ilvStationIDIndex < Global.strStoreDeviceList.Count)
            {
                RTDATA rt = Global.RTData[Global.ilvStationIDIndex];
                AddStationItem("Station ID", Global.strStoreDeviceList[Global.ilvStationIDIndex].szStationID);
                AddStationItem("Status", rt.bConStatus == 1 ? "connected" : "disconnected");
                if (rt.bConStatus == 1)
                {
                    AddStationItem("IP / PORT", rt.szIP + " / " + rt.szPORT + " (" + rt.linkMethod + ")");
                    AddStationItem("Date Time", (2000 + rt.bYear) + "/" + rt.bMonth + "/" + rt.bDay + " " + rt.bHour + ":" + rt.bMinute + ":" + rt.bSecond);
                    for (int i = 0; i < rt.bMBNum; ++i)
                    {
                        MBREALTIMEDATA mb = rt.MBData[i];
                        AddStationItem(Encoding.Default.GetString(mb.bMBModuleName).Trim('\0') + " (" + mb.bSlaveID + ")",
                            (mb.bValid != 0 ? "" : "invalid ") +
                            "DI=" + ChatServer.ByteArr2HexStr(mb.bDIData, (mb.bDICount + 7) >> 3) +
                            " DO=" + ChatServer.ByteArr2HexStr(mb.bDOData, (mb.bDOCount + 7) >> 3) +
                            " AI=" + ChatServer.ByteArr2HexStr(mb.bAIData, mb.bAICount * 2) +
                            " AO=" + ChatServer.ByteArr2HexStr(mb.bAOData, mb.bAOCount * 2) +
                            " Counter=" + ChatServer.ByteArr2HexStr(mb.bCountData, mb.bCount * 4));
                    }
                    if (rt.usIsGPS == 1)
                        AddStationItem("GPS", Encoding.Default.GetString(rt.bGPRMCData).Trim('\0'));
                }
            }
            else
            {
                lvMain.Items.AddRange(logItems.ToArray());
                if (lvMain.Items.Count > 0)
                    lvMain.EnsureVisible(lvMain.Items.Count - 1);
            }
            lvMain.EndUpdate();
        }

        private void AddStationItem(string strName, string strValue)
        {
            lvMain.Items.Add(new ListViewItem(new string[] { strName, strValue }));
        }
    }
}
