/*
 * Builds and refreshes a dashboard window showing RAM, commit and disk usage, the processes with
 * the largest weekly memory peaks, a seven-day history chart, copyable prompt cards and cleaner
 * buttons. The constructor fills the prompt cards, hog list and chart data once from Store.
 * UpdateLive takes each new Snapshot and rebuilds the disk rows from scratch on every call. Every
 * proportional bar comes from Bar, and every colour goes through Hex. RunClean runs a cleaner off
 * the UI thread and then calls UpdateLive with App.Latest or a fresh reading.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Threading.Tasks;

namespace BasicMonitor
{
    public partial class DashboardWindow : Window
    {
        /// <summary>
        /// Chart points, assigned only in the constructor, so the chart keeps the data it had when
        /// the window opened.
        /// </summary>
        List<HistPoint> _spark = new();

        public DashboardWindow()
        {
            InitializeComponent();
            BuildPrompts();
            BuildHogs();
            _spark = Store.Recent(7);
            // The chart is redrawn on Loaded and on every resize, because RenderSpark scales
            // points to the canvas's actual size.
            Spark.SizeChanged += (s, e) => RenderSpark();
            Loaded += (s, e) => RenderSpark();
        }

        // title bar drag / buttons
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is already released when it runs; the empty catch
            // ignores that.
            if (e.ChangedButton == MouseButton.Left) { try { DragMove(); } catch { } }
        }
        private void Min_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        // ---------------- live updates ----------------
        public void UpdateLive(Snapshot s)
        {
            // HealthOf weighs RAM and every disk, so one nearly full drive turns the dot red even
            // when RAM is low.
            var h = Sysinfo.HealthOf(s);
            HealthDot.Fill = HealthBrush(h);
            HealthText.Text = h == Health.Critical ? "needs attention" : h == Health.Warn ? "getting tight" : "healthy";

            RamPctText.Text = s.RamUsedPct + "%";
            RamDetail.Text = $"{s.RamFreeGB:0.#} GB free of {s.RamTotalGB:0.#} GB";
            CommitDetail.Text = $"Commit {s.CommitPct}% of {s.CommitLimitGB:0.#} GB limit   ·   pagefile {s.PagefileGB:0.#} GB";

            // The percentage becomes two star widths that sum to 1: 73% gives 0.73* filled and
            // 0.27* empty. The clamp keeps both widths non-negative.
            double frac = Math.Clamp(s.RamUsedPct / 100.0, 0, 1);
            RamFillCol.Width = new GridLength(frac, GridUnitType.Star);
            RamRestCol.Width = new GridLength(1 - frac, GridUnitType.Star);
            // The colour is red at or above the critical percentage, amber at or above the warning
            // one, and green otherwise.
            RamBar.Background = LevelBrush(s.RamUsedPct, Config.RamWarnPct, Config.RamCritPct);

            // disks
            DiskList.Children.Clear();
            // Clearing first stops rows from piling up across updates and drops drives that are no
            // longer reported.
            foreach (var d in s.Disks) DiskList.Children.Add(DiskRow(d));
        }

        FrameworkElement DiskRow(DiskInfo d)
        {
            // Strict less-than, as in HealthOf, so a drive with exactly the warning amount free
            // stays grey. The colour checks crit first, so a drive under both limits is red.
            var warn = d.FreeGB < Config.DiskWarnGB;
            var crit = d.FreeGB < Config.DiskCritGB;
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 9) };
            var grid = new Grid();
            grid.Children.Add(new TextBlock { Text = d.Name, Foreground = Hex("#cfcfcf"), FontSize = 12.5 });
            grid.Children.Add(new TextBlock {
                Text = $"{d.FreeGB:0.#} GB free / {d.TotalGB:0} GB",
                HorizontalAlignment = HorizontalAlignment.Right,
                Foreground = Hex(crit ? "#e53e3e" : warn ? "#e8a82a" : "#9a9a9a"), FontSize = 12
            });
            sp.Children.Add(grid);
            // For example, 100 GB total with 25 GB free gives 0.75. A drive reporting zero size
            // gets an empty bar instead of a division by zero.
            var usedFrac = d.TotalGB > 0 ? (d.TotalGB - d.FreeGB) / d.TotalGB : 0;
            sp.Children.Add(Bar(usedFrac, crit ? "#e53e3e" : warn ? "#e8a82a" : "#3a8df0", 10, new Thickness(0, 6, 0, 0)));
            return sp;
        }

        void BuildHogs()
        {
            HogList.Children.Clear();
            // Built only in the constructor, so this list does not change while the window stays
            // open.
            var hogs = Store.WeeklyHogs(DateTime.Now, 12);
            if (hogs.Count == 0)
            {
                HogList.Children.Add(new TextBlock { Text = "Collecting data… check back after it has run for a while.",
                    Foreground = Hex("#777"), FontSize = 12 });
                return;
            }
            // Bars are relative to the largest peak: peaks of 2000 and 500 MB give a full bar and
            // a quarter bar.
            double max = hogs.Max(x => x.PeakMb);
            foreach (var h in hogs)
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 8) };
                // Fixed 150 and 95 pixel columns for the name and the value; the bar takes the
                // width left over.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
                var name = new TextBlock { Text = h.Name, Foreground = Hex("#e8e8e8"), FontSize = 12.5,
                    VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
                Grid.SetColumn(name, 0); row.Children.Add(name);
                var bar = Bar(max > 0 ? h.PeakMb / max : 0, "#7a5cf0", 8, new Thickness(4, 0, 8, 0));
                bar.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(bar, 1); row.Children.Add(bar);
                // FmtMb switches to GB from 1024 MB: 1536 gives 1.5 GB, and 900 gives 900 MB.
                var val = new TextBlock { Text = FmtMb(h.PeakMb), Foreground = Hex("#9a9a9a"), FontSize = 11.5,
                    HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(val, 2); row.Children.Add(val);
                HogList.Children.Add(row);
            }
        }

        void BuildPrompts()
        {
            PromptList.Children.Clear();
            // One card per entry, in list order. The visible text is cut off at 48 pixels high,
            // but Copy places the full text on the clipboard.
            foreach (var p in Prompts.All)
            {
                var card = new Border { Background = Hex("#1c1c1c"), CornerRadius = new CornerRadius(8),
                    Padding = new Thickness(11), Margin = new Thickness(0, 0, 0, 7) };
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var info = new StackPanel();
                info.Children.Add(new TextBlock { Text = p.Title, Foreground = Hex("#f0f0f0"), FontWeight = FontWeights.SemiBold, FontSize = 12.5 });
                info.Children.Add(new TextBlock { Text = p.Text, Foreground = Hex("#9a9a9a"), FontSize = 11, TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 3, 0, 0), MaxHeight = 48, TextTrimming = TextTrimming.CharacterEllipsis });
                Grid.SetColumn(info, 0); grid.Children.Add(info);

                var btn = new Button { Content = "Copy", Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(10, 0, 0, 0),
                    Background = Hex("#2a2a2a"), Foreground = Hex("#eeeeee"), BorderThickness = new Thickness(0), Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Top };
                // Each iteration's p is a fresh variable, so every button copies its own prompt.
                // If SetText throws, for example while another program holds the clipboard, the
                // label stays Copy.
                btn.Click += (s, e) => { try { Clipboard.SetText(p.Text); btn.Content = "Copied ✓"; } catch { } };
                Grid.SetColumn(btn, 1); grid.Children.Add(btn);

                card.Child = grid;
                PromptList.Children.Add(card);
            }
        }

        void RenderSpark()
        {
            Spark.Children.Clear();
            // A line needs two points, and with fewer there is no time range to scale by.
            if (_spark.Count < 2)
            {
                Spark.Children.Add(new TextBlock { Text = "Gathering history… leave BasicMonitor running.",
                    Foreground = Hex("#777"), FontSize = 11 });
                return;
            }
            // Before layout the actual size is 0, so the width falls back to 480 and the height to
            // the canvas's Height property.
            double w = Spark.ActualWidth > 0 ? Spark.ActualWidth : 480;
            double h = Spark.ActualHeight > 0 ? Spark.ActualHeight : Spark.Height;
            long t0 = _spark.First().t, t1 = _spark.Last().t;
            // The range is at least 1 ms, so points sharing a timestamp cannot cause a division by
            // zero.
            double range = Math.Max(1, t1 - t0);
            // Disk free space is scaled to the window's largest value, with a floor of 1 GB, and
            // RAM is scaled to 100%. Y grows downward: with h = 60, ram 75 gives y 15, and diskC
            // 50 against a maximum of 200 gives y 45.
            double maxDisk = Math.Max(1, _spark.Max(p => p.diskC));

            var diskLine = new Polyline { Stroke = Hex("#3a8df0"), StrokeThickness = 1.6 };
            var ramLine = new Polyline { Stroke = Hex("#e8a82a"), StrokeThickness = 1.6 };
            foreach (var p in _spark)
            {
                // With points from t0 = 0 to t1 = 1000 and w = 480, a point at t = 250 lands at x
                // = 120.
                double x = (p.t - t0) / range * w;
                diskLine.Points.Add(new Point(x, h - (p.diskC / maxDisk) * h));
                ramLine.Points.Add(new Point(x, h - (p.ram / 100.0) * h));
            }
            Spark.Children.Add(diskLine);
            Spark.Children.Add(ramLine);
        }

        // ---------------- cleaners ----------------
        async void Recycle_Click(object s, RoutedEventArgs e) => await RunClean("Recycle Bin", Cleaner.EmptyRecycleBin, BtnRecycle);
        async void Temp_Click(object s, RoutedEventArgs e) => await RunClean("temp files", Cleaner.ClearTemp, BtnTemp);
        async void Caches_Click(object s, RoutedEventArgs e) => await RunClean("dev caches", Cleaner.PurgeDevCaches, BtnCaches);

        /// <summary>
        /// The cleaner runs on a pool thread so the UI stays responsive. The button is disabled
        /// meanwhile to prevent a second run from starting. If the action throws, the button comes
        /// back and the error is shown in red.
        /// </summary>
        async Task RunClean(string label, Func<long> action, Button btn)
        {
            // Kept so the finally block can put the original label back.
            var prev = btn.Content;
            btn.IsEnabled = false; btn.Content = "Working…";
            CleanResult.Foreground = Hex("#9a9a9a"); CleanResult.Text = "Clearing " + label + "…";
            long freed;
            // The await resumes on the UI thread, so the controls below can be changed directly.
            // The finally block runs before either the error text or the success text is shown.
            try { freed = await Task.Run(action); }
            catch (Exception ex) { CleanResult.Foreground = Hex("#e53e3e"); CleanResult.Text = label + ": " + ex.Message; return; }
            finally { btn.IsEnabled = true; btn.Content = prev; }
            CleanResult.Foreground = Hex("#3fc16a");
            // freed counts bytes; zero or less shows the nothing-to-clear message.
            CleanResult.Text = freed > 0 ? $"Freed ~{FmtBytes(freed)} from {label}." : label + ": nothing to clear right now.";
            // When App.Latest is null, a new reading is taken here on the UI thread.
            UpdateLive(App.Latest ?? Sysinfo.Take());
        }

        // ---------------- helpers ----------------
        static Border Bar(double frac, string fillHex, double height, Thickness margin)
        {
            // Clamped so both star widths stay non-negative, and 1.2 becomes a full bar. A corner
            // radius of half the height gives rounded ends.
            frac = Math.Clamp(frac, 0, 1);
            var track = new Border { Background = Hex("#262626"), CornerRadius = new CornerRadius(height / 2), Height = height, Margin = margin };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(frac, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - frac, GridUnitType.Star) });
            var fill = new Border { Background = Hex(fillHex), CornerRadius = new CornerRadius(height / 2) };
            Grid.SetColumn(fill, 0);
            grid.Children.Add(fill);
            track.Child = grid;
            return track;
        }

        static string FmtMb(double mb) => mb >= 1024 ? $"{mb / 1024:0.0} GB" : $"{mb:0} MB";
        /// <summary>
        /// Divides by 1024 twice: 3,221,225,472 bytes is 3072 MB, shown as 3.0 GB.
        /// </summary>
        static string FmtBytes(long b) { double mb = b / 1024.0 / 1024; return mb >= 1024 ? $"{mb / 1024:0.0} GB" : $"{mb:0} MB"; }
        /// <summary>
        /// Parses a new brush on every call, and accepts short forms such as #777.
        /// </summary>
        static SolidColorBrush Hex(string hex) =>
            (SolidColorBrush)new BrushConverter().ConvertFromString(hex);
        static SolidColorBrush HealthBrush(Health h) => h switch
        { Health.Critical => Hex("#e53e3e"), Health.Warn => Hex("#e8a82a"), _ => Hex("#3fc16a") };
        static SolidColorBrush LevelBrush(double v, double warn, double crit) =>
            v >= crit ? Hex("#e53e3e") : v >= warn ? Hex("#e8a82a") : Hex("#3fc16a");
    }
}
