using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace BasicMonitor
{
    /// <summary>
    /// The start. Not derived from Application, so Store, which reads DataDir, loads without WPF.
    /// </summary>
    public static class App
    {
        public static string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BasicMonitor");
        /// <summary>
        /// The newest sample; null until the first one is taken.
        /// </summary>
        public static Snapshot Latest;

        static readonly TimeSpan LiveInterval = TimeSpan.FromSeconds(2);
        static readonly TimeSpan HistoryInterval = TimeSpan.FromMinutes(5);

        [STAThread]
        public static void Main()
        {
            Directory.CreateDirectory(DataDir);
            Store.Load();
            // Made before the window, so the window registers with it and closing it ends the run.
            var app = new Application();
            var window = new DashboardWindow();

            void Sample() { Latest = Sysinfo.Take(); window.UpdateLive(Latest); }
            // History is stamped in UTC milliseconds, as Store.Recent compares.
            void Record()
            {
                Store.RecordHistory(Latest, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                Store.RecordProcs(Latest, DateTime.Now);
                Store.Save();
            }
            Sample();
            Record();
            var live = new DispatcherTimer { Interval = LiveInterval };
            live.Tick += (s, e) => Sample();
            live.Start();
            var history = new DispatcherTimer { Interval = HistoryInterval };
            history.Tick += (s, e) => Record();
            history.Start();

            // Run returns when the window closes, which ends the program.
            app.Run(window);
            Store.Save();
        }
    }
}
