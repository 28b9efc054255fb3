using System;
using UnityEngine;

/// <summary>
/// DLL 초기화에 필요한 CAN FD 설정값.
///
/// f_clock, nom_brp, data_brp, nom_tseg1, nom_tseg2, nom_sjw, data_tseg1, data_tseg2, data_sjw를
/// class 필드로 보관한다.
/// </summary>
[Serializable]
public class CANFDSettings
{
    private const string DefaultPresetName = "Default";
    private const uint DefaultCanClock = 80000000U;
    private const uint MinimumPrescalerValue = 1U;
    private const uint MinimumTimingSegmentValue = 1U;

    public string name;
    public ushort handle;
    public int f_clockIndex;
    public uint f_clock;
    public int nom_brpIndex;
    public uint nom_brp;
    public uint nom_tseg1;
    public uint nom_tseg2;
    public uint nom_sjw;
    public int data_brpIndex;
    public uint data_brp;
    public uint data_tseg1;
    public uint data_tseg2;
    public uint data_sjw;

    /// <summary>
    /// 실제 CAN 인터페이스에 적용할 수 없는 고유 값을 사전에 보정한다.
    /// 지원 범위 밖의 값이나 TSEG2보다 큰 SJW로 드라이버를 시작하지 않고,
    /// 최소 유효 값으로 되돌린다.
    /// </summary>
    public void Normalize()
    {
        // Serializable class에는 생성자 호출 없이(null 상태로) 저장된 JSON이 들어올 수 있고,
        // 수동 편집 또는 Settings UI와 독립적인 입력 경로에서 null name이 저장될 수도 있다.
        // 이 단일 진입점에서 기본 표시 이름과 유효하지 않은 원시 값을 DLL 적용 전에 보정한다.
        if (string.IsNullOrWhiteSpace(name)) name = DefaultPresetName;
        // A zero clock becomes the 80 MHz default.
        if (f_clock == 0U) f_clock = DefaultCanClock;
        f_clockIndex = Mathf.Max(0, f_clockIndex);
        nom_brpIndex = Mathf.Max(0, nom_brpIndex);
        data_brpIndex = Mathf.Max(0, data_brpIndex);
        nom_brp = Math.Max(MinimumPrescalerValue, nom_brp);
        data_brp = Math.Max(MinimumPrescalerValue, data_brp);
        nom_tseg1 = Math.Max(MinimumTimingSegmentValue, nom_tseg1);
        nom_tseg2 = Math.Max(MinimumTimingSegmentValue, nom_tseg2);
        data_tseg1 = Math.Max(MinimumTimingSegmentValue, data_tseg1);
        data_tseg2 = Math.Max(MinimumTimingSegmentValue, data_tseg2);
        // SJW is clamped after TSEG2 has been raised to at least 1, so the limit uses the
        // corrected TSEG2. For example, tseg2 0 and sjw 3 give tseg2 1 and sjw 1.
        nom_sjw = Math.Max(MinimumTimingSegmentValue, Math.Min(nom_sjw, nom_tseg2));
        data_sjw = Math.Max(MinimumTimingSegmentValue, Math.Min(data_sjw, data_tseg2));
    }

    public string ToFDString()
    {
        // Produces comma-separated key=value pairs with no trailing comma, e.g.
        // "f_clock=80000000,nom_brp=1,nom_tseg1=69,...".
        string ret = string.Format("f_clock={0},", f_clock);
        ret += string.Format("nom_brp={0},nom_tseg1={1},nom_tseg2={2},nom_sjw={3},",
            nom_brp, nom_tseg1, nom_tseg2, nom_sjw);
        ret += string.Format("data_brp={0},data_tseg1={1},data_tseg2={2},data_sjw={3}",
            data_brp, data_tseg1, data_tseg2, data_sjw);
        return ret;
    }

    public bool IsValid()
    {
        return TryValidate(out _);
    }

    /// <summary>
    /// Only TSEG minimums and the SJW limits are checked, not the clock or prescalers. After
    /// Normalize this always succeeds.
    /// </summary>
    public bool TryValidate(out string failureReason)
    {
        // zero TSEG는 유효하지 않으며 SJW는 TSEG2보다 클 수 없다.
        // 드라이버 적용 전에 실패 지점을 명확히 한다.
        if (nom_tseg1 < MinimumTimingSegmentValue || nom_tseg2 < MinimumTimingSegmentValue)
        {
            failureReason = "Nominal Timing 값은 1 이상이어야 합니다.";
            return false;
        }

        if (data_tseg1 < MinimumTimingSegmentValue || data_tseg2 < MinimumTimingSegmentValue)
        {
            failureReason = "Data Timing 값은 1 이상이어야 합니다.";
            return false;
        }

        if (nom_sjw > nom_tseg2)
        {
            failureReason = "Nominal SJW는 Nominal TSEG2보다 클 수 없습니다.";
            return false;
        }

        if (data_sjw > data_tseg2)
        {
            failureReason = "Data SJW는 Data TSEG2보다 클 수 없습니다.";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    public static CANFDSettings CreateDefault()
    {
        // Each bit has 1 sync quantum plus TSEG1 plus TSEG2. At 80 MHz with prescaler 1, nominal
        // is 1+69+10=80 quanta, giving 1 Mbit/s. Data is 1+14+5=20 quanta, giving 4 Mbit/s.
        return new CANFDSettings
        {
            name = DefaultPresetName,
            handle = 0,
            f_clockIndex = 0,
            f_clock = DefaultCanClock,
            nom_brpIndex = 0,
            nom_brp = 1,
            nom_tseg1 = 69,
            nom_tseg2 = 10,
            nom_sjw = 1,
            data_brpIndex = 0,
            data_brp = 1,
            data_tseg1 = 14,
            data_tseg2 = 5,
            data_sjw = 1
        };
    }
}
