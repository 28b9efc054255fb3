/*
 * Keeps the fixed clock and prescaler choices in one place, fills TextMeshPro dropdowns with them
 * and turns bit-timing fields into a bit rate and a sample point. The options are added in array
 * order, so a dropdown filled here reads back through GetFClockValue or GetPrescalerValue with its
 * selected index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// 클럭/Prescaler/비트레이트 계산을 UI 스크립트에서 분리해 펌웨어 기준 값을 한 곳에 모음
public static class CANFDTimingUtility
{
    public static readonly uint[] FClockValues = { 80000000, 60000000, 40000000 };
    public static readonly uint[] PrescalerValues = { 1, 2, 4, 8, 16 };

    public static void RefreshClockOptions(TMP_Dropdown dropdown)
    {
        if (dropdown == null) return;

        dropdown.ClearOptions();
        List<string> options = new List<string>();
        foreach (uint clock in FClockValues)
        {
            // Integer division drops the remainder, so 80000000 is shown as "80 MHz".
            options.Add($"{clock / 1000000} MHz");
        }
        dropdown.AddOptions(options);
    }

    public static void RefreshPrescalerOptions(TMP_Dropdown dropdown)
    {
        if (dropdown == null) return;

        dropdown.ClearOptions();
        List<string> options = new List<string>();
        foreach (uint pres in PrescalerValues)
        {
            options.Add(pres.ToString());
        }
        dropdown.AddOptions(options);
    }

    public static uint GetFClockValue(int index)
    {
        return GetOptionValue(FClockValues, index);
    }

    public static uint GetPrescalerValue(int index)
    {
        return GetOptionValue(PrescalerValues, index);
    }

    public static uint GetInputValue(TMP_InputField inputField)
    {
        uint value;
        // A missing field and any text that uint.TryParse rejects (empty, negative, non-numeric or
        // too large) all give 0.
        return inputField != null && uint.TryParse(inputField.text, out value) ? value : 0;
    }

    public static double CalculateBitRateKbps(uint fClock, uint brp, uint tseg1, uint tseg2)
    {
        uint totalTq = 1 + tseg1 + tseg2;
        if (brp == 0 || totalTq == 0) return 0;

        uint divider = brp * totalTq;
        // Example: 80 MHz, brp 2, tseg1 31 and tseg2 8 give 40 quanta and a divider of 80, so
        // 80000000 / 80 / 1000 = 1000 kbps.
        return (double)fClock / divider / 1000.0;
    }

    public static double CalculateSamplePointPercent(uint tseg1, uint tseg2)
    {
        uint totalTq = 1 + tseg1 + tseg2;
        if (totalTq == 0) return 0;

        // The sample is taken after the sync quantum and tseg1: with tseg1 31 and tseg2 8 this is
        // 32 / 40 = 80 %.
        return ((double)(1 + tseg1) / totalTq) * 100.0;
    }

    static uint GetOptionValue(uint[] values, int index)
    {
        if (values == null || values.Length == 0) return 0;
        // An out-of-range index falls back to the first entry instead of throwing, so index -1 on
        // FClockValues yields 80000000.
        if (index < 0 || index >= values.Length) return values[0];
        return values[index];
    }
}
