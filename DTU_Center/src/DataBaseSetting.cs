/*
 * Lets the user edit the main and backup database server settings kept in Global, for MS SQL,
 * MySQL or no database. Load copies Global into the controls and checks a type radio button, and
 * the type handlers show or hide the server groups and fill in the default ports. The verify
 * buttons write the fields to Global, open a connection built from the text boxes, check for three
 * station tables, create any that are missing and report the outcome. OK writes both server sets,
 * the type and the size limit to Global, then passes the type string to DBActor to connect the
 * main server and, when any backup field is filled, the backup server. The dashboard button is
 * offered only for MySQL with a local address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Net;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace DTU_Center
{
    public partial class DataBaseSetting : Form
    {
        /// <summary>
        /// Created once per dialog in the constructor and used only by OK, which passes it the
        /// chosen type string for the main and backup connections.
        /// </summary>
        private DBActor dBActor;
        public DataBaseSetting()
        {
            // Builds the designer controls, including the radio buttons whose handlers Load
            // depends on, so it must run before anything touches them.
            InitializeComponent();
            dBActor = new DBActor();
        }

        /// <summary>
        /// Port boxes are filled from the type's default, 1433 or 3306, not from
        /// Global.SqlPortNumber or Global.SqlPortNumberBackup.
        /// </summary>
        private void DataBaseSetting_Load(object sender, EventArgs e)
        {
            textDbName.Text = Global.SqlDbName;
            textIpAddr.Text = string.IsNullOrEmpty(Global.SqlIpAddr) ? "127.0.0.1" : Global.SqlIpAddr;
            textUserName.Text = Global.SqlUserName;
            textPass.Text = Global.SqlPass;
            textDbNameBackup.Text = Global.SqlDbNameBackup;
            textIpAddrBackup.Text = Global.SqlIpAddrBackup;
            textUserNameBackup.Text = Global.SqlUserNameBackup;
            textPassBackup.Text = Global.SqlPassBackup;

            // Setting a radio button that is already checked raises no CheckedChanged. The
            // designer starts with None checked, so the None branch must hide both groups and
            // buttons itself. Checking MS SQL or MySQL here does raise their handlers.
            if (Global.SqlType == "mssql") //MS SQL
            {
                this.radioBnDbTypeSql.Checked = true;
                textPortNumber.Text = "1433";
                textPortNumberBackup.Text = "1433";
            }
            else if (Global.SqlType == "mysql") //MySQL
            {
                this.radioBnDbTypeMySql.Checked = true;
                textPortNumber.Text = "3306";
                textPortNumberBackup.Text = "3306";
            }
            else //None 
            {
                this.radioBnDbTypeNone.Checked = true;
                textPortNumber.Text = "";
                mainDBgroup.Visible = false;
                bnVerifyDb.Visible = false;

                textPortNumberBackup.Text = "";
                backupDBgroup.Visible = false;
                bnVerifyDbBackup.Visible = false;
            }

            // Enabled is set by hand to match the check box, so the number field is greyed out
            // whenever the limit is off.
            if (Global.SqlSizeLimitEnable)
            {
                this.chkBoxSqlSizeLimit.Checked = true;
                nudSqlSizeLimit.Enabled = true;
            }
            else
            {
                this.chkBoxSqlSizeLimit.Checked = false;
                nudSqlSizeLimit.Enabled = false;
            }

            // NumericUpDown throws if the value is outside its designer range of 10 to 2097152.
            // 2097152 MB is 2048 GB, the "Max. 2TB" on the label.
            nudSqlSizeLimit.Value = Global.SqlSizeLimit;

            // Runs last, once both addresses and the type are in place. With None checked it
            // yields false, because the rule also needs MySQL.
            UpdateDashboardButtonState();
        }

        /// <summary>
        /// The three type handlers do not read Checked, so each one runs both when its button is
        /// set and when a sibling clears it.
        /// </summary>
        private void RadioBnDbTypeNone_CheckedChanged(object sender, EventArgs e)
        {
            // Hiding the groups keeps the typed values in place, and OK still writes both server
            // sets to Global even with None.
            mainDBgroup.Visible = false;
            bnVerifyDb.Visible = false;
            bnDashboard.Visible = false;
            backupDBgroup.Visible = false;
            bnVerifyDbBackup.Visible = false;
        }

        private void RadioBnDbTypeSql_CheckedChanged(object sender, EventArgs e)
        {
            // Each time this runs, both port boxes are overwritten with 1433 and any port the user
            // typed is replaced. bnDashboard is not changed by this handler.
            mainDBgroup.Visible = true;
            bnVerifyDb.Visible = true;
            textPortNumber.Text = "1433";
            backupDBgroup.Visible = true;
            bnVerifyDbBackup.Visible = true;
            textPortNumberBackup.Text = "1433";
        }

        private void RadioBnDbTypeMySql_CheckedChanged(object sender, EventArgs e)
        {
            // Visible is forced true and Enabled false first, then UpdateDashboardButtonState
            // decides Enabled from the addresses. When this runs because MySQL is being cleared,
            // Checked is already false, so the button ends up disabled.
            mainDBgroup.Visible = true;
            bnVerifyDb.Visible = true;
            bnDashboard.Visible = true;
            bnDashboard.Enabled = false;
            textPortNumber.Text = "3306";
            backupDBgroup.Visible = true;
            bnVerifyDbBackup.Visible = true;
            textPortNumberBackup.Text = "3306";

            UpdateDashboardButtonState();
        }

        private void TextBoxIPAddress_TextChanged(object sender, EventArgs e)
        {
            var ip1 = textIpAddr.Text.Trim();
            var ip2 = textIpAddrBackup.Text.Trim();
            bool isLocal = (ip1 == "127.0.0.1" || ip1 == "localhost") ||
                           (ip2 == "127.0.0.1" || ip2 == "localhost");
            bnDashboard.Enabled = isLocal && radioBnDbTypeMySql.Checked;
        }

        /// <summary>
        /// This method does not check the type itself. The button can be clicked only while
        /// enabled, and the two address rules allow that only for MySQL with a local address.
        /// </summary>
        private void BtnDashboard_Click(object sender, EventArgs e)
        {
            // Opens the default browser on port 80 of this machine, whichever of the two server
            // addresses is the local one.
            Process.Start("http://127.0.0.1/phpmyadmin/");
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Both server sets reach Global before any connection, and this happens even when None
            // is chosen. In that case only SqlType changes, to "none". The size limit is saved
            // only for MS SQL or MySQL.
            SaveSqlInfo();
            // SaveSqlInfo has already set Global.SqlType for the two server types. The branches
            // below set it again and handle the "none" case, which SaveSqlInfo leaves alone.
            SaveSqlBackupInfo();            
            // DbType is assigned only in the two server branches and passed to DBActor. The None
            // branch never reads it.
            string DbType;

            if (radioBnDbTypeSql.Checked)
            {
                DbType = "mssql";
                Global.SqlType = "mssql";
                // Runs after the type reaches Global but before the size-limit values below are
                // written to Global.
                dBActor.ConnectDatabase(DbType);

                if (this.chkBoxSqlSizeLimit.Checked)
                {
                    Global.SqlSizeLimitEnable = true;
                    // The control caps the value at 2097152, so the Int32 conversion cannot
                    // overflow.
                    Global.SqlSizeLimit = Convert.ToInt32(nudSqlSizeLimit.Value);
                }
                else
                {
                    // The number is stored even when the limit is off, so Load shows it again next
                    // time.
                    Global.SqlSizeLimitEnable = false;
                    Global.SqlSizeLimit = Convert.ToInt32(nudSqlSizeLimit.Value);
                }

                // Verify backup database connection if information provided
                if (!string.IsNullOrWhiteSpace(textDbNameBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textIpAddrBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textUserNameBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textPassBackup.Text))
                {
                    // One non-blank backup field is enough to attempt the backup connection.
                    dBActor.ConnectBackupDatabase(DbType);
                }
            }
            else if (radioBnDbTypeMySql.Checked)
            {
                DbType = "mysql";
                Global.SqlType = "mysql";
                // Follows the same order as the MS SQL branch: type to Global, main connect, size
                // limit, then the optional backup connect.
                dBActor.ConnectDatabase(DbType);

                if (this.chkBoxSqlSizeLimit.Checked)
                {
                    Global.SqlSizeLimitEnable = true;
                    Global.SqlSizeLimit = Convert.ToInt32(nudSqlSizeLimit.Value);
                }
                else
                {
                    Global.SqlSizeLimitEnable = false;
                    Global.SqlSizeLimit = Convert.ToInt32(nudSqlSizeLimit.Value);
                }

                // Verify backup database connection if information provided
                if (!string.IsNullOrWhiteSpace(textDbNameBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textIpAddrBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textUserNameBackup.Text) ||
                    !string.IsNullOrWhiteSpace(textPassBackup.Text))
                {
                    // Fields holding only whitespace count as blank, so a backup form filled with
                    // spaces alone skips this call.
                    dBActor.ConnectBackupDatabase(DbType);
                }
            }
            else
            {
                // Only SqlType becomes "none". SqlTypeBackup and both server sets keep the values
                // that were just saved.
                Global.SqlType = "none";
            }

            // The dialog closes straight after the calls above. No connection result is checked
            // here.
            this.Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Verifies the main server. The address must pass IsIP, so a host name such as localhost
        /// is refused here even though the dashboard rule accepts it. The fields reach Global
        /// before the connection is tried, whether or not it then succeeds.
        /// </summary>
        private void BnVerifyDb_Click(object sender, EventArgs e)
        {
            if (IsIP(textIpAddr.Text))
            {
                // SQL IP Address setting correct
                SaveSqlInfo();
                // With None checked, neither branch runs, and only the saved fields change.
                if (radioBnDbTypeSql.Checked)
                {
                    // The "address,port" form sets the port, and DBMSSOCN selects TCP/IP.
                    string connString = "Data Source=" + textIpAddr.Text + "," + textPortNumber.Text + ";Network Library=DBMSSOCN;Initial Catalog=" +
                            textDbName.Text + ";User ID=" + textUserName.Text + ";Password=" + textPass.Text;

                    // Built from the text boxes rather than from Global, although both hold the
                    // same values after SaveSqlInfo.
                    SqlConnection conn = new SqlConnection(connString);
                    try
                    {
                        conn.Open();
                        LogMessage.addLogMsg("MS SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                        
                        // The schema check only logs its findings. CreateTableMsSQL then tries to
                        // add any missing table, so a first verify on an empty database logs
                        // SQL.1.1 and then creates the tables.
                        CheckTableSchemaMsSQL(conn);

                        CreateTableMsSQL(conn);
                        conn.Close();
                        // Only a successful main verify clears these two flags. The backup verify
                        // leaves them as they are.
                        Global.SqlIfDisconnected = false;
                        Global.SqlIfOverwrite = false;
                    }
                    catch (Exception ex)
                    {
                        // The full exception text, stack included, goes to a message box, and
                        // nothing is logged.
                        conn.Close();
                        MessageBox.Show(ex.ToString());
                    }
                }
                else if (radioBnDbTypeMySql.Checked)
                {
                    string connectionString = "server=" + textIpAddr.Text + ";port=" + textPortNumber.Text + ";uid=" + textUserName.Text + ";pwd=" + textPass.Text +
                                ";database=" + textDbName.Text;

                    // A MySqlException from opening the connection, the schema check or table
                    // creation lands in the catch below. CreateTableMySQL catches errors from its
                    // own statements first.
                    MySqlConnection conMSQ = new MySqlConnection(connectionString);
                    try
                    {
                        conMSQ.Open();
                        LogMessage.addLogMsg("My SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);

                        // Every table name in the database is logged at Info level before the
                        // count is made.
                        CheckTableSchemaMySQL(conMSQ);

                        CreateTableMySQL(conMSQ);
                        conMSQ.Close();
                        Global.SqlIfDisconnected = false;
                        Global.SqlIfOverwrite = false;
                    }
                    catch (MySqlException ex)
                    {
                        // 1045 is MySQL's access-denied error; any other MySqlException is logged
                        // with its message. Other exception types are not caught.
                        conMSQ.Close();
                        switch (ex.Number)
                        {
                            // Number 0 gets a short message that leaves out the exception text.
                            case 0:
                                LogMessage.addLogMsg("My SQL Connection Error!!", (int)LogMessage.LogVerbType.Error);
                                break;
                            case 1045:
                                LogMessage.addLogMsg("My SQL Connection Error, Please Check SQL Account!!", (int)LogMessage.LogVerbType.Error);
                                break;
                            default:
                                LogMessage.addLogMsg("My SQL Connection Error: " + ex.Message, (int)LogMessage.LogVerbType.Error);
                                break;
                        }
                    }
                }
            }
            else
            {
                // SQL IP Address setting incorrect
                LogMessage.addLogMsg("SQL IP Address Error, Please Check It!!", (int)LogMessage.LogVerbType.Warning);
                return;
            }
        }

        private void BnVerifyDbBackup_Click(object sender, EventArgs e)
        {
            // Follows the same flow as the main verify, using the backup fields with the same type
            // buttons and the same IsIP rule.
            if (IsIP(textIpAddrBackup.Text))
            {
                // SQL IP Address setting correct
                SaveSqlBackupInfo();
                if (radioBnDbTypeSql.Checked)
                {
                    string connString = "Data Source=" + textIpAddrBackup.Text + "," + textPortNumberBackup.Text + ";Network Library=DBMSSOCN;Initial Catalog=" +
                            textDbNameBackup.Text + ";User ID=" + textUserNameBackup.Text + ";Password=" + textPassBackup.Text;

                    // As in the main verify, failures go to a message box for MS SQL and to the
                    // log for MySQL.
                    SqlConnection conn = new SqlConnection(connString);
                    try
                    {
                        conn.Open();
                        LogMessage.addLogMsg("MS SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                        
                        CheckTableSchemaMsSQL(conn);

                        CreateTableMsSQL(conn);
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        conn.Close();
                        MessageBox.Show(ex.ToString());
                    }
                }
                else if (radioBnDbTypeMySql.Checked)
                {
                    string connectionString = "server=" + textIpAddrBackup.Text + ";port=" + textPortNumberBackup.Text + ";uid=" + textUserNameBackup.Text + ";pwd=" + textPassBackup.Text +
                                ";database=" + textDbNameBackup.Text;

                    MySqlConnection conMSQ = new MySqlConnection(connectionString);
                    try
                    {
                        conMSQ.Open();
                        LogMessage.addLogMsg("My SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);

                        CheckTableSchemaMySQL(conMSQ);

                        CreateTableMySQL(conMSQ);

                        conMSQ.Close();
                    }
                    catch (MySqlException ex)
                    {
                        conMSQ.Close();
                        switch (ex.Number)
                        {
                            case 0:
                                LogMessage.addLogMsg("My SQL Connection Error!!", (int)LogMessage.LogVerbType.Error);
                                break;
                            case 1045:
                                LogMessage.addLogMsg("My SQL Connection Error, Please Check SQL Account!!", (int)LogMessage.LogVerbType.Error);
                                break;
                            default:
                                LogMessage.addLogMsg("My SQL Connection Error: " + ex.Message, (int)LogMessage.LogVerbType.Error);
                                break;
                        }
                    }
                }
            }
            else
            {
                // SQL IP Address setting incorrect
                LogMessage.addLogMsg("SQL IP Address Error, Please Check It!!", (int)LogMessage.LogVerbType.Warning);
                return;
            }
        }

        /// <summary>
        /// Same rule as TextBoxIPAddress_TextChanged, so change both together. It runs after Load
        /// and after a switch to MySQL, which sets Enabled to false first.
        /// </summary>
        private void UpdateDashboardButtonState()
        {
            var ip1 = textIpAddr.Text.Trim();
            var ip2 = textIpAddrBackup.Text.Trim();
            bool isLocal = (ip1 == "127.0.0.1" || ip1 == "localhost") ||
                           (ip2 == "127.0.0.1" || ip2 == "localhost");
            bnDashboard.Enabled = isLocal && radioBnDbTypeMySql.Checked;
        }

        public static bool IsIP(string IP)
        {
            IPAddress address;
            if (IPAddress.TryParse(IP, out address))
                return Regex.IsMatch(IP, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b");
            else
                return false;
        }

        /// <summary>
        /// Copies the five main fields to Global without checking them, and the result is always
        /// true. With None checked, Global.SqlType is left unchanged here.
        /// </summary>
        private bool SaveSqlInfo()
        {
            Global.SqlIpAddr = textIpAddr.Text;
            Global.SqlPortNumber = textPortNumber.Text;
            Global.SqlDbName = textDbName.Text;
            Global.SqlUserName = textUserName.Text;
            Global.SqlPass = textPass.Text;
            if (radioBnDbTypeSql.Checked)
                Global.SqlType = "mssql";
            else if (radioBnDbTypeMySql.Checked)
                Global.SqlType = "mysql";       
            return true;
        }

        /// <summary>
        /// Mirrors SaveSqlInfo for the backup fields, writing Global.SqlTypeBackup instead of
        /// SqlType.
        /// </summary>
        private bool SaveSqlBackupInfo()
        {
            Global.SqlIpAddrBackup     = textIpAddrBackup.Text;
            Global.SqlPortNumberBackup = textPortNumberBackup.Text;
            Global.SqlDbNameBackup     = textDbNameBackup.Text;
            Global.SqlUserNameBackup   = textUserNameBackup.Text;
            Global.SqlPassBackup       = textPassBackup.Text;
            if (radioBnDbTypeSql.Checked)
                Global.SqlTypeBackup = "mssql";
            else if (radioBnDbTypeMySql.Checked)
                Global.SqlTypeBackup = "mysql";
            return true;
        }

        /// <summary>
        /// Returns 0 when all three station tables are present, 1 when there are no base tables at
        /// all, and 2 when some are missing. Callers ignore the result, and table creation runs
        /// afterwards either way.
        /// </summary>
        public static int CheckTableSchemaMsSQL(SqlConnection cnn)
        {
            // Names are matched exactly, case included, against the TABLE_NAME values that the
            // schema returns.
            var tableNameList = new List<string>();
            tableNameList.Add("station_data_comm");
            tableNameList.Add("station_data_modbus");
            tableNameList.Add("station_last_record");

            // Restrictions are catalog, owner, table name and table type. The catalog is the
            // connection's own database.
            string[] restrictions = { cnn.Database, "dbo", null, "BASE TABLE" };
            // Each returned row describes one base table in the dbo schema, so views and tables in
            // other schemas are not counted.
            DataTable schema = cnn.GetSchema("Tables", restrictions);

            // An empty result means the database has no dbo base tables at all, not merely none of
            // these three.
            if (schema.Rows.Count == 0)
            {
                LogMessage.addLogMsg("Error<SQL.1.1> There is no SQL Table created", (int)LogMessage.LogVerbType.Error);
                return 1;
            }

            // Only the TABLE_NAME column matters. If no column had that name, the loop would end
            // without any check and 0 would be returned.
            foreach (DataColumn col in schema.Columns)
            {
                if (string.Equals(col.ColumnName, "TABLE_NAME"))
                {
                    int qty = 0;
                    // Every matching row adds one, so the test below only asks whether at least
                    // three rows carry one of the expected names.
                    foreach (DataRow row in schema.Rows)
                    {
                        if (tableNameList.Contains((string)row[col.ColumnName]))
                            qty++;
                    }
                    // Example: with only station_data_comm and station_last_record present, qty is
                    // 2, which is below 3, so 2 is returned.
                    if (qty < tableNameList.Count)
                    {
                        LogMessage.addLogMsg("Error<SQL.1.2> SQL Table Number is Wrong!!", (int)LogMessage.LogVerbType.Error);
                        return 2;
                    }

                    // Stops the column scan once TABLE_NAME has been checked.
                    break;
                }
            }

            return 0;
        }

        /// <summary>
        /// MySQL counterpart of CheckTableSchemaMsSQL, with the same return codes 0, 1 and 2 and
        /// MySQL.1.x log tags. Callers ignore the result here as well.
        /// </summary>
        public static int CheckTableSchemaMySQL(MySqlConnection conn)
        {
            var tableNameList = new List<string>();
            tableNameList.Add("station_data_comm");
            tableNameList.Add("station_data_modbus");
            tableNameList.Add("station_last_record");

            // Only the tables of the connection's database (the schema restriction) are counted,
            // and each name is written to the log below.
            DataTable schema = conn.GetSchema("Tables", new string[] { null, conn.Database });

            // A database with no tables returns 1 before any name is logged.
            if (schema.Rows.Count == 0)
            {
                LogMessage.addLogMsg("Error<MySQL.1.1> There is no SQL Table created", (int)LogMessage.LogVerbType.Error);
                return 1;
            }

            foreach (DataColumn col in schema.Columns)
            {
                if(string.Equals(col.ColumnName, "TABLE_NAME"))
                {
                    int qty =0;
                    foreach (DataRow row in schema.Rows)
                    {
                        LogMessage.addLogMsg((string)row[col.ColumnName], (int)LogMessage.LogVerbType.Info);
                        if (tableNameList.Contains((string)row[col.ColumnName]))
                            qty++;
                        
                    }
                    // Example: a database holding station_data_comm, station_data_modbus and one
                    // unrelated table logs all three names, counts 2 and returns 2.
                    if (qty < tableNameList.Count)
                    {
                        LogMessage.addLogMsg("Error<MySQL.1.2> SQL Table Number is Wrong!!", (int)LogMessage.LogVerbType.Error);
                        return 2;
                    }

                    break;
                }
            }

            return 0;
        }

        /// <summary>
        /// Creates each table and the index only where it is missing. A SqlException skips every
        /// later statement and is only logged as SQL.1.3. The method returns true in every case.
        /// </summary>
        protected virtual bool CreateTableMsSQL(SqlConnection cnn)
        {
            // The three CREATE TABLE statements run in this order, with the index last because it
            // needs station_last_record to exist.
            try
            {          
                SqlCommand myCommand;

                // OBJECT_ID with type 'U' looks only for user tables, so each CREATE runs only
                // where the table is missing. An existing table with different columns is left as
                // it is.
                myCommand = new SqlCommand(
                    "IF OBJECT_ID('station_data_comm', 'U') IS NULL CREATE TABLE station_data_comm ( " +
                    "station_id int NOT NULL, " +
                    "priority varchar(8) NOT NULL, " +
                    "connect_interface varchar(8) NOT NULL, " +
                    "date_time datetime NOT NULL, " +
                    "modbus_device_number int NOT NULL, " +
                    "sd_error int NOT NULL, " +
                    "gps_data text," +
                    ");", cnn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                
                myCommand = new SqlCommand(
                                    "IF OBJECT_ID('station_data_modbus', 'U') IS NULL CREATE TABLE station_data_modbus ( "+
                                    "modbus_name varchar(160) NOT NULL, "+
                                    "slave_id int NOT NULL, "+
                                    "is_valid int NOT NULL, "+
                                    "di_data text NOT NULL, "+
                                    "do_data text NOT NULL, " +
                                    "ai_data text NOT NULL, " +
                                    "ao_data text NOT NULL, " +
                                    "counter_data text NOT NULL, " +                                    
                                    "station_id int NOT NULL, " +
                                    "date_time datetime NOT NULL);", cnn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // The UNIQUE constraint on station_id keeps one row per station. The index created
                // next covers the same column.
                myCommand = new SqlCommand(
                                    "IF OBJECT_ID('station_last_record', 'U') IS NULL CREATE TABLE station_last_record ( " +
                                    "station_id  int NOT NULL, " +
                                    "gps_data text, " +
                                    "io_data  text NOT NULL, " +

                                    "date_time  datetime NOT NULL UNIQUE (station_id));", cnn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // sys.indexes is searched by index name across the whole database, not just on
                // station_last_record.
                myCommand = new SqlCommand(
                                    "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IDX_LAST_RECORD') CREATE INDEX IDX_LAST_RECORD ON station_last_record(station_id);", cnn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (SqlException e)
            {
                // Only SqlException is caught here. Any other exception type goes on to the
                // caller, whose catch shows it in a message box.
                LogMessage.addLogMsg("Error<SQL.1.3> SqlException, Error:" + e.Number.ToString() + ", " + e.Message, (int)LogMessage.LogVerbType.Error);
            }

            return true;
        }

        /// <summary>
        /// Creates the same three tables in MySQL syntax. IF NOT EXISTS makes a rerun do nothing
        /// and leaves existing tables unchanged. There is no separate index statement, because the
        /// index is declared inside station_last_record. The method returns true in every case.
        /// </summary>
        protected virtual bool CreateTableMySQL(MySqlConnection conn)
        {
            try
            {
                MySqlCommand myCommand;

                // int(16) and int(8) are MySQL display widths and do not change the range of int.
                myCommand = new MySqlCommand(
                                    "CREATE TABLE IF NOT EXISTS station_data_comm ( " +
                                    "station_id int(16) NOT NULL, " +
                                    "priority varchar(8) NOT NULL, " +
                                    "connect_interface varchar(8) NOT NULL, " +
                                    "date_time datetime NOT NULL, " +
                                    "modbus_device_number int(8) NOT NULL, " +
                                    "sd_error int(8) NOT NULL, " +
                                    "gps_data text);", conn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();


                myCommand = new MySqlCommand(
                                    "CREATE TABLE IF NOT EXISTS station_data_modbus ( "+
                                    "modbus_name varchar(160) NOT NULL, "+
                                    "slave_id int(8) NOT NULL, "+
                                    "is_valid int(8) NOT NULL, "+
                                    "di_data text NOT NULL, "+
                                    "do_data text NOT NULL, "+
                                    "ai_data text NOT NULL, "+
                                    "ao_data text NOT NULL, "+
                                    "counter_data text NOT NULL, " +
                                    "station_id int(16) NOT NULL, " +
                                    "date_time datetime NOT NULL);",conn);
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // UNIQUE keeps one row per station_id. INDEX adds a second index on the same
                // column.
                myCommand = new MySqlCommand(
                                    "CREATE TABLE IF NOT EXISTS `station_last_record` ( " +
                                    "station_id  int(16) NOT NULL, " +
                                    "gps_data text CHARACTER SET utf8, " +
                                    "io_data  text CHARACTER SET utf8 NOT NULL, " +
                                    "date_time  datetime NOT NULL, " +
                                    "UNIQUE (station_id), " +
                                    "INDEX (station_id));", conn);
                // Only the text columns of station_last_record set CHARACTER SET utf8. The other
                // two tables use the database default.
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // This closes the caller's connection on success. After a logged MySqlException
                // the connection stays open until the caller's own Close.
                conn.Close();
            }
            catch (MySqlException e)
            {
                // The error number and message are logged as MySQL.1.3, and the caller still
                // receives true.
                LogMessage.addLogMsg("Error<MySQL.1.3> MySqlException, Error:" + e.Number.ToString() +", "+ e.Message, (int)LogMessage.LogVerbType.Error);
            }

            return true;
        }
    }
}
