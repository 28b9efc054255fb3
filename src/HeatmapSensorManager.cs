/*
 * Drives one board's heatmap shader and graph history, keyed by an ID in the static instances
 * registry. Registration, from Awake when targetId is preset or from Initialize, claims the ID,
 * wires the added connector and stamps _BaseID on each child material. Incoming SensorData is
 * smoothed into sensorValues. Every Update pushes positions, values and SettingsManager parameters
 * to the materials, then appends a history sample, trims it to graphRange and raises
 * OnHistoryUpdated. OnDestroy unregisters only if this instance owns the ID, and frees the
 * material copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeatmapSensorManager : MonoBehaviour
{
    [SerializeField] private Renderer baseModelRenderer;

    private HeatmapDataConnector connector;

    // targetId -> 해당 Heatmap 인스턴스 연결용 Dictionary
    public static Dictionary<uint, HeatmapSensorManager> instances = new Dictionary<uint, HeatmapSensorManager>();

    /// <summary>
    /// Zero means unassigned: Awake registers only a nonzero preset ID.
    /// </summary>
    public uint targetId;

    public Transform[] sensors;

    /// <summary>
    /// Local-space sensor positions, sized 64 in Start; entries past sensors.Length stay zero.
    /// </summary>
    private Vector4[] sensorPositions;
    /// <summary>
    /// Smoothed readings in [0,1], indexed like sensors.
    /// </summary>
    public float[] sensorValues;

    public Transform cameraPivot;

    // 각 센서 그래프 값 저장용 딕셔너리
    public Dictionary<int, List<float>> sensorHistory = new Dictionary<int, List<float>>();
    /// <summary>
    /// One timestamp per Update. Each sensorHistory list grows in step with it, so TrimHistory can
    /// drop index 0 from all of them together.
    /// </summary>
    public List<float> timeHistory = new List<float>();
    public bool HasTemperature { get; private set; }
    public int TemperatureRaw { get; private set; }
    /// <summary>
    /// Appended only on frames where HasTemperature is true, so it can be shorter than timeHistory
    /// and is trimmed on its own.
    /// </summary>
    public List<int> temperatureHistory = new List<int>();
    private Renderer[] heatmapRenderers;

    // 센서 갱신 이벤트
    public static event Action<uint> OnHistoryUpdated;
    
    private void Awake()
    {
        // sensors가 비어 있으면 자동 보완
        if (sensors == null || sensors.Length == 0)
        {
            // Includes inactive children; shorter names first, so Sensor_2 comes before Sensor_10
            // and indices follow the sensor numbers.
            sensors = GetComponentsInChildren<Transform>(true)
                .Where(t => t != transform && t.name.StartsWith("Sensor_"))
                .OrderBy(t => t.name.Length).ThenBy(t => t.name) // 혹시 모를 순서 보장
                .ToArray();
        }

        // Added before registration, because RegisterAndInitialize calls connector.Initialize.
        connector = gameObject.AddComponent<HeatmapDataConnector>();

        if (targetId != 0)
            RegisterAndInitialize(targetId);
    }

    public void Initialize(uint id)
    {
        RegisterAndInitialize(id);
    }

    private void RegisterAndInitialize(uint id)
    {
        // A second manager for the same ID destroys only this component and leaves its GameObject
        // in place.
        if (instances.ContainsKey(id))
        {
            Debug.LogError($"HeatmapSensorManager for ID 0x{id:X3} already exists!");
            Destroy(this);
            return;
        }

        targetId = id;
        instances[id] = this;
        connector.Initialize(this, id);

        // Collected after the duplicate check, so a rejected instance keeps heatmapRenderers null
        // and its OnDestroy frees nothing.
        heatmapRenderers = GetComponentsInChildren<Renderer>();

        // 🔽 셰이더 변수 설정은 여기서 처리
        foreach (Renderer renderer in heatmapRenderers)
        {
            if (renderer != null)
            {
                // Reading renderer.material makes a per-renderer material copy, so each board
                // holds its own _BaseID.
                renderer.material.SetInt("_BaseID", (int)targetId);
            }
        }

        // 기본 모델도 등록하고 싶으면 따로 추가 가능
        baseModelRenderer?.material.SetInt("_BaseID", (int)targetId);
    }

    private void OnDestroy()
    {
        // The ownership check keeps a rejected duplicate from removing the registered board's
        // entry.
        if (instances.TryGetValue(targetId, out var registered) && registered == this)
        {
            instances.Remove(targetId);
        }

        // The material copies made at registration belong to this board; a rejected duplicate made none.
        if (heatmapRenderers != null)
        {
            foreach (Renderer renderer in heatmapRenderers)
                if (renderer != null) Destroy(renderer.material);
            if (baseModelRenderer != null) Destroy(baseModelRenderer.material);
        }
    }

    private void Start()
    {
        // Fixed at 64 entries whatever sensors.Length is, so the arrays sent to the shader always
        // keep one size.
        sensorPositions = new Vector4[64];
        sensorValues = new float[64];
        HasTemperature = false;
        TemperatureRaw = 0;

        for (int i = 0; i < sensors.Length; i++)
        {
            sensorPositions[i] = transform.InverseTransformPoint(sensors[i].position);
            sensorValues[i] = 0f;
        }
    }

    void Update()
    {
        UpdateShader();
        UpdateHistory();
    }

    public void UpdateShader()
    {
        // Warns and skips on every frame until registration has filled heatmapRenderers.
        if (heatmapRenderers == null || heatmapRenderers.Length == 0 || sensors == null || sensors.Length == 0)
        {
            Debug.LogWarning("Heatmap Renderer or Sensors not set up properly.");
            return;
        }

        foreach (Renderer renderer in heatmapRenderers)
        {
            if (renderer == null)
            {
                continue;
            }

            Material material = renderer.material;

            // Sent with the full 64-entry arrays; the count says how many entries hold real
            // sensors.
            material.SetInt("_SensorCount", sensors.Length);
            material.SetVectorArray("_SensorPositions", sensorPositions);
            material.SetFloatArray("_SensorValues", sensorValues);

            // VFX 셰이더 파라미터 설정
            material.SetFloat("_Radius", SettingsManager.instance.settingsData.radius);
            material.SetFloat("_Intensity", SettingsManager.instance.settingsData.intensity);
            material.SetFloat("_HeatBlend", SettingsManager.instance.settingsData.heatBlend);
            material.SetFloat("_MaxForce", SettingsManager.instance.settingsData.maxForce);
        }
    }

    public void SetSensorData(SensorData data)
    {
        if (data == null)
        {
            return;
        }

        SetSensorValues(data.Values);
        // A frame without temperature clears HasTemperature, so temperatureHistory pauses instead
        // of repeating the last reading.
        SetTemperature(data.HasTemperature ? data.TemperatureRaw : (int?)null);
    }

    public void SetSensorValues(float[] values)
    {
        if (values == null || sensorValues == null)
        {
            return;
        }

        // Extra incoming values, or extra slots, are ignored.
        int length = Mathf.Min(values.Length, sensorValues.Length);
        for (int i = 0; i < length; i++)
        {
            // Exponential smoothing: with emaAlpha 0.2, a value at 0 that receives 1 becomes 0.2,
            // then 0.36 on the next update.
            sensorValues[i] = Mathf.Lerp(sensorValues[i], values[i], SettingsManager.instance.settingsData.emaAlpha);
            // Lerp only moves toward the input, so an input outside [0,1] could carry the value
            // past the range without this clamp.
            sensorValues[i] = Mathf.Clamp(sensorValues[i], 0f, 1f);
        }
    }

    public void SetTemperature(int? rawTemperature)
    {
        if (rawTemperature.HasValue)
        {
            HasTemperature = true;
            TemperatureRaw = rawTemperature.Value;
        }
        else
        {
            HasTemperature = false;
            TemperatureRaw = 0;
        }
    }

    private void UpdateHistory()
    {
        float now = Time.time;
        // One sample per frame, so the time span the history covers depends on frame rate.
        timeHistory.Add(now);

        for (int i = 0; i < sensors.Length; i++)
        {
            // Lists are created on first use, by sensor index.
            if (!sensorHistory.ContainsKey(i))
            {
                sensorHistory[i] = new List<float>();
            }

            sensorHistory[i].Add(sensorValues[i]);
        }

        if (HasTemperature)
        {
            temperatureHistory.Add(TemperatureRaw);
        }

        TrimHistory();
        // Raised after trimming and carries targetId, so listeners can filter for their own board.
        OnHistoryUpdated?.Invoke(targetId);
    }
    
    private void TrimHistory()
    {
        int range = SettingsManager.instance.settingsData.graphRange;
        // Example: graphRange 300 with 301 timestamps drops the oldest timestamp and the oldest
        // value from every sensor list.
        while (timeHistory.Count > range)
        {
            timeHistory.RemoveAt(0);
            foreach (var list in sensorHistory.Values)
            {
                list.RemoveAt(0);
            }
        }

        while (temperatureHistory.Count > range)
        {
            temperatureHistory.RemoveAt(0);
        }
    }
}
