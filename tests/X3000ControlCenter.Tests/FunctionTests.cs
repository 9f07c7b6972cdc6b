using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using X3000_ControlCenterFunction;
using X3000_ControlCenterFunction.Extensions;
using Xunit;

public class FunctionTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "X3000Function" + Guid.NewGuid().ToString("N"));

    public FunctionTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public async Task EndAll_WhenNoModuleHoldsItsFile_ReturnsTrueAndRemovesEndAll()
    {
        // param.ini without [PRSTART]: the default {dir}\PRSTART is watched
        File.WriteAllText(Path.Combine(_dir, "param.ini"), "[SQL]\r\nDATENBANK=X3000\r\n");
        Directory.CreateDirectory(Path.Combine(_dir, "PRSTART"));
        // An existing PRSTART file that nobody holds counts as an ended module.
        File.WriteAllText(Path.Combine(_dir, "PRSTART", "KASSE1.prstart"), "");

        Assert.True(await X3000.EndAll(_dir, 5000));
        // Success removes endall.bew, which the failing case below shows EndAll leaves in place.
        Assert.False(File.Exists(Path.Combine(_dir, "endall.bew")));
    }

    [Fact]
    public async Task EndAll_WhenAModuleHoldsItsFile_ReturnsFalseAndLeavesEndAll()
    {
        string prstart = Path.Combine(_dir, "Start");
        Directory.CreateDirectory(prstart);
        // Here [PRSTART] PFAD names another folder, so the held file lies outside the default
        // {dir}\PRSTART.
        File.WriteAllText(Path.Combine(_dir, "param.ini"), "[PRSTART]\r\nPFAD=" + prstart + "\r\n");

        // The exclusive handle makes the module look as if it is running, so the assertion has to
        // run inside the block.
        using (new FileStream(Path.Combine(prstart, "KASSE1.prstart"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.False(await X3000.EndAll(_dir, 600));
        }
        Assert.True(File.Exists(Path.Combine(_dir, "endall.bew")));
    }

    [Fact]
    public void DeleteEndAll_RemovesEndAll()
    {
        File.WriteAllText(Path.Combine(_dir, "endall.bew"), "");
        X3000.DeleteEndAll(_dir);
        Assert.False(File.Exists(Path.Combine(_dir, "endall.bew")));
    }

    [Fact]
    public void KillAllProcesses_EndsX3000ProcessesOnly()
    {
        // Both are copies of the same executable that differ only in name, so the outcome can come
        // only from the name: the one with X3000 in it must end, and the other must not.
        Process x3000 = startSleep("X3000KillTest");
        Process other = startSleep("KillTestOther");
        try
        {
            X3000.KillAllProcesses();
            // WaitForExit returns false if the process is still running when the timeout passes.
            Assert.True(x3000.WaitForExit(5000));
            Assert.False(other.HasExited);
        }
        finally
        {
            // Kills whatever is still running, the other process included, so no sleep process
            // outlives the test.
            foreach (Process process in new[] { x3000, other })
            {
                if (!process.HasExited) { process.Kill(); }
                process.WaitForExit(5000);
            }
        }
    }

    [Fact]
    public void IsAlive_WhenNothingListens_IsFalse()
    {
        // This class is not in the "Portal" collection, so the stand-in does not run now.
        Assert.False(new PelrivexPortalIF().IsAlive);
    }

    [Fact]
    public void GetValueOrDefault_ReturnsValueOrDefault()
    {
        var versions = new Dictionary<int, string> { { 11, "1.2.0" } };
        // Key 11 is present and gives its value; key 14 is missing and gives the default that was
        // passed in.
        Assert.Equal("1.2.0", versions.GetValueOrDefault(11, "0.0.0.0"));
        Assert.Equal("0.0.0.0", versions.GetValueOrDefault(14, "0.0.0.0"));
    }

    /// <summary>
    /// A copy of /bin/sleep under another name, so that the process has that name
    /// </summary>
    private Process startSleep(string name)
    {
        string exe = Path.Combine(_dir, name);
        // File.Copy throws if the target already exists, but each test instance has a fresh
        // directory.
        File.Copy("/bin/sleep", exe);
        // The argument 60 keeps the process alive far longer than the test needs.
        return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
    }
}

[Collection("Portal")]
public class PortalClientTests : IDisposable
{
    private readonly PortalFixture _portal;
    /// <summary>
    /// Records each product folder that drop creates, so Dispose deletes only this test's folders
    /// from the shared portal folder. The set lists a folder only once, even when several versions
    /// are dropped into it.
    /// </summary>
    private readonly HashSet<string> _products = new HashSet<string>();

    public PortalClientTests(PortalFixture portal) { _portal = portal; }

    public void Dispose()
    {
        foreach (string dir in _products) { Directory.Delete(dir, true); }
    }

    private void drop(int productId, string version, byte[] content)
    {
        string dir = Path.Combine(_portal.Folder, productId.ToString());
        Directory.CreateDirectory(dir);
        _products.Add(dir);
        File.WriteAllBytes(Path.Combine(dir, version + ".zip"), content);
    }

    [Fact]
    public async Task Portal_AnswersVersionsAndVersionList()
    {
        drop(11, "1.2.0", new byte[1]);
        // In text order 1.10.0 comes before 1.2.0. The expected latest version 1.10.0 and the
        // expected list order 1.2.0, 1.10.0 both follow version order.
        drop(11, "1.10.0", new byte[1]);
        drop(14, "2.0.0.1", new byte[1]);
        var portal = new PelrivexPortalIF();

        Assert.True(portal.IsAlive);
        await portal.GetAllVersions();
        Assert.Equal("1.10.0", portal.Versions[11]);
        Assert.Equal("2.0.0.1", portal.Versions[14]);
        Assert.Equal(new[] { "1.2.0", "1.10.0" }, await portal.GetVersions(11));
    }

    [Fact]
    public async Task Download_WritesThePackage_AndFailsForAnUnservedVersion()
    {
        drop(1, "5.0.0", new byte[] { 80, 75, 5, 6 });
        var portal = new PelrivexPortalIF();
        // The target lies in the shared folder, so finally deletes it; Dispose removes only
        // product folders.
        string target = Path.Combine(_portal.Folder, "download.zip");
        try
        {
            await portal.Download(1, "5.0.0", target);
            Assert.Equal(new byte[] { 80, 75, 5, 6 }, File.ReadAllBytes(target));
            await Assert.ThrowsAsync<WebException>(() => portal.Download(1, "6.0.0", target));
        }
        finally
        {
            File.Delete(target);
        }
    }
}
