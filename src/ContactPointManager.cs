/*
 * Turns live sensor readings into contact points, one per entry in a per-preset list of sensor
 * triangles or quads, and can show them as marker objects and log them as comma-separated lines.
 * Triangle lists come from IDSelectionManager's presets and follow its add and remove events.
 * Sensor managers, their sensor positions and the contact point arrays are cached from
 * HeatmapSensorManager.instances and rebuilt when the counts differ. Every 20th frame, while any
 * window is registered, Update destroys the old markers and recomputes every target: each entry
 * gets a weighted point or null, markers spawn for targets that have a ContactPoint window, and
 * logged targets get a line. LateUpdate hands the buffered lines to CommonLogger about once per
 * writeInterval seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ContactPointManager : Singleton<ContactPointManager>
{
    [Header("Update Settings")]
    private const int ContactPointCalculationIntervalFrames = 20;
    /// <summary>
    /// Exponent that turns a sensor value into a weight. Cubing lets the strongest sensor dominate:
    /// values 1 and 2 give weights 1 and 8, so the point lies 8/9 of the way toward the second
    /// sensor.
    /// </summary>
    private const float ContactPointPower = 3f;
    /// <summary>
    /// Used when SettingsManager or its settingsData is missing. A summed weight below the
    /// threshold counts as no contact.
    /// </summary>
    private const float DefaultContactPointThreshold = 1f;

    [Header("References")]
    public GameObject contactPointPrefab;
    [Header("Active Windows")]
    private readonly HashSet<LayoutWindow> activeWindows = new HashSet<LayoutWindow>();

    [Header("Runtime Cache")]
    private readonly Dictionary<uint, HeatmapSensorManager> heatmapSensorManagers = new Dictionary<uint, HeatmapSensorManager>();
    /// <summary>
    /// Positions are captured when the cache is built. Contact points use these stored positions,
    /// so a sensor that moves later is not seen until the cache is rebuilt.
    /// </summary>
    private readonly Dictionary<uint, Vector3[]> sensorPositions = new Dictionary<uint, Vector3[]>();
    /// <summary>
    /// One list per preset id. An entry's index is also its index in the contact point array, its
    /// log column and the pointIndex taken by TryGetTriangleForPoint.
    /// </summary>
    private readonly Dictionary<uint, List<Triangle>> triangles = new Dictionary<uint, List<Triangle>>();
    /// <summary>
    /// A null entry means its triangle had no contact, or could not be computed, in the latest
    /// pass.
    /// </summary>
    private readonly Dictionary<uint, Vector3?[]> contactPoints = new Dictionary<uint, Vector3?[]>();
    /// <summary>
    /// Markers from the latest pass only. They are destroyed before each new calculation and
    /// whenever a preset is removed.
    /// </summary>
    private readonly List<GameObject> spawnedMarkers = new List<GameObject>();

    [Header("Logging")]
    [SerializeField] private float writeInterval = DefaultWriteInterval;
    /// <summary>
    /// Targets being logged. While the set is empty, LateUpdate keeps resetting writeTimer.
    /// </summary>
    private readonly HashSet<uint> activeLogTargetIds = new HashSet<uint>();
    /// <summary>
    /// A buffer is created on the first appended line, so a target that never produced a line has
    /// no buffer and nothing is flushed for it.
    /// </summary>
    private readonly Dictionary<uint, StringBuilder> logBuffers = new Dictionary<uint, StringBuilder>();
    private CommonLogger logger;
    private const float DefaultWriteInterval = 1f;
    private string logFolderPath;
    /// <summary>
    /// Seconds since the last flush.
    /// </summary>
    private float writeTimer;

    private bool IsLogging => activeLogTargetIds.Count > 0;

    private void Start()
    {
        // Built before the events are subscribed, so presets that already exist get triangle
        // lists.
        EnsureRuntimeCaches();
        logFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "SensorLogs");
        logger = new CommonLogger(logFolderPath);

        // If there is no selection manager at Start, no events are subscribed. Presets that appear
        // later are then picked up only by the id scan in ShouldRefreshTriangleCache.
        if (IDSelectionManager.instance != null)
        {
            IDSelectionManager.instance.OnPresetAdded += OnPresetAdded;
            IDSelectionManager.instance.OnPresetRemoved += OnPresetRemoved;
        }
    }

    private void Update()
    {
        if (activeWindows.Count == 0)
        {
            return;
        }

        // Frame gating; the other 19 of every 20 frames keep the previous points and markers.
        if (Time.frameCount % ContactPointCalculationIntervalFrames != 0)
        {
            return;
        }

        CalculateContactPoints();
    }

    private void LateUpdate()
    {
        if (!IsLogging)
        {
            // Resetting here makes a new logging session wait a full interval before its first
            // flush.
            writeTimer = 0f;
            return;
        }

        writeTimer += Time.deltaTime;
        if (writeTimer < writeInterval)
        {
            return;
        }

        FlushAllLogTargetsToFile();
        writeTimer = 0f;
    }

    private void OnDestroy()
    {
        // Iterates a copy, because StopLogging removes ids from the set and changing a HashSet
        // while enumerating it throws.
        foreach (uint targetId in new List<uint>(activeLogTargetIds))
        {
            StopLogging(targetId);
        }

        if (IDSelectionManager.instance != null)
        {
            IDSelectionManager.instance.OnPresetAdded -= OnPresetAdded;
            IDSelectionManager.instance.OnPresetRemoved -= OnPresetRemoved;
        }
    }

    private void OnPresetAdded(IDSelectionPresetData preset)
    {
        if (preset == null)
        {
            return;
        }

        // Overwrites any list already stored for the same id. The contact point array is resized
        // later by GetOrCreateContactPointArray.
        triangles[preset.id] = CreateTrianglesForMode(preset.mode);
    }

    private void OnPresetRemoved(IDSelectionPresetData preset)
    {
        if (preset == null)
        {
            return;
        }

        uint targetId = preset.id;
        // Drops every cached entry for this id. The next EnsureRuntimeCaches call sees the changed
        // manager count and rebuilds the sensor caches.
        triangles.Remove(targetId);
        heatmapSensorManagers.Remove(targetId);
        sensorPositions.Remove(targetId);
        contactPoints.Remove(targetId);
        // Clears the markers of all targets, not only this one. The next calculation respawns
        // markers for the targets that remain.
        DestroyMarkers();

        if (activeLogTargetIds.Contains(targetId))
        {
            // Flushes the remaining buffered lines before the target is dropped.
            StopLogging(targetId);
        }
    }

    public void RegisterWindow(LayoutWindow window)
    {
        if (window == null)
        {
            return;
        }

        // Because this is a set, registering the same window twice has no extra effect, and one
        // UnregisterWindow call removes it.
        activeWindows.Add(window);
    }

    public void UnregisterWindow(LayoutWindow window)
    {
        if (window == null)
        {
            return;
        }

        activeWindows.Remove(window);
    }

    public void StartLogging(uint targetId)
    {
        // Ensures the triangle list exists so GetHeader can build columns at the first flush.
        EnsureRuntimeCaches();
        activeLogTargetIds.Add(targetId);
    }

    public void StopLogging(uint targetId)
    {
        // Ids that were never logged pass through harmlessly; the removals below do nothing for
        // them.
        if (logBuffers.TryGetValue(targetId, out StringBuilder buffer))
        {
            logger.FlushToFile(targetId, buffer, GetHeader, "ContactPointLog");
        }

        activeLogTargetIds.Remove(targetId);
        logBuffers.Remove(targetId);
    }

    public bool TryGetContactPoints(uint targetId, out Vector3?[] points)
    {
        EnsureRuntimeCaches();
        // Returns the cached array itself. Each pass clears and refills it, and a cache rebuild
        // may replace it, so a held reference can change or go stale.
        return contactPoints.TryGetValue(targetId, out points);
    }

    public bool TryGetTriangleForPoint(uint targetId, int pointIndex, out Triangle triangle)
    {
        EnsureRuntimeCaches();
        triangle = default;

        // Requires a cached sensor manager as well as a triangle list. A preset whose manager is
        // not yet registered reports no triangle.
        if (!heatmapSensorManagers.ContainsKey(targetId))
        {
            return false;
        }

        if (!triangles.TryGetValue(targetId, out List<Triangle> assignedTriangles))
        {
            return false;
        }

        // pointIndex is zero-based, matching the contact point array and not the one-based sensor
        // numbers inside a Triangle.
        if (pointIndex < 0 || pointIndex >= assignedTriangles.Count)
        {
            return false;
        }

        triangle = assignedTriangles[pointIndex];
        return true;
    }

    public bool TryGetCameraPivotPosition(uint targetId, out Vector3 pivotPosition)
    {
        EnsureRuntimeCaches();
        pivotPosition = default;

        // Fails for an unknown target, for a manager that was destroyed, or when no camera pivot
        // is assigned.
        if (!heatmapSensorManagers.TryGetValue(targetId, out HeatmapSensorManager manager) ||
            manager == null || manager.cameraPivot == null)
        {
            return false;
        }

        pivotPosition = manager.cameraPivot.position;
        return true;
    }

    private void EnsureRuntimeCaches()
    {
        // Triangles go first because CacheSensorManagers sizes the contact point arrays from them.
        if (ShouldRefreshTriangleCache())
        {
            InitializeTriangles();
        }

        // Only the counts are compared. Replacing one manager with another keeps the count equal
        // and does not trigger a refresh.
        if (heatmapSensorManagers.Count != HeatmapSensorManager.instances.Count)
        {
            CacheSensorManagers();
        }
    }

    private bool ShouldRefreshTriangleCache()
    {
        // With no presets the dictionary stays empty, so InitializeTriangles runs again on every
        // call.
        if (triangles.Count == 0)
        {
            return true;
        }

        IDSelectionManager selectionManager = IDSelectionManager.instance;
        if (selectionManager == null)
        {
            return false;
        }

        // Only missing ids trigger a rebuild; leftover ids of removed presets do not.
        foreach (IDSelectionPresetData preset in selectionManager.UserPresets)
        {
            if (preset != null && !triangles.ContainsKey(preset.id))
            {
                return true;
            }
        }

        return false;
    }

    private void CacheSensorManagers()
    {
        heatmapSensorManagers.Clear();
        sensorPositions.Clear();
        // Clearing contactPoints also detaches any arrays that callers obtained earlier.
        contactPoints.Clear();

        foreach (HeatmapSensorManager manager in HeatmapSensorManager.instances.Values)
        {
            if (manager == null)
            {
                continue;
            }

            heatmapSensorManagers[manager.targetId] = manager;
            sensorPositions[manager.targetId] = CaptureSensorPositions(manager);
            // Sized from the triangle list, for example 52 slots for an Index or Thumb preset and
            // 0 for an id without a list.
            contactPoints[manager.targetId] = CreateEmptyContactPointArray(manager.targetId);
        }
    }

    private Vector3[] CaptureSensorPositions(HeatmapSensorManager manager)
    {
        if (manager.sensors == null)
        {
            // An empty array makes the available sensor count 0 in
            // TryCalculateWeightedContactPoint.
            return new Vector3[0];
        }

        Vector3[] positions = new Vector3[manager.sensors.Length];
        for (int i = 0; i < manager.sensors.Length; i++)
        {
            positions[i] = manager.sensors[i].position;
        }

        return positions;
    }

    private void CalculateContactPoints()
    {
        EnsureRuntimeCaches();
        DestroyMarkers();

        foreach (KeyValuePair<uint, HeatmapSensorManager> pair in heatmapSensorManagers)
        {
            UpdateTargetContactPoints(pair.Key, pair.Value);
        }
    }

    private void UpdateTargetContactPoints(uint targetId, HeatmapSensorManager manager)
    {
        Vector3?[] contactPointArray = GetOrCreateContactPointArray(targetId);
        // Reset to null each pass so failed triangles show no contact instead of an older value.
        Array.Clear(contactPointArray, 0, contactPointArray.Length);

        if (manager == null || manager.sensorValues == null)
        {
            // With no sensor values the array stays all null and no log line is written this pass.
            return;
        }

        // Checked once per target instead of once per triangle.
        bool visualizationHasExpectedModel = HasActiveContactPointWindow(targetId);
        if (!triangles.TryGetValue(targetId, out List<Triangle> assignedTriangles))
        {
            // Without a triangle list nothing is computed or logged for this target.
            return;
        }

        for (int triangleIndex = 0; triangleIndex < assignedTriangles.Count; triangleIndex++)
        {
            Triangle triangle = assignedTriangles[triangleIndex];
            if (TryCalculateWeightedContactPoint(
                    targetId,
                    manager.sensorValues,
                    triangle,
                    out Vector3 contactPointPosition))
            {
                contactPointArray[triangleIndex] = contactPointPosition;

                if (visualizationHasExpectedModel)
                {
                    SpawnContactPointMarker(targetId, contactPointPosition);
                }
            }
        }

        if (activeLogTargetIds.Contains(targetId))
        {
            // Written even when every point is null; those columns log as None.
            AppendContactPointLogLine(targetId, contactPointArray);
        }
    }

    private Vector3?[] GetOrCreateContactPointArray(uint targetId)
    {
        // Replaced when the array is missing or null, when the target has no triangle list, or
        // when its length differs from the list, for example after a preset changes mode. A target
        // with no list takes this branch, and logs the warning, on every pass.
        if (!contactPoints.TryGetValue(targetId, out Vector3?[] contactPointArray) ||
            contactPointArray == null ||
            !triangles.TryGetValue(targetId, out List<Triangle> assignedTriangles) ||
            contactPointArray.Length != assignedTriangles.Count)
        {
            Debug.LogWarning($"Contact point array for targetId {targetId} is invalid or mismatched. Creating a new array.");
            contactPointArray = CreateEmptyContactPointArray(targetId);
            contactPoints[targetId] = contactPointArray;
        }

        return contactPointArray;
    }

    /// <summary>
    /// A targetId with no triangle list gets an empty array.
    /// </summary>
    private Vector3?[] CreateEmptyContactPointArray(uint targetId)
    {
        // Length equals the triangle count, or 0 if the target has no list.
        return new Vector3?[triangles.TryGetValue(targetId, out List<Triangle> assignedTriangles) ? assignedTriangles.Count : 0];
    }

    /// <summary>
    /// Computes a weighted average of the sensor positions. For values 1, 2 and 0 the weights are
    /// 1, 8 and 0, the total 9 passes the default threshold, and the point is (p_a + 8·p_b)/9.
    /// Three values of 0.5 give a total of 0.375, so the default threshold rejects them.
    /// </summary>
    private bool TryCalculateWeightedContactPoint(
        uint targetId,
        float[] sensorValues,
        Triangle triangle,
        out Vector3 contactPointPosition)
    {
        contactPointPosition = default;
        if (!sensorPositions.TryGetValue(targetId, out Vector3[] positions))
        {
            return false;
        }

        // The smaller of the two lengths bounds the usable sensors, so one short array limits both
        // lookups.
        int availableSensorCount = Mathf.Min(sensorValues.Length, positions.Length);
        if (!triangle.IsValidFor(availableSensorCount))
        {
            return false;
        }

        // A nonzero d marks a four-sensor quad; d equal to 0 marks a plain triangle.
        if (triangle.d != 0)
        {
            // Sensor numbers are one-based, so each one is shifted down by 1 to index the arrays.
            float value1 = sensorValues[triangle.a - 1];
            float value2 = sensorValues[triangle.b - 1];
            float value3 = sensorValues[triangle.c - 1];
            float value4 = sensorValues[triangle.d - 1];

            float weight1 = Mathf.Pow(value1, ContactPointPower);
            float weight2 = Mathf.Pow(value2, ContactPointPower);
            float weight3 = Mathf.Pow(value3, ContactPointPower);
            float weight4 = Mathf.Pow(value4, ContactPointPower);

            float totalWeight = weight1 + weight2 + weight3 + weight4;
            float threshold = SettingsManager.instance != null &&
                              SettingsManager.instance.settingsData != null
                ? SettingsManager.instance.settingsData.contactPointThreshold
                : DefaultContactPointThreshold;
            // The threshold is read from settings on each call, so a change applies from the next
            // pass.
            if (totalWeight < threshold)
            {
                return false;
            }

            contactPointPosition = positions[triangle.a - 1] * weight1 +
                                   positions[triangle.b - 1] * weight2 +
                                   positions[triangle.c - 1] * weight3 +
                                   positions[triangle.d - 1] * weight4;
            // Division by the total normalizes the weights so they sum to 1.
            contactPointPosition /= totalWeight;
            return true;
        }

        float sensorValue1 = sensorValues[triangle.a - 1];
        float sensorValue2 = sensorValues[triangle.b - 1];
        float sensorValue3 = sensorValues[triangle.c - 1];

        float sensorWeight1 = Mathf.Pow(sensorValue1, ContactPointPower);
        float sensorWeight2 = Mathf.Pow(sensorValue2, ContactPointPower);
        float sensorWeight3 = Mathf.Pow(sensorValue3, ContactPointPower);

        float totalSensorWeight = sensorWeight1 + sensorWeight2 + sensorWeight3;
        float contactPointThreshold = SettingsManager.instance != null &&
                                      SettingsManager.instance.settingsData != null
            ? SettingsManager.instance.settingsData.contactPointThreshold
            : DefaultContactPointThreshold;
        if (totalSensorWeight < contactPointThreshold)
        {
            return false;
        }

        contactPointPosition = positions[triangle.a - 1] * sensorWeight1 +
                               positions[triangle.b - 1] * sensorWeight2 +
                               positions[triangle.c - 1] * sensorWeight3;
        contactPointPosition /= totalSensorWeight;
        return true;
    }

    private bool HasActiveContactPointWindow(uint targetId)
    {
        // With no prefab, markers can never spawn, so this answers false at once.
        if (contactPointPrefab == null)
        {
            return false;
        }

        foreach (LayoutWindow window in activeWindows)
        {
            if (window == null || window.windowType != WindowType.ContactPoint)
            {
                continue;
            }

            // A ContactPoint window showing another target does not count.
            if (window.targetId != targetId)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    private void SpawnContactPointMarker(uint targetId, Vector3 position)
    {
        if (contactPointPrefab == null)
        {
            return;
        }

        int layer;
        // The layer follows the target's window mode. If the mode cannot be resolved, no marker
        // spawns and an error is logged.
        if (!TryGetContactPointLayer(targetId, out layer))
        {
            return;
        }

        GameObject markerObj = Instantiate(contactPointPrefab, position, Quaternion.identity);
        markerObj.layer = layer;
        spawnedMarkers.Add(markerObj);

        // true includes renderers on inactive children.
        Renderer[] renderers = markerObj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (renderer == null)
            {
                continue;
            }

            // Reading renderer.material gives each renderer its own material instance, whose
            // _BaseID property is set to the target id.
            renderer.material.SetInt("_BaseID", (int)targetId);
        }
    }

    private void DestroyMarkers()
    {
        foreach (GameObject marker in spawnedMarkers)
        {
            if (marker != null)
            {
                // The material copies made at spawn belong to the marker and go with it.
                foreach (Renderer renderer in marker.GetComponentsInChildren<Renderer>(true))
                    Destroy(renderer.material);
                Destroy(marker);
            }
        }

        // The list is emptied even for markers that were already destroyed elsewhere.
        spawnedMarkers.Clear();
    }

    private bool TryGetContactPointLayer(uint targetId, out int layer)
    {
        // Ids without a known window mode log an error and produce no marker, once per point on
        // each pass.
        if (!SensorFrameLayout.TryGetWindowMode(targetId, out WindowMode mode))
        {
            Debug.LogError($"ContactPointManager: 알 수 없는 Target ID입니다. (0x{targetId:X3})");
            layer = 0;
            return false;
        }

        switch (mode)
        {
            case WindowMode.ProtoType:
                layer = LayerMask.NameToLayer("Contact Point Ptype");
                return true;
            case WindowMode.Index:
                layer = LayerMask.NameToLayer("Contact Point Index");
                return true;
            case WindowMode.Thumb:
                layer = LayerMask.NameToLayer("Contact Point Thumb");
                return true;
            case WindowMode.Gripper:
                layer = LayerMask.NameToLayer("Contact Point Gripper");
                return true;
        }

        // Reached for any WindowMode value not listed above.
        Debug.LogError($"ContactPointManager: 알 수 없는 Target ID입니다. (0x{targetId:X3})");
        layer = 0;
        return false;
    }

    private void AppendContactPointLogLine(uint targetId, Vector3?[] points)
    {
        if (points == null)
        {
            return;
        }

        if (!logBuffers.ContainsKey(targetId))
        {
            logBuffers[targetId] = new StringBuilder();
        }

        string line = BuildContactPointLogLine(points);
        logBuffers[targetId].AppendLine(line);
    }

    private void FlushAllLogTargetsToFile()
    {
        foreach (uint targetId in activeLogTargetIds)
        {
            if (logBuffers.TryGetValue(targetId, out StringBuilder buffer))
            {
                logger.FlushToFile(targetId, buffer, GetHeader, "ContactPointLog");
            }
        }
    }

    /// <summary>
    /// Builds the header row: Time, then one quoted column per entry, such as "Point_01 (1, 2, 4)"
    /// or "Point_02 (2, 3, 4, 5)" for a quad. Quoting keeps the commas inside a column. A target
    /// without a list gets an empty header.
    /// </summary>
    private string GetHeader(uint targetId)
    {
        if (!triangles.TryGetValue(targetId, out List<Triangle> assignedTriangles))
        {
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("Time");

        for (int pointIndex = 0; pointIndex < assignedTriangles.Count; pointIndex++)
        {
            builder.Append($",\"Point_{pointIndex + 1:00} ({assignedTriangles[pointIndex].a}, {assignedTriangles[pointIndex].b}, {assignedTriangles[pointIndex].c}");
            if (assignedTriangles[pointIndex].d != 0)
            {
                builder.Append($", {assignedTriangles[pointIndex].d}");
            }
            builder.Append(")\"");
        }

        builder.AppendLine();
        return builder.ToString();
    }

    private string BuildContactPointLogLine(Vector3?[] points)
    {
        StringBuilder builder = new StringBuilder();
        // Local time of day to the millisecond, without a date.
        builder.Append($"{DateTime.Now:HH:mm:ss.fff}");

        for (int i = 0; i < points.Length; i++)
        {
            if (points[i].HasValue)
            {
                Vector3 point = points[i].Value;
                // Each point is quoted so its inner commas do not split columns, for example
                // "(0.1234,0.0000,1.5000)".
                builder.Append($",\"({point.x:F4},{point.y:F4},{point.z:F4})\"");
            }
            else
            {
                // No contact, or a failed calculation, logs as None.
                builder.Append(",None");
            }
        }

        return builder.ToString();
    }

    private void InitializeTriangles()
    {
        // Rebuilt from scratch, so ids of removed presets disappear here.
        triangles.Clear();

        IDSelectionManager selectionManager = IDSelectionManager.instance;
        if (selectionManager == null)
        {
            // Leaves the dictionary empty, so the next ShouldRefreshTriangleCache call asks for a
            // rebuild again.
            return;
        }

        foreach (IDSelectionPresetData preset in selectionManager.UserPresets)
        {
            if (preset == null)
            {
                continue;
            }

            triangles[preset.id] = CreateTrianglesForMode(preset.mode);
        }
    }

    private List<Triangle> CreateTrianglesForMode(WindowMode mode)
    {
        switch (mode)
        {
            // Index and Thumb share the same sensor layout.
            case WindowMode.Index:
            case WindowMode.Thumb:
                return CreateIndexThumbTriangles();
            case WindowMode.ProtoType:
                return CreatePtypeTriangles();
            case WindowMode.Gripper:
                return CreateGripperTriangles();
            default:
                // Unknown modes get no entries, so their arrays are empty and their log lines hold
                // only the time.
                return new List<Triangle>();
        }
    }

    /// <summary>
    /// 52 triangles over sensor numbers 1 to 36. Their order fixes the point indices and the log
    /// columns.
    /// </summary>
    private List<Triangle> CreateIndexThumbTriangles()
    {
        List<Triangle> triangles = new List<Triangle>();

        triangles.Add(new Triangle(1, 2, 4));
        triangles.Add(new Triangle(1, 4, 5));
        triangles.Add(new Triangle(1, 5, 28));
        triangles.Add(new Triangle(2, 3, 4));
        triangles.Add(new Triangle(2, 3, 19));
        triangles.Add(new Triangle(3, 4, 7));
        triangles.Add(new Triangle(3, 7, 24));
        triangles.Add(new Triangle(3, 19, 20));
        triangles.Add(new Triangle(3, 20, 24));
        triangles.Add(new Triangle(4, 5, 6));
        triangles.Add(new Triangle(4, 6, 7));
        triangles.Add(new Triangle(5, 6, 33));
        triangles.Add(new Triangle(5, 28, 29));
        triangles.Add(new Triangle(5, 29, 33));
        triangles.Add(new Triangle(6, 7, 9));
        triangles.Add(new Triangle(6, 9, 10));
        triangles.Add(new Triangle(6, 10, 33));
        triangles.Add(new Triangle(7, 8, 9));
        triangles.Add(new Triangle(7, 8, 24));
        triangles.Add(new Triangle(8, 9, 13));
        triangles.Add(new Triangle(8, 13, 25));
        triangles.Add(new Triangle(8, 24, 25));
        triangles.Add(new Triangle(9, 10, 11));
        triangles.Add(new Triangle(9, 11, 12));
        triangles.Add(new Triangle(9, 12, 13));
        triangles.Add(new Triangle(10, 11, 34));
        triangles.Add(new Triangle(10, 33, 34));
        triangles.Add(new Triangle(11, 12, 16));
        triangles.Add(new Triangle(11, 16, 35));
        triangles.Add(new Triangle(12, 13, 14));
        triangles.Add(new Triangle(12, 14, 15));
        triangles.Add(new Triangle(12, 15, 16));
        triangles.Add(new Triangle(13, 14, 25));
        triangles.Add(new Triangle(14, 15, 18));
        triangles.Add(new Triangle(14, 25, 26));
        triangles.Add(new Triangle(15, 16, 17));
        triangles.Add(new Triangle(15, 17, 18));
        triangles.Add(new Triangle(16, 34, 35));
        triangles.Add(new Triangle(19, 20, 21));
        triangles.Add(new Triangle(20, 21, 24));
        triangles.Add(new Triangle(21, 22, 23));
        triangles.Add(new Triangle(21, 23, 24));
        triangles.Add(new Triangle(23, 24, 25));
        triangles.Add(new Triangle(23, 25, 26));
        triangles.Add(new Triangle(23, 26, 27));
        triangles.Add(new Triangle(28, 29, 30));
        triangles.Add(new Triangle(29, 30, 33));
        triangles.Add(new Triangle(30, 31, 32));
        triangles.Add(new Triangle(30, 32, 33));
        triangles.Add(new Triangle(32, 33, 34));
        triangles.Add(new Triangle(32, 34, 35));
        triangles.Add(new Triangle(32, 35, 36));

        return triangles;
    }

    /// <summary>
    /// One triangle and two quads over sensors 1 to 7, giving three points.
    /// </summary>
    private List<Triangle> CreatePtypeTriangles()
    {
        List<Triangle> triangles = new List<Triangle>();
        triangles.Add(new Triangle(1, 2, 3));
        triangles.Add(new Triangle(2, 3, 4, 5));
        triangles.Add(new Triangle(4, 5, 6, 7));
        return triangles;
    }

    /// <summary>
    /// 18 entries over sensors 1 to 21: 8 quads and 10 triangles.
    /// </summary>
    private List<Triangle> CreateGripperTriangles()
    {
        List<Triangle> triangles = new List<Triangle>();

        triangles.Add(new Triangle(1, 2, 5, 6));
        triangles.Add(new Triangle(2, 3, 4, 5));
        triangles.Add(new Triangle(4, 5, 9));
        triangles.Add(new Triangle(4, 9, 10));
        triangles.Add(new Triangle(5, 6, 8));
        triangles.Add(new Triangle(5, 8, 9));
        triangles.Add(new Triangle(6, 7, 8));
        triangles.Add(new Triangle(7, 8, 13, 14));
        triangles.Add(new Triangle(8, 9, 12, 13));
        triangles.Add(new Triangle(9, 10, 11, 12));
        triangles.Add(new Triangle(11, 12, 17, 18));
        triangles.Add(new Triangle(12, 13, 16, 17));
        triangles.Add(new Triangle(13, 14, 15, 16));
        triangles.Add(new Triangle(15, 16, 21));
        triangles.Add(new Triangle(16, 17, 20));
        triangles.Add(new Triangle(16, 20, 21));
        triangles.Add(new Triangle(17, 18, 19));
        triangles.Add(new Triangle(17, 19, 20));

        return triangles;
    }
}
