/*
 * Drives the host's windows with text commands the way a user would: the New flow and ID presets,
 * transmission presets, program and connection settings, the spy log, docking, screen sizes, the
 * error log file and tab order. Each test starts the program, issues commands, and checks the
 * resulting UI text, manager state or spy-window warnings; the tests use #2 to address the second
 * row of a name.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class WindowTests : TestScene
{
    /// <summary>
    /// Clicks New and a category, then a type only when one is given; the Graph and Transmission
    /// calls pass none.
    /// </summary>
    private void OpenIdSelection(string category, string type = null)
    {
        Click("New");
        Click("CategoryPopup/" + category);
        if (type != null) Click("TypePopup/" + type);
    }

    [Fact]
    public void NewWindowFlowAddsPicksAndDeletesIdPresets()
    {
        StartProgram();
        Click("New");
        Assert.True(IsActive("CategoryPopup"));
        Click("CategoryPopup/Model");
        // The Model category offers Value but not ContactPointList.
        Assert.True(IsActive("TypePopup/Value") && !IsActive("TypePopup/ContactPointList"));
        Click("TypePopup/Value");
        // Picking a type closes both popups.
        Assert.False(IsActive("CategoryPopup") || IsActive("TypePopup"));

        // The ID is read as hex, so 10 is 0x10; a ProtoType preset spans two IDs, shown as 0x10 ~
        // 0x11, and a heatmap is created for it.
        Enter("type IDSelectionWindow/ID 10", "click IDSelectionWindow/Add");
        Assert.Equal("(ProtoType) 0x10 ~ 0x11", Find<TMP_Text>("IDSelectionWindow/Presets/IDPresetRow/Label#2").text);
        Assert.True(HeatmapSensorManager.instances.ContainsKey(0x10));

        // The second row is the new 0x10 preset; picking it spawns a floating value window for
        // that ID.
        Click("IDSelectionWindow/Presets/IDPresetRow#2");
        var value = Assert.Single(Object.FindObjectsByType<SensorValueWindow>(FindObjectsSortMode.None));
        Assert.Equal(0x10u, value.targetId);
        Assert.NotNull(value.currentFloating);

        OpenIdSelection("Graph");
        // Deleting the preset also closes its value window and removes its heatmap, leaving only
        // the default 0x1.
        Click("IDSelectionWindow/Presets/IDPresetRow/Delete#2");
        Assert.Empty(Object.FindObjectsByType<SensorValueWindow>(FindObjectsSortMode.None));
        Assert.False(HeatmapSensorManager.instances.ContainsKey(0x10));
        Assert.Equal(new uint[] { 0x1 }, IDSelectionManager.instance.UserPresets.Select(p => p.id));

        Click("IDSelectionWindow/TitleBar/Close");
        // A press at 5,5, outside the popup, closes the category popup.
        Enter("mouse 900 100", "click New", "mouse 5 5", "press 0", "release 0");
        Assert.False(IsActive("CategoryPopup"));
    }

    [Fact]
    public void IdPresetInputIsValidatedWithSpyWarnings()
    {
        StartProgram();
        OpenIdSelection("Graph");
        // Three rejected inputs: text that is not hex, 0x100 beyond the ProtoType limit of 0xFF,
        // and 0x2, whose range 0x2–0x3 overlaps the default 0x1–0x2.
        foreach (string id in new[] { "zz", "0x100", "2" })
            Enter("type IDSelectionWindow/ID " + id, "click IDSelectionWindow/Add");

        Assert.Contains("CAN ID 형식이 잘못되었습니다.", SpyText);
        Assert.Contains("ProtoType CAN ID는 0xFF를 초과할 수 없습니다.", SpyText);
        Assert.Contains("CAN ID 범위 0x2~0x3가 기존 프리셋(0x1~0x2)과 겹칩니다.", SpyText);
        Assert.Single(IDSelectionManager.instance.UserPresets);
        // The warnings open the spy window.
        Assert.True(IsActive("SpyWindow"));
    }

    private void AddTransmissionPreset(string name, string id, string dlc, string data, int parseMode = 0)
    {
        // ParseMode is the dropdown index; Add reads all five fields at once.
        Enter($"type TransmissionWindow/Name {name}", $"type TransmissionWindow/ID {id}", $"type TransmissionWindow/DLC {dlc}",
            $"type TransmissionWindow/Data {data}", $"choose TransmissionWindow/ParseMode {parseMode}", "click TransmissionWindow/Add");
    }

    [Fact]
    public void TransmissionPresetsAreAddedSelectedAndDeleted()
    {
        StartProgram();
        OpenIdSelection("Transmission");
        // ParseMode 3 gives the label (ProtoType -> TwoByteOneID); IDs are accepted with or
        // without 0x.
        AddTransmissionPreset("mode", "0x102", "3", "01 02 01", 3);
        AddTransmissionPreset("plain", "100", "0", "");

        Assert.Equal("(ProtoType -> TwoByteOneID) mode", Find<TMP_Text>("TransmissionWindow/Presets/TransmissionPresetRow/Label").text);
        // Clicking the selected row again deselects it.
        Click("TransmissionWindow/Presets/TransmissionPresetRow#2");
        Assert.Equal("plain", TransmissionManager.instance.SelectedPresetData.name);
        Click("TransmissionWindow/Presets/TransmissionPresetRow#2");
        Assert.Null(TransmissionManager.instance.SelectedPresetData);
        // Delete without an index hits the first row, mode, leaving plain.
        Click("TransmissionWindow/Presets/TransmissionPresetRow/Delete");
        Assert.Equal("plain", TransmissionManager.instance.UserPresets.Single().name);
    }

    [Fact]
    public void TransmissionInputIsValidatedWithSpyWarnings()
    {
        StartProgram();
        OpenIdSelection("Transmission");
        // Only this first preset is accepted; data written without spaces still parses as two
        // bytes.
        AddTransmissionPreset("a", "100", "2", "0102");
        // Each later line breaks one rule: a repeated name, the same ID, DLC and data under a new
        // name, an empty name, a bad ID, DLC 9, data shorter than the DLC, and a bad second byte
        // reported as position 1.
        AddTransmissionPreset("a", "101", "1", "01");
        AddTransmissionPreset("b", "100", "2", "01 02");
        AddTransmissionPreset("", "100", "1", "01");
        AddTransmissionPreset("c", "0xZ", "1", "01");
        AddTransmissionPreset("c", "100", "9", "01");
        AddTransmissionPreset("c", "100", "2", "01");
        AddTransmissionPreset("c", "100", "2", "01 0G");

        foreach (string reason in new[] { "Preset 이름이 중복됩니다.", "같은 ID, DLC, data를 가진 Preset이 이미 존재합니다.",
                     "Preset 이름이 비어 있습니다.", "CAN ID 형식이 잘못되었습니다.", "DLC 형식이 잘못되었습니다.",
                     "Data 길이가 DLC와 일치하지 않습니다.", "데이터 바이트 형식이 잘못되었습니다. 위치: 1" })
            Assert.Contains(reason, SpyText);
        Assert.Single(TransmissionManager.instance.UserPresets);
    }

    [Fact]
    public void ProgramSettingsReachTheHeatmapAndItsHistory()
    {
        StartProgram();
        // Radius 7, graph range 5, intensity 9 and EMA alpha 1 are set before any frames arrive.
        Enter("click Settings", "click SettingsWindow/ProgramSettings",
            "slide ProgramSettingsWindow/RadiusSlider 7", "type ProgramSettingsWindow/GraphRangeInput 5",
            "type ProgramSettingsWindow/IntensityInput 9", "slide ProgramSettingsWindow/EmaAlphaSlider 1");
        // Five baseline samples, then sensor 0 at 1100.
        for (int i = 0; i < 6; i++)
            AppendFrames((0x1, U16(new[] { i < 5 ? 1000 : 1100, 1000, 1000, 1000 })), (0x2, U16(new[] { 1000, 1000, 1000 }, 25, 0)));
        HeatmapSensorManager heatmap = HeatmapSensorManager.instances[0x1];
        RunUntil(() => heatmap.sensorValues[0] > 0f);
        // With alpha 1 the first pressed sample is taken whole, so the value reads exactly 1.
        Assert.Equal(1f, heatmap.sensorValues[0]);
        Run(6);

        Material material = heatmap.GetComponentInChildren<Renderer>().material;
        Assert.Equal(7f, material.GetFloat("_Radius"));
        // The typed intensity 9 reaches the material as 5.
        Assert.Equal(5f, material.GetFloat("_Intensity"));
        // The radius input box mirrors the slider, formatted to two decimals.
        Assert.Equal("7.00", Find<TMP_InputField>("ProgramSettingsWindow/RadiusInput").text);
        // After six more frames the history holds 5 entries, held to the graph range of 5.
        Assert.Equal(5, heatmap.timeHistory.Count);
    }

    [Fact]
    public void ConnectionSettingsEditPresetsAndApplyReconnects()
    {
        StartProgram();
        Enter("click Settings", "click SettingsWindow/ConnectionSettings");
        // Default preset: 80 MHz, brp 1, tseg1 69 and tseg2 10 give 80e6 / 80 = 1000 kbps and 70 /
        // 80 = 87.5 %.
        Assert.Equal("1000.00 kbps", Find<TMP_Text>("ConnectionSettingsWindow/NominalBitRate").text);
        Assert.Equal("87.50 %", Find<TMP_Text>("ConnectionSettingsWindow/NominalSamplePoint").text);

        // The Default preset cannot be edited or deleted; both attempts only warn.
        Enter("click ConnectionSettingsWindow/Edit", "click ConnectionSettingsWindow/Delete");
        Assert.Contains("Default 프리셋은 수정할 수 없습니다.", SpyText);
        Assert.Contains("Default 프리셋은 삭제할 수 없습니다.", SpyText);

        // Clock index 2 is 40 MHz; with tseg1 31 and tseg2 8 the bit time is 40 quanta, so the
        // rate stays 1000 kbps and the sample point becomes 32 / 40 = 80 %. The non-numeric data
        // tseg1 is rejected, and the field returns to 14.
        Enter("choose ConnectionSettingsWindow/FClock 2", "type ConnectionSettingsWindow/NominalTSeg1 31",
            "type ConnectionSettingsWindow/NominalTSeg2 8", "type ConnectionSettingsWindow/DataTSeg1 x");
        Assert.Equal("1000.00 kbps", Find<TMP_Text>("ConnectionSettingsWindow/NominalBitRate").text);
        Assert.Equal("80.00 %", Find<TMP_Text>("ConnectionSettingsWindow/NominalSamplePoint").text);
        Assert.Equal("14", Find<TMP_InputField>("ConnectionSettingsWindow/DataTSeg1").text);

        // Apply with a new name stores the values as a new preset and reconnects with it.
        Enter("type ConnectionSettingsWindow/PresetName Fast", "click ConnectionSettingsWindow/Apply");
        RunUntil(() => CANManager.instance.currentSettings.name == "Fast");
        Assert.Equal(new[] { "Default", "Fast" }, SettingsManager.instance.connectionSettingsData.canfdSettings.Select(p => p.name));
        // The data-phase values are Default's, since only the nominal ones were changed.
        Assert.Equal("f_clock=40000000,nom_brp=1,nom_tseg1=31,nom_tseg2=8,nom_sjw=1,data_brp=1,data_tseg1=14,data_tseg2=5,data_sjw=1",
            CANManager.instance.currentSettings.ToFDString());

        // Edit writes the changed SJW into the selected Fast preset, at index 1.
        Enter("type ConnectionSettingsWindow/NominalSJW 2", "click ConnectionSettingsWindow/Edit");
        Assert.Equal(2u, SettingsManager.instance.connectionSettingsData.canfdSettings[1].nom_sjw);
        Click("ConnectionSettingsWindow/Delete");
        // Deleting Fast leaves Default, which the preset label shows again.
        Assert.Equal("Default", SettingsManager.instance.connectionSettingsData.canfdSettings.Single().name);
        Assert.Equal("Default", Find<TMP_Text>("ConnectionSettingsWindow/Presets/Label").text);
    }

    [Fact]
    public void SpyWindowOpensOnceShowsTheLogAndClears()
    {
        StartProgram();
        Click("Spy");
        // The start-up command to 0x321 is already in the log when the window opens.
        Assert.Contains("SendCommand: ID=0x321", Find<TMP_Text>("SpyWindow/Scroll/Content/Log").text);
        Click("Spy");
        // A second Spy click opens no second window and logs a notice instead.
        Assert.Single(Object.FindObjectsByType<SpyWindow>(FindObjectsSortMode.None));
        Assert.Contains("SpyWindow가 이미 열려 있습니다.", Find<TMP_Text>("SpyWindow/Scroll/Content/Log").text);

        Click("SpyWindow/Clear");
        Assert.Equal(string.Empty, Find<TMP_Text>("SpyWindow/Scroll/Content/Log").text);
        Click("SpyWindow/TitleBar/Close");
        Assert.False(IsActive("SpyWindow"));

        Click("Settings");
        Click("Settings");
        // The log holds this notice after the spy window was closed, so the Settings warning
        // brings the spy window back.
        Assert.Contains("SettingsWindow가 이미 열려 있습니다.", Find<TMP_Text>("SpyWindow/Scroll/Content/Log").text);
    }

    [Fact]
    public void WindowsDockSplitResizeAndCollapse()
    {
        StartProgram();
        OpenIdSelection("Graph");
        Click("IDSelectionWindow/Presets/IDPresetRow");
        // Dropping the title bar at the screen centre docks the graph as the root and ends its
        // floating state.
        Command("drag GraphWindow/TitleBar 480 400 480 250");
        var graph = Assert.IsType<WindowNode>(DockRoot.instance.root).window;
        Assert.Null(graph.currentFloating);

        OpenIdSelection("Model", "Value");
        Click("IDSelectionWindow/Presets/IDPresetRow");
        // Dropping near the right edge splits horizontally, with the value window second.
        Command("drag ValueWindow/TitleBar 480 400 900 250");
        var split = Assert.IsType<SplitNode>(DockRoot.instance.root);
        Assert.Equal(SplitDirection.Horizontal, split.direction);
        Assert.IsType<SensorValueWindow>(((WindowNode)split.second).window);

        Command("drag Divider 0 0 950 250");
        // Dragging the divider to x 950 stops at the 0.7 limit; the graph's width then reads 668.
        Assert.Equal(0.7f, split.ratio);
        Assert.Equal(668f, ((RectTransform)graph.transform).rect.width, 0);

        // Closing the graph collapses the split to the value window.
        Click("GraphWindow/TitleBar/Close");
        Assert.IsType<SensorValueWindow>(Assert.IsType<WindowNode>(DockRoot.instance.root).window);

        Click("Spy");
        // A drop far left of the screen leaves the spy window floating at x -200 and does not
        // change the dock.
        Command("drag SpyWindow/TitleBar 480 400 -900 250");
        var spy = Find<SpyWindow>("SpyWindow");
        Assert.NotNull(spy.currentFloating);
        Assert.Equal(-200f, ((RectTransform)spy.currentFloating.transform).anchoredPosition.x);
        Assert.IsType<WindowNode>(DockRoot.instance.root);
    }

    [Fact]
    public void ScreenSizePresetsResizeTheScreenAndTheDock()
    {
        StartProgram();
        DockRoot.instance.TryAddRootWindow(WindowFactory.instance.SpawnWindow(WindowType.Graph, WindowMode.ProtoType, 0x1));
        Command("choose ScreenSize 1");
        Run(2);
        // Preset 1 is 1920×1080, and the root window stretches to that width; preset 0 below is
        // 960×540.
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        Assert.Equal(1920f, ((RectTransform)((WindowNode)DockRoot.instance.root).window.transform).sizeDelta.x);

        Command("choose ScreenSize 0");
        Run(2);
        Assert.Equal((960, 540), (Screen.width, Screen.height));
        Assert.Equal(960f, ((RectTransform)((WindowNode)DockRoot.instance.root).window.transform).sizeDelta.x);
    }

    [Fact]
    public void WarningsAndErrorsGoToTheErrorLog()
    {
        StartProgram();
        // Only warnings and errors reach the error log CSV, each tagged with its type.
        Debug.Log("plain line");
        Debug.LogWarning("watch this");
        Debug.LogError("broken thing");

        string log = File.ReadAllText(Directory.GetFiles(Path.Combine(Folder, "Logs_Unity"), "unity_log_*.csv").Single());
        Assert.Contains("[Warning] watch this", log);
        Assert.Contains("[Error] broken thing", log);
        Assert.DoesNotContain("plain line", log);
    }

    [Fact]
    public void TabMovesThroughTheTransmissionInputs()
    {
        StartProgram();
        OpenIdSelection("Transmission");
        Command("type TransmissionWindow/Name x");
        // Tab moves from Name to ID.
        Command("key Tab");
        Assert.Equal("ID", EventSystem.current.currentSelectedGameObject.name);
        Command("key Tab shift");
        // Two backward steps from ID reach Name, then wrap to Data.
        Command("key Tab shift");
        Assert.Equal("Data", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void TestOpenOpensAContactPointListWindow()
    {
        StartProgram();
        Click("TestOpen");
        // TestOpen opens a floating list window titled Test Window.
        var window = Assert.Single(Object.FindObjectsByType<ContactPointListWindow>(FindObjectsSortMode.None));
        Assert.Equal("Test Window", window.windowName);
        Assert.NotNull(window.currentFloating);
    }
}
