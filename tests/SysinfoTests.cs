/*
 * Checks that HealthOf reads each state from Config's thresholds. Reaching a RAM percentage gives
 * that level, and a disk just under a GB limit gives that level even when another disk is fine.
 */
using System.Linq;
using BasicMonitor;
using Xunit;

public class SysinfoTests
{
    static Snapshot Snap(int ram, params double[] diskFree) => new Snapshot
    {
        RamUsedPct = ram,
        Disks = diskFree.Select(f => new DiskInfo { Name = "C:\\", FreeGB = f, TotalGB = 500 }).ToList(),
    };

    [Fact]
    public void HealthOf_UsesTheRamAndDiskThresholds()
    {
        Assert.Equal(Health.Ok, Sysinfo.HealthOf(Snap(50, 100)));
        Assert.Equal(Health.Warn, Sysinfo.HealthOf(Snap(Config.RamWarnPct, 100)));
        Assert.Equal(Health.Critical, Sysinfo.HealthOf(Snap(Config.RamCritPct, 100)));
        Assert.Equal(Health.Warn, Sysinfo.HealthOf(Snap(50, 100, Config.DiskWarnGB - 0.1)));
        Assert.Equal(Health.Critical, Sysinfo.HealthOf(Snap(50, 100, Config.DiskCritGB - 0.1)));
    }
}
