/*
 * Checks how SettingsViewModel.MergeModulItems combines the stored module list with the modules
 * read from param.ini.
 */
using System;
using System.Collections.Generic;
using System.IO;
using X3000_ControlCenterCommon;
using X3000ControlCenterServer.ViewModel;
using Xunit;

public class SettingsTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "X3000Settings" + Guid.NewGuid().ToString("N"));

    public SettingsTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void MergeModulItems_FromParamIni_KeepsMachineAndOrder_AddsNewAtEndOnThisPC_DropsGone()
    {
        File.WriteAllText(Path.Combine(_dir, "param.ini"), "[MODULE]\r\nMODUL1=NEU;3\r\nMODUL2=BON;2\r\nMODUL3=KASSE;1\r\n");
        var param = new clsReadParam(_dir + @"\param.ini");
        var modulItems = new List<ModulItem>
        {
            new ModulItem { ModulName = "KASSE", WsNr = "1", MachineName = "PC1" },
            new ModulItem { ModulName = "ALT", WsNr = "1", MachineName = "PC1" },
            new ModulItem { ModulName = "BON", WsNr = "2", MachineName = "PC2" }
        };

        List<ModulItem> result = SettingsViewModel.MergeModulItems(modulItems, param.ModulItems);

        // KASSE and BON keep their stored machine names and their stored order, ALT is dropped
        // because param.ini no longer lists it, and NEU is appended with this computer's name. The
        // param.ini order NEU, BON, KASSE does not decide the result.
        Assert.Equal(new[] { "KASSE1PC1", "BON2PC2", "NEU3" + Environment.MachineName }, result.ConvertAll(m => m.ModulName + m.WsNr + m.MachineName));
    }
}
