/*
 * Runs a window that plots sensor history for one target ID. Awake resolves references, creates a
 * UIGraph if none is set and binds the toggles and log buttons. Initialize pushes targetId and the
 * shared selectedSensors list into the graph. It then enables or disables toggles using the frame
 * layout and the CAN mode of the WindowMode that owns the target. Sensor toggles add or remove
 * indices and mark the graph's vertices dirty. Line toggles flip groups of six sensor toggles, and
 * CAN mode changes rerun the availability pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GraphWindow : LayoutWindow
{
    [Header("UI References")]
    [SerializeField] private Transform graphContainer;
    [SerializeField] private Toggle[] lineToggles;
    [SerializeField] private Toggle[] sensorToggles;
    [SerializeField] private Toggle temperatureToggle;
    [SerializeField] private Button startLogButton;
    [SerializeField] private Button stopLogButton;

    [Header("Graph Settings")]
    private const int SensorsPerLine = 6;

    [Header("Runtime State")]
    public UIGraph graph;
    /// <summary>
    /// The graph receives this same list instance, so edits here are what it draws. Assigning a new
    /// list needs another SyncGraphState.
    /// </summary>
    public List<int> selectedSensors = new List<int>();

    /// <summary>
    /// These keep the exact delegates that were added so UnbindUiEvents can remove them; handler i
    /// belongs to toggle i.
    /// </summary>
    readonly List<UnityEngine.Events.UnityAction<bool>> sensorToggleHandlers = new List<UnityEngine.Events.UnityAction<bool>>();
    readonly List<UnityEngine.Events.UnityAction<bool>> lineToggleHandlers = new List<UnityEngine.Events.UnityAction<bool>>();

    protected override void Awake()
    {
        base.Awake();
        ResolveReferences();
        EnsureGraph();
        BindUiEvents();
    }

    public override void Initialize(string windowName, WindowType windowType, WindowMode windowMode, uint targetID = 0)
    {
        base.Initialize(windowName, windowType, windowMode, targetID);
        // The graph is synced again after base initialization so it reads targetId as it now
        // stands before the toggles are gated for this target.
        EnsureGraph();
        SyncGraphState();
        ApplySensorToggleAvailability();
    }

    void OnEnable()
    {
        CANManager.OnCANModeChanged += OnCANModeChanged;
    }

    void OnDisable()
    {
        CANManager.OnCANModeChanged -= OnCANModeChanged;
    }

    void OnCANModeChanged(WindowMode changedMode, CANMode canMode)
    {
        // Only a change for the WindowMode that owns this target matters; changes for other modes
        // are ignored.
        if (!SensorFrameLayout.TryGetWindowMode(targetId, out WindowMode ownerMode)) return;
        if (ownerMode != changedMode) return;

        ApplySensorToggleAvailability();
    }

    void OnDestroy()
    {
        UnbindUiEvents();
        // Logging for this target ends when the window is destroyed.
        StopLogging();
    }

    void ResolveReferences()
    {
        if (graphContainer == null)
        {
            graphContainer = transform;
            Debug.LogWarning("GraphWindow: graphContainer가 연결되지 않아 현재 Transform을 사용합니다. 에디터에서 직접 연결하는 편이 좋습니다.");
        }

        CollectTogglesIfNeeded();
    }

    void EnsureGraph()
    {
        if (graph != null) return;

        GameObject graphObject = new GameObject("Graph", typeof(RectTransform), typeof(CanvasRenderer), typeof(UIGraph));
        graphObject.transform.SetParent(graphContainer, false);

        RectTransform rect = graphObject.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        // With a stretched rect and a bottom-left pivot, local coordinates run from (0, 0) to
        // (width, height), which matches the points UIGraph plots.
        rect.pivot = new Vector2(0f, 0f);

        graph = graphObject.GetComponent<UIGraph>();
        SyncGraphState();
    }

    void SyncGraphState()
    {
        if (graph == null) return;
        graph.targetId = targetId;
        graph.selectedSensors = selectedSensors;
        graph.SetVerticesDirty();
    }

    void CollectTogglesIfNeeded()
    {
        if (sensorToggles == null || sensorToggles.Length == 0)
        {
            // Used only when the inspector array is empty. The array position becomes the sensor
            // index, so numeric ordering puts Toggle_Sensor_10 after Toggle_Sensor_2.
            sensorToggles = GetComponentsInChildren<Toggle>(true)
                .Where(toggle => toggle.name.StartsWith("Toggle_Sensor_"))
                .OrderBy(toggle => ExtractTrailingNumber(toggle.name))
                .ThenBy(toggle => toggle.name)
                .ToArray();
        }

        if (lineToggles == null || lineToggles.Length == 0)
        {
            lineToggles = GetComponentsInChildren<Toggle>(true)
                .Where(toggle => toggle.name.StartsWith("Toggle_Line_"))
                .OrderBy(toggle => ExtractTrailingNumber(toggle.name))
                .ThenBy(toggle => toggle.name)
                .ToArray();
        }

        if (temperatureToggle == null)
        {
            temperatureToggle = GetComponentsInChildren<Toggle>(true)
                .FirstOrDefault(toggle => toggle.name.StartsWith("Toggle_Temperature"));
        }
    }

    void BindUiEvents()
    {
        BindSensorToggleEvents();
        BindLineToggleEvents();

        if (temperatureToggle != null)
            temperatureToggle.onValueChanged.AddListener(OnToggleTemperature);

        startLogButton?.onClick.AddListener(StartLogging);
        stopLogButton?.onClick.AddListener(StopLogging);
    }

    void UnbindUiEvents()
    {
        // Both counts bound the loop, so a different number of stored handlers and toggles never
        // indexes past either list.
        for (int i = 0; i < sensorToggleHandlers.Count && i < sensorToggles.Length; i++)
            sensorToggles[i].onValueChanged.RemoveListener(sensorToggleHandlers[i]);

        for (int i = 0; i < lineToggleHandlers.Count && i < lineToggles.Length; i++)
            lineToggles[i].onValueChanged.RemoveListener(lineToggleHandlers[i]);

        sensorToggleHandlers.Clear();
        lineToggleHandlers.Clear();

        startLogButton?.onClick.RemoveListener(StartLogging);
        stopLogButton?.onClick.RemoveListener(StopLogging);
    }

    void BindSensorToggleEvents()
    {
        if (sensorToggles == null) return;

        sensorToggleHandlers.Clear();
        for (int i = 0; i < sensorToggles.Length; i++)
        {
            // The index is copied so each lambda captures its own value rather than the loop
            // variable.
            int sensorIndex = i;
            UnityEngine.Events.UnityAction<bool> handler = (bool isOn) => OnToggleSensor(sensorIndex, isOn);
            sensorToggleHandlers.Add(handler);
            sensorToggles[i].onValueChanged.AddListener(handler);
        }
    }

    void BindLineToggleEvents()
    {
        if (lineToggles == null) return;

        lineToggleHandlers.Clear();
        for (int i = 0; i < lineToggles.Length; i++)
        {
            int lineIndex = i;
            UnityEngine.Events.UnityAction<bool> handler = (bool isOn) => OnToggleLine(lineIndex, isOn);
            lineToggleHandlers.Add(handler);
            lineToggles[i].onValueChanged.AddListener(handler);
        }
    }

    void ApplySensorToggleAvailability()
    {
        int availableSensorCount = SensorFrameLayout.GetSensorValueCount(targetId);
        bool hasMode = SensorFrameLayout.TryGetWindowMode(targetId, out WindowMode windowMode);
        // The mode is true only when the target's WindowMode is known, a CANManager exists and
        // that mode is currently set to TwoByteOneID.
        bool isTwoByteOneIdMode = hasMode &&
                                  CANManager.instance != null &&
                                  CANManager.instance.CurrentMode.TryGetValue(windowMode, out CANMode ownerCANMode) &&
                                  ownerCANMode == CANMode.TwoByteOneID;

        for (int i = 0; i < sensorToggles.Length; i++)
        {
            // Toggles at or past the reported value count are disabled; with 20 values, toggles 20
            // and up are switched off.
            bool shouldBeInteractable = i < availableSensorCount;

            // ID1 Gripper 2Byte One ID에서 사용하지 않는 슬롯은 그래프 토글 비활성화
            if (shouldBeInteractable && isTwoByteOneIdMode && SensorFrameLayout.IsUnusedTwoByteOneIdIndex(targetId, i))
                shouldBeInteractable = false;

            sensorToggles[i].interactable = shouldBeInteractable;

            // Setting isOn raises onValueChanged, so a disabled sensor is also removed from
            // selectedSensors and is no longer drawn.
            if (!shouldBeInteractable && sensorToggles[i].isOn)
                sensorToggles[i].isOn = false;
        }

        for (int i = 0; i < lineToggles.Length; i++)
        {
            int startIndex = i * SensorsPerLine;
            bool hasAvailableSensor = false;

            for (int sensorIndex = startIndex; sensorIndex < startIndex + SensorsPerLine && sensorIndex < availableSensorCount; sensorIndex++)
            {
                if (!isTwoByteOneIdMode || !SensorFrameLayout.IsUnusedTwoByteOneIdIndex(targetId, sensorIndex))
                {
                    hasAvailableSensor = true;
                    break;
                }
            }

            lineToggles[i].interactable = hasAvailableSensor;

            if (!hasAvailableSensor && lineToggles[i].isOn)
                lineToggles[i].isOn = false;
        }

        if (temperatureToggle != null)
        {
            bool canShowTemperature = false;

            if (SensorFrameLayout.TryGetWindowMode(targetId, out WindowMode graphWindowMode) &&
                CANManager.instance != null &&
                CANManager.instance.CurrentMode.TryGetValue(graphWindowMode, out CANMode graphCanMode))
            {
                // ID1 Gripper 2Byte One ID 모드처럼 온도를 사용하지 않는 모드를 위한 값 필터
                canShowTemperature = SensorFrameLayout.HasTemperature(targetId, graphCanMode);
            }

            temperatureToggle.interactable = canShowTemperature;

            // Temperature is switched off when the target's mode or CAN mode cannot be read, or
            // when the layout reports no temperature for it.
            if (!canShowTemperature)
                temperatureToggle.isOn = false;
        }
    }

    static int ExtractTrailingNumber(string name)
    {
        var parts = name.Split('_');
        if (parts.Length == 0) return int.MaxValue;
        // A name whose last underscore part is not a number gets int.MaxValue and sorts after the
        // numbered ones, then by name.
        return int.TryParse(parts[parts.Length - 1], out int value) ? value : int.MaxValue;
    }

    public void OnToggleSensor(int sensorIndex, bool isOn)
    {
        if (isOn)
        {
            // Duplicates are never added, so turning the same toggle on twice does not draw a line
            // twice.
            if (!selectedSensors.Contains(sensorIndex)) selectedSensors.Add(sensorIndex);
        }
        else
        {
            selectedSensors.Remove(sensorIndex);
        }
        SyncGraphState();
    }

    public void OnToggleLine(int lineIndex, bool isOn)
    {
        int startIdx = lineIndex * SensorsPerLine;
        int endIdx = Mathf.Min(startIdx + SensorsPerLine, sensorToggles.Length);

        for (int i = startIdx; i < endIdx; i++)
        {
            // Disabled toggles are skipped, so a line toggle cannot select sensors that the
            // availability pass turned off.
            if (!sensorToggles[i].interactable) continue;

            sensorToggles[i].isOn = isOn;
        }
    }

    public void OnToggleTemperature(bool isOn)
    {
        // Only the flag changes; the temperature line appears or disappears at the graph's next
        // mesh rebuild.
        graph.showTemperature = isOn;
    }

    public void StartLogging()
    {
        // Logging is keyed by this window's targetId and does nothing when no GraphManager
        // instance exists.
        if (GraphManager.instance != null) GraphManager.instance.StartLogging(targetId);
    }

    public void StopLogging()
    {
        if (GraphManager.instance != null) GraphManager.instance.StopLogging(targetId);
    }
}
