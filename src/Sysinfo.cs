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
}
