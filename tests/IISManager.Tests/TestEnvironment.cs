using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using MyServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IISManager.Tests
{
    /// <summary>
    /// Scratch copies of the stand-ins (IIS config, registry, preferences), so that no test dirties
    /// the checkout, and one UI thread, with its message loop, that every test runs on.
    /// </summary>
    internal static class TestEnvironment
    {
        internal static readonly string Scratch = Path.Combine(Path.GetTempPath(), "IISManager.Tests." + Guid.NewGuid().ToString("N"));
        internal static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");
        internal static readonly string ConfigPath = Path.Combine(Scratch, "windows", "system32", "inetsrv", "config", "applicationHost.config");
        internal static readonly string ErrorLog = AppDomain.CurrentDomain.BaseDirectory + "站点创建错误.log";
        private static readonly Control ui;

        static TestEnvironment()
        {
            CopyDirectory(Path.Combine(Stubs, "registry"), Path.Combine(Scratch, "registry"));
            // Read by Mono at the first registry access, and by ServerManager at each start.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Scratch, "registry"));
            Environment.SetEnvironmentVariable("windir", Path.Combine(Scratch, "windows"));
            IniFile.FilePath = Path.Combine(Scratch, "IISManager.ini");
            using (ManualResetEvent ready = new ManualResetEvent(false))
            {
                Control marshal = null;
                Thread thread = new Thread(() =>
                {
                    marshal = new Control();
                    marshal.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                ui = marshal;
            }
        }

        /// <summary>
        /// Runs a test on the UI thread, from the stand-in IIS config with no preferences and no
        /// error log, and closes the main window afterwards.
        /// </summary>
        internal static void Run(Action test)
        {
            Exception error = null;
            ui.Invoke(new MethodInvoker(() =>
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                    File.Copy(Path.Combine(Stubs, "windows", "system32", "inetsrv", "config", "applicationHost.config"), ConfigPath, true);
                    File.Delete(IniFile.FilePath);
                    File.Delete(ErrorLog);
                    test();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    MyHost.Forms.SetForm1(null);
                }
            }));
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Starts the main window as the program does: a new default instance, then its Load.
        /// </summary>
        internal static Form1 Start()
        {
            MyHost.Forms.SetForm1(null);
            Form1 form = MyHost.Forms.GetForm1();
            form.Show();
            return form;
        }

        /// <summary>
        /// Processes messages until the condition holds; fails after 30 seconds.
        /// </summary>
        internal static void Pump(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Clicks a button that starts a batch on a worker thread, and waits until the batch has
        /// disabled the text box and enabled it again.
        /// </summary>
        internal static void RunBatch(Form1 form, Button button)
        {
            int changes = 0;
            EventHandler counter = (s, e) => changes++;
            form.tbInfo.EnabledChanged += counter;
            button.PerformClick();
            Pump(() => changes >= 2);
            form.tbInfo.EnabledChanged -= counter;
        }

        /// <summary>
        /// Runs an action that opens modal dialogs, handing each one, in order, to the next handler.
        /// Returns the dialogs that were seen.
        /// </summary>
        internal static List<Form> WithDialogs(Action open, params Action<Form>[] handlers)
        {
            List<Form> seen = new List<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible && !seen.Contains(form) && seen.Count < handlers.Length)
                    {
                        seen.Add(form);
                        handlers[seen.Count - 1](form);
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                open();
            }
            finally
            {
                timer.Dispose();
            }
            return seen;
        }

        internal static Action<Form> Answer(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        private static void CopyDirectory(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
