using System.Windows.Forms;
using DTU_Center;
using MySql.Data.MySqlClient;

namespace RTU.Tests
{
    /// <summary>The MariaDB database and account that .ci/run and the README set up.</summary>
    public static class Db
    {
        public const string Connection = "server=127.0.0.1;uid=rtu;pwd=rtu;database=rtu_center";

        public static object Scalar(string sql)
        {
            using (MySqlConnection c = new MySqlConnection(Connection))
            {
                c.Open();
                return new MySqlCommand(sql, c).ExecuteScalar();
            }
        }

        public static void Execute(string sql)
        {
            using (MySqlConnection c = new MySqlConnection(Connection))
            {
                c.Open();
                new MySqlCommand(sql, c).ExecuteNonQuery();
            }
        }

        /// <summary>Chooses MySQL in Database Properties: fills the main server, Verify, then OK.</summary>
        public static void ChooseMySql()
        {
            using (DataBaseSetting dlg = new DataBaseSetting())
            {
                dlg.Show();
                TestEnv.Field<RadioButton>(dlg, "radioBnDbTypeMySql").Checked = true;
                TestEnv.Field<TextBox>(dlg, "textIpAddr").Text = "127.0.0.1";
                TestEnv.Field<TextBox>(dlg, "textDbName").Text = "rtu_center";
                TestEnv.Field<TextBox>(dlg, "textUserName").Text = "rtu";
                TestEnv.Field<TextBox>(dlg, "textPass").Text = "rtu";
                TestEnv.Call(dlg, "BnVerifyDb_Click");
                TestEnv.Call(dlg, "BtnOK_Click");
            }
        }
    }
}
