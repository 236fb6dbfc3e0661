/*
 * Backs up and restores the application's settings as one snapshot file, sent by FTP or copied
 * into a folder synced by Google Drive or Dropbox. Upload first runs Remote_Conf_Write, which
 * builds the snapshot from Global state and IniManager values, then copies or sends it. Download
 * fetches the snapshot into the working directory, and Remote_Conf_Read parses it back into
 * Global, the ini manager and the device list, then has the main form save and reload. The form's
 * own choices (method, FTP host, user name, encrypted password) are loaded from a small local file
 * in the constructor. They are written back when the form closes, but only if an edit set
 * config_change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net;
using Microsoft.Win32;
using Newtonsoft.Json;
using RTU_EKit_MB_Restful_Service;

namespace DTU_Center
{
    public partial class RemoteFile_UD : Form
    {
        /// <summary>
        /// Relative path, so it resolves against the current working directory; it holds this
        /// form's own method and FTP login, not the settings snapshot.
        /// </summary>
        const string local_conf = "rf_ud.ini";
        /// <summary>
        /// The same name is used locally, inside the chosen cloud folder and on the FTP server, so
        /// a download looks for exactly the file an upload produced.
        /// </summary>
        const string remote_conf = "M2M RTU Center_RFA.ini";
        /// <summary>
        /// Set by the edit handlers and read on close, so the local file is rewritten only after
        /// the user changes something.
        /// </summary>
        bool config_change = false;

        /// <summary>
        /// The main form is kept because Remote_Conf_Read calls its save and file-load handlers
        /// after a restore.
        /// </summary>
        public RemoteFile_UD(MainForm form)
        {
            mainform = form;
            InitializeComponent();
            // Selects FTP first, so SelectedItem has a value even when no local file exists or it
            // names no method.
            Method_LB.SetSelected(0,true);
            if (File.Exists(local_conf))
            {
                using (StreamReader sr = new StreamReader(local_conf))
                {
                    string contents = sr.ReadToEnd();
                    char[] LineSeparator = { '\r', '\n' };
                    char[] VarSeparator = { '=' };
                    sr.Close();
                    String[] fileList = null;
                    // RemoveEmptyEntries drops the empty pieces between '\r' and '\n', so indexes
                    // count only non-empty lines.
                    fileList = contents.Split(LineSeparator, StringSplitOptions.RemoveEmptyEntries);
                    string val;

                    // A file with fewer than two lines or a different first line is treated as
                    // empty, so the defaults stay in place.
                    if (fileList.Length < 2 || !fileList[0].Equals("[RemoteFileAccess_CONFIG]"))
                        fileList = new string[0];
                    int numline = fileList.Length;

                    // Starts at 1 to skip the section header.
                    for (int i = 1; i < numline; i++)
                    {
                        string strLine = fileList[i];

                        if (strLine.StartsWith("Method="))
                        {
                            // Split('=')[1] takes the text after the first '=' up to any next '=';
                            // for example "Method=Dropbox" gives "Dropbox".
                            val = strLine.Split(VarSeparator)[1];
                            // The change handler is not hooked yet, so the constructor must
                            // disable the FTP boxes itself for the cloud methods, which don't use
                            // them.
                            if (val.Equals("Google Drive"))
                            {
                                Method_LB.SetSelected(1, true);
                                URL_TB.Enabled = false;
                                NAME_TB.Enabled = false;
                                Password_TB.Enabled = false;
                            }
                            else if (val.Equals("Dropbox"))
                            {
                                Method_LB.SetSelected(2, true);
                                URL_TB.Enabled = false;
                                NAME_TB.Enabled = false;
                                Password_TB.Enabled = false;
                            }
                            else
                                Method_LB.SetSelected(0, true);
                        }

                        if (strLine.StartsWith("FTPURL="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            URL_TB.Text = val;
                        }

                        if (strLine.StartsWith("FTPNAME="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            NAME_TB.Text = val;
                        }

                        if (strLine.StartsWith("FTPPASSWORD="))
                        {
                            // Removes the 12-character "FTPPASSWORD=" prefix instead of splitting,
                            // so every character of the encrypted text after the prefix is kept.
                            val = strLine.Remove(0, 12);
                            // Decrypted with the same key that RemoteFile_UD_Closing encrypts
                            // with.
                            Password_TB.Text = EnDecrypt.Decrypt(val, "ENCRYPTION_KEY_PLACEHOLDER");
                        }
                    }
                }
            }

            // Hooked only after loading, so the programmatic SetSelected and Text assignments
            // above don't set config_change and trigger a rewrite on every close.
            Method_LB.SelectedIndexChanged += Method_LB_SelectedIndexChanged;
            URL_TB.TextChanged += URL_TB_TextChanged;
            NAME_TB.TextChanged += NAME_TB_TextChanged;
            Password_TB.TextChanged += Password_TB_TextChanged;

            // Saving happens on FormClosed, after the form's controls have their final values.
            FormClosed += RemoteFile_UD_Closing;
        }

        /// <summary>
        /// Writes the snapshot in a fixed layout that Remote_Conf_Read depends on: a header, IP and
        /// PORT, seven SQL lines, one section per stored device, then an [RTU_EKIT_CONF] section.
        /// StreamWriter overwrites any earlier snapshot in the working directory.
        /// </summary>
        private void Remote_Conf_Write()
        {
            using (StreamWriter sw = new StreamWriter(remote_conf))
            {
                string context;
                // Must be the first line, because Remote_Conf_Read rejects a file whose first
                // non-empty line differs.
                context = "[M2M RTU Center_CONFIG]\n";
                context = context + "IP=" + Global.myIP.ToString() + "\n";
                context = context + "PORT=" + Global.iPort.ToString() + "\n";

                // Both branches write the same seven SQL keys, so the lines before the devices
                // always number ten: header, IP, PORT and seven SQL lines. Remote_Conf_Read starts
                // looking for devices at index 10.
                if (Global.SqlType == "mssql" || Global.SqlType == "mysql")
                {
                    context = context + "SQL_TYPE=" + Global.SqlType + "\n";
                    context = context + "SQL_IP=" + Global.SqlIpAddr + "\n";
                    context = context + "SQL_DB=" + Global.SqlDbName + "\n";
                    context = context + "SQL_USER=" + Global.SqlUserName + "\n";
                    // Encrypted here and decrypted in Remote_Conf_Read with the same key.
                    context = context + "SQL_PASS=" + EnDecrypt.Encrypt(Global.SqlPass, "ENCRYPTION_KEY_PLACEHOLDER") + "\n";
                    // A bool prints as "True" or "False", and the reader compares against "True"
                    // exactly.
                    context = context + "SQL_IF_LIMIT=" + Global.SqlSizeLimitEnable.ToString() + "\n";
                    context = context + "SQL_LIMIT_SIZE=" + Global.SqlSizeLimit.ToString() + "\n";
                }
                else
                {
                    context = context + "SQL_TYPE=none\n";
                    context = context + "SQL_IP=\n";
                    context = context + "SQL_DB=\n";
                    context = context + "SQL_USER=\n";
                    context = context + "SQL_PASS=\n";
                    context = context + "SQL_IF_LIMIT=\n";
                    context = context + "SQL_LIMIT_SIZE=\n";
                }

                // Blank separator lines make the file readable and are dropped again on read.
                context = context + "\n";
                if (Global.strStoreDeviceList.Count > 0)
                {
                    for (int iCnt = 0; iCnt < Global.strStoreDeviceList.Count; iCnt++)
                    {
                        // Each device is an alias header followed by MODULE, MODULEID, STATIONID
                        // and DESCRIBE in this order; the reader takes them by position at offsets
                        // 1 to 4 after the header.
                        context = context + "[" + Global.strStoreDeviceList[iCnt].aliasName + "]\n";
                        context = context + "MODULE=" + Global.strStoreDeviceList[iCnt].szModule + "\n";
                        context = context + "MODULEID=" + Global.strStoreDeviceList[iCnt].szModuleID + "\n";
                        context = context + "STATIONID=" + Global.strStoreDeviceList[iCnt].szStationID + "\n";
                        context = context + "DESCRIBE=" + Global.strStoreDeviceList[iCnt].szDescribe + "\n";
                        context = context + "\n";
                    }
                }
                // Written after the devices; the reader's device scan skips this header by name.
                // Missing ini entries are written as empty values.
                context = context + "[RTU_EKIT_CONF]\n";
                context = context + "RE_HostIP=" + iniManager.ReadIniFile("SYSTEM", "HOST_IP", "") + "\n";
                context = context + "RE_HostPort=" + iniManager.ReadIniFile("WebService", "Port", "") + "\n";
                context = context + "RE_MBID=" + iniManager.ReadIniFile("MODBUS", "Station_ID", "") + "\n";
                context = context + "RE_MBPort=" + iniManager.ReadIniFile("MODBUS", "Port", "") + "\n";
                context = context + "\n";
                sw.Write(context);
                sw.Close();
            }
        }

        /// <summary>
        /// Restores settings from the downloaded snapshot. An error box is shown and nothing
        /// changes if the file has fewer than two non-empty lines or a wrong header. Otherwise a
        /// key pass updates Global and the ini manager, a device pass rebuilds the device list, and
        /// then the main form saves and reloads its file.
        /// </summary>
        private void Remote_Conf_Read()
        {
            String[] fileList = null;
            MainForm.strSTOREDEVICE str_device = new MainForm.strSTOREDEVICE();
            string val;
            string s;
            char[] VarSeparator = { '=' };

            if (File.Exists(remote_conf))
            {
                using (StreamReader sr = new StreamReader(remote_conf))
                {
                    string contents = sr.ReadToEnd();
                    char[] LineSeparator = { '\r', '\n' };
                    
                    sr.Close();
                    // Blank lines vanish here, so the fixed index 10 used below counts non-empty
                    // lines only.
                    fileList = contents.Split(LineSeparator, StringSplitOptions.RemoveEmptyEntries);

                    if (fileList.Length < 2)
                    {
                        MessageBox.Show("Incomplete configuration file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    if (!fileList[0].Equals("[M2M RTU Center_CONFIG]"))
                    {
                        MessageBox.Show("Configuration file format error", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    int numline = fileList.Length;
                    // Each line is matched by its key prefix; device section lines match none of
                    // these keys and are left for the device pass.
                    for (int i = 1; i < numline; i++)
                    {
                        string strLine = fileList[i];
                        if (strLine.StartsWith("IP="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            Global.myIP = IPAddress.Parse(val);
                        }
                        else if (strLine.StartsWith("PORT="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            Global.iPort = Convert.ToInt32(val);
                        }
                        else if (strLine.StartsWith("SQL_TYPE="))
                        {
                            Global.SqlType = strLine.Split(VarSeparator)[1];
                        }
                        else if (strLine.StartsWith("SQL_IP="))
                        {
                            Global.SqlIpAddr = strLine.Split(VarSeparator)[1];
                        }
                        else if (strLine.StartsWith("SQL_DB="))
                        {
                            Global.SqlDbName = strLine.Split(VarSeparator)[1];
                        }
                        else if (strLine.StartsWith("SQL_USER="))
                        {
                            Global.SqlUserName = strLine.Split(VarSeparator)[1];
                        }
                        else if (strLine.StartsWith("SQL_PASS="))
                        {
                            // Removes the nine-character "SQL_PASS=" prefix. The empty value
                            // written when no SQL type is set leaves the current Global.SqlPass
                            // unchanged.
                            val = strLine.Remove(0, 9);
                            if (val != "")
                                Global.SqlPass = EnDecrypt.Decrypt(val, "ENCRYPTION_KEY_PLACEHOLDER");
                        }
                        else if (strLine.StartsWith("SQL_IF_LIMIT="))
                        {
                            // Only the exact text "True" enables the limit; "False" or an empty
                            // value disables it.
                            if (strLine.Split(VarSeparator)[1] == "True")
                                Global.SqlSizeLimitEnable = true;
                            else
                                Global.SqlSizeLimitEnable = false;
                        }
                        else if (strLine.StartsWith("SQL_LIMIT_SIZE="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            // An empty value, written when no SQL type is set, keeps the previous
                            // limit instead of failing in Convert.ToInt32.
                            if (val != "")
                                Global.SqlSizeLimit = Convert.ToInt32(val);
                        }
                        else if (strLine.StartsWith("RE_HostIP="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            // Each RE_ value goes back to the same section and key that
                            // Remote_Conf_Write read it from.
                            iniManager.WriteIniFile("SYSTEM", "HOST_IP", val);
                        }
                        else if (strLine.StartsWith("RE_HostPort="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            iniManager.WriteIniFile("WebService", "Port", val);
                        }
                        else if (strLine.StartsWith("RE_MBID="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            iniManager.WriteIniFile("MODBUS", "Station_ID", val);
                        }
                        else if (strLine.StartsWith("RE_MBPort="))
                        {
                            val = strLine.Split(VarSeparator)[1];
                            iniManager.WriteIniFile("MODBUS", "Port", val);
                        }
                    }

                    // The device list is cleared, so restored devices replace the current ones
                    // instead of being appended.
                    str_device = new MainForm.strSTOREDEVICE();
                    Global.strStoreDeviceList.Clear();

                    // Index 10 is the first line after the fixed header, IP, PORT and SQL block.
                    // The test i + 4 < Length ensures the four field lines exist. Example: one
                    // device plus the RTU_EKIT section gives 20 lines; i runs from 10 to 15, index
                    // 10 is the device, and index 15 is skipped by name.
                    for (int i = 10; i + 4 < fileList.Length; i++)
                    {
                        s = fileList[i].Trim();

                        if (s.Length == 0)
                            continue;

                        // Any bracketed line other than the RTU_EKIT header counts as a device
                        // alias; Substring(1, Length - 2) turns "[Pump1]" into "Pump1".
                        if (s.StartsWith("[") && s.EndsWith("]") && !s.Equals("[RTU_EKIT_CONF]"))
                        {
                            str_device.aliasName = s.Substring(1, s.Length - 2);
                            // The device is accepted only when the lines at offsets 2 to 4 carry
                            // the expected keys; the MODULE value at offset 1 is taken by
                            // position.
                            if (fileList[i + 2].StartsWith("MODULEID=") && fileList[i + 3].StartsWith("STATIONID=") && fileList[i + 4].StartsWith("DESCRIBE="))
                            {
                                str_device.szModule = fileList[i + 1].Split(VarSeparator)[1];
                                str_device.szModuleID = fileList[i + 2].Split(VarSeparator)[1];
                                str_device.szStationID = fileList[i + 3].Split(VarSeparator)[1];
                                str_device.szDescribe = fileList[i + 4].Split(VarSeparator)[1];

                                // Stops at the Global.uiDeviceNum cap; devices already added are
                                // kept, later ones are dropped, and an error is logged.
                                if (Global.strStoreDeviceList.Count >= Global.uiDeviceNum)
                                {
                                    LogMessage.addLogMsg("Error<2-8-4> : Device number is over Maximum (Max. = " + Global.uiDeviceNum + ")", (int)LogMessage.LogVerbType.Error);
                                    break;
                                }
                                Global.strStoreDeviceList.Add(str_device);
                            }
                        }
                    }

                    // The station total is recomputed because the device list was just replaced.
                    ChatServer.SetTotalStationNum();
                    // The main form's save handler is invoked with null arguments to persist the
                    // restored settings.
                    mainform.saveToolStripMenuItem_Click(null, null);

                    // Registry.GetValue returns the "-1" default when the value is missing and
                    // null when the key is missing; either way the reload is skipped.
                    string filepath = (string)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center", "FilePath", "-1");
                    if (filepath != null && filepath != "-1")
                    {
                        // The dialog's file name is set first because the FileOk handler it then
                        // calls takes the path from there.
                        mainform.ofdMainForm.FileName = filepath;
                        mainform.ofdMainForm_FileOk(null, null);
                    }
                }
            }
        }

        private void Upload_BTN_Click(object sender, EventArgs e)
        {
            // Cleared so a folder chosen earlier doesn't preset the dialog when no synced folder
            // is found.
            fbd.SelectedPath = "";
            // The snapshot is regenerated before any branch, since every method sends the
            // remote_conf file from the working directory.
            Remote_Conf_Write();
            string method = Method_LB.SelectedItem.ToString();
            if (method.Equals("Google Drive"))
            {
                bool find = false;
                string rootPath = "";
                // Google Drive is found as a drive whose volume label is "Google Drive", in any
                // case. IsReady is tested first because reading VolumeLabel on a drive that isn't
                // ready throws an IOException.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.VolumeLabel.Equals("Google Drive", StringComparison.OrdinalIgnoreCase))
                    {
                        find = true;
                        rootPath = drive.Name;
                        break;
                    }
                }
                // When no drive is found, the user is warned but can still pick any folder.
                if (find == true)
                    fbd.SelectedPath = rootPath;
                else
                    MessageBox.Show("Google Drive cannot be found, please make sure Google Drive is installed and set to synchronize, otherwise the profile will not be backed up correctly. Please refer to https://www.google.com/drive/download/ for Google Drive download.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    // Guarded by find because rootPath is empty when nothing was found, and every
                    // path contains the empty string. Example: root "G:\" and a chosen "D:\Backup"
                    // gives the warning, but the copy still happens.
                    if (!fbd.SelectedPath.Contains(rootPath) && find == true)
                        MessageBox.Show("If the data folder path does not include Google Drive, the backup may not be synchronized to the Google Drive cloud space.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The last argument allows overwriting an earlier backup in that folder.
                    File.Copy(remote_conf, fbd.SelectedPath + "\\" + remote_conf, true);
                    MessageBox.Show("Upload Sucess.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    MessageBox.Show("If the backup path is not selected, the backup will not be executed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (method.Equals("Dropbox"))
            {
                // Dropbox's info.json is looked up first under the local application data folder,
                // then under the roaming one. When both accounts list a path, business wins
                // because it is checked second.
                bool find = false;
                string path = "";
                if (find == false)
                {
                    string infoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dropbox\\info.json");
                    if (File.Exists(infoFilePath))
                    {
                        using (StreamReader sr = new StreamReader(infoFilePath)) {
                            // A personal or business object missing from the JSON keeps the empty
                            // instance created in Dropbox_File, so its path compares equal to
                            // string.Empty.
                            var infoFile = JsonConvert.DeserializeObject<Dropbox_File>(sr.ReadToEnd());
                            if (infoFile.personal.path != string.Empty)
                            {
                                path = infoFile.personal.path;
                                find = true;
                            }
                            if (infoFile.business.path != string.Empty)
                            {
                                path = infoFile.business.path;
                                find = true;
                            }
                        }
                    }
                }
                if (find == false)
                {
                    string infoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dropbox\\info.json");
                    if (File.Exists(infoFilePath))
                    {
                        using (StreamReader sr = new StreamReader(infoFilePath))
                        {
                            var infoFile = JsonConvert.DeserializeObject<Dropbox_File>(sr.ReadToEnd());
                            if (infoFile.personal.path != string.Empty)
                            {
                                path = infoFile.personal.path;
                                find = true;
                            }
                            if (infoFile.business.path != string.Empty)
                            {
                                path = infoFile.business.path;
                                find = true;
                            }
                        }
                    }
                }

                if (find == true)
                    fbd.SelectedPath = path;
                else
                    MessageBox.Show("Dropbox Drive cannot be found, please make sure Dropbox Drive is installed and set to synchronize, otherwise the profile will not be backed up correctly. Please refer to https://www.dropbox.com/desktop for Dropbox Drive download.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                if (fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    // A case-sensitive text check on the chosen path; it only warns and does not
                    // stop the copy.
                    if (!fbd.SelectedPath.Contains("Dropbox"))
                        MessageBox.Show("If the data folder path does not include Dropbox, the backup may not be synchronized to the Dropbox cloud space.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    File.Copy(remote_conf, fbd.SelectedPath + "\\" + remote_conf, true);
                    MessageBox.Show("Upload Sucess.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    MessageBox.Show("If the backup path is not selected, the backup will not be executed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
                FTPUpload(remote_conf);
        }

        /// <summary>
        /// Mirrors the top level of Dropbox's info.json, with one entry per account type.
        /// </summary>
        public class Dropbox_File
        {
            public Dropbox_Type personal { get; set; } = new Dropbox_Type();
            public Dropbox_Type business { get; set; } = new Dropbox_Type();
        }

        /// <summary>
        /// One account entry. path is the synced folder that the handlers preset the dialog to; its
        /// empty default marks an absent account.
        /// </summary>
        public class Dropbox_Type
        {
            public string path { get; set; } = string.Empty;
            public ulong host { get; set; }
            public string subscription_type { get; set; } = string.Empty;
            public bool is_team { get; set; }
        }

        /// <summary>
        /// Locates the cloud folder the same way as Upload_BTN_Click but without warning when none
        /// is found. It requires remote_conf to exist in the chosen folder, copies it over the
        /// local snapshot, and only then parses it. FTP goes through FTPDownload, which also ends
        /// in Remote_Conf_Read.
        /// </summary>
        private void Download_BTN_Click(object sender, EventArgs e)
        {
            fbd.SelectedPath = "";
            string method = Method_LB.SelectedItem.ToString();
            if (method.Equals("Google Drive"))
            {
                bool find = false;
                string rootPath = "";
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.VolumeLabel.Equals("Google Drive", StringComparison.OrdinalIgnoreCase))
                    {
                        find = true;
                        rootPath = drive.Name;
                        break;
                    }
                }
                if (find == true)
                    fbd.SelectedPath = rootPath;
                // A cancelled dialog or a blank path aborts without touching the local snapshot.
                if (fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    if (File.Exists(fbd.SelectedPath + "\\" + remote_conf))
                    {
                        // Overwrites the local snapshot first, because Remote_Conf_Read reads only
                        // the file in the working directory.
                        File.Copy(fbd.SelectedPath + "\\" + remote_conf, remote_conf, true);
                        MessageBox.Show("Download Sucess.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        Remote_Conf_Read();
                    }
                    else
                        MessageBox.Show("Can't find 'M2M RTU Center_RFA.ini', Please make sure the path to the data folder is correct.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    MessageBox.Show("If the path is not selected, the download will not be executed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            else if (method.Equals("Dropbox"))
            {
                bool find = false;
                string path = "";
                if (find == false)
                {
                    string infoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dropbox\\info.json");
                    if (File.Exists(infoFilePath))
                    {
                        using (StreamReader sr = new StreamReader(infoFilePath))
                        {
                            var infoFile = JsonConvert.DeserializeObject<Dropbox_File>(sr.ReadToEnd());
                            if (infoFile.personal.path != string.Empty)
                            {
                                path = infoFile.personal.path;
                                find = true;
                            }
                            if (infoFile.business.path != string.Empty)
                            {
                                path = infoFile.business.path;
                                find = true;
                            }
                        }
                    }
                }
                if (find == false)
                {
                    string infoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dropbox\\info.json");
                    if (File.Exists(infoFilePath))
                    {
                        using (StreamReader sr = new StreamReader(infoFilePath))
                        {
                            var infoFile = JsonConvert.DeserializeObject<Dropbox_File>(sr.ReadToEnd());
                            if (infoFile.personal.path != string.Empty)
                            {
                                path = infoFile.personal.path;
                                find = true;
                            }
                            if (infoFile.business.path != string.Empty)
                            {
                                path = infoFile.business.path;
                                find = true;
                            }
                        }
                    }
                }
                // Without a Dropbox folder the dialog opens with the path cleared at the start of
                // the handler.
                if (find == true)
                    fbd.SelectedPath = path;
                if (fbd.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    if (File.Exists(fbd.SelectedPath + "\\" + remote_conf))
                    {
                        File.Copy(fbd.SelectedPath + "\\" + remote_conf, remote_conf, true);
                        MessageBox.Show("Download Sucess.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Parsing runs only after the copy succeeded, so it sees the downloaded
                        // file.
                        Remote_Conf_Read();
                    }
                    else
                        MessageBox.Show("Can't find 'M2M RTU Center_RFA.ini', Please make sure the path to the data folder is correct.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    MessageBox.Show("If the path is not selected, the download will not be executed.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
                FTPDownload(remote_conf);
        }

        /// <summary>
        /// Enables the host, name and password boxes only for FTP, since the cloud methods use none
        /// of them, and marks the configuration as changed.
        /// </summary>
        private void Method_LB_SelectedIndexChanged(object sender, EventArgs e)
        {
            string method = Method_LB.SelectedItem.ToString();
            if (method.Equals("Google Drive"))
            {
                URL_TB.Enabled = false;
                NAME_TB.Enabled = false;
                Password_TB.Enabled = false;
            }
            else if (method.Equals("Dropbox"))
            {
                URL_TB.Enabled = false;
                NAME_TB.Enabled = false;
                Password_TB.Enabled = false;
            }
            else
            {
                URL_TB.Enabled = true;
                NAME_TB.Enabled = true;
                Password_TB.Enabled = true;
            }
            config_change = true;
        }

        private void URL_TB_TextChanged(object sender, EventArgs e)
        {
            config_change = true;
        }

        private void NAME_TB_TextChanged(object sender, EventArgs e)
        {
            config_change = true;
        }

        private void Password_TB_TextChanged(object sender, EventArgs e)
        {
            config_change = true;
        }

        /// <summary>
        /// Writes the local file in the layout the constructor reads: the header first, then
        /// Method, FTPURL, FTPNAME and FTPPASSWORD. The FTP fields are saved whatever method is
        /// chosen, so they survive a switch to a cloud method.
        /// </summary>
        private void RemoteFile_UD_Closing(object sender, EventArgs e)
        {
            if (!config_change)
                return;
            using (StreamWriter sw = new StreamWriter(local_conf))
            {
                string context;
                context = "[RemoteFileAccess_CONFIG]\n";
                context = context + "Method=" + Method_LB.SelectedItem.ToString() + "\n";
                context = context + "FTPURL=" + URL_TB.Text + "\n";
                context = context + "FTPNAME=" + NAME_TB.Text + "\n";
                // Encrypted with the same key the constructor uses to decrypt.
                context = context + "FTPPASSWORD=" + EnDecrypt.Encrypt(Password_TB.Text, "ENCRYPTION_KEY_PLACEHOLDER") + "\n";
                sw.Write(context);
            }
        }

        private void FTPUpload(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(@"ftp://" + URL_TB.Text + "/" + fi.Name));
            ftpWebRequest.Credentials = new NetworkCredential(NAME_TB.Text, Password_TB.Text);
            ftpWebRequest.Timeout = 2000;
            ftpWebRequest.ReadWriteTimeout = 2000;
            ftpWebRequest.KeepAlive = false;
            ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;
            ftpWebRequest.UseBinary = true;
            // Set to the local file size so the server is told how many bytes follow.
            ftpWebRequest.ContentLength = fi.Length;

            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            FileStream fs = fi.OpenRead();
            Stream stream = null;
            try
            {
                stream = ftpWebRequest.GetRequestStream();
                // Copies in 2048-byte chunks until Read returns 0 at end of file.
                contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    stream.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                stream.Close();
                fs.Close();
                System.Windows.Forms.MessageBox.Show("Upload Sucess.", "FTP Upload");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "FTP Upload");
            }
            finally
            {
                // The finally block closes the streams again after success or failure; closing an
                // already closed stream has no effect.
                if (stream != null)
                    stream.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// fileName serves as both the remote name and the local path, so the download lands
        /// exactly where Remote_Conf_Read looks. Errors are shown in a message box.
        /// </summary>
        private void FTPDownload(string fileName)
        {
            FileStream outputStream = null;
            FtpWebResponse response = null;
            Stream stream = null;
            try
            {
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(@"ftp://" + URL_TB.Text + "/" + fileName));
                ftpWebRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.Credentials = new NetworkCredential(NAME_TB.Text, Password_TB.Text);
                // Login failures or a missing remote file throw here, before the local file is
                // opened.
                response = (FtpWebResponse)ftpWebRequest.GetResponse();
                stream = response.GetResponseStream();
                //the local file is replaced only once the server sends it
                outputStream = new FileStream(fileName, FileMode.Create);
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                // Copies in 2048-byte chunks until the server's stream returns 0.
                readCount = stream.Read(buffer, 0, bufferSize);
                while (readCount > 0)
                {
                    outputStream.Write(buffer, 0, readCount);
                    readCount = stream.Read(buffer, 0, bufferSize);
                }

                stream.Close();
                // The output file must be closed before Remote_Conf_Read opens it, so all written
                // bytes are flushed and the handle is released.
                outputStream.Close();
                response.Close();
                System.Windows.Forms.MessageBox.Show("Download Sucess.", "FTP Download");
                Remote_Conf_Read();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "FTP Download");
            }
            finally
            {
                // Releases whatever was opened if an exception interrupted the normal close
                // sequence.
                if (stream != null)
                    stream.Close();
                if (outputStream != null)
                    outputStream.Close();
                if (response != null)
                    response.Close();
            }
        }
    }
}
