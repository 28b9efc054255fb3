/*
 * Exercises library components that the program's own scene does not start: the IXXAT CAN driver
 * on the adapter, the dummy data generator feeding a heatmap, the joint test script, billboards,
 * the timer and time-format helpers, and the CAN FD timing helpers. Each test builds its own
 * objects, steps the engine loop with Run, and checks state or the warnings captured through
 * Logged from the TestScene base.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;

/// <summary>Parts that the program's own scene does not start, run as a caller would.</summary>
public class LibraryPartTests : TestScene
{
    /// <summary>
    /// Polls TryReceive for up to one second, sleeping 1 ms between tries, so a frame still in
    /// flight is caught without spinning; on timeout frame is set to default and false is returned.
    /// </summary>
    private static bool Receive(ICANDriver driver, out CANFrame frame)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 1000)
        {
            if (driver.TryReceive(out frame)) return true;
            Thread.Sleep(1);
        }
        frame = default;
        return false;
    }

    [Fact]
    public void IxxatDriverSendsAndReceivesOnTheAdapter()
    {
        var driver = new IxxatDriver();
        Assert.True(driver.Initialize(false));
        driver.Resume();
        // DLC 3 with four data bytes: the received frame carries only the first three, so the DLC
        // rather than the array length sets the payload.
        driver.Send(0x123, 3, new byte[] { 1, 2, 3, 4 });

        Assert.True(Receive(driver, out CANFrame frame));
        Assert.Equal(0x123u, frame.Id);
        Assert.Equal(new byte[] { 1, 2, 3 }, frame.Data);
        driver.Shutdown();
        Assert.False(driver.IsRunning);

        // Shutdown releases the exclusive channel, so the adapter opens again; a send that the
        // full transmit queue refuses is reported.
        List<string> warnings = Logged(LogType.Warning);
        var again = new IxxatDriver();
        Assert.True(again.Initialize(false));
        // Without Resume, 1025 sends go out; the test expects exactly one of them to be refused,
        // and the warning names the ID and DLC of that send.
        for (int i = 0; i <= 1024; i++) again.Send(0x124, 1, new byte[] { 1 });
        again.Shutdown();
        Assert.Equal(new[] { "IXXAT 전송 실패: 0x124, 1" }, warnings);
    }

    [Fact]
    public void IxxatDriverSendBeforeInitializeWarnsAndSendsNothing()
    {
        // Only the send on the uninitialized driver should warn; the single-entry assertion at the
        // end also shows that the second driver's start-up logs no warning.
        List<string> warnings = Logged(LogType.Warning);
        var early = new IxxatDriver();
        early.Send(0x321, 2, new byte[] { 9, 9 });

        var driver = new IxxatDriver();
        Assert.True(driver.Initialize(false));
        driver.Resume();
        // Finding nothing after 50 ms shows that the early send never reached the adapter.
        Thread.Sleep(50);
        Assert.False(driver.TryReceive(out _));
        driver.Shutdown();
        Assert.Single(warnings);
    }

    [Fact]
    public void DummyDataGeneratorDrivesTheHeatmapOfItsId()
    {
        HeatmapSensorManager heatmap = null;
        EngineLoop.LoadScene(() =>
        {
            new GameObject("SettingsManager").AddComponent<SettingsManager>();
            var board = new GameObject("Board", typeof(MeshRenderer));
            for (int i = 1; i <= 36; i++) new GameObject($"Sensor_{i}").transform.SetParent(board.transform, false);
            heatmap = board.AddComponent<HeatmapSensorManager>();
            heatmap.targetId = 0x250;
            new GameObject("Dummy").AddComponent<DummyDataGenerator>();
        });
        // Alpha 1 turns the EMA off, so each sensor value equals the generator's latest sample and
        // can be compared exactly with the sine below; it is set after LoadScene, once the
        // SettingsManager created there is reachable through instance.
        SettingsManager.instance.settingsData.emaAlpha = 1f;

        Run(3);

        for (int i = 0; i < 36; i++)
            Assert.Equal(Mathf.Sin(Time.time + i * 0.3f) * 0.5f + 0.5f, heatmap.sensorValues[i], 4);
        // Sensors are expected in numeric order, Sensor_1 to Sensor_36, not the string order that
        // would put Sensor_10 right after Sensor_1.
        Assert.Equal(Enumerable.Range(1, 36).Select(i => $"Sensor_{i}"), heatmap.sensors.Select(s => s.name));
    }

    [Fact]
    public void TestCodeFlipsTheJointTargetOnSpace()
    {
        var joint = new GameObject("Joint", typeof(ArticulationBody), typeof(TestCode)).GetComponent<ArticulationBody>();
        Run(1);
        // One frame is enough for TestCode to set the drive target to 90.
        Assert.Equal(90f, joint.xDrive.target);

        Input.TapKey(KeyCode.Space);
        Run(1);
        // Space flips the sign of the target.
        Assert.Equal(-90f, joint.xDrive.target);
    }

    [Fact]
    public void BillboardFacesAwayFromItsCamera()
    {
        var main = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        main.transform.position = new Vector3(0f, 0f, -10f);
        var side = new GameObject("Side Camera", typeof(Camera)).GetComponent<Camera>();
        side.transform.position = new Vector3(10f, 0f, 0f);
        Transform byMain = new GameObject("A", typeof(Billboard)).transform;
        var bySide = new GameObject("B", typeof(Billboard)).GetComponent<Billboard>();
        // A gets no camera, and the test expects it to take its direction from the camera tagged
        // MainCamera.
        bySide.Initialize(side);

        Run(1);

        // Each billboard's local +Z is turned into world space to see which way it points.
        Vector3 forwardA = byMain.rotation * new Vector3(0f, 0f, 1f);
        Vector3 forwardB = bySide.transform.rotation * new Vector3(0f, 0f, 1f);
        // The main camera sits at z = -10 and A at the origin, so forward z = 1 points along the
        // camera-to-object line, away from the camera; B's camera at x = 10 gives forward x = -1
        // in the same way.
        Assert.Equal(1f, forwardA.z, 4);
        Assert.Equal(-1f, forwardB.x, 4);
    }

    [Fact]
    public void TimeUtilityTimersAndFormats()
    {
        TimeUtility.StartTimer("t");
        Thread.Sleep(20);
        TimeUtility.StopTimer("t");
        // The value read after StopTimer must stay fixed: the extra 10 ms sleep below leaves it
        // unchanged.
        double stopped = TimeUtility.GetTimerElapsedMs("t");
        Thread.Sleep(10);
        // A 20 ms sleep checked against 15 ms leaves slack for timer granularity.
        Assert.True(stopped >= 15);
        Assert.Equal(stopped, TimeUtility.GetTimerElapsedMs("t"));
        TimeUtility.RemoveTimer("t");
        // A removed timer reads NaN rather than throwing.
        Assert.True(double.IsNaN(TimeUtility.GetTimerElapsedMs("t")));

        // 3661.5 s is 1 h 1 min 1.5 s.
        Assert.Equal("01:01:01.500", TimeUtility.ToTimeFormat(3661.5));
        // 90000 s is 25 h, shown as 01 because the hours wrap at 24.
        Assert.Equal("01:00:00.000", TimeUtility.ToTimeFormat(90000));
        Assert.Equal("2026-01-02 03:04:05.006", TimeUtility.ToTimeFormat(new System.DateTime(2026, 1, 2, 3, 4, 5, 6)));
        // Delta is the absolute difference, so the argument order does not matter.
        Assert.Equal(2.5, TimeUtility.Delta(1.0, 3.5));
        Assert.Equal(2.5, TimeUtility.Delta(3.5, 1.0));
    }

    [Fact]
    public void CanFdTimingUtilityOptionsAndRates()
    {
        var dropdown = new GameObject("Clock", typeof(RectTransform)).AddComponent<TMP_Dropdown>();
        // Clock options are filled in the order 80, 60, 40 MHz, which the index lookups below
        // follow.
        CANFDTimingUtility.RefreshClockOptions(dropdown);
        Assert.Equal(new[] { "80 MHz", "60 MHz", "40 MHz" }, dropdown.options.ConvertAll(o => o.text));
        CANFDTimingUtility.RefreshPrescalerOptions(dropdown);
        Assert.Equal(5, dropdown.options.Count);

        // Index 1 is the 60 MHz entry; index 7 is past the list and falls back to 80 MHz.
        Assert.Equal(60000000u, CANFDTimingUtility.GetFClockValue(1));
        Assert.Equal(80000000u, CANFDTimingUtility.GetFClockValue(7));
        // Prescaler index -1 falls back to 1, and index 4, the last of the five options, gives 16.
        Assert.Equal(1u, CANFDTimingUtility.GetPrescalerValue(-1));
        Assert.Equal(16u, CANFDTimingUtility.GetPrescalerValue(4));

        var field = new GameObject("Field", typeof(RectTransform)).AddComponent<TMP_InputField>();
        field.text = "abc";
        // Text that does not parse reads as 0.
        Assert.Equal(0u, CANFDTimingUtility.GetInputValue(field));
        field.text = "69";
        Assert.Equal(69u, CANFDTimingUtility.GetInputValue(field));

        // Bit rate = f_clock / (brp × (1 + tseg1 + tseg2)) = 80 000 000 / (1 × 80) = 1 000 000
        // bit/s, or 1000 kbps; brp 0 returns 0 instead of dividing by zero.
        Assert.Equal(1000.0, CANFDTimingUtility.CalculateBitRateKbps(80000000, 1, 69, 10), 6);
        Assert.Equal(0.0, CANFDTimingUtility.CalculateBitRateKbps(80000000, 0, 69, 10));
        // Sample point = (1 + tseg1) / (1 + tseg1 + tseg2) = 70 / 80 = 87.5 %.
        Assert.Equal(87.5, CANFDTimingUtility.CalculateSamplePointPercent(69, 10), 6);
    }
}
