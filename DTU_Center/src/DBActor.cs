/*
 * Builds SQL text from the station records held in Global.RTData and moves it into the configured
 * SQL Server or MySQL database, whose host, port, name and credentials all come from Global
 * settings. The get methods only format strings and touch no database: full INSERT statements for
 * station_data_comm and station_data_modbus, assignment lists for a last-record entry, and a
 * compact per-module text. Statements can also be appended one per line to a buffer file by
 * storeBufferDataToFile and replayed later in a single transaction by bufferDataToSQL.
 * checkSqlSize stores the summed size of the station tables in Global.SqlThisSize and counts
 * failures in Global, and the two delete methods remove the oldest 30% of the comm and modbus
 * rows. Every method that talks to a database opens its own connection inside a using block, so no
 * connection stays open after the method returns.
 */
using System;
using System.Text;

using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using Microsoft.Win32;
using System.IO;
using MySql.Data.MySqlClient;
namespace DTU_Center
{
    /// <summary>
    /// Holds no data of its own beyond the three connection and command fields; every value it
    /// formats or sends is read from Global at the time of the call.
    /// </summary>
    class DBActor
    {
        /// <summary>
        /// Set by ConnectDatabase, ConnectBackupDatabase and InsertDataMySQL; each assigns it in a
        /// using statement, so after the call it refers to a connection that has already been
        /// disposed.
        /// </summary>
        private MySqlConnection conn = null;
        /// <summary>
        /// Reassigned by each InsertDataMySQL call; it belongs to the connection that call
        /// disposes, so it is not reused afterwards.
        /// </summary>
        private MySqlCommand command = null;
        /// <summary>
        /// Only assigned by the two connect methods, again inside a using block, so it is not open
        /// once they return.
        /// </summary>
        private SqlConnection cnn = null;
        /// <summary>
        /// Opens a connection with the main settings and closes it again when the using block ends,
        /// so the call works as a reachability check whose only result is a log entry. sqlType must
        /// be exactly "mssql" or "mysql"; any other value does nothing and logs nothing.
        /// </summary>
        public void ConnectDatabase(string sqlType)
        {
            string connStr = null;
            try
            {
                if (sqlType == "mssql")
                {
                    // TCP form of the SQL Server connection string: host and port are joined by a
                    // comma, and Network Library=DBMSSOCN selects TCP/IP sockets.
                    connStr = "Data Source=" + Global.SqlIpAddr + "," + Global.SqlPortNumber + ";Network Library=DBMSSOCN;Initial Catalog=" + Global.SqlDbName + ";User ID=" + Global.SqlUserName + ";Password=" + Global.SqlPass;
                    using (cnn = new SqlConnection(connStr))
                    {
                        cnn.Open();
                        LogMessage.addLogMsg("MS SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                    }
                }
                if (sqlType == "mysql")
                {
                    connStr = "server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName;
                    using (conn = new MySqlConnection(connStr))
                    {
                        conn.Open();
                        LogMessage.addLogMsg("My SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a wrong password or an unreachable host, is logged with its
                // full stack text and swallowed; the caller gets no signal.
                LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
            }
        }
        /// <summary>
        /// Same check as ConnectDatabase, but every part of the connection string comes from the
        /// Backup settings. It neither switches later methods to the backup database nor keeps the
        /// connection open.
        /// </summary>
        public void ConnectBackupDatabase(string sqlType)
        {
            string connStr = null;
            try
            {
                if (sqlType == "mssql")
                {
                    connStr = "Data Source=" + Global.SqlIpAddrBackup + "," + Global.SqlPortNumberBackup + ";Network Library=DBMSSOCN;Initial Catalog=" + Global.SqlDbNameBackup + ";User ID=" + Global.SqlUserNameBackup + ";Password=" + Global.SqlPassBackup;
                    using (cnn = new SqlConnection(connStr))
                    {
                        cnn.Open();
                        LogMessage.addLogMsg("MS SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                    }
                }
                if (sqlType == "mysql")
                {
                    connStr = "server=" + Global.SqlIpAddrBackup + ";port=" + Global.SqlPortNumberBackup + ";uid=" + Global.SqlUserNameBackup + ";pwd=" + Global.SqlPassBackup + ";database=" + Global.SqlDbNameBackup;
                    using (conn = new MySqlConnection(connStr))
                    {
                        conn.Open();
                        LogMessage.addLogMsg("My SQL Connection Success!!", (int)LogMessage.LogVerbType.Info);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
            }
        }
        /// <summary>
        /// Runs one statement on the main MySQL database, through a conn of its own, since
        /// ConnectDatabase closes the one it opens. Errors are logged and not rethrown.
        /// </summary>
        public void InsertDataMySQL(string sqlStr)
        {
            try
            {
                // This first opens and closes a separate connection only to log success or
                // failure; an error there is caught inside ConnectDatabase and does not stop the
                // insert below.
                ConnectDatabase(Global.SqlType);
                using (conn = new MySqlConnection("server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName))
                {
                    conn.Open();
                    // The command is created from the field just assigned, so the command and
                    // connection used here are the ones this call owns.
                    command = this.conn.CreateCommand();
                    command.CommandText = sqlStr;
                    // A failure here, for example a duplicate key or a lost connection, is caught
                    // below and only logged, so the statement is lost unless the caller has kept
                    // it, for example in the buffer file.
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                LogMessage.addLogMsg("My SQL Error: " + e.ToString(), (int)LogMessage.LogVerbType.Error);
            }
        }
        /// <summary>
        /// conn is null until one of the connect methods (with "mysql") or InsertDataMySQL has
        /// assigned it; calling this earlier raises a NullReferenceException.
        /// </summary>
        public void CloseConnect()
        {
            conn.Close();
        }

        /// <summary>
        /// Makes free text usable inside a single-quoted SQL literal for the configured server:
        /// MySQL escaping through MySqlHelper, otherwise each quote is doubled, so O'Brien becomes
        /// O''Brien. A null input stays null, and once concatenated into the statement it becomes
        /// the empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            if (value == null)
                return null;
            if (Global.SqlType == "mysql")
                return MySqlHelper.EscapeString(value);
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a positional INSERT for the station's link record, so the value order here must
        /// match the column order of station_data_comm. StaIndex must be a valid index into
        /// Global.RTData.
        /// </summary>
        public string getSqlStrComm(int StaIndex)
        {
            string usStationID = null;
            string bPriority = null;
            string linkMethod = null;
            string DateTime = null;
            int bMBNum = 0;
            int bErrCode = 0;
            string bGps = null;

            usStationID = Global.RTData[StaIndex].usStationID.ToString();
            bPriority = Global.RTData[StaIndex].bPriority.ToString();
            linkMethod = Global.RTData[StaIndex].linkMethod;
            // The year byte is stored as an offset from 2000 and no part is zero-padded; bYear 23,
            // bMonth 5, bDay 7, bHour 9, bMinute 3, bSecond 0 gives "2023-5-7 9:3:0".
            DateTime = (2000 + Global.RTData[StaIndex].bYear) + "-" +
                        (Global.RTData[StaIndex].bMonth) + "-" +
                        (Global.RTData[StaIndex].bDay) + " " +
                        (Global.RTData[StaIndex].bHour) + ":" +
                        (Global.RTData[StaIndex].bMinute) + ":" +
                        (Global.RTData[StaIndex].bSecond);

            // These two numbers go into the statement without quotes, while the station ID and
            // priority, also digits only, are quoted.
            bMBNum = Global.RTData[StaIndex].bMBNum;
            bErrCode = Global.RTData[StaIndex].bErrCode;
            // The GPRMC bytes are decoded with the platform default encoding and NUL padding is
            // trimmed from both ends, so a zero-filled buffer becomes an empty string.
            bGps = Encoding.Default.GetString(Global.RTData[StaIndex].bGPRMCData).Trim('\0');

            return
                "Insert into station_data_comm values(" +
                "'" + usStationID + "'" + "," +
                "'" + bPriority + "'" + "," +
                "'" + EscapeSqlText(linkMethod) + "'" + "," +
                "'" + DateTime + "'" + "," +
                bMBNum.ToString() + "," +
                bErrCode.ToString() + "," +
                "'" + EscapeSqlText(bGps) + "'" +
                ")";
        }
        /// <summary>
        /// Returns a positional INSERT for module mb_n of station StaIndex; every data field
        /// becomes a comma-separated list with one entry per configured point. When bValid is 0
        /// every entry is "Bad" but the count is kept, so 3 DI points give "Bad,Bad,Bad". A count
        /// of 0 leaves its list null, which ends up as ''.
        /// </summary>
        public string getSqlStrModbus(int StaIndex, int mb_n)
        {
            string bMBModuleName = null;
            byte bSlaveID = 0;
            byte bValid = 0;
            byte bDICount = 0;
            byte bDOCount = 0;
            byte bAICount = 0;
            byte bAOCount = 0;
            byte bCount = 0;
            string bDIData = null;
            string bDOData = null;
            string bAIData = null;
            string bAOData = null;
            string bCountData = null;
            string usStationID = null;
            string DateTime = null;
            Int64 temp = 0;
            int i = 0;
            bMBModuleName = Encoding.Default.GetString(Global.RTData[StaIndex].MBData[mb_n].bMBModuleName).Trim('\0');
            bSlaveID = Global.RTData[StaIndex].MBData[mb_n].bSlaveID;
            bValid = Global.RTData[StaIndex].MBData[mb_n].bValid;
            bDICount = Global.RTData[StaIndex].MBData[mb_n].bDICount;
            bDOCount = Global.RTData[StaIndex].MBData[mb_n].bDOCount;
            bAICount = Global.RTData[StaIndex].MBData[mb_n].bAICount;
            bAOCount = Global.RTData[StaIndex].MBData[mb_n].bAOCount;
            bCount = Global.RTData[StaIndex].MBData[mb_n].bCount;
            usStationID = Global.RTData[StaIndex].usStationID.ToString();
            DateTime = (2000 + Global.RTData[StaIndex].bYear) + "-" +
                        (Global.RTData[StaIndex].bMonth) + "-" +
                        (Global.RTData[StaIndex].bDay) + " " +
                        (Global.RTData[StaIndex].bHour) + ":" +
                        (Global.RTData[StaIndex].bMinute) + ":" +
                        (Global.RTData[StaIndex].bSecond);
            // Digital inputs are packed as bits in the first four bytes, least significant byte
            // first, and bit i is point i. Bytes 05 00 00 00 with bDICount 3 give 5, whose bits 0,
            // 1 and 2 produce "1,0,1". Only 32 bits are read, whatever the count.
            if (bDICount > 0)
            {
                // The top byte is shifted as an int and may turn negative; masking with the long
                // constant 0xFF000000L drops the sign extension, so a top byte of 0x80 yields
                // 2147483648 and not a negative number.
                temp =
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[0] & 0xFF) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[1] << 8) & 0xFF00) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[2] << 16) & 0xFF0000) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[3] << 24) & 0xFF000000L));
                bDIData = null;
                // The i == 0 branch starts the list and later points append ",value", so no
                // leading or trailing comma appears.
                for (i = 0; i < bDICount; i++)
                {
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bDIData = ((temp >> i) & 1).ToString();
                        }
                        else
                        {
                            bDIData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bDIData = bDIData + "," + ((temp >> i) & 1);
                        }
                        else
                        {
                            bDIData = bDIData + "," + "Bad";
                        }
                    }
                }
            }
            // Digital outputs use the same four-byte, one-bit-per-point packing as the inputs
            // above.
            if (bDOCount > 0)
            {
                temp = (
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[0] & 0xFF) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[1] << 8) & 0xFF00) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[2] << 16) & 0xFF0000) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[3] << 24) & 0xFF000000L)));
                bDOData = null;
                for (i = 0; i < bDOCount; i++)
                {
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bDOData = ((temp >> i) & 1).ToString();
                        }
                        else
                        {
                            bDOData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bDOData = bDOData + "," + ((temp >> i) & 1);
                        }
                        else
                        {
                            bDOData = bDOData + "," + "Bad";
                        }
                    }
                }
            }
            // Each analog input takes two bytes, low byte first, read from offset i * 2; bytes 10
            // 27 give 0x2710, which is 10000. The values are unsigned from 0 to 65535, and the
            // array must hold at least bAICount * 2 bytes.
            if (bAICount > 0)
            {
                bAIData = null;
                for (i = 0; i < bAICount; i++)
                {
                    temp =
                        ((Global.RTData[StaIndex].MBData[mb_n].bAIData[i * 2] & 0xFF) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bAIData[i * 2 + 1] << 8) & 0xFF00));
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bAIData = temp.ToString();
                        }
                        else
                        {
                            bAIData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bAIData = bAIData + "," + temp.ToString();
                        }
                        else
                        {
                            bAIData = bAIData + "," + "Bad";
                        }
                    }
                }
            }
            // Analog outputs use the same two-byte unsigned layout as the analog inputs.
            if (bAOCount > 0)
            {
                bAOData = null;
                for (i = 0; i < bAOCount; i++)
                {
                    temp =
                        ((Global.RTData[StaIndex].MBData[mb_n].bAOData[i * 2] & 0xFF) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bAOData[i * 2 + 1] << 8) & 0xFF00));

                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bAOData = temp.ToString();
                        }
                        else
                        {
                            bAOData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bAOData = bAOData + "," + temp.ToString();
                        }
                        else
                        {
                            bAOData = bAOData + "," + "Bad";
                        }
                    }
                }
            }
            // Each counter takes four bytes, low byte first, read from offset i * 4, giving an
            // unsigned value from 0 to 4294967295 through the same top-byte mask as above.
            if (bCount > 0)
            {
                bCountData = null;
                for (i = 0; i < bCount; i++)
                {
                    temp = (
                        (Global.RTData[StaIndex].MBData[mb_n].bCountData[i * 4] & 0xFF) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bCountData[i * 4 + 1] << 8) & 0xFF00) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bCountData[i * 4 + 2] << 16) & 0xFF0000) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bCountData[i * 4 + 3] << 24) & 0xFF000000L));
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bCountData = temp.ToString();
                        }
                        else
                        {
                            bCountData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bCountData = bCountData + "," + temp.ToString();
                        }
                        else
                        {
                            bCountData = bCountData + "," + "Bad";
                        }
                    }
                }
            }
            // Only the module name is escaped; the other quoted values contain only digits,
            // commas, "Bad" or the date text built above. The column order must match
            // station_data_modbus.
            return
            "Insert into station_data_modbus values(" +
                "'" + EscapeSqlText(bMBModuleName) + "'" + "," +
                bSlaveID.ToString() + "," +
                bValid.ToString() + "," +
                "'" + bDIData + "'" + "," +
                "'" + bDOData + "'" + "," +
                "'" + bAIData + "'" + "," +
                "'" + bAOData + "'" + "," +
                "'" + bCountData + "'" + "," +
                "'" + usStationID + "'" + "," +
                "'" + DateTime + "'" +
                ")";
        }
        /// <summary>
        /// Returns a list of column = value assignments with no table name or WHERE clause. The
        /// backtick quoting and MySqlHelper escaping are the MySQL form, applied whatever
        /// Global.SqlType holds.
        /// </summary>
        public string getSqlStrLastComm(int StaIndex)
        {
            string usStationID = null;
            string DateTime = null;
            string bGps = null;

            usStationID = Global.RTData[StaIndex].usStationID.ToString();
            DateTime = (2000 + Global.RTData[StaIndex].bYear) + "-" +
                        (Global.RTData[StaIndex].bMonth) + "-" +
                        (Global.RTData[StaIndex].bDay) + " " +
                        (Global.RTData[StaIndex].bHour) + ":" +
                        (Global.RTData[StaIndex].bMinute) + ":" +
                        (Global.RTData[StaIndex].bSecond);

            bGps = Encoding.Default.GetString(Global.RTData[StaIndex].bGPRMCData).Trim('\0');
            return
                "`station_id` = '" + usStationID + "'" + "," +
                "`date_time` = '" + DateTime + "'" + "," +
                "`gps_data` = '" + MySqlHelper.EscapeString(bGps) + "'";
        }
        /// <summary>
        /// SQL Server form of the list above: it sets only date_time and gps_data, leaving the
        /// station identity to be supplied elsewhere, and escapes the GPS text by doubling quotes.
        /// The date text has the same unpadded layout as in getSqlStrComm.
        /// </summary>
        public string getMsSqlStrLastComm(int StaIndex)
        {
            string usStationID = null;
            string DateTime = null;
            string bGps = null;

            usStationID = Global.RTData[StaIndex].usStationID.ToString();
            DateTime = (2000 + Global.RTData[StaIndex].bYear) + "-" +
                        (Global.RTData[StaIndex].bMonth) + "-" +
                        (Global.RTData[StaIndex].bDay) + " " +
                        (Global.RTData[StaIndex].bHour) + ":" +
                        (Global.RTData[StaIndex].bMinute) + ":" +
                        (Global.RTData[StaIndex].bSecond);

            bGps = Encoding.Default.GetString(Global.RTData[StaIndex].bGPRMCData).Trim('\0');
            return
                "date_time = '" + DateTime + "'" + "," +
                "gps_data = '" + bGps.Replace("'", "''") + "'";
        }
        /// <summary>
        /// Returns a compact text for one module: slave ID, a colon, the DI, DO, AI and AO lists
        /// separated by semicolons, and a closing '#'. Slave 1 with DI "1,0", no DO, AI "100" and
        /// no AO gives "1:1,0;;100;#". Counters and the module name are not included.
        /// </summary>
        public string getSqlStrLastModbus(int StaIndex, int mb_n)
        {
            byte bSlaveID = 0;
            byte bValid = 0;
            byte bDICount = 0;
            byte bDOCount = 0;
            byte bAICount = 0;
            byte bAOCount = 0;
            string bDIData = null;
            string bDOData = null;
            string bAIData = null;
            string bAOData = null;
            Int64 temp = 0;
            int i = 0;

            bSlaveID = Global.RTData[StaIndex].MBData[mb_n].bSlaveID;
            bValid = Global.RTData[StaIndex].MBData[mb_n].bValid;
            bDICount = Global.RTData[StaIndex].MBData[mb_n].bDICount;
            bDOCount = Global.RTData[StaIndex].MBData[mb_n].bDOCount;
            bAICount = Global.RTData[StaIndex].MBData[mb_n].bAICount;
            bAOCount = Global.RTData[StaIndex].MBData[mb_n].bAOCount;

            // Same bit decoding and "Bad" handling as in getSqlStrModbus.
            if (bDICount > 0)
            {
                temp =
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[0] & 0xFF) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[1] << 8) & 0xFF00) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[2] << 16) & 0xFF0000) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDIData[3] << 24) & 0xFF000000L));
                bDIData = null;
                for (i = 0; i < bDICount; i++)
                {
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bDIData = ((temp >> i) & 1).ToString();
                        }
                        else
                        {
                            bDIData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bDIData = bDIData + "," + ((temp >> i) & 1);
                        }
                        else
                        {
                            bDIData = bDIData + "," + "Bad";
                        }
                    }
                }
            }
            if (bDOCount > 0)
            {
                temp = (
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[0] & 0xFF) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[1] << 8) & 0xFF00) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[2] << 16) & 0xFF0000) +
                    ((Global.RTData[StaIndex].MBData[mb_n].bDOData[3] << 24) & 0xFF000000L)));
                bDOData = null;
                for (i = 0; i < bDOCount; i++)
                {
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bDOData = ((temp >> i) & 1).ToString();
                        }
                        else
                        {
                            bDOData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bDOData = bDOData + "," + ((temp >> i) & 1);
                        }
                        else
                        {
                            bDOData = bDOData + "," + "Bad";
                        }
                    }
                }
            }
            // Same two-byte decoding as in getSqlStrModbus; a module with bAICount 0 leaves this
            // part empty between its semicolons.
            if (bAICount > 0)
            {
                bAIData = null;
                for (i = 0; i < bAICount; i++)
                {
                    temp =
                        ((Global.RTData[StaIndex].MBData[mb_n].bAIData[i * 2] & 0xFF) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bAIData[i * 2 + 1] << 8) & 0xFF00));
                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bAIData = temp.ToString();
                        }
                        else
                        {
                            bAIData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bAIData = bAIData + "," + temp.ToString();
                        }
                        else
                        {
                            bAIData = bAIData + "," + "Bad";
                        }
                    }
                }
            }
            if (bAOCount > 0)
            {
                bAOData = null;
                for (i = 0; i < bAOCount; i++)
                {
                    temp =
                        ((Global.RTData[StaIndex].MBData[mb_n].bAOData[i * 2] & 0xFF) +
                        ((Global.RTData[StaIndex].MBData[mb_n].bAOData[i * 2 + 1] << 8) & 0xFF00));

                    if (i == 0)
                    {
                        if (bValid != 0)
                        {
                            bAOData = temp.ToString();
                        }
                        else
                        {
                            bAOData = "Bad";
                        }
                    }
                    else
                    {
                        if (bValid != 0)
                        {
                            bAOData = bAOData + "," + temp.ToString();
                        }
                        else
                        {
                            bAOData = bAOData + "," + "Bad";
                        }
                    }
                }
            }

            // A null list concatenates as nothing, so an empty group still keeps its separator and
            // the field positions stay fixed.
            return
                    bSlaveID.ToString() + ":" +
                    bDIData + ";" +
                    bDOData + ";" +
                    bAIData + ";" +
                    bAOData + "#";
        }

        public static void setSqlParameter()
        {

        }
        /// <summary>
        /// Sums the size in MB of station_data_comm, station_data_modbus and station_last_record in
        /// the main database and stores it, rounded, in Global.SqlThisSize. Each failure raises
        /// Global.SqlDisConnectTimes, and the failure that brings it to exactly 3 sets
        /// Global.SqlIfDisconnected; neither value is reset here.
        /// </summary>
        public bool checkSqlSize()
        {
            float size = 0;
            if (Global.SqlType == "mssql")
            {
                SqlConnection cnn = null;
                using (cnn = new SqlConnection("Data Source=" + Global.SqlIpAddr + "," + Global.SqlPortNumber + ";Network Library=DBMSSOCN;Initial Catalog=" + Global.SqlDbName + ";User ID=" + Global.SqlUserName + ";Password=" + Global.SqlPass))
                {
                    try
                    {
                        cnn.Open();
                        // Column 3 is UsedSpaceMB. Its pages-to-MB integer division happens for
                        // each group, so each value is rounded down to whole MB. A table split
                        // over several indexes or partitions gives several rows, and all of them
                        // are added.
                        String sql = "SELECT t.NAME AS TableName,p.rows AS RowCounts, SUM(a.total_pages) * 8 /1024 AS TotalSpaceMB, SUM(a.used_pages) * 8 /1024 AS UsedSpaceMB, (SUM(a.total_pages) - SUM(a.used_pages)) * 8 /1024 AS UnusedSpaceMB FROM sys.tables t INNER JOIN sys.indexes i ON t.OBJECT_ID = i.object_id INNER JOIN sys.partitions p ON i.object_id = p.OBJECT_ID AND i.index_id = p.index_id INNER JOIN sys.allocation_units a ON p.partition_id = a.container_id LEFT OUTER JOIN sys.schemas s ON t.schema_id = s.schema_id WHERE t.NAME NOT LIKE 'dt%' AND t.is_ms_shipped = 0 AND i.OBJECT_ID > 255 GROUP BY t.Name, s.Name, p.Rows ORDER BY t.Name";
                        
                        
                        SqlCommand cmd = new SqlCommand(sql, cnn);

                        SqlDataReader dr = cmd.ExecuteReader();

                        while (dr.Read())
                        {
                            // Filters the full table list in C#, since the query itself returns
                            // every user table.
                            if (dr.GetString(0) == "station_data_comm" || dr.GetString(0) == "station_data_modbus"||dr.GetString(0) == "station_last_record")
                                size += Convert.ToSingle(dr.GetInt64(3));
                        }
                        cnn.Close();
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // These handlers do not return, unlike the MySQL ones, so after a SQL
                        // Server error the method goes on to store the size summed so far, often
                        // 0, and returns true.
                        Global.SqlDisConnectTimes++;
                        if (Global.SqlDisConnectTimes == 3)
                        {
                            Global.SqlIfDisconnected = true;
                        }
                        LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    }
                    catch (System.Exception ex)
                    {
                        Global.SqlDisConnectTimes++;
                        if (Global.SqlDisConnectTimes == 3)
                        {
                            Global.SqlIfDisconnected = true;
                        }
                        LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    }
                }
            }
            if (Global.SqlType == "mysql")
            {
                MySqlConnection cnn = null;
                using (cnn = new MySqlConnection("server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName))
                {
                    try
                    {
                        cnn.Open();
                        // data_length plus index_length is converted to MB and rounded to two
                        // decimals by the server; the schema name is passed as a parameter and the
                        // table names are fixed in the text.
                        String sql = "SELECT table_name AS `Table`,round(((data_length + index_length) / 1024 / 1024), 2) `Size in MB` FROM information_schema.TABLES WHERE table_schema = @schema AND (table_name = 'station_data_comm' OR table_name = 'station_data_modbus' OR table_name = 'station_last_record')";

                        MySqlCommand cmd = new MySqlCommand(sql, cnn);
                        cmd.Parameters.AddWithValue("@schema", Global.SqlDbName);

                        MySqlDataReader dr = cmd.ExecuteReader();

                        if (!dr.HasRows)
                        {
                            LogMessage.addLogMsg("No data.", (int)LogMessage.LogVerbType.Info);
                        }

                        while (dr.Read())
                        {
                            if (dr.GetString(0) == "station_data_comm" || dr.GetString(0) == "station_data_modbus" || dr.GetString(0) == "station_last_record")
                                size += Convert.ToSingle(dr.GetValue(1));
                        }
                        cnn.Close();
                    }
                    catch (MySql.Data.MySqlClient.MySqlException ex)
                    {
                        // A MySQL failure returns false before Global.SqlThisSize is updated, so
                        // the previous size is kept.
                        Global.SqlDisConnectTimes++;
                        if (Global.SqlDisConnectTimes == 3)
                        {
                            Global.SqlIfDisconnected = true;
                        }
                        LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                        return false;
                    }
                    catch (System.Exception ex)
                    {
                        Global.SqlDisConnectTimes++;
                        if (Global.SqlDisConnectTimes == 3)
                        {
                            Global.SqlIfDisconnected = true;
                        }
                        LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                        return false;
                    }
                }
            }
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // neighbour: 12.5 gives 12 and 12.51 gives 13. A Global.SqlType other than the two
            // handled values stores 0 and still returns true.
            Global.SqlThisSize = Convert.ToInt32(size);
            return true;
        }
        /// <summary>
        /// Deletes the oldest 30% of rows, by date_time, from station_data_comm and from
        /// station_data_modbus, then rebuilds each table; station_last_record is left alone.
        /// Returns false after logging any error.
        /// </summary>
        public bool deleteMySQLByPercentage()
        {

            MySqlConnection connection = null;
            // The command timeout of 360 seconds is added for the long DELETE and OPTIMIZE
            // statements on large tables; the other connection strings in this class leave the
            // default.
            using (connection = new MySqlConnection("server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName + ";default command timeout=360"))
            {
                try
                {
                    connection.Open();
                    DbCommand cmd = connection.CreateCommand();

                    String sql = "SELECT COUNT(*) FROM station_data_comm";
                    // COUNT(*) comes back from MySQL as a long. The product is truncated, so 1005
                    // rows give 301.5 and 301 rows are deleted, and fewer than 4 rows give LIMIT
                    // 0, which deletes nothing.
                    int rowcount = (int)((long)new MySqlCommand(sql, connection).ExecuteScalar() * 0.3);
                    // ORDER BY with LIMIT makes MySQL remove the rows with the earliest date_time
                    // first.
                    sql = "DELETE FROM station_data_comm order by date_time limit " + rowcount.ToString();

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    // DELETE on its own does not lower the data_length and index_length that
                    // checkSqlSize adds up; OPTIMIZE TABLE rebuilds the table so they can shrink.
                    sql = "OPTIMIZE TABLE station_data_comm";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    sql = "SELECT COUNT(*) FROM station_data_modbus";
                    // The statements run without a transaction, so if anything from here on fails,
                    // the comm rows already deleted stay deleted while the method returns false.
                    rowcount = (int)((long)new MySqlCommand(sql, connection).ExecuteScalar() * 0.3);
                    sql = "DELETE FROM station_data_modbus order by date_time limit " + rowcount.ToString();

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    sql = "OPTIMIZE TABLE station_data_modbus";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    connection.Close();
                    return true;
                }
                catch (MySql.Data.MySqlClient.MySqlException ex)
                {
                    LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    return false;
                }
                catch (System.Exception ex)
                {
                    LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    return false;
                }
            }
        }
        /// <summary>
        /// The SQL Server form of the 30% purge, also the oldest rows by date_time. There is no
        /// OPTIMIZE step here.
        /// </summary>
        public bool deleteMsSQLByPercentage()
        {

            SqlConnection connection = null;
            using (connection = new SqlConnection("Data Source=" + Global.SqlIpAddr + "," + Global.SqlPortNumber + ";Network Library=DBMSSOCN;Initial Catalog=" + Global.SqlDbName + ";User ID=" + Global.SqlUserName + ";Password=" + Global.SqlPass))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = connection.CreateCommand();

                    String sql = "SELECT COUNT(*) FROM station_data_comm";
                    // SQL Server returns COUNT(*) as an int, hence the int cast where the MySQL
                    // form casts to long; the 30% share is truncated the same way.
                    int rowcount = (int)((int)(new SqlCommand(sql, connection).ExecuteScalar()) * 0.3);
                    // TOP with ORDER BY inside the common table expression picks the oldest rows,
                    // and DELETE through the expression removes exactly those rows from the base
                    // table.
                    sql = "WITH oldest AS (SELECT TOP(" + rowcount.ToString() + ") * FROM station_data_comm ORDER BY date_time) DELETE FROM oldest";

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    // As in the MySQL form there is no transaction, so a failure here leaves the
                    // comm deletion in place.
                    sql = "SELECT COUNT(*) FROM station_data_modbus";
                    rowcount = (int)((int)(new SqlCommand(sql, connection).ExecuteScalar()) * 0.3);
                    sql = "WITH oldest AS (SELECT TOP(" + rowcount.ToString() + ") * FROM station_data_modbus ORDER BY date_time) DELETE FROM oldest";

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    connection.Close();
                    return true;
                }
                catch (SqlException ex)
                {
                    LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    return false;
                }
                catch (System.Exception ex)
                {
                    LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                    return false;
                }
            }
        }
        public bool checkBufferData()
        {
            return true;
        }
        /// <summary>
        /// Appends bufferData as one line to bufferData.ini, creating the folder when needed;
        /// bufferDataToSQL later runs each line as one statement, so bufferData must hold exactly
        /// one statement and no line break.
        /// </summary>
        public bool storeBufferDataToFile(string bufferData)
        {

            string strFilePath;
            StreamWriter srbufferData = null;
            // If the registry key is missing GetValue returns null, and if only the value is
            // missing it returns the "-1" default; in both cases the folder is taken relative to
            // the current working directory.
            string strPath = (string)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center\\Path", "Path", "-1");
            if (strPath == null || strPath == "-1")
                strFilePath = @"bufferData\";
            else
                strFilePath = strPath + @"\bufferData\";
            try
            {
                Directory.CreateDirectory(strFilePath);
                // The true argument opens the file for appending, so earlier buffered lines are
                // kept.
                srbufferData = new StreamWriter(strFilePath + @"\bufferData.ini", true);
                srbufferData.AutoFlush = true;
            }
            catch
            {
                LogMessage.addLogMsg("Error : Write Buffer Data Error...", (int)LogMessage.LogVerbType.Error);
                return false;
            }
            // WriteLine is outside both try blocks, so an error while writing goes to the caller
            // instead of returning false.
            srbufferData.WriteLine(bufferData);
            try
            {
                srbufferData.Close();
            }
            catch
            {
                LogMessage.addLogMsg("Warning : Close Buffer Data File Error", (int)LogMessage.LogVerbType.Warning);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replays every buffered statement against the main database in one transaction, then
        /// empties the file. Returns false if reading the file fails, for example when it does not
        /// exist yet, or if a statement fails; the file is then kept and nothing of it is stored.
        /// </summary>
        public bool bufferDataToSQL()
        {
            // The log format uses hh, the 12-hour clock with no AM/PM marker, so 13:05 appears as
            // 01:05.
            DateTime dt = DateTime.Now;
            LogMessage.addLogMsg("Start Time:" + dt.ToString("yyyy-MM-dd hh:mm:ss fff"), (int)LogMessage.LogVerbType.Info);
            string strFilePath;

            // Resolves the same file location as storeBufferDataToFile, so both methods must keep
            // the same registry value and folder names.
            string strPath = (string)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\LANNOTRA\\RTU_Center\\Path", "Path", "-1");
            if (strPath == null || strPath == "-1")
                strFilePath = @"bufferData\bufferData.ini";
            else
                strFilePath = strPath + @"\bufferData\bufferData.ini";
            string allBufferData = null;
            string[] records = null;
            char[] charSeparators = new char[] { '\r', '\n' };
            try
            {
                // A missing file throws here and is caught by the outer handler, which logs a
                // warning and returns false.
                StreamReader txtFile = new StreamReader(strFilePath);
                allBufferData = txtFile.ReadToEnd();
                txtFile.Close();
                // Splitting on both CR and LF with empty entries removed turns "A\r\n\r\nB\r\n"
                // into just "A" and "B", so blank lines never become empty statements.
                records = allBufferData.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                if (records.Length < 1)
                {
                    LogMessage.addLogMsg("No Data to Re-submit...", (int)LogMessage.LogVerbType.Info);
                }
                else
                {
                    // Exactly one of the two branches runs; with any other Global.SqlType the
                    // records are neither sent nor cleared, and the method still returns true.
                    if (Global.SqlType == "mssql")
                    {
                        SqlConnection cnn = null;
                        SqlCommand command = null;
                        using (cnn = new SqlConnection("Data Source=" + Global.SqlIpAddr + "," + Global.SqlPortNumber + ";Network Library=DBMSSOCN;Initial Catalog=" + Global.SqlDbName + ";User ID=" + Global.SqlUserName + ";Password=" + Global.SqlPass))
                        {
                            try
                            {
                                cnn.Open();
                                command = cnn.CreateCommand();
                                command.Transaction = cnn.BeginTransaction();
                                int length = records.Length;
                                // Statements run one by one in the transaction. If one fails, none
                                // is committed.
                                for (int i = 0; i < length; i++)
                                {
                                    String sqlStr = records[i];
                                    command.CommandText = sqlStr;
                                    command.ExecuteNonQuery();
                                }
                                command.Transaction.Commit();
                                // The file is emptied only after every statement has succeeded.
                                // After a failure the whole file stays for the next call.
                                using (StreamWriter writer = new StreamWriter(strFilePath))
                                {
                                    // Opening a StreamWriter without the append flag truncates the
                                    // file, so this leaves it empty.
                                    writer.Write(String.Empty);
                                }
                            }

                            catch (SqlException ex)
                            {
                                // Both handlers return false before the end-time log. The
                                // transaction was not committed, so none of the file's statements
                                // are stored and the file is kept as it was.
                                LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                return false;
                            }
                            catch (System.Exception ex)
                            {
                                LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                return false;
                            }
                        }
                    }
                    if (Global.SqlType == "mysql")
                    {
                        MySqlConnection connection = null;

                        MySqlCommand command = null;
                        using (connection = new MySqlConnection("server=" + Global.SqlIpAddr + ";port=" + Global.SqlPortNumber + ";uid=" + Global.SqlUserName + ";pwd=" + Global.SqlPass + ";database=" + Global.SqlDbName))
                        {
                            try
                            {
                                connection.Open();
                                command = connection.CreateCommand();
                                // Same all-or-nothing replay as the SQL Server branch: Commit runs
                                // only after every line has executed, and the file is emptied only
                                // after Commit.
                                command.Transaction = connection.BeginTransaction();
                                int length = records.Length;
                                for (int i = 0; i < length; i++)
                                {
                                    String sqlStr = records[i];
                                    command.CommandText = sqlStr;
                                    command.ExecuteNonQuery();
                                }
                                command.Transaction.Commit();
                                using (StreamWriter writer = new StreamWriter(strFilePath))
                                {
                                    writer.Write(String.Empty);
                                }
                            }
                            catch (MySqlException ex)
                            {
                                LogMessage.addLogMsg("Error Code: " + ex.Number.ToString() + " : " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                return false;
                            }
                            catch (System.Exception ex)
                            {
                                LogMessage.addLogMsg("SQL Error: " + ex.ToString(), (int)LogMessage.LogVerbType.Error);
                                return false;
                            }
                        }
                    }
                }
                // Reached when there was nothing to send, when all records were committed and the
                // file emptied, or when no branch matched Global.SqlType.
                dt = DateTime.Now;
                LogMessage.addLogMsg("End Time:" + dt.ToString("yyyy-MM-dd hh:mm:ss fff"), (int)LogMessage.LogVerbType.Info);
                return true;
            }
            catch
            {
                // Catches errors the inner handlers do not, mainly failures to read the file or to
                // find its folder; database errors have already returned false from inside.
                LogMessage.addLogMsg("Error : Re-submit Data Error ", (int)LogMessage.LogVerbType.Warning);
                return false;
            }
        }
    }
}
