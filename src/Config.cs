namespace BasicMonitor
{
    /// <summary>
    /// Thresholds shared by the health dot and the dashboard's bars: RAM in percent used, disks in
    /// GB free.
    /// </summary>
    public static class Config
    {
        public const int RamWarnPct = 80;
        public const int RamCritPct = 90;
        public const double DiskWarnGB = 20;
        public const double DiskCritGB = 10;
    }
}
