/*
 * Feeds a synthetic sine wave each frame into the heatmap manager registered under targetId. Every
 * channel gets the same wave, shifted by its index times phaseSpread and mapped from [-1,1] to
 * [0,1]. The result is pushed through SetSensorData, the same entry point live data uses.
 */
using UnityEngine;

public class DummyDataGenerator : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private uint targetId = 0x250u;
    [SerializeField] private bool isActive = true;
    [SerializeField] private float phaseSpread = 0.3f;  // 센서별 위상차
    [SerializeField] private float frequency = 1f;

    /// <summary>
    /// Allocated once and reused every frame instead of being created per update.
    /// </summary>
    private readonly SensorData dummyData = new SensorData();
    private readonly float[] values = new float[SensorFrameLayout.UnifiedValueCount];

    private void Update()
    {
        if (!isActive) return;

        // Does nothing until a manager has registered this ID, so this can be running before the
        // board exists.
        if (!HeatmapSensorManager.instances.TryGetValue(targetId, out var manager))
            return;

        float time = Time.time * frequency;

        // 각 센서 값에 위상차만 적용 (리플 없음)
        for (int i = 0; i < values.Length; i++)
        {
            float phaseOffset = i * phaseSpread;
            // Example: at time 0, i = 5 and spread 0.3 give sin(1.5) * 0.5 + 0.5 ≈ 0.999.
            float amplitude = Mathf.Sin(time + phaseOffset) * 0.5f + 0.5f;
            values[i] = Mathf.Clamp01(amplitude);
        }

        dummyData.SetValues(values);
        manager.SetSensorData(dummyData); // 센서 + 온도 갱신
    }
}
