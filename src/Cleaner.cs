using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BasicMonitor
{
    /// <summary>
    /// The Quick clean buttons. Each method returns the bytes it freed, 0 when there was nothing to
    /// clear.
    /// </summary>
    public static class Cleaner
    {
        [StructLayout(LayoutKind.Sequential)]
        struct SHQUERYRBINFO { public int cbSize; public long i64Size; public long i64NumItems; }

        const uint SHERB_NOCONFIRMATION = 0x1, SHERB_NOPROGRESSUI = 0x2, SHERB_NOSOUND = 0x4;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBINFO pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        /// <summary>
        /// Empties the bin of every drive; returns what was in it.
        /// </summary>
        public static long EmptyRecycleBin()
        {
            var info = new SHQUERYRBINFO { cbSize = Marshal.SizeOf<SHQUERYRBINFO>() };
            SHQueryRecycleBin(null, ref info);
            if (info.i64NumItems == 0) return 0;
            SHEmptyRecycleBin(IntPtr.Zero, null, SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND);
            return info.i64Size;
        }

        public static long ClearTemp() => DeleteContents(Path.GetTempPath());

        /// <summary>
        /// The npm, pip, yarn and electron caches under local app data; one that is not there is
        /// skipped.
        /// </summary>
        public static long PurgeDevCaches()
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return new[] { "npm-cache", Path.Combine("pip", "Cache"), Path.Combine("Yarn", "Cache"), Path.Combine("electron", "Cache") }
                .Sum(c => DeleteContents(Path.Combine(local, c)));
        }

        /// <summary>
        /// Deletes everything inside dir and keeps dir itself. Whatever is in use or denied is
        /// skipped and the rest goes on; only the bytes of files actually deleted count.
        /// </summary>
        static long DeleteContents(string dir)
        {
            FileSystemInfo[] entries;
            try { entries = new DirectoryInfo(dir).GetFileSystemInfos(); } catch { return 0; }
            long freed = 0;
            foreach (var e in entries)
            {
                // A linked folder is removed as a link; what it points to is left alone.
                if (e is DirectoryInfo sub && sub.LinkTarget == null) freed += DeleteContents(sub.FullName);
                try { long len = e is FileInfo f ? f.Length : 0; e.Delete(); freed += len; } catch { }
            }
            return freed;
        }
    }
}
