using System;
using UnityEngine;

/// <summary>
/// 수신한 센서값 배열과 센서 보드 온도를 함께 보관하는 UI 이전 단계의 단일 데이터 모델.
///
/// 프로토타입 모드의 36개 센서 중 앞 7개는 유효 데이터이며 나머지는 항상 0이다.
/// 미수신 온도는 HasTemperature를 false로 둔다.
/// </summary>
[Serializable]
public sealed class SensorData
{
    /// <summary>
    /// Always 36 entries whatever the mode. Modes with fewer sensors leave the tail at zero.
    /// </summary>
    private readonly float[] values = new float[SensorFrameLayout.UnifiedValueCount];

    public bool HasTemperature { get; private set; }
    public int TemperatureRaw { get; private set; }
    /// <summary>
    /// This returns the live internal array, so writes through it change this model.
    /// </summary>
    public float[] Values => values;
    public int Count => values.Length;

    /// <summary>
    /// 센서값 눈금 변환과 보정을 끝낸 고정 36개 배열만 외부에서 주입받는다.
    /// </summary>
    public void SetValues(float[] sourceValues)
    {
        // Clearing first means a null or shorter source leaves zeros rather than values from the
        // previous update.
        Array.Clear(values, 0, values.Length);

        if (sourceValues == null)
        {
            return;
        }

        int copyCount = Mathf.Min(values.Length, sourceValues.Length);
        Array.Copy(sourceValues, values, copyCount);
    }

    public void SetTemperature(int? rawTemperature)
    {
        if (rawTemperature.HasValue)
        {
            HasTemperature = true;
            TemperatureRaw = rawTemperature.Value;
            return;
        }

        HasTemperature = false;
        // TemperatureRaw is 0 whenever HasTemperature is false, so check HasTemperature rather
        // than the value.
        TemperatureRaw = 0;
    }

    public bool TryGetValue(int index, out float value)
    {
        if (index < 0 || index >= values.Length)
        {
            value = 0f;
            return false;
        }

        value = values[index];
        return true;
    }

    public float GetValue(int index)
    {
        if (!TryGetValue(index, out float value))
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return value;
    }

    public void Clear()
    {
        Array.Clear(values, 0, values.Length);
        SetTemperature(null);
    }
}
