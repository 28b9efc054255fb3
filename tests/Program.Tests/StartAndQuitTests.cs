/*
 * Checks start-up and exit around save.json. A saved state restores the settings, the CAN FD
 * preset, the transmission and ID presets, the heatmaps and the docked layout. An unreadable file
 * falls back to defaults and logs an error. Exit writes the edited state back, sends its last
 * commands, and leaves the PCAN channel no longer reporting OK.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Peak.Can.Basic;
using UnityEngine;
using Xunit;

public class StartAndQuitTests : TestScene
{
    /// <summary>
    /// The state the first test restores: preset index 1 selects Fast, the root is a single window
    /// of type 3 for target 1, and the ID presets 1 and 16 are read as 0x1 and 0x10.
    /// </summary>
    private const string SavedState = @"{
  ""screenSize"": 0,
  ""connectionSettings"": { ""canfdSettings"": [
      { ""name"": ""Default"", ""f_clock"": 80000000, ""nom_brp"": 1, ""nom_tseg1"": 69, ""nom_tseg2"": 10, ""nom_sjw"": 1,
        ""data_brp"": 1, ""data_tseg1"": 14, ""data_tseg2"": 5, ""data_sjw"": 1 },
      { ""name"": ""Fast"", ""f_clockIndex"": 2, ""f_clock"": 40000000, ""nom_brp"": 1, ""nom_tseg1"": 31, ""nom_tseg2"": 8, ""nom_sjw"": 2,
        ""data_brp"": 1, ""data_tseg1"": 7, ""data_tseg2"": 2, ""data_sjw"": 1 } ],
    ""selectedCANFDPresetIndex"": 1 },
  ""programSettings"": { ""heatBlend"": 0.5, ""radius"": 7.0, ""intensity"": 3.0, ""maxForce"": 10.0, ""emaAlpha"": 0.5,
    ""graphRange"": 120, ""contactPointThreshold"": 2.0 },
  ""root"": { ""type"": 1, ""window"": { ""windowType"": 3, ""windowMode"": 0, ""targetId"": 1 } },
  ""transmissionSaveData"": { ""presets"": [ { ""name"": ""bias"", ""mode"": 255, ""windowMode"": 1, ""id"": 258, ""dlc"": 3,
    ""data"": ""AQIB"", ""canDelete"": true } ] },
  ""idSelectionSaveData"": { ""presets"": [ { ""id"": 1, ""mode"": 0 }, { ""id"": 16, ""mode"": 0 } ] }
}";

    [Fact]
    public void StartRestoresTheSavedState()
    {
        // The data folder is created first because TestScene points the persistent-data path into
        // it without creating it.
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllText(SaveFile, SavedState);
        StartProgram();

        Assert.Equal(7f, SettingsManager.instance.settingsData.radius);
        Assert.Equal(120, SettingsManager.instance.settingsData.graphRange);
        Assert.Equal("Fast", CANManager.instance.currentSettings.name);
        Assert.Equal("bias", TransmissionManager.instance.UserPresets.Single().name);
        Assert.Equal(new uint[] { 0x1, 0x10 }, IDSelectionManager.instance.UserPresets.Select(p => p.id));
        Assert.True(HeatmapSensorManager.instances.ContainsKey(0x1));
        Assert.True(HeatmapSensorManager.instances.ContainsKey(0x10));
        // windowType 3 restores as a GraphWindow docked as the lone root node.
        var docked = Assert.IsType<WindowNode>(DockRoot.instance.root);
        Assert.IsType<GraphWindow>(docked.window);
        Assert.Equal(1u, docked.window.targetId);
        // Show's scene dump names the docked window by type and target ID.
        Assert.Contains("[Graph_0x1] docked", Show());
    }

    [Fact]
    public void StartWithABrokenSaveFileUsesTheDefaultsAndLogsAnError()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllText(SaveFile, "{ broken");
        // Subscribed before StartProgram so that the load error is captured.
        List<string> errors = Logged(LogType.Error);

        StartProgram();

        Assert.Contains(errors, e => e.Contains("SaveDataManager"));
        // Defaults: a single ID preset 0x1, the Default CAN FD settings and no docked window.
        Assert.Equal(new uint[] { 0x1 }, IDSelectionManager.instance.UserPresets.Select(p => p.id));
        Assert.Equal("Default", CANManager.instance.currentSettings.name);
        Assert.Null(DockRoot.instance.root);
    }

    [Fact]
    public void ExitSavesTheStateAndResetsTheModulesBeforeTheDriverShutsDown()
    {
        StartProgram();
        SettingsManager.instance.settingsData.radius = 3f;
        IDSelectionManager.instance.TryAddUserPreset(new IDSelectionPresetData { id = 0x20, mode = WindowMode.ProtoType }, out _);
        TransmissionManager.instance.TryAddUserPreset(new TransmissionPresetData { name = "ping", id = 0x100, dlc = 1, data = new byte[] { 7 } }, out _);
        // A Value window for the new preset 0x20 becomes the root, so the saved file must record
        // it as the root.
        DockRoot.instance.TryAddRootWindow(WindowFactory.instance.SpawnWindow(WindowType.Value, WindowMode.ProtoType, 0x20));

        // Exit stops the engine loop.
        Click("Exit");

        Assert.False(EngineLoop.Running);
        JObject saved = JObject.Parse(File.ReadAllText(SaveFile));
        Assert.Equal(3f, (float)saved["programSettings"]["radius"]);
        Assert.Equal("Default", (string)saved["connectionSettings"]["canfdSettings"][0]["name"]);
        // The default 0x1 preset is saved ahead of the added 0x20.
        Assert.Equal(new uint[] { 0x1, 0x20 }, saved["idSelectionSaveData"]["presets"].Select(p => (uint)p["id"]));
        Assert.Equal("ping", (string)saved["transmissionSaveData"]["presets"][0]["name"]);
        Assert.Equal((int)WindowType.Value, (int)saved["root"]["window"]["windowType"]);
        Assert.Equal(0x20, (int)saved["root"]["window"]["targetId"]);
        // The last three lines in the transmit file are frames to 0x321, 0x322 and 0x324, sent
        // during exit.
        Assert.Equal(new[] { "321 4 40 03 04 02", "322 4 50 03 04 02", "324 4 70 03 04 02" }, TxLines().TakeLast(3));
        // After exit the PCAN channel no longer reports OK, which shows the driver shut down after
        // those frames went out.
        Assert.NotEqual(TPCANStatus.PCAN_ERROR_OK, PCANBasic.GetStatus(TPCANHandle.PCAN_USBBUS1));
    }
}
