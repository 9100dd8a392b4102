/*
 * Tests for the Quick clean methods that point them at a fresh temporary folder by overriding an
 * environment variable for the length of one call. Each test lays out files of known sizes and
 * checks both the byte count returned and what is left on disk. WithEnv puts the old value back
 * even if the clean throws, so later tests see the real folders.
 */
using System;
using System.IO;
using BasicMonitor;
using Xunit;

public class CleanerTests
{
    // Off Windows, the temp folder comes from TMPDIR and local app data from XDG_DATA_HOME.
    static long WithEnv(string name, string value, Func<long> clean)
    {
        var old = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        try { return clean(); }
        finally { Environment.SetEnvironmentVariable(name, old); }
    }

    static void Write(string dir, string file, int bytes)
    {
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, file), new byte[bytes]);
    }

    [Fact]
    public void ClearTemp_EmptiesTheTempFolderAndCountsTheBytes()
    {
        // The temp folder holds 100 bytes at the top and 50 bytes one folder down, so a count of
        // 150 shows nested files are counted too.
        var temp = Directory.CreateTempSubdirectory("bm-temp-").FullName;
        Write(temp, "a.tmp", 100);
        Write(Path.Combine(temp, "sub"), "b.tmp", 50);

        long freed = WithEnv("TMPDIR", temp, Cleaner.ClearTemp);

        Assert.Equal(150, freed);
        // The folder itself must survive; only its contents go.
        Assert.True(Directory.Exists(temp));
        Assert.Empty(Directory.GetFileSystemEntries(temp));
    }

    [Fact]
    public void PurgeDevCaches_EmptiesOnlyTheCaches()
    {
        var local = Directory.CreateTempSubdirectory("bm-local-").FullName;
        Write(Path.Combine(local, "npm-cache"), "x", 100);
        // Only pip/Cache is a listed cache, so 100 from npm-cache plus 40 from pip/Cache gives
        // 140, while the 30 bytes in pip/Other stay.
        Write(Path.Combine(local, "pip", "Cache", "wheels"), "y", 40);
        Write(Path.Combine(local, "pip", "Other"), "keep", 30);

        Assert.Equal(140, WithEnv("XDG_DATA_HOME", local, Cleaner.PurgeDevCaches));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(local, "npm-cache")));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(local, "pip", "Cache")));
        Assert.True(File.Exists(Path.Combine(local, "pip", "Other", "keep")));
        // In a data folder with none of the caches, each missing one adds 0.
        Assert.Equal(0, WithEnv("XDG_DATA_HOME", Directory.CreateTempSubdirectory("bm-none-").FullName, Cleaner.PurgeDevCaches));
    }
}
