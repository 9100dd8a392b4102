/*
 * Keeps usage readings and per-day memory totals for each process name, in memory and in
 * history.json under App.DataDir. RecordHistory and RecordProcs add data from each Snapshot, and
 * WeeklyHogs, DiskFreeGBAgo and Recent answer queries. Every method except Load takes the same
 * lock. Load replaces both collections without that lock, so it belongs before any recording
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace BasicMonitor
{
    public class HistPoint
    {
        /// <summary>
        /// Unix time in milliseconds; Recent compares it with the current UTC time.
        /// </summary>
        public long t { get; set; }
        public int ram { get; set; }
        public int commit { get; set; }
        /// <summary>
        /// Free GB on the system drive, rounded to 0.1.
        /// </summary>
        public double diskC { get; set; }
    }

    /// <summary>
    /// Holds one process name for one day: the largest MB seen, the sum of all samples and their
    /// count, so the average is sum divided by count.
    /// </summary>
    public class ProcAgg { public double peak { get; set; } public double sum { get; set; } public long count { get; set; } }
    public class HogStat { public string Name = ""; public double AvgMb; public double PeakMb; }

    public static class Store
    {
        private static readonly object _lock = new();
        public static List<HistPoint> History = new();
        public static Dictionary<string, ProcAgg> DailyProc = new();

        static string FilePath => Path.Combine(App.DataDir, "history.json");

        public static void Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return;
                var dto = JsonSerializer.Deserialize<StoreDto>(File.ReadAllText(FilePath));
                if (dto != null) { History = dto.history ?? new(); DailyProc = dto.dailyProc ?? new(); }
            }
            // An unreadable file is kept as history.json.bak, so the next save does not lose it.
            catch { try { File.Copy(FilePath, FilePath + ".bak", true); } catch { } }
        }

        public static void RecordHistory(Snapshot s, long ts)
        {
            lock (_lock)
            {
                History.Add(new HistPoint { t = ts, ram = s.RamUsedPct, commit = s.CommitPct, diskC = Math.Round(s.MainDiskFreeGB, 1) });
                long cutoff = ts - (long)TimeSpan.FromDays(14).TotalMilliseconds;
                // Pruning waits until there are more than 200 points and then drops those older
                // than 14 days, so a short history keeps old points.
                if (History.Count > 200) History.RemoveAll(h => h.t < cutoff);
            }
        }

        public static void RecordProcs(Snapshot s, DateTime nowLocal)
        {
            lock (_lock)
            {
                string day = nowLocal.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                foreach (var p in s.TopProcs)
                {
                    // Keys look like yyyyMMdd|name, so processes with the same name on the same
                    // day feed one entry.
                    string key = day + "|" + p.Name;
                    if (!DailyProc.TryGetValue(key, out var agg)) { agg = new ProcAgg(); DailyProc[key] = agg; }
                    agg.peak = Math.Max(agg.peak, p.Mb);
                    agg.sum += p.Mb;
                    agg.count++;
                }
                string cutoff = nowLocal.AddDays(-30).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                // yyyyMMdd strings sort in date order, so an ordinal compare finds days more than
                // 30 days old. ToList copies the keys first, because the dictionary cannot change
                // while it is being enumerated.
                foreach (var k in DailyProc.Keys.Where(k => string.CompareOrdinal(k.Split('|')[0], cutoff) < 0).ToList())
                    DailyProc.Remove(k);
            }
        }

        public static List<HogStat> WeeklyHogs(DateTime nowLocal, int top = 12)
        {
            lock (_lock)
            {
                var cutoff = nowLocal.AddDays(-7).Date;
                // Names merge across days without regard to case, although DailyProc keys
                // themselves are compared exactly.
                var agg = new Dictionary<string, (double peak, double sum, long n)>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in DailyProc)
                {
                    var parts = kv.Key.Split('|');
                    // Keys that fail to parse are skipped. The cutoff is midnight seven days back,
                    // so today and the seven days before it count.
                    if (parts.Length >= 2 && DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d >= cutoff)
                    {
                        var name = parts[1];
                        // An unseen name leaves cur at zeros, so the first Max call takes that
                        // day's peak.
                        agg.TryGetValue(name, out var cur);
                        cur.peak = Math.Max(cur.peak, kv.Value.peak);
                        cur.sum += kv.Value.sum;
                        cur.n += kv.Value.count;
                        agg[name] = cur;
                    }
                }
                return agg.Select(kv => new HogStat { Name = kv.Key, AvgMb = kv.Value.n > 0 ? kv.Value.sum / kv.Value.n : 0, PeakMb = kv.Value.peak })
                          .OrderByDescending(h => h.PeakMb).Take(top).ToList();
            }
        }

        public static double DiskFreeGBAgo(long nowTs, int minutes)
        {
            lock (_lock)
            {
                // Finds the newest point at least this many minutes old, and returns -1 when no
                // point is that old.
                long target = nowTs - minutes * TimeSpan.MillisecondsPerMinute;
                var p = History.Where(h => h.t <= target).OrderByDescending(h => h.t).FirstOrDefault();
                return p != null ? p.diskC : -1;
            }
        }

        public static List<HistPoint> Recent(int days)
        {
            lock (_lock)
            {
                long cutoff = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - days * TimeSpan.MillisecondsPerDay;
                // Returns a new list sorted by time, so callers can use it outside the lock.
                return History.Where(h => h.t >= cutoff).OrderBy(h => h.t).ToList();
            }
        }

        public static void Save()
        {
            // Serialised under the lock, so recording cannot change the collections mid-write; a
            // failed write is ignored.
            try { lock (_lock) { File.WriteAllText(FilePath, JsonSerializer.Serialize(new StoreDto { history = History, dailyProc = DailyProc })); } }
            catch { }
        }

        private class StoreDto { public List<HistPoint> history { get; set; } public Dictionary<string, ProcAgg> dailyProc { get; set; } }
    }
}
