/*
 * Drives the whole program through the TestScene helpers. Each test feeds CAN frames with
 * AppendFrames, issues UI commands by object path, and runs frames until a condition holds. It
 * then checks the transmitted lines, spy and log text, sensor values, the graph mesh and the CSV
 * log. Most tests start from StartProgram, whose six start-up lines come before any later
 * transmit. The last test builds a CANManager by hand to check DLC mapping, skipped mode changes
 * and the correction of connection presets.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class CanTests : TestScene
{
    private static readonly int[] Flat = { 1000, 1000, 1000, 1000 };

    /// <summary>
    /// Appends count pairs of frames. Each pair has ID 0x1, whose first value is varied while the
    /// other three stay at 1000, and ID 0x2 with three values of 1000, the temperature and a zero.
    /// The other tests use five such pairs as a baseline before a change.
    /// </summary>
    private void ProtoTypeSamples(int count, int first, int temperature) =>
        Enumerable.Range(0, count).ToList().ForEach(_ =>
            AppendFrames((0x1, U16(new[] { first, 1000, 1000, 1000 })), (0x2, U16(new[] { 1000, 1000, 1000 }, (byte)temperature, 0))));

    [Fact]
    public void ConnectingSendsTheStartUpSequenceAsFdFrames()
    {
        StartProgram();
        // Start-up must send exactly these six frames in this order. The same three IDs go out
        // twice, differing only in their third data byte.
        Assert.Equal(new[]
        {
            "321 4 40 03 04 02", "322 4 50 03 04 02", "324 4 70 03 04 02",
            "321 4 40 03 03 02", "322 4 50 03 03 02", "324 4 70 03 03 02"
        }, TxLines());
        // Split gives one more piece than there are matches, so subtracting one counts the
        // SendCommand log entries for IDs beginning 0x32.
        Assert.Equal(6, SpyText.Split("SendCommand: ID=0x32").Length - 1);
        Assert.Contains("SendCommand: ID=0x324, DLC=4, Data=70-03-03-02", SpyText);

        // Twelve bytes exceed the eight allowed in classic CAN. This checks that the length and
        // every byte reach the transmitted line unchanged, in upper-case hex.
        CANManager.instance.SendCommand(0x123, 12, Enumerable.Range(1, 12).Select(b => (byte)b).ToArray());
        Assert.Equal("123 12 01 02 03 04 05 06 07 08 09 0A 0B 0C", TxLines().Last());
    }

    [Fact]
    public void EachCanModeFeedsTheHeatmapOfAnIndexBoard()
    {
        // The save file must exist before StartProgram so these presets are loaded. The ID preset
        // 576 is 0x240, the index board read below, and the four transmission presets are the rows
        // that Switch clicks.
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
        File.WriteAllText(SaveFile, @"{
          ""idSelectionSaveData"": { ""presets"": [ { ""id"": 1, ""mode"": 0 }, { ""id"": 576, ""mode"": 1 } ] },
          ""transmissionSaveData"": { ""presets"": [
            { ""name"": ""one"", ""mode"": 1, ""windowMode"": 1, ""id"": 1, ""dlc"": 1, ""data"": ""AQ=="", ""canDelete"": true },
            { ""name"": ""oneid"", ""mode"": 3, ""windowMode"": 1, ""id"": 2, ""dlc"": 1, ""data"": ""Ag=="", ""canDelete"": true },
            { ""name"": ""can20"", ""mode"": 4, ""windowMode"": 1, ""id"": 3, ""dlc"": 1, ""data"": ""Aw=="", ""canDelete"": true },
            { ""name"": ""twoid"", ""mode"": 2, ""windowMode"": 1, ""id"": 4, ""dlc"": 1, ""data"": ""BA=="", ""canDelete"": true } ] } }");
        StartProgram();
        // The returned list keeps filling as the program logs, which is why a later RunUntil can
        // wait for a warning to appear in it.
        List<string> warnings = Logged(LogType.Warning);
        HeatmapSensorManager index = HeatmapSensorManager.instances[0x240];
        Enter("click New", "click CategoryPopup/Transmission");

        // The mode change is not immediate, so the helper waits for it. The last transmitted line
        // must then carry the row number as its three-digit hex ID, a length of 1 and a data byte
        // equal to the row.
        void Switch(int row, CANMode mode)
        {
            Enter($"click TransmissionWindow/Presets/TransmissionPresetRow#{row}", "click TransmissionWindow/Send");
            RunUntil(() => CANManager.instance.CurrentMode[WindowMode.Index] == mode);
            Assert.Contains($"{row:X3} 1 0{row}", TxLines().Last());
        }

        // Five rounds at the baseline and a sixth pressed round, then frames are run until the
        // chosen sensor rises above 0.2.
        void Press(int sensor, params (uint id, byte[] baseline, byte[] pressed)[] frames)
        {
            for (int i = 0; i < 6; i++) AppendFrames(frames.Select(f => (f.id, i < 5 ? f.baseline : f.pressed)).ToArray());
            RunUntil(() => index.sensorValues[sensor] > 0.2f);
        }

        Switch(1, CANMode.OneByte);
        // The payload is 36 bytes of 20, then 33 and 0, then 10 zero bytes, 48 in all, the length
        // the later warning expects. Raising byte 0 from 20 to 28 presses sensor 0.
        byte[] oneByte = Enumerable.Repeat((byte)20, 36).Concat(new byte[] { 33, 0 }).Concat(new byte[10]).ToArray();
        byte[] onePressed = (byte[])oneByte.Clone();
        onePressed[0] = 28;
        Press(0, (0x240, oneByte, onePressed));
        // The byte after the 36 sensor bytes, 33, is read as the raw temperature.
        Assert.Equal(33, index.TemperatureRaw);
        // An 8-byte frame in OneByte mode is not the required 48 bytes, so it must be rejected
        // with this exact warning.
        AppendFrames((0x240, new byte[8]));
        RunUntil(() => warnings.Contains("Invalid DLC for ID 0x240 in mode OneByte: 8, expected 48"));

        Switch(2, CANMode.TwoByteOneID);
        // After the switch, every sensor must be under 0.2 or equal sensor 0's value.
        Assert.All(index.sensorValues, v => Assert.True(v < 0.2f || v == index.sensorValues[0]));
        int[] oneId = Enumerable.Repeat(500, 32).ToArray();
        int[] oneIdPressed = (int[])oneId.Clone();
        oneIdPressed[1] = 600;
        // In this mode the frames go to 0x340, not 0x240. Raising the second of 32 values from 500
        // to 600 presses sensor 1.
        Press(1, (0x340, U16(oneId), U16(oneIdPressed)));

        Switch(3, CANMode.CAN20);
        // Ten IDs from 0x240 to 0x249 each carry four values of 300. Only 0x240's third value
        // becomes 400, which must press sensor 2.
        var can20 = Enumerable.Range(0, 10).Select(f => (id: 0x240u + (uint)f, data: U16(new[] { 300, 300, 300, 300 }))).ToArray();
        Press(2, can20.Select(f => (f.id, f.data, f.id == 0x240 ? U16(new[] { 300, 300, 400, 300 }) : f.data)).ToArray());

        Switch(4, CANMode.TwoByteTwoID);
        // Both IDs carry 18 values of 800 and 12 trailing zero bytes. Only 0x240's fourth value
        // becomes 900, which must press sensor 3.
        byte[] twoId = U16(Enumerable.Repeat(800, 18).ToArray(), new byte[12]);
        byte[] twoIdPressed = U16(new[] { 800, 800, 800, 900 }.Concat(Enumerable.Repeat(800, 14)).ToArray(), new byte[12]);
        Press(3, (0x240, twoId, twoIdPressed), (0x241, twoId, twoId));
    }

    [Fact]
    public void ValueWindowShowsTheSelectedSensorsAndTemperature()
    {
        StartProgram();
        Enter("click New", "click CategoryPopup/Model", "click TypePopup/Value", "click IDSelectionWindow/Presets/IDPresetRow",
            "slide ValueWindow/Range/MinSlider 1", "slide ValueWindow/Range/MaxSlider 2");
        // Slider values 1 and 2 are shown as 02 and 03, one higher and zero-padded.
        Assert.Equal("MIN:02~MAX:03", Find<TMP_Text>("ValueWindow/Range/RangeText").text);
        ProtoTypeSamples(5, 1000, 25);
        // After the five baseline pairs, the second value rises by 150 and the temperature becomes
        // 26.
        AppendFrames((0x1, U16(new[] { 1000, 1150, 1000, 1000 })), (0x2, U16(new[] { 1000, 1000, 1000 }, 26, 0)));

        var values = Find<TMP_Text>("ValueWindow/Values");
        RunUntil(() => values.text.Length > 0);
        // The expected 1.500 fits (1150 − 1000) / 100, and the temperature prints with one
        // decimal. Carriage returns are removed so either line-ending style passes.
        Assert.Equal("Sensor 2: 1.500\nSensor 3: 0.000\nTemperature: 26.0", values.text.Replace("\r", string.Empty));
    }

    [Fact]
    public void GraphDrawsTheToggledLinesAndLogsToCsv()
    {
        StartProgram();
        Enter("click New", "click CategoryPopup/Graph", "click IDSelectionWindow/Presets/IDPresetRow");
        var graph = Object.FindObjectsByType<UIGraph>(FindObjectsSortMode.None).Single();
        Enter("toggle GraphWindow/Toggle_Line_1 on", "click GraphWindow/StartLog");
        // A single toggle must select six sensors, 0 to 5.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, graph.selectedSensors);
        ProtoTypeSamples(5, 1000, 25);
        ProtoTypeSamples(3, 1100, 25);
        RunUntil(() => HeatmapSensorManager.instances[0x1].sensorValues[0] > 0.5f);
        // The extra frames let the graph's dirty mesh be rebuilt at a canvas update.
        Run(3);
        int sensorVertices = graph.mesh.currentVertCount;
        Assert.True(sensorVertices > 0);
        // Indices are half the vertex count times three, as for quads: 40 vertices give 60
        // indices.
        Assert.Equal(sensorVertices / 2 * 3, graph.mesh.currentIndexCount);

        Command("toggle GraphWindow/Toggle_Temperature on");
        Command("toggle GraphWindow/Toggle_Line_1 off");
        Run(3);
        Assert.Empty(graph.selectedSensors);
        // With only the temperature line left, the mesh shrinks but must not be empty.
        Assert.True(graph.mesh.currentVertCount > 0 && graph.mesh.currentVertCount < sensorVertices);

        Click("GraphWindow/StopLog");
        // Stopping the log must leave exactly one CSV file for board 0x1.
        string[] log = File.ReadAllLines(Directory.GetFiles(Path.Combine(Folder, "SensorLogs"), "SensorLog_0x1_*.csv").Single());
        Assert.Equal("Time,Sensor_1,Sensor_2,Sensor_3,Sensor_4,Sensor_5,Sensor_6,Sensor_7,Temperature", log[0]);
        // At least one data row must have nine cells, end with the baseline temperature, and not
        // hold seven zero sensor cells in a row.
        Assert.Contains(log.Skip(1), row => row.Split(',').Length == 9 && row.EndsWith(",25.0") && !row.Contains(",0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,0.0000,"));
    }

    [Fact]
    public void ZeroSetSystemBiasAndRestart()
    {
        StartProgram();
        var samples = new List<float[]>();
        // Each array is cloned so every stored sample keeps its own numbers, whatever the event
        // passes later.
        CANManager.instance.OnSensorUpdated += (_, data) => samples.Add((float[])data.Values.Clone());
        ProtoTypeSamples(5, 1000, 25);
        ProtoTypeSamples(1, 1200, 25);
        RunUntil(() => samples.Count == 2);
        // Five baseline pairs yield a 0 and the 1200 pair yields 2, which fits (1200 − 1000) /
        // 100.
        Assert.Equal(new[] { 0f, 2f }, samples.Select(s => s[0]));

        Click("ZeroSet");
        ProtoTypeSamples(5, 1200, 25);
        RunUntil(() => samples.Count == 3);
        // After ZeroSet, five pairs at 1200 must read 0, so 1200 has become the new baseline.
        Assert.Equal(0f, samples[2][0]);

        IDSelectionManager.instance.saveData.presets.Add(new IDSelectionPresetData { id = 0x1A5, mode = WindowMode.ProtoType });
        IDSelectionManager.instance.saveData.presets.Add(new IDSelectionPresetData { id = 0x300, mode = WindowMode.Index });
        Click("SystemBias");
        RunUntil(() => TxLines().Length == 8);
        // SystemBias adds two lines after the six start-up ones. The first carries 01 and the
        // second A5, the low byte of the ProtoType preset 0x1A5. The Index preset 0x300 adds no
        // line.
        Assert.Equal(new[] { "102 3 01 02 01", "102 3 A5 02 01" }, TxLines().Skip(6));

        Click("Restart");
        // Restart must bring the total to 17 lines, nine after the eight already sent. It begins
        // by repeating the start-up frames.
        RunUntil(() => TxLines().Length == 17);
        Assert.Equal(new[] { "321 4 40 03 04 02", "322 4 50 03 04 02", "324 4 70 03 04 02", "321 4 40 03 04 02" },
            TxLines().Skip(8).Take(4));
        Assert.Equal("324 4 70 03 03 02", TxLines().Last());
    }

    [Fact]
    public void CanRulesForDlcModesAndFallback()
    {
        // The expected codes follow the CAN FD length table. Negative lengths give 0. A length of
        // 13 rounds up to 16, code 10, and 70, above 64, stays at code 15.
        Assert.Equal(new byte[] { 0, 8, 9, 10, 10, 13, 14, 15, 15 },
            new[] { -1, 8, 12, 13, 16, 32, 48, 64, 70 }.Select(CANDlcUtility.LengthToFdDlc));
        // Codes 9, 10, 14 and 15 map to 12, 16, 48 and 64 bytes, and the code 16 beyond the table
        // gives length 0.
        Assert.Equal(new[] { 12, 16, 48, 64, 0 }, new byte[] { 9, 10, 14, 15, 16 }.Select(CANDlcUtility.FdDlcToLength));

        List<string> logs = Logged();
        var can = new GameObject("CANManager").AddComponent<CANManager>();
        var changes = new List<(WindowMode, CANMode)>();
        CANManager.OnCANModeChanged += (window, mode) => changes.Add((window, mode));
        can.SetCANMode(CANMode.OneByte, WindowMode.Index);
        // Before the driver is ready, the mode change is skipped and the Index window keeps
        // TwoByteTwoID.
        Assert.Equal(CANMode.TwoByteTwoID, can.CurrentMode[WindowMode.Index]);
        Assert.Contains("CANManager: CAN 드라이버가 준비되지 않아 모드 전환을 건너뜁니다.", logs);

        can.ApplyConnectionSettings();
        // Settings that are not ready yet fall back to the preset named Default, with the log line
        // below.
        Assert.Equal("Default", can.currentSettings.name);
        Assert.Contains("CAN 연결 설정이 준비되지 않아 기본 프리셋을 사용합니다.", logs);

        // A bad saved preset is corrected to the smallest valid timing before it is used.
        var settings = new ConnectionSettingsData();
        settings.canfdSettings.Add(new CANFDSettings { name = "bad", nom_tseg1 = 0, nom_tseg2 = 2, nom_sjw = 5, data_tseg2 = 0, data_sjw = 3 });
        Assert.True(settings.TryGetSelectedPreset(out CANFDSettings corrected, out _));
        // The zero tseg values become 1. Each sjw is cut to its tseg2, so nom_sjw 5 becomes 2 and
        // data_sjw 3 becomes 1.
        Assert.Equal((1u, 2u, 2u, 1u, 1u, 80000000u), (corrected.nom_tseg1, corrected.nom_tseg2, corrected.nom_sjw,
            corrected.data_tseg2, corrected.data_sjw, corrected.f_clock));
        // A selected default copy that is pruned hands the selection to the copy that is kept.
        var copies = new ConnectionSettingsData { selectedCANFDPresetIndex = 0 };
        copies.canfdSettings.AddRange(new[] { CANFDSettings.CreateDefault(), new CANFDSettings { name = "A" }, CANFDSettings.CreateDefault() });
        Assert.True(copies.TryGetSelectedPreset(out CANFDSettings kept, out _));
        Assert.Equal("Default", kept.name);
        // The test waits for the manager's own start-up, four recorded modes and six sent lines,
        // so the later mode changes are no longer skipped.
        RunUntil(() => can.CurrentMode.Count == 4 && TxLines().Length >= 6);
        can.SetCANMode(CANMode.TwoByteTwoID, WindowMode.Index);
        can.SetCANMode(CANMode.None, WindowMode.Index);
        // Setting the mode already in use, or None, must raise no OnCANModeChanged event.
        Assert.Empty(changes);
        can.SetCANMode(CANMode.CAN20, WindowMode.Index);
        Assert.Equal(new[] { (WindowMode.Index, CANMode.CAN20) }, changes);
    }
}
