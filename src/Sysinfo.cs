using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BasicMonitor
{
    /// <summary>
    /// Sizes are in GB; TotalGB may be 0, which the dashboard treats as an empty bar.
    /// </summary>
    public class DiskInfo
    {
        public string Name { get; set; } = "";
        public double FreeGB { get; set; }
        public double TotalGB { get; set; }
    }

    public class ProcSample
    {
        public string Name { get; set; } = "";
        public double Mb { get; set; }
    }

    /// <summary>
    /// One reading of the machine. Percentages are whole numbers; sizes are in GB.
    /// </summary>
    public class Snapshot
    {
        public int RamUsedPct { get; set; }
        public int CommitPct { get; set; }
        public double RamFreeGB { get; set; }
        public double RamTotalGB { get; set; }
        public double CommitLimitGB { get; set; }
        public double PagefileGB { get; set; }
        public double MainDiskFreeGB { get; set; }
        public List<DiskInfo> Disks { get; set; } = new();
        public List<ProcSample> TopProcs { get; set; } = new();
    }

    public enum Health { Ok, Warn, Critical }

    public static class Sysinfo
    {
        const double GB = 1024.0 * 1024 * 1024;

        [StructLayout(LayoutKind.Sequential)]
        struct MEMORYSTATUSEX
        {
            public uint dwLength, dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        /// <summary>
        /// Reads this Windows machine afresh on every call. The commit limit is the total page file
        /// figure; the pagefile's size is that limit less physical RAM.
        /// </summary>
        public static Snapshot Take()
        {
            var m = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>() };
            GlobalMemoryStatusEx(ref m);
            var disks = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => new DiskInfo { Name = d.Name, FreeGB = d.AvailableFreeSpace / GB, TotalGB = d.TotalSize / GB }).ToList();
            // One sample per process; Store.RecordProcs merges repeated names itself.
            var procs = Process.GetProcesses().Select(p => new ProcSample { Name = p.ProcessName, Mb = p.WorkingSet64 / 1024.0 / 1024 })
                .OrderByDescending(p => p.Mb).Take(15).ToList();
            return new Snapshot
            {
                RamUsedPct = (int)m.dwMemoryLoad,
                RamFreeGB = m.ullAvailPhys / GB,
                RamTotalGB = m.ullTotalPhys / GB,
                CommitLimitGB = m.ullTotalPageFile / GB,
                CommitPct = m.ullTotalPageFile > 0 ? (int)Math.Round(100.0 * (m.ullTotalPageFile - m.ullAvailPageFile) / m.ullTotalPageFile) : 0,
                PagefileGB = Math.Max(0, ((double)m.ullTotalPageFile - m.ullTotalPhys) / GB),
                MainDiskFreeGB = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)).AvailableFreeSpace / GB,
                Disks = disks,
                TopProcs = procs,
            };
        }

        /// <summary>
        /// Uses the same thresholds and comparisons as the dashboard's bars; the worse of RAM and
        /// the fullest disk wins.
        /// </summary>
        public static Health HealthOf(Snapshot s)
        {
            if (s.RamUsedPct >= Config.RamCritPct || s.Disks.Any(d => d.FreeGB < Config.DiskCritGB)) return Health.Critical;
            if (s.RamUsedPct >= Config.RamWarnPct || s.Disks.Any(d => d.FreeGB < Config.DiskWarnGB)) return Health.Warn;
            return Health.Ok;
        }
    }
}
