using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

// The WMI stand-in reads the file named by a process-wide variable, and the language is global
// too, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AtlasNebula.Tests
{
    static class Repository
    {
        /// <summary>
        /// Points the WMI stand-in at a file of tests/data (or the sample laptop), or at nothing.
        /// </summary>
        public static void Use(string file)
        {
            // CodeBase, not Location: the runner runs a shadow copy of this assembly.
            string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Repository).Assembly.CodeBase).LocalPath), "data");
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", file == null ? null : Path.Combine(dir, file));
        }

        public static Report Scan(string file)
        {
            Use(file);
            Loc.Set(0);
            return Collector.Collect((k, p) => { });
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Shows the main form on a UI thread of its own, pumps its messages until the scan has
        /// built the page, runs the check and closes the form.
        /// </summary>
        public static void WithForm(string file, Action<MainForm> check)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                try
                {
                    Use(file);
                    Loc.Set(0);
                    using (var f = new MainForm())
                    {
                        f.Show();
                        var until = DateTime.Now.AddSeconds(60);
                        while ((Field<bool>(f, "loading") || Field<object>(f, "page") == null) && DateTime.Now < until)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            Thread.Sleep(20);
                        }
                        check(f);
                        f.Close();
                    }
                }
                catch (Exception ex) { error = ex; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (error != null) throw new Exception(error.Message, error);
        }
    }
}
