using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;
using X3000_ControlCenterUpdate;
using Xunit;

[Collection("Portal")]
public class UpdateTests : IDisposable
{
    private readonly PortalFixture _portal;
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "x3000-update-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read when the instance is created, before the constructor changes the current directory.
    /// </summary>
    private readonly string _oldCurrentDirectory = Directory.GetCurrentDirectory();

    public UpdateTests(PortalFixture portal)
    {
        _portal = portal;
        Directory.CreateDirectory(_dir);
        Directory.SetCurrentDirectory(_dir);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(_oldCurrentDirectory);
        Directory.Delete(_dir, true);
        // Deletes every product folder these tests can serve into, whether or not this test
        // created it.
        foreach (int productId in new[] { 1, 11, 14 })
        {
            string folder = Path.Combine(_portal.Folder, productId.ToString());
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>Puts a package {productId}\{version}.zip into the portal's folder, entries name=content.</summary>
    private void servePackage(int productId, string version, params string[] entries)
    {
        string folder = Path.Combine(_portal.Folder, productId.ToString());
        Directory.CreateDirectory(folder);
        using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, version + ".zip"), ZipArchiveMode.Create))
        {
            foreach (string entry in entries)
            {
                // Only parts[1] is written, so an entry's content must not contain another '='; a
                // '/' in the name creates a subfolder in the zip.
                string[] parts = entry.Split('=');
                using (var writer = new StreamWriter(zip.CreateEntry(parts[0]).Open()))
                {
                    writer.Write(parts[1]);
                }
            }
        }
    }

    /// <summary>
    /// Reads a file by the path parts given, relative to the test directory.
    /// </summary>
    private string read(params string[] path)
    {
        return File.ReadAllText(Path.Combine(_dir, Path.Combine(path)));
    }

    [Theory]
    [InlineData("99.0.0.0", true, true)]   // newer
    [InlineData("0.1", true, false)]       // older
    [InlineData(null, true, false)]        // equal: the installed file's version
    [InlineData("neu", true, false)]       // unparsable counts as 0.0.0.0
    [InlineData("0.0.0.1", false, true)]   // missing file (and unparsable app version) counts as 0.0.0.0
    public void UpdateCheck_ComparesPortalVersionWithInstalledOne(string newVersion, bool installed, bool expected)
    {
        // The xUnit assembly is a real file with a known file version; copying it under the
        // installed programs' names gives those files that version.
        Assembly known = typeof(FactAttribute).Assembly;
        string installedVersion = known.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
        // A null case means the portal offers exactly the installed version.
        newVersion = newVersion ?? installedVersion;
        if (installed)
        {
            foreach (string file in new[] { @"X3000ControlCenterClient\X3000ControlCenterClient.exe", @"X3000Service\X3000Service.exe" })
            {
                Directory.CreateDirectory(Path.Combine(_dir, Path.GetDirectoryName(file)));
                File.Copy(known.Location, Path.Combine(_dir, file));
            }
        }

        Assert.Equal(expected, UpdateCheck.ControlCenterServer(installed ? installedVersion : "unbekannt", newVersion));
        Assert.Equal(expected, UpdateCheck.ControlCenterClients(_dir, newVersion));
        Assert.False(UpdateCheck.ControlCenterClients("", newVersion));   // no till directory, no client
        Assert.Equal(expected, UpdateCheck.X3000Service("X3000Service", _dir, "0.0.0.0", newVersion, "0.0.0.0", "0.0.0.0"));
        // An empty service name gives false, even when every version is newVersion.
        Assert.False(UpdateCheck.X3000Service("", _dir, newVersion, newVersion, newVersion, newVersion));
    }

    [Fact]
    public void ControlCenterServer_ReplacesFilesWithNewestPackageAndKeepsOldOnes()
    {
        File.WriteAllText(Path.Combine(_dir, "X3000ControlCenterServer.exe"), "installiert");
        File.WriteAllText(Path.Combine(_dir, "X3000ControlCenterServer.exe.old"), "vorletzte");
        servePackage(11, "1.9.0.0", "X3000ControlCenterServer.exe=1.9");
        servePackage(11, "2.0.0.0", "X3000ControlCenterServer.exe=2.0", "de/Texte.txt=neu");

        Update.ControlCenterServer();

        Assert.Equal("2.0", read("X3000ControlCenterServer.exe"));
        // The earlier .old backup is overwritten by the file that was installed before the update.
        Assert.Equal("installiert", read("X3000ControlCenterServer.exe.old"));
        Assert.Equal("neu", read("de", "Texte.txt"));
    }

    [Fact]
    public void ControlCenterClients_FetchesAskedVersionIntoClientFolder()
    {
        servePackage(14, "1.0.0.0", "X3000ControlCenterClient.exe=1.0");
        servePackage(14, "2.0.0.0", "X3000ControlCenterClient.exe=2.0");

        Update.ControlCenterClients(_dir, "1.0.0.0");

        Assert.Equal("1.0", read("X3000ControlCenterClient", "X3000ControlCenterClient.exe"));
    }

    private sealed class ListProgress : IProgress<int>
    {
        public readonly List<int> Values = new List<int>();
        public void Report(int value) { Values.Add(value); }
    }

    [Fact]
    public async Task X3000Async_DownloadsAndUnpacksIntoTillDirectoryAndLogs()
    {
        string till = Path.Combine(_dir, "Kasse");
        Directory.CreateDirectory(Path.Combine(till, "PRSTART"));
        // The file exists but nobody holds it, so the module counts as ended and EndAll can
        // succeed.
        File.WriteAllText(Path.Combine(till, "PRSTART", "X3000Kasse1.prstart"), "");   // ended module: not held open
        File.WriteAllText(Path.Combine(till, "X3000Kasse.exe"), "alt");
        servePackage(1, "5.0.0.0", "X3000Kasse.exe=5.0", "hilfe/liesmich.txt=5.0");

        // The download returns the local zip path, which is expected under tmp in the current
        // directory as X3000_{version}.zip.
        string zipFile = await Update.X3000DownloadAsync("5.0.0.0");
        var progress = new ListProgress();
        Assert.True(await Update.X3000Async(till, zipFile, progress));

        Assert.True(File.Exists(Path.Combine(_dir, "tmp", "X3000_5.0.0.0.zip")));
        Assert.Equal("5.0", read("Kasse", "X3000Kasse.exe"));
        Assert.Equal("5.0", read("Kasse", "hilfe", "liesmich.txt"));
        // Progress is reported exactly three times, as 0, 50 and 100.
        Assert.Equal(new List<int> { 0, 50, 100 }, progress.Values);
        // A successful update removes endall.bew from the till directory again.
        Assert.False(File.Exists(Path.Combine(till, "endall.bew")));
        string log = read("update", "MELZERX3000_Update.log");
        Assert.Contains("Download abgeschlossen", log);
        Assert.Contains($"Update von {till} abgeschlossen", log);
    }

    [Fact]
    public async Task X3000Async_WhenAModuleDoesNotEnd_UnpacksNothing()
    {
        string till = Path.Combine(_dir, "Kasse");
        Directory.CreateDirectory(Path.Combine(till, "PRSTART"));
        File.WriteAllText(Path.Combine(till, "X3000Kasse.exe"), "alt");
        servePackage(1, "5.0.0.0", "X3000Kasse.exe=5.0");

        // the module holds its PRSTART file open: EndAll gives up after its 60 s
        using (new FileStream(Path.Combine(till, "PRSTART", "X3000Kasse1.prstart"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            // The zip is taken straight from the portal folder, so no download is involved. False,
            // together with the unchanged exe checked below, shows that nothing was unpacked.
            Assert.False(await Update.X3000Async(till, Path.Combine(_portal.Folder, "1", "5.0.0.0.zip"), new ListProgress()));
        }

        Assert.Equal("alt", read("Kasse", "X3000Kasse.exe"));
    }
}
