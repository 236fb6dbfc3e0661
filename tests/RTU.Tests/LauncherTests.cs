using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

namespace RTU.Tests
{
    /// <summary>The database server launcher run in terminals, as its users run it.</summary>
    public class LauncherTests
    {
        private static readonly string Launcher = "mono \"" + Path.Combine(TestEnv.RepoDir, "mysqldLuncher", "bin", "Debug", "mysqldLuncher.exe") + "\"";
        private readonly string dir = Path.Combine(TestEnv.Root, "launcher");

        public LauncherTests()
        {
            Directory.CreateDirectory(dir);
        }

        private static void Login()
        {
            using (MySqlConnection c = new MySqlConnection("server=127.0.0.1;port=3399;uid=root"))
            {
                c.Open();
                Assert.Equal(1L, Convert.ToInt64(new MySqlCommand("SELECT 1", c).ExecuteScalar()));
            }
        }

        [Fact]
        public void StartRefusedSecondStartStop()
        {
            using (Proc server = new Proc(dir, Launcher + " --start"))
            {
                Assert.True(server.WaitForOutput("ready for connections", 60000), server.Output);
                Login();
                Assert.True(File.Exists(Path.Combine(dir, "mysqld.pid")));
                Assert.Contains("mysqld Running", Proc.Run(dir, Launcher + " --start"));
                Assert.Contains("Close signal sent", Proc.Run(dir, Launcher + " --stop"));
                Assert.True(server.WaitForExit(), server.Output);
                Assert.Contains("mysqld.exe has terminated", server.Output);
                Assert.False(File.Exists(Path.Combine(dir, "mysqld.pid")));
                Assert.False(File.Exists(Path.Combine(dir, "shutdown.signal")));
                Assert.Throws<MySqlException>(() => Login());
            }
            Assert.Contains("mysqld.pid not found", Proc.Run(dir, Launcher + " --stop"));
            Assert.Equal("", Proc.Run(dir, Launcher).Trim());
        }

        [Fact]
        public void CtrlC_ShutsTheServerDown()
        {
            using (Proc server = new Proc(dir, Launcher + " --start"))
            {
                Assert.True(server.WaitForOutput("ready for connections", 60000), server.Output);
                // the launcher takes Ctrl+C once its handler is in place, just after the server starts;
                // a terminal answers Mono's cursor position query before the user's Ctrl+C
                System.Threading.Thread.Sleep(1500);
                server.Type("\x1b[1;1R\x03");
                Assert.True(server.WaitForExit(), server.Output);
                Assert.Contains("mysqld.exe has terminated", server.Output);
                Assert.False(File.Exists(Path.Combine(dir, "mysqld.pid")));
            }
        }

        [Fact]
        public void MissingServer_SaysDisable()
        {
            string bare = Path.Combine(TestEnv.Root, "launcher_bare");
            Directory.CreateDirectory(bare);
            foreach (string f in new[] { "mysqldLuncher.exe", "mysqldLuncher.exe.config", "libkernel32.so" })
                File.Copy(Path.Combine(TestEnv.BinDir, f), Path.Combine(bare, f), true);
            Assert.Contains("mysqld.exe disable", Proc.Run(bare, "mono \"" + Path.Combine(bare, "mysqldLuncher.exe") + "\" --start"));
            Assert.False(File.Exists(Path.Combine(bare, "mysqld.pid")));
        }
    }
}
