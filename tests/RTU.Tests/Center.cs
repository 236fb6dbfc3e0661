using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DTU_Center;

namespace RTU.Tests
{
    /// <summary>The RTU Center's main window with a device list loaded, driven by its own timer handler.</summary>
    public class Center : IDisposable
    {
        public readonly MainForm Form;
        public readonly string DeviceFile = Path.Combine(TestEnv.Root, "devices.ini");

        public Center(bool start = true, params int[] stationIDs)
        {
            TestEnv.Init();
            string list = "";
            foreach (int id in stationIDs.Length == 0 ? new[] { 2 } : stationIDs)
                list += "[ST" + id + "]\nMODULE=RTU\nMODULEID=M" + id + "\nSTATIONID=" + id + "\nDESCRIBE=station " + id + "\n\n";
            File.WriteAllText(DeviceFile, list);
            Global.SqlType = "none";
            Form = new MainForm();
            Form.Show();
            Form.ofdMainForm.FileName = DeviceFile;
            Form.ofdMainForm_FileOk(null, null);
            SetLocalIP("127.0.0.1");
            Global.iPort = FreePort();
            if (start)
                TestEnv.Call(Form, "startToolStripMenuItem_Click");
        }

        /// <summary>Sets the address through the Settings > Local IP dialog.</summary>
        public void SetLocalIP(string ip)
        {
            TestEnv.AnswerDialogs(() => TestEnv.Call(Form, "localIPToolStripMenuItem_Click"), f =>
            {
                f.Controls.OfType<TextBox>().First().Text = ip;
                f.DialogResult = DialogResult.OK;
            });
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Tick()
        {
            Application.DoEvents();
            TestEnv.Call(Form, "tmMain_Tick");
        }

        /// <summary>Runs the center's timer until cond holds or five seconds pass.</summary>
        public bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(50))
            {
                Tick();
                if (cond())
                    return true;
            }
            return false;
        }

        public static string LogFile()
        {
            string path = "logger\\" + DateTime.Now.Year + "\\" + DateTime.Now.Month + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".ini";
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public string StatusBar()
        {
            return string.Join(" | ", TestEnv.Field<StatusStrip>(Form, "ssMain").Items.Cast<ToolStripItem>().Select(i => i.Text));
        }

        public string[] ListLines()
        {
            return TestEnv.Field<ListView>(Form, "lvMain").Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text).ToArray();
        }

        public string[] TreeLines()
        {
            return TestEnv.Field<TreeView>(Form, "tvStation").Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }
}
