/*
 * Tests the common layer: settings and configuration objects are saved to XML and read back,
 * param.ini and plain INI files are parsed, and module items report stopping and running state
 * through files. xUnit creates a new instance for each test, so each test gets its own GUID-named
 * temp directory, created in the constructor and deleted with everything in it in Dispose. The
 * expected values define the error numbers: 0 for success, -1 for a missing file, -2 for a file
 * that cannot be read or parsed, and -3 for a failed save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using X3000_ControlCenterCommon;
using Xunit;

public class CommonTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "X3000Common" + Guid.NewGuid().ToString("N"));

    public CommonTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void Settings_SavedAndRead_KeepEveryField()
    {
        // Save writes the file, and a second, separate instance reads it back, so the field values
        // must pass through the file.
        string file = Path.Combine(_dir, "ControlCenterSettings1.xml");
        // The time has a non-zero hour and minute, so the test also checks that the time of day
        // survives the round trip, not just the date.
        var taTime = new DateTime(2024, 5, 6, 3, 30, 0);
        new ControlCenterSettings(file)
        {
            Kassenverzeichnis = @"C:\X3000", IsMainDirectory = true, DelayMs = "500", DelayStartMs = "2000",
            ModulItems = new List<ModulItem> { new ModulItem { ModulName = "KASSE", WsNr = "1", MachineName = "PC1" }, new ModulItem { ModulName = "BON", WsNr = "2" } },
            MachineItems = new List<MachineItem> { new MachineItem { MachineName = "PC2" } },
            CustomAppItems = new List<CustomAppItem> { new CustomAppItem { Type = CustomAppType.Service, Name = "App", FileName = "a.exe", WorkingDirectory = @"C:\A", Arguments = "-x", ServiceName = "Svc", HostName = "PC1", IsActive = true } },
            PRSTARTDirectory = @"C:\X3000\PRSTART", Lizenzname = "Demoversion 1", X3000ServiceName = "X3000Service", TAUhrzeit = taTime, WKCSetup = true
        }.Save();

        var s = new ControlCenterSettings(file);
        s.Read();

        Assert.Equal(0, s.ErrorNumber);
        Assert.Equal(new object[] { @"C:\X3000", true, "500", "2000", @"C:\X3000\PRSTART", "Demoversion 1", "X3000Service", taTime, true },
                     new object[] { s.Kassenverzeichnis, s.IsMainDirectory, s.DelayMs, s.DelayStartMs, s.PRSTARTDirectory, s.Lizenzname, s.X3000ServiceName, s.TAUhrzeit, s.WKCSetup });
        // Joining name, workstation number and machine name into one string per item checks the
        // order and the content together. BON2 means the second item's unset MachineName comes
        // back null or empty, because concatenation treats null as an empty string.
        Assert.Equal(new[] { "KASSE1PC1", "BON2" }, s.ModulItems.ConvertAll(m => m.ModulName + m.WsNr + m.MachineName));
        // Assert.Single fails unless the list holds exactly one item, and it returns that item for
        // the next check.
        Assert.Equal("PC2", Assert.Single(s.MachineItems).MachineName);
        var app = Assert.Single(s.CustomAppItems);
        Assert.Equal(new object[] { CustomAppType.Service, "App", "a.exe", @"C:\A", "-x", "Svc", "PC1", true },
                     new object[] { app.Type, app.Name, app.FileName, app.WorkingDirectory, app.Arguments, app.ServiceName, app.HostName, app.IsActive });
    }

    [Fact]
    public void Configuration_SavedAndRead_KeepsEveryField()
    {
        string file = Path.Combine(_dir, "ControlCenterConfiguration1.xml");
        var updateTime = new DateTime(2024, 5, 6, 22, 15, 0);
        new ControlCenterConfiguration(file)
        {
            WsNr = "1", Fullscreen = true, UnlockOnStartUp = true, LockingPassword = "geheim",
            UpdateDownload = false, UpdateDownloadPath = @"C:\Update", AutoUpdate = true, AutoUpdateTime = updateTime
        }.Save();

        var c = new ControlCenterConfiguration(file);
        c.Read();

        Assert.Equal(0, c.ErrorNumber);
        Assert.Equal(new object[] { "1", true, true, "geheim", false, @"C:\Update", true, updateTime },
                     new object[] { c.WsNr, c.Fullscreen, c.UnlockOnStartUp, c.LockingPassword, c.UpdateDownload, c.UpdateDownloadPath, c.AutoUpdate, c.AutoUpdateTime });
    }

    [Fact]
    public void ReadAndSave_Failures_SetErrorNumbers()
    {
        string missing = Path.Combine(_dir, "missing.xml");
        string broken = Path.Combine(_dir, "broken.xml");
        // The nodir folder is never created, so Save cannot open the file, whatever fields are
        // set.
        string unwritable = Path.Combine(_dir, "nodir", "x.xml");
        // Truncated XML with a value that is not a bool, so Read fails while parsing rather than
        // because the file is missing.
        File.WriteAllText(broken, "<ControlCenterSettings><IsMainDirectory>kein bool");

        var settings = new ControlCenterSettings(missing);
        settings.Read();
        var config = new ControlCenterConfiguration(missing);
        config.Read();
        Assert.Equal(new[] { -1, -1 }, new[] { settings.ErrorNumber, config.ErrorNumber });
        // After a failed read, Lizenzname is still expected to be an empty string, not null.
        Assert.Equal("", settings.Lizenzname);

        settings = new ControlCenterSettings(broken);
        settings.Read();
        config = new ControlCenterConfiguration(broken);
        config.Read();
        Assert.Equal(new[] { -2, -2 }, new[] { settings.ErrorNumber, config.ErrorNumber });
        Assert.False(string.IsNullOrEmpty(settings.ErrorMessage));

        settings = new ControlCenterSettings(unwritable);
        settings.Save();
        config = new ControlCenterConfiguration(unwritable);
        config.Save();
        Assert.Equal(new[] { -3, -3 }, new[] { settings.ErrorNumber, config.ErrorNumber });
    }

    [Fact]
    public void ChangeFilename_ReadsAndWritesTheNewFile()
    {
        string oldFile = Path.Combine(_dir, "ControlCenterSettings1.xml");
        string newFile = Path.Combine(_dir, "ControlCenterSettings1Kasse.xml");
        var settings = new ControlCenterSettings(oldFile) { Kassenverzeichnis = "Kasse" };
        settings.Save();
        // After the move, only the new name exists, so ChangeFilename has to redirect both Read
        // and Save.
        File.Move(oldFile, newFile);

        settings.ChangeFilename(newFile);
        settings.Read();
        settings.Save();

        Assert.Equal(0, settings.ErrorNumber);
        Assert.Equal("Kasse", settings.Kassenverzeichnis);
        // This check fails if Save still wrote to the old path.
        Assert.False(File.Exists(oldFile));
    }

    [Fact]
    public void ReadParam_ReadsValuesCaseInsensitiveWithModulesInOrder()
    {
        // Section and key names vary in case, and the modules are listed as MODUL10, Modul2,
        // MODUL1. The expected order KASSE1, KUECHE2, BON3 matches neither the file order nor the
        // text order of the keys, which would put MODUL10 before Modul2. CashboxId is written with
        // spaces around it and is expected back trimmed.
        File.WriteAllText(Path.Combine(_dir, "param.ini"),
            "[Fiskal]\r\nPfadSqlite=C:\\Fiskal\r\nCashboxId= abc \r\n[LIZENZ]\r\nNAME=Demoversion X\r\n" +
            "[TA]\r\nUHRZEIT=06:30\r\n[Module]\r\nMODUL10=BON;3\r\nModul2=KUECHE;2\r\nMODUL1=KASSE;1\r\n");

        // The file has no PRSTART section, so PRSTARTPfad is expected to be the ini file's
        // directory plus \PRSTART.
        var param = new clsReadParam(_dir + "\\param.ini");

        Assert.Equal(0, param.ErrorNumber);
        Assert.Equal(new[] { @"C:\Fiskal", "abc", "Demoversion X", _dir + "\\PRSTART" },
                     new[] { param.FiskalPfadSqlite, param.FiskalCashboxID, param.Lizenzname, param.PRSTARTPfad });
        // UHRZEIT holds only a time of day and is expected on today's date, so 06:30 becomes today
        // plus 6 h 30 min.
        Assert.Equal(DateTime.Today.AddHours(6).AddMinutes(30), param.TAUhrzeit);
        Assert.Equal(new[] { "KASSE1", "KUECHE2", "BON3" }, param.ModulItems.ConvertAll(m => m.ModulName + m.WsNr));
    }

    [Fact]
    public void ReadParam_MissingOrUnreadable_SetsErrorNumber()
    {
        string file = Path.Combine(_dir, "param.ini");
        Assert.Equal(-1, new clsReadParam(file).ErrorNumber);

        // FileShare.None keeps the file locked while the block runs, so the constructor finds the
        // file but cannot read it, which gives -2 rather than -1.
        using (new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.Equal(-2, new clsReadParam(file).ErrorNumber);
        }
    }

    [Fact]
    public void IniFile_ReadValue_EmptyWhenKeyOrFileMissing()
    {
        string file = Path.Combine(_dir, "x.ini");
        // The leading ';' comment line is expected not to disturb the lookup.
        File.WriteAllText(file, "; Kommentar\r\n[SQL]\r\nDATENBANK=POSTGRESQL\r\n");

        Assert.Equal("POSTGRESQL", new IniFile(file).ReadValue("SQL", "DATENBANK"));
        // A missing key and a missing file both give an empty string, not null and not an
        // exception.
        Assert.Equal("", new IniFile(file).ReadValue("SQL", "SERVER"));
        Assert.Equal("", new IniFile(Path.Combine(_dir, "none.ini")).ReadValue("SQL", "DATENBANK"));
    }

    [Fact]
    public void ModulItem_Stop_WritesItsEndFile()
    {
        // Stop writes into the given directory, in a file named end + ModulName + WsNr + .bew,
        // here endKASSE1.bew.
        new ModulItem { ModulName = "KASSE", WsNr = "1" }.Stop(_dir);

        Assert.True(File.Exists(Path.Combine(_dir, "endKASSE1.bew")));
    }

    [Fact]
    public void ModulItem_IsRunning_OnlyWhilePrstartFileIsHeld()
    {
        var item = new ModulItem { ModulName = "KASSE", WsNr = "1" };
        // GetPRSTARTFilename gives only a file name, so the test combines it with the directory
        // itself.
        string file = Path.Combine(_dir, item.GetPRSTARTFilename());
        Assert.False(item.IsRunning(_dir));

        // IsRunning is true only while another handle holds the file exclusively. The file still
        // exists after the using block, yet it counts as not running once it is released.
        using (new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            Assert.True(item.IsRunning(_dir));
        }
        Assert.False(item.IsRunning(_dir));
    }
}
