/*
 * Feeds CAN frames through the program's parsing path and checks the decoded sensor values: end to
 * end from the bus input file into a running heatmap, directly through CANParser in each CAN mode,
 * and through CANManager's receive path for the shifted upper IDs. Values are reported relative to
 * a baseline formed from the first five samples, so each test sends five baseline samples before
 * the ones it measures.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SensorFrameTests : TestScene
{
    /// <summary>
    /// The raw reading that the first five samples make each sensor's zero.
    /// </summary>
    private static readonly int[] Baseline = { 1000, 1000, 1000, 1000 };

    [Fact]
    public void ProtoTypeFramesReachTheHeatmapBaselineCorrectedWithTemperature()
    {
        // ID 0x1 carries sensors 0..3 as four little-endian u16 values; ID 0x2 carries three more,
        // then the temperature byte pair 25, 0.
        for (int i = 0; i < 5; i++)
            AppendFrames((0x1, U16(Baseline)), (0x2, U16(Baseline.Take(3).ToArray(), 25, 0)));
        // Only sensor 0 rises, from 1000 to 1100, and the temperature becomes 26.
        for (int i = 0; i < 8; i++)
            AppendFrames((0x1, U16(new[] { 1100, 1000, 1000, 1000 })), (0x2, U16(Baseline.Take(3).ToArray(), 26, 0)));
        StartProgram();

        HeatmapSensorManager heatmap = HeatmapSensorManager.instances[0x1];
        // The smoothed value approaches the pressed reading over several frames, so the test waits
        // for it rather than counting frames.
        RunUntil(() => heatmap.sensorValues[0] > 0.8f);
        Run(2);

        Assert.All(heatmap.sensorValues.Skip(1), v => Assert.Equal(0f, v));
        Assert.True(heatmap.HasTemperature);
        Assert.Equal(26, heatmap.TemperatureRaw);
        // The material's _SensorValues array mirrors sensorValues.
        float[] shaderValues = heatmap.GetComponentInChildren<Renderer>().material.GetFloatArray("_SensorValues");
        Assert.Equal(heatmap.sensorValues[0], shaderValues[0]);
    }

    /// <summary>The parser's layouts and refusals, with presets for each board kind.</summary>
    [Fact]
    public void ParserReadsEachModeAndRefusesWhatDoesNotFit()
    {
        var selection = new GameObject("IDSelectionManager").AddComponent<IDSelectionManager>();
        selection.saveData.presets.AddRange(new[]
        {
            new IDSelectionPresetData { id = 0x1, mode = WindowMode.ProtoType },
            new IDSelectionPresetData { id = 0x240, mode = WindowMode.Index },
            new IDSelectionPresetData { id = 0x270, mode = WindowMode.Gripper }
        });
        var parser = new CANParser();

        // OneByte: one byte a sensor, temperature after the 36 values; nothing before five baseline samples.
        parser.SetMode(CANMode.OneByte, WindowMode.Index);
        // 48 bytes of 20: 36 sensor bytes, the temperature at bytes 36–37, and padding.
        byte[] oneByte = Enumerable.Repeat((byte)20, 48).ToArray();
        // The first four samples only feed the baseline and return null; the fifth already yields
        // data.
        for (int i = 0; i < 4; i++) Assert.Null(parser.Parse(new CANFrame(0x240, oneByte, 48)));
        Assert.NotNull(parser.Parse(new CANFrame(0x240, oneByte, 48)));
        byte[] pressed = (byte[])oneByte.Clone();
        // Sensor 3 rises 16 above its baseline of 20 and reads 2; sensor 2 is unchanged and reads
        // 0.
        pressed[3] = 36;
        // The temperature is little-endian from bytes 36 and 37: 30 + 20 × 256 = 5150.
        pressed[36] = 30;
        SensorData data = parser.Parse(new CANFrame(0x240, pressed, 48));
        Assert.Equal(2f, data.Values[3]);
        Assert.Equal(0f, data.Values[2]);
        Assert.Equal(30 + (20 << 8), data.TemperatureRaw);

        // A frame whose length does not fit the mode is refused.
        Assert.Null(parser.Parse(new CANFrame(0x240, new byte[8], 8)));

        // TwoByteOneID: 64 bytes, the unused slots 8, 10, 12 and 14 take no bytes and read 0.
        parser.SetMode(CANMode.TwoByteOneID, WindowMode.Index);
        // Clears the baseline so that the next five samples of 500 form a fresh one.
        parser.ResetInitialValues();
        int[] values = Enumerable.Repeat(500, 32).ToArray();
        for (int i = 0; i < 5; i++) parser.Parse(new CANFrame(0x240, U16(values), 64));
        // Raw value 8 is the ninth u16; because slot 8 is unused it lands in slot 9, which reads 2
        // while slot 8 stays 0.
        values[8] = 700;
        data = parser.Parse(new CANFrame(0x240, U16(values), 64));
        Assert.Equal(2f, data.Values[9]);
        Assert.Equal(0f, data.Values[8]);

        // CAN 2.0: Gripper's six frames of 8 bytes complete one sample; the last carries the temperature.
        parser.SetMode(CANMode.CAN20, WindowMode.Gripper);
        SensorData gripper = null;
        // Six samples of six frames each, IDs 0x270 to 0x275; only the sixth frame of the last
        // sample raises its value, from 100 to 300.
        for (int sample = 0; sample < 6; sample++)
            for (uint frame = 0; frame < 6; frame++)
            {
                // Frames 0–4 carry four values each, sensors 0–19; frame 5 carries sensor 20
                // followed by the temperature bytes 40, 0.
                int[] frameValues = frame < 5 ? new[] { 100, 100, 100, 100 } : new[] { sample == 5 ? 300 : 100 };
                // Each frame is padded or cut to 8 bytes; ?? keeps the last completed sample,
                // since frames that do not complete one return null.
                gripper = parser.Parse(new CANFrame(0x270 + frame, U16(frameValues, 40, 0).Concat(new byte[8]).Take(8).ToArray(), 8)) ?? gripper;
            }
        Assert.Equal(2f, gripper.Values[20]);
        Assert.Equal(40, gripper.TemperatureRaw);

        // TwoByteTwoID: a half pair left longer than 0.2 s is dropped, so the next half starts a new pair.
        parser.SetMode(CANMode.TwoByteTwoID, WindowMode.Index);
        // 18 values (36 bytes) plus 12 zero bytes make a 48-byte half; 0x240 and 0x241 are the two
        // halves of one sample.
        byte[] half = U16(Enumerable.Repeat(100, 18).ToArray(), new byte[12]);
        Assert.Null(parser.Parse(new CANFrame(0x240, half, 48)));
        // Cleanup is given a time 0.3 s ahead, past the 0.2 s limit, so the waiting 0x240 half is
        // dropped and 0x241 finds no partner.
        parser.CleanupTimeoutBuffers(Time.time + 0.3f);
        Assert.Null(parser.Parse(new CANFrame(0x241, half, 48)));
    }

    [Fact]
    public void FramesAtTheUpperIdsArriveShiftedDownBy0x100()
    {
        var selection = new GameObject("IDSelectionManager").AddComponent<IDSelectionManager>();
        selection.saveData.presets.Add(new IDSelectionPresetData { id = 0x240, mode = WindowMode.Index });
        var can = new GameObject("CANManager").AddComponent<CANManager>();
        var updated = new List<uint>();
        can.OnSensorUpdated += (id, _) => updated.Add(id);

        byte[] half = new byte[48];
        // Five pairs at 0x340/0x341 fill the baseline; the single 0x240 entry shows that the event
        // reports the ID less 0x100 and fires once, when the baseline is complete.
        for (int i = 0; i < 5; i++)
        {
            can.OnReceive(new CANFrame(0x340, half, 48));
            can.OnReceive(new CANFrame(0x341, half, 48));
        }

        Assert.Equal(new uint[] { 0x240 }, updated);
    }
}
