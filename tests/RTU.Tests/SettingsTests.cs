using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DTU_Center;
using Xunit;

namespace RTU.Tests
{
    /// <summary>Database Properties (DataBaseSetting) through its own handlers.</summary>
    public class DatabaseSettingsTests : IDisposable
    {
        public DatabaseSettingsTests()
        {
            TestEnv.Init();
            Global.SqlType = "none";
            Global.SqlIpAddr = Global.SqlDbName = Global.SqlUserName = Global.SqlPass = "";
            Global.SqlSizeLimitEnable = false;
            Global.SqlSizeLimit = 1024;
        }

        public void Dispose()
        {
            Global.SqlType = "none";
            Global.SqlSizeLimitEnable = false;
            Global.SqlIpAddrBackup = "";
        }

        private static DataBaseSetting Open()
        {
            DataBaseSetting dlg = new DataBaseSetting();
            dlg.Show();
            return dlg;
        }

        private static T F<T>(DataBaseSetting dlg, string name)
        {
            return TestEnv.Field<T>(dlg, name);
        }

        private static string Logged()
        {
            var list = new System.Collections.Generic.List<ListViewItem>();
            string all = "";
            do
            {
                LogMessage.getLogMsg(ref list);
                all += string.Join("\n", list.Select(i => i.SubItems[1].Text)) + "\n";
            } while (LogMessage.isLogMsg() > 0);
            return all + Center.LogFile();
        }

        [Fact]
        public void Opens_WithGlobalsSettings()
        {
            using (DataBaseSetting dlg = Open())
            {
                Assert.Equal("127.0.0.1", F<TextBox>(dlg, "textIpAddr").Text);
                Assert.True(F<RadioButton>(dlg, "radioBnDbTypeNone").Checked);
                Assert.False(F<GroupBox>(dlg, "mainDBgroup").Visible);
                Assert.Equal(1024, F<NumericUpDown>(dlg, "nudSqlSizeLimit").Value);
                Assert.False(F<NumericUpDown>(dlg, "nudSqlSizeLimit").Enabled);
            }
            Global.SqlType = "mysql";
            Global.SqlIpAddr = "10.1.2.3";
            Global.SqlSizeLimitEnable = true;
            Global.SqlSizeLimit = 50;
            using (DataBaseSetting dlg = Open())
            {
                Assert.Equal("10.1.2.3", F<TextBox>(dlg, "textIpAddr").Text);
                Assert.True(F<RadioButton>(dlg, "radioBnDbTypeMySql").Checked);
                Assert.True(F<GroupBox>(dlg, "mainDBgroup").Visible && F<GroupBox>(dlg, "backupDBgroup").Visible);
                Assert.Equal("3306", F<TextBox>(dlg, "textPortNumber").Text);
                Assert.Equal(50, F<NumericUpDown>(dlg, "nudSqlSizeLimit").Value);
                Assert.False(F<Button>(dlg, "bnDashboard").Enabled);
                F<TextBox>(dlg, "textIpAddr").Text = "127.0.0.1";
                Assert.True(F<Button>(dlg, "bnDashboard").Enabled);
                F<RadioButton>(dlg, "radioBnDbTypeSql").Checked = true;
                Assert.Equal("1433", F<TextBox>(dlg, "textPortNumber").Text);
                Assert.False(F<Button>(dlg, "bnDashboard").Enabled);
            }
        }

        [Fact]
        public void VerifyMySql_ConnectsListsAndCreatesTheTables_OrSaysWhatIsWrong()
        {
            Db.ChooseMySql();
            Db.Execute("DROP TABLE IF EXISTS station_last_record");
            Logged();
            using (DataBaseSetting dlg = Open())
            {
                TestEnv.Call(dlg, "BnVerifyDb_Click");
                string log = Logged();
                Assert.Contains("My SQL Connection Success!!", log);
                Assert.Contains("station_data_comm\nstation_data_modbus\n", log);
                Assert.Contains("Error<MySQL.1.2> SQL Table Number is Wrong!!", log);
                Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_last_record")));

                F<TextBox>(dlg, "textPass").Text = "wrong";
                TestEnv.Call(dlg, "BnVerifyDb_Click");
                Assert.Contains("My SQL Connection Error, Please Check SQL Account!!", Logged());
                F<TextBox>(dlg, "textIpAddr").Text = "127.0.0";
                TestEnv.Call(dlg, "BnVerifyDb_Click");
                Assert.Contains("SQL IP Address Error, Please Check It!!", Logged());

                F<TextBox>(dlg, "textIpAddrBackup").Text = "127.0.0.1";
                F<TextBox>(dlg, "textDbNameBackup").Text = "rtu_center";
                F<TextBox>(dlg, "textUserNameBackup").Text = "rtu";
                F<TextBox>(dlg, "textPassBackup").Text = "rtu";
                TestEnv.Call(dlg, "BnVerifyDbBackup_Click");
                Assert.Contains("My SQL Connection Success!!", Logged());
            }
        }

        [Fact]
        public void OkStoresAndConnects_NoneAndCancel()
        {
            Db.ChooseMySql();
            Assert.Equal("mysql", Global.SqlType);
            Assert.Equal("rtu_center", Global.SqlDbName);
            Assert.Contains("My SQL Connection Success!!", Logged());
            using (DataBaseSetting dlg = Open())
            {
                F<TextBox>(dlg, "textDbName").Text = "changed";
                TestEnv.Call(dlg, "BtnCancel_Click");
            }
            Assert.Equal("rtu_center", Global.SqlDbName);
            using (DataBaseSetting dlg = Open())
            {
                F<CheckBox>(dlg, "chkBoxSqlSizeLimit").Checked = true;
                F<NumericUpDown>(dlg, "nudSqlSizeLimit").Value = 20;
                F<TextBox>(dlg, "textIpAddrBackup").Text = "127.0.0.1";
                TestEnv.Call(dlg, "BtnOK_Click");
            }
            Assert.True(Global.SqlSizeLimitEnable);
            Assert.Equal(20, Global.SqlSizeLimit);
            Assert.Equal("127.0.0.1", Global.SqlIpAddrBackup);
            using (DataBaseSetting dlg = Open())
            {
                F<RadioButton>(dlg, "radioBnDbTypeNone").Checked = true;
                TestEnv.Call(dlg, "BtnOK_Click");
            }
            Assert.Equal("none", Global.SqlType);
        }

        [Fact]
        public void SizeLimit_TheCentersTimerPurgesTheOldest30Percent()
        {
            using (Center c = new Center(false))
            {
                Db.ChooseMySql();
                Db.Execute("DELETE FROM station_data_comm; DELETE FROM station_data_modbus;" +
                    "INSERT INTO station_data_comm SELECT 1, '0', 'Ethernet', '2026-01-01' + INTERVAL seq SECOND, 0, 0, REPEAT('x', 2000) FROM seq_1_to_1000;" +
                    "INSERT INTO station_data_modbus SELECT 'm', 1, 1, '', '', '', '', '', 1, '2026-01-01' + INTERVAL seq SECOND FROM seq_1_to_10;" +
                    "ANALYZE TABLE station_data_comm");
                Global.SqlSizeLimitEnable = true;
                Global.SqlSizeLimit = 1;
                c.Tick();
            }
            Assert.True(Global.SqlThisSize > 1, Logged());
            Assert.Equal(700L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_comm")));
            Assert.Equal(7L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM station_data_modbus")));
            Assert.Equal("2026-01-01 00:05:01", Convert.ToDateTime(Db.Scalar("SELECT MIN(date_time) FROM station_data_comm")).ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>Backup/restore settings from remote (RemoteFile_UD) through its own handlers.</summary>
    public class BackupRestoreTests : IDisposable
    {
        private const string RemoteConf = "M2M RTU Center_RFA.ini";
        private readonly Center center = new Center(false, 2, 5);

        public BackupRestoreTests()
        {
            File.Delete("rf_ud.ini");
            File.WriteAllText("rtu_ekit_configure.ini", "[SYSTEM]\nHOST_IP=127.0.0.1\n[WebService]\nPort=7788\n[MODBUS]\nStation_ID=1\nPort=502\n");
            Global.SqlType = "none";
        }

        public void Dispose()
        {
            center.Dispose();
        }

        private RemoteFile_UD Open(int method = 0)
        {
            RemoteFile_UD dlg = new RemoteFile_UD(center.Form);
            dlg.Show();
            TestEnv.Field<ListBox>(dlg, "Method_LB").SetSelected(method, true);
            return dlg;
        }

        private static void Ftp(RemoteFile_UD dlg, string user = "rtuftp", string password = "rtuftp")
        {
            TestEnv.Field<TextBox>(dlg, "URL_TB").Text = "127.0.0.1:2121";
            TestEnv.Field<TextBox>(dlg, "NAME_TB").Text = user;
            TestEnv.Field<TextBox>(dlg, "Password_TB").Text = password;
        }

        /// <summary>Answers the folder dialog with folder (cancels it when null) and closes message boxes.</summary>
        private static Action<Form> Folder(RemoteFile_UD dlg, string folder)
        {
            return f =>
            {
                FolderBrowserDialog fbd = TestEnv.Field<FolderBrowserDialog>(dlg, "fbd");
                if (f.Text == "Browse For Folder" && folder != null)
                {
                    fbd.SelectedPath = folder;
                    TestEnv.Field<Button>(fbd, "okButton").PerformClick();
                }
                else
                    f.Close();
            };
        }

        [Fact]
        public void FtpUploadThenDownload_RestoresTheSettings()
        {
            Global.myIP = IPAddress.Parse("127.0.0.1");
            Global.iPort = 10001;
            using (RemoteFile_UD dlg = Open())
            {
                Ftp(dlg);
                var shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Upload_BTN_Click"));
                Assert.Equal(new[] { "FTP Upload: Upload Sucess." }, shown);
                string uploaded = new WebClient { Credentials = new NetworkCredential("rtuftp", "rtuftp") }.DownloadString("ftp://127.0.0.1:2121/" + RemoteConf);
                Assert.StartsWith("[M2M RTU Center_CONFIG]\nIP=127.0.0.1\nPORT=10001\nSQL_TYPE=none\n", uploaded);
                Assert.Contains("[ST5]\nMODULE=RTU\nMODULEID=M5\nSTATIONID=5\nDESCRIBE=station 5\n", uploaded);
                Assert.Contains("[RTU_EKIT_CONF]\nRE_HostIP=127.0.0.1\nRE_HostPort=7788\nRE_MBID=1\nRE_MBPort=502\n", uploaded);

                Global.iPort = 20000;
                Global.strStoreDeviceList.RemoveAt(1);
                new IniManager("\\rtu_ekit_configure.ini").WriteIniFile("MODBUS", "Port", "503");
                shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"));
                Assert.Equal(new[] { "FTP Download: Download Sucess." }, shown);
            }
            Assert.Equal(10001, Global.iPort);
            Assert.Equal(new[] { "2", "5" }, Global.strStoreDeviceList.Select(d => d.szStationID));
            Assert.Equal(new[] { "RTU", "RTU" }, Global.strStoreDeviceList.Select(d => d.szModule));
            Assert.Contains("STATIONID=5", File.ReadAllText(center.DeviceFile));
            Assert.Equal("502", new IniManager("\\rtu_ekit_configure.ini").ReadIniFile("MODBUS", "Port", ""));
            uint n = 0;
            M2M_RTU_NET.M2M_RTU.GET_Total_Station_NUM(ref n);
            Assert.Equal(2u, n);
        }

        [Fact]
        public void FtpErrors_ShowTheServersMessage()
        {
            using (RemoteFile_UD dlg = Open())
            {
                Ftp(dlg, password: "wrong");
                var shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Upload_BTN_Click"));
                Assert.Single(shown);
                Assert.StartsWith("FTP Upload: ", shown[0]);
                Assert.NotEqual("FTP Upload: Upload Sucess.", shown[0]);

                File.WriteAllText(RemoteConf, "[M2M RTU Center_CONFIG]\n");
                shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"));
                Assert.NotEqual("FTP Download: Download Sucess.", Assert.Single(shown));
                Assert.Equal("[M2M RTU Center_CONFIG]\n", File.ReadAllText(RemoteConf));
            }
        }

        [Fact]
        public void Folders_CopyTheFileAndReadItBack_OrSayWhatIsWrong()
        {
            string folder = Path.Combine(TestEnv.Root, "Dropbox");
            Directory.CreateDirectory(folder);
            string info = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dropbox\\info.json");
            Directory.CreateDirectory(Path.GetDirectoryName(info));
            File.WriteAllText(info, "{\"personal\":{\"path\":\"" + folder + "\"}}");
            try
            {
                using (RemoteFile_UD dlg = Open(2))
                {
                    var shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Upload_BTN_Click"), Folder(dlg, folder));
                    Assert.Equal("Browse For Folder: ", shown[0]);
                    Assert.Equal("Information: Upload Sucess.", shown[1]);
                    Assert.True(File.Exists(folder + "\\" + RemoteConf));
                    shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"), Folder(dlg, folder));
                    Assert.Equal("Information: Download Sucess.", shown[1]);
                }
            }
            finally
            {
                File.Delete(info);
            }
            using (RemoteFile_UD dlg = Open(1))
            {
                var shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Upload_BTN_Click"), Folder(dlg, null));
                Assert.StartsWith("Warning: Google Drive cannot be found", shown[0]);
                Assert.Equal("Warning: If the backup path is not selected, the backup will not be executed.", shown.Last());
                string empty = Path.Combine(TestEnv.Root, "empty");
                Directory.CreateDirectory(empty);
                shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"), Folder(dlg, empty));
                Assert.StartsWith("Error: Can't find 'M2M RTU Center_RFA.ini'", shown.Last());
                File.WriteAllText(empty + "\\" + RemoteConf, "[Something else]\nIP=1\n");
                shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"), Folder(dlg, empty));
                Assert.Equal("Error: Configuration file format error", shown.Last());
                File.WriteAllText(empty + "\\" + RemoteConf, "[M2M RTU Center_CONFIG]\n");
                shown = TestEnv.AnswerDialogs(() => TestEnv.Call(dlg, "Download_BTN_Click"), Folder(dlg, empty));
                Assert.Equal("Error: Incomplete configuration file", shown.Last());
            }
        }

        [Fact]
        public void Closing_RemembersTheMethodAndFtpFields()
        {
            using (RemoteFile_UD dlg = Open())
            {
                Ftp(dlg, "someone", "secret");
                dlg.Close();
            }
            string remembered = File.ReadAllText("rf_ud.ini");
            Assert.StartsWith("[RemoteFileAccess_CONFIG]\nMethod=FTP Server\nFTPURL=127.0.0.1:2121\nFTPNAME=someone\nFTPPASSWORD=", remembered);
            Assert.DoesNotContain("secret", remembered);
            using (RemoteFile_UD dlg = new RemoteFile_UD(center.Form))
            {
                Assert.Equal("someone", TestEnv.Field<TextBox>(dlg, "NAME_TB").Text);
                Assert.Equal("secret", TestEnv.Field<TextBox>(dlg, "Password_TB").Text);
            }
        }
    }
}
