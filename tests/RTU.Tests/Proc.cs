using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace RTU.Tests
{
    /// <summary>A program run in a terminal of its own (script(1) gives it a pty), as its users run it.</summary>
    public class Proc : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public Proc(string workDir, string command)
        {
            ProcessStartInfo psi = new ProcessStartInfo("setsid", "script -qfec \"" + command.Replace("\"", "\\\"") + "\" /dev/null")
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            psi.EnvironmentVariables["TERM"] = "xterm";
            psi.EnvironmentVariables["M2M_RTU_TABLE"] = TestEnv.TablePath;
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public static string Run(string workDir, string command, int ms = 20000)
        {
            using (Proc p = new Proc(workDir, command))
            {
                p.WaitForExit(ms);
                return p.Output;
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public bool WaitForOutput(string text, int ms = 20000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(100))
                if (Output.Contains(text))
                    return true;
            return false;
        }

        public void Type(string keys)
        {
            process.StandardInput.Write(keys);
            process.StandardInput.Flush();
        }

        public bool WaitForExit(int ms = 20000)
        {
            bool exited = process.WaitForExit(ms);
            if (exited)
                process.WaitForExit();
            return exited;
        }

        public void Dispose()
        {
            if (!process.HasExited)
                Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
            process.WaitForExit(5000);
        }
    }
}
