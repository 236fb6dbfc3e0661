using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTU.Tests
{
    /// <summary>
    /// Gives the test process its own event table file and working folder, and helpers to call a
    /// form's handlers and answer the dialogs they open.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "rtu_tests_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public static readonly string TablePath = Path.Combine(Root, "m2m_rtu_table.bin");
        public static readonly string BinDir = Path.GetDirectoryName(typeof(TestEnv).Assembly.Location);
        public static readonly string RepoDir = Path.GetFullPath(Path.Combine(BinDir, "..", "..", "..", ".."));

        static TestEnv()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("M2M_RTU_TABLE", TablePath);
            Environment.CurrentDirectory = Root;
        }

        public static void Init() { }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo m = type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            try
            {
                return m.Invoke(target is Type ? null : target, args.Length == 0 && m.GetParameters().Length == 2 ? new object[] { null, EventArgs.Empty } : args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Runs action; each dialog it opens is handed to answer (closed when answer is null) and
        /// its text, caption and message, is returned.
        /// </summary>
        public static List<string> AnswerDialogs(Action action, Action<Form> answer = null)
        {
            List<string> seen = new List<string>();
            HashSet<Form> known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (known.Contains(f) || !f.Visible)
                        continue;
                    known.Add(f);
                    seen.Add(f.Text + ": " + DialogMessage(f));
                    if (answer != null)
                        answer(f);
                    else
                        f.Close();
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return seen;
        }

        private static string DialogMessage(Form f)
        {
            FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text == null ? "" : (string)text.GetValue(f);
        }
    }
}
