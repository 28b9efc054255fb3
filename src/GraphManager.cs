/*
 * Logs raw sensor values per target as comma-separated lines and gives each sensor index a fixed
 * display color. While any target is logging, Update appends one line per frame for each logging
 * target that has a live manager with values. LateUpdate passes the buffers to CommonLogger about
 * once per writeInterval seconds, and StopLogging and OnDestroy flush what remains. Each header is
 * built from the manager's current sensor count and whether it has temperature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class GraphManager : Singleton<GraphManager>
{
    [Header("Graph Settings")]
    private const int DefaultColorCount = 36;
    private const float DefaultWriteInterval = 1f;

    /// <summary>
    /// 36 hues spaced evenly around the color wheel: index 0 has hue 0 and index 9 has hue 0.25.
    /// Other indices fall back to white in GetSensorColor.
    /// </summary>
    public static readonly Dictionary<int, Color> sensorColors = CreateSensorColors(DefaultColorCount);

    [Header("File Logging")]
    [SerializeField] private float writeInterval = DefaultWriteInterval;

    [Header("Runtime State")]
    private readonly HashSet<uint> activeTargetIds = new HashSet<uint>();
    private readonly Dictionary<uint, StringBuilder> logBuffers = new Dictionary<uint, StringBuilder>();
    private CommonLogger logger;
    private float writeTimer;

    private bool IsLogging => activeTargetIds.Count > 0;

    protected override void Awake()
    {
        base.Awake();

        // Only the instance that is the singleton creates a logger. Any other instance returns
        // here without one.
        if (GraphManager.instance != this)
        {
            return;
        }

        string logFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "SensorLogs");
        logger = new CommonLogger(logFolderPath);
    }

    public static Color GetSensorColor(int sensorIndex)
    {
        return sensorColors.TryGetValue(sensorIndex, out Color color) ? color : Color.white;
    }

    private void Update()
    {
        if (!IsLogging)
        {
            return;
        }

        // One line per frame, so the logging rate follows the frame rate.
        AppendSensorLogLines();
    }

    private void LateUpdate()
    {
        if (!IsLogging)
        {
            writeTimer = 0f;
            return;
        }

        writeTimer += Time.deltaTime;
        if (writeTimer < writeInterval)
        {
            return;
        }

        FlushAllTargetsToFile();
        writeTimer = 0f;
    }

    private void OnDestroy()
    {
        // Iterates a copy, because StopLogging removes ids from the set.
        foreach (uint targetId in new List<uint>(activeTargetIds))
        {
            StopLogging(targetId);
        }
    }

    public void StartLogging(uint targetId)
    {
        // Needs no cache setup; the header is read from the live manager at flush time.
        activeTargetIds.Add(targetId);
    }

    public void StopLogging(uint targetId)
    {
        if (logBuffers.TryGetValue(targetId, out StringBuilder buffer))
        {
            logger.FlushToFile(targetId, buffer, GetHeader, "SensorLog");
        }

        activeTargetIds.Remove(targetId);
        logBuffers.Remove(targetId);
    }

    private void AppendSensorLogLines()
    {
        foreach (uint targetId in activeTargetIds)
        {
            // Targets without a registered manager or values are skipped, and no buffer is created
            // for them.
            if (!HeatmapSensorManager.instances.TryGetValue(targetId, out HeatmapSensorManager manager))
            {
                continue;
            }

            if (manager == null || manager.sensorValues == null)
            {
                continue;
            }

            if (!logBuffers.ContainsKey(targetId))
            {
                logBuffers[targetId] = new StringBuilder();
            }

            string line = BuildSensorLogLine(manager);
            logBuffers[targetId].AppendLine(line);
        }
    }

    private void FlushAllTargetsToFile()
    {
        foreach (uint targetId in activeTargetIds)
        {
            if (logBuffers.TryGetValue(targetId, out StringBuilder buffer))
            {
                logger.FlushToFile(targetId, buffer, GetHeader, "SensorLog");
            }
        }
    }

    private string GetHeader(uint targetId)
    {
        if (!HeatmapSensorManager.instances.TryGetValue(targetId, out HeatmapSensorManager manager))
        {
            return string.Empty;
        }

        if (manager == null)
        {
            return string.Empty;
        }

        StringBuilder builder = new StringBuilder();
        builder.Append("Time");

        // The header and each line use the same count from the sensors array, so their columns
        // line up.
        int sensorCount = GetAvailableSensorCount(manager);
        for (int i = 0; i < sensorCount; i++)
        {
            builder.Append($",Sensor_{i + 1}");
        }

        if (manager.HasTemperature)
        {
            builder.Append(",Temperature");
        }

        builder.AppendLine();
        return builder.ToString();
    }

    private string BuildSensorLogLine(HeatmapSensorManager manager)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append($"{DateTime.Now:HH:mm:ss.fff}");

        int sensorCount = GetAvailableSensorCount(manager);
        for (int i = 0; i < sensorCount; i++)
        {
            // Four decimals per sensor value.
            builder.Append($",{manager.sensorValues[i]:F4}");
        }

        if (manager.HasTemperature)
        {
            // Temperature is logged with one decimal, in the last column, matching the header.
            builder.Append($",{manager.TemperatureRaw:F1}");
        }

        return builder.ToString();
    }

    private static int GetAvailableSensorCount(HeatmapSensorManager manager)
    {
        if (manager == null)
        {
            return 0;
        }

        return manager.sensors == null ? 0 : manager.sensors.Length;
    }

    private static Dictionary<int, Color> CreateSensorColors(int count)
    {
        Dictionary<int, Color> colors = new Dictionary<int, Color>(count);
        for (int i = 0; i < count; i++)
        {
            // i/count spreads the hues over [0, 1) so the first and last colors do not repeat, for
            // example 35/36 ≈ 0.972.
            float hue = (float)i / count;
            colors[i] = Color.HSVToRGB(hue, 0.75f, 1f);
        }

        return colors;
    }
}
