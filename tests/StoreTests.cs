/*
 * Tests for Store's history points and daily process records, run against a new temporary data
 * folder. The constructor runs before each test, so every test starts with an empty History and
 * DailyProc and a data folder of its own. Snap builds a sample with fixed commit, RAM and disk
 * values and an optional list of processes. The tests cover the save and load round trip, pruning
 * by age and count, weekly process totals, disk lookups in the past and a damaged history file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BasicMonitor;
using Xunit;

// Store is static and the cleaner tests change the process environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StoreTests
{
    const long Minute = 60_000, Day = 86_400_000;

    public StoreTests()
    {
        App.DataDir = Directory.CreateTempSubdirectory("bm-store-").FullName;
        Store.History = new();
        Store.DailyProc = new();
    }

    static Snapshot Snap(double diskFree = 100, int ram = 50, params (string name, double mb)[] procs) => new Snapshot
    {
        RamUsedPct = ram, CommitPct = 60, MainDiskFreeGB = diskFree,
        TopProcs = procs.Select(p => new ProcSample { Name = p.name, Mb = p.mb }).ToList(),
    };

    [Fact]
    public void History_SurvivesSaveAndLoad_AndRecentGivesTheLastSevenDaysInOrder()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Points are recorded out of order; the 8-day-old one is saved and loaded but falls
        // outside Recent(7), which gives the other two oldest first.
        Store.RecordHistory(Snap(123.456, 71), now - 60 * Minute);
        Store.RecordHistory(Snap(), now - 8 * Day);
        Store.RecordHistory(Snap(), now - 120 * Minute);
        Store.Save();

        Store.History = new();
        Store.Load();

        Assert.Equal(3, Store.History.Count);
        var recent = Store.Recent(7);
        Assert.Equal(new[] { now - 120 * Minute, now - 60 * Minute }, recent.Select(p => p.t));
        Assert.Equal(71, recent[1].ram);
        Assert.Equal(60, recent[1].commit);
        // A disk value of 123.456 comes back as 123.5.
        Assert.Equal(123.5, recent[1].diskC);
    }

    [Fact]
    public void History_DropsPointsOlderThanFourteenDaysOnlyPastTwoHundred()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Store.RecordHistory(Snap(), now - 20 * Day);
        // One 20-day-old point plus 199 new ones makes 200, and the old point is still kept.
        for (int i = 1; i < 200; i++) Store.RecordHistory(Snap(), now - 200 + i);
        Assert.Contains(Store.History, p => p.t == now - 20 * Day);

        // The 201st point removes the old one, bringing the count back to 200.
        Store.RecordHistory(Snap(), now);

        Assert.Equal(200, Store.History.Count);
        Assert.DoesNotContain(Store.History, p => p.t == now - 20 * Day);
    }

    [Fact]
    public void WeeklyHogs_MergeNamesAcrossDaysIgnoringCase_ByPeak_WithinTheWeek()
    {
        var now = new DateTime(2026, 12, 13, 12, 0, 0);
        Store.RecordProcs(Snap(procs: ("gone", 1)), now.AddDays(-40));
        Store.RecordProcs(Snap(procs: ("old", 5000)), now.AddDays(-8));
        // Seven days back is still inside the week, eight days back is not. Chrome peaks at 900
        // and averages (500 + 900) / 2 = 700; code peaks at 300 and averages (300 + 100) / 2 =
        // 200.
        Store.RecordProcs(Snap(procs: new[] { ("Chrome", 500.0), ("code", 300.0) }), now.AddDays(-7));
        Store.RecordProcs(Snap(procs: new[] { ("chrome", 900.0), ("Code", 100.0) }), now);

        var hogs = Store.WeeklyHogs(now);

        Assert.Equal(new[] { "chrome", "code" }, hogs.Select(h => h.Name.ToLowerInvariant()));
        Assert.Equal(new[] { 900.0, 300.0 }, hogs.Select(h => h.PeakMb));
        Assert.Equal(new[] { 700.0, 200.0 }, hogs.Select(h => h.AvgMb));
        // Kept for 30 days even when outside the week; older days are purged.
        Assert.Contains(Store.DailyProc.Keys, k => k.EndsWith("|old"));
        Assert.DoesNotContain(Store.DailyProc.Keys, k => k.EndsWith("|gone"));
    }

    [Fact]
    public void WeeklyHogs_CountTheWeekUnderACultureWithAnotherCalendar()
    {
        var now = new DateTime(2026, 12, 13, 12, 0, 0);
        var culture = CultureInfo.CurrentCulture;
        // The th-TH culture uses the Thai Buddhist calendar for its dates. The 10-day-old record
        // must still fall outside the week.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            Store.RecordProcs(Snap(procs: ("old", 5000)), now.AddDays(-10));
            Store.RecordProcs(Snap(procs: ("chrome", 900)), now);
            Assert.Equal(new[] { "chrome" }, Store.WeeklyHogs(now).Select(h => h.Name));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void DiskFreeGBAgo_GivesTheNewestPointAtOrBeforeTheTarget()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Store.RecordHistory(Snap(10), now - 30 * Minute);
        Store.RecordHistory(Snap(20), now - 20 * Minute);
        Store.RecordHistory(Snap(30), now - 5 * Minute);

        // Twenty minutes back lands exactly on the -20 point, which counts as at or before the
        // target. Sixty minutes back comes before every point, so -1 is returned.
        Assert.Equal(20, Store.DiskFreeGBAgo(now, 20));
        Assert.Equal(-1, Store.DiskFreeGBAgo(now, 60));
    }

    [Fact]
    public void Load_OfADamagedFile_DoesNotThrow()
    {
        // A history file cut off partway through is treated as having no points.
        File.WriteAllText(Path.Combine(App.DataDir, "history.json"), "{\"history\": [ {\"t\": ");

        Store.Load();

        Assert.Empty(Store.Recent(7));
    }
}
