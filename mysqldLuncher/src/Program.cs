/*
 * Runs mysqld.exe in the foreground with "--start" and asks a running launcher to stop it with
 * "--stop". The two invocations share only two files, a PID marker and a shutdown signal file,
 * both resolved against the current working directory rather than the executable's folder. The
 * start path blocks until mysqld exits. Meanwhile a polling thread watches for the signal file
 * that the stop path writes, and either that file or Ctrl+C leads to one Ctrl+C broadcast to the
 * console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;

namespace mysqldLuncher
{
    class Program
    {
        // MySQL path
        private static readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// mysqld.exe and my.ini are expected in mysql\bin beneath the launcher's own directory.
        /// </summary>
        private static readonly string mysqlBinDir = Path.Combine(baseDir, @"mysql\bin");

        private static readonly string mysqldExePath = Path.Combine(mysqlBinDir, "mysqld.exe");
        private static readonly string myIniPath = Path.Combine(mysqlBinDir, "my.ini");

        /// <summary>
        /// These are relative paths, so --start and --stop must run from the same working directory
        /// to see each other's files.
        /// </summary>
        private static string pidFilePath = "mysqld.pid";
        private static string shutdownSignalFile = "shutdown.signal";

        private static Process mysqldProcess = null;
        /// <summary>
        /// Lets the shutdown run only once, since both the console handler and the polling thread
        /// can call it.
        /// </summary>
        private static bool shutdownTriggered = false;

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }
            // A missing argument or any other command does nothing.
            var cmd = args[0].ToLowerInvariant();
            if (cmd == "--start")
                StartMySql();
            else if (cmd == "--stop")
                StopMySql();
        }
        private static void StartMySql()
        {
            // Only the file's existence is checked; the PID written into it is never read back.
            if (File.Exists(pidFilePath))
            {
                Console.WriteLine("mysqld Running");
                return;
            }

            var startInfo = new ProcessStartInfo
            {
                FileName = mysqldExePath,
                Arguments = $"--defaults-file=\"{myIniPath}\" --standalone --console",
                WorkingDirectory = mysqlBinDir,
                UseShellExecute = false,
                CreateNoWindow = false
            };

            try
            {
                mysqldProcess = new Process();
                mysqldProcess.StartInfo = startInfo;
                mysqldProcess.StartInfo.Environment.Add("CREATE_NEW_PROCESS_GROUP", "1");
                mysqldProcess.Start();
                File.WriteAllText(pidFilePath, mysqldProcess.Id.ToString());

                Console.CancelKeyPress += (_, e) =>
                {
                    // Keeps the launcher alive when the Ctrl+C it broadcasts itself reaches this
                    // handler, which then returns at once because the shutdown flag is already
                    // set.
                    e.Cancel = true;
                    TryGracefulShutdown();
                };

                new Thread(() =>
                {
                    while (!mysqldProcess.HasExited)
                    {
                        if (File.Exists(shutdownSignalFile))
                        {
                            TryGracefulShutdown();
                            break;
                        }
                        // With a one-second poll, a stop request is noticed within about one
                        // second.
                        Thread.Sleep(1000);
                    }
                }).Start();

                mysqldProcess.WaitForExit();
                // Removing both files lets a later --start run, and keeps an old signal file from
                // stopping the next mysqld at once.
                File.Delete(pidFilePath);
                File.Delete(shutdownSignalFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("mysqld.exe disable：" + ex.Message);
            }
        }

        private static void StopMySql()
        {
            if (!File.Exists(pidFilePath) )
            {
                Console.WriteLine("mysqld.pid not found");
                return;
            }

            // The polling thread checks only that this file exists; the "stop" text is not read.
            File.WriteAllText(shutdownSignalFile, "stop");
            Console.WriteLine("Close signal sent");
        }

        private static void TryGracefulShutdown()
        {
            if (shutdownTriggered)
                return;

            shutdownTriggered = true;

            if (mysqldProcess != null && !mysqldProcess.HasExited)
            {
                Console.WriteLine("Try to terminate mysqld.exe with Ctrl+C...");
                // Process group 0 targets every process attached to this console, mysqld and the
                // launcher alike.
                NativeMethods.GenerateConsoleCtrlEvent(NativeMethods.CTRL_C_EVENT, 0);

                // Waits at most 10000 ms, that is 10 seconds, for mysqld to exit before reporting.
                mysqldProcess.WaitForExit(10000);

                if (!mysqldProcess.HasExited)
                {
                    Console.WriteLine("mysqld.exe has not terminated, Please check manually.");
                }
                else
                {
                    Console.WriteLine("mysqld.exe has terminated");
                    Thread.Sleep(250);
                }
            }
        }
    }



    static class NativeMethods
    {
        internal const int CTRL_C_EVENT = 0;

        [DllImport("kernel32.dll")]
        internal static extern bool GenerateConsoleCtrlEvent(int dwCtrlEvent, int dwProcessGroupId);
    }
}
