using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The root document stored in save.json.
/// </summary>
[Serializable] 
public class SensorHeatmapSaveData
{
    public ScreenSize screenSize;
    public ConnectionSettingsData connectionSettings = ConnectionSettingsData.CreateDefault();
    public ProgramSettingsData programSettings = ProgramSettingsData.CreateDefault();
    public TransmissionSaveData transmissionSaveData = TransmissionSaveData.CreateDefault();
    public IDSelectionSaveData idSelectionSaveData = IDSelectionSaveData.CreateDefault();
    /// <summary>
    /// Never normalized. It stays null when there is no docking layout, and LoadDockingData skips
    /// null.
    /// </summary>
    public NodeData root;

    /// <summary>
    /// A section that is missing or null in the JSON is replaced by its default; every section is
    /// then normalized. A NULL screenSize becomes Default.
    /// </summary>
    public void Normalize()
    {
        if (screenSize == ScreenSize.NULL)
            screenSize = ScreenSize.Default;

        connectionSettings ??= ConnectionSettingsData.CreateDefault();
        connectionSettings.Normalize();

        programSettings ??= ProgramSettingsData.CreateDefault();
        programSettings.Normalize();

        transmissionSaveData ??= TransmissionSaveData.CreateDefault();
        transmissionSaveData.Normalize();

        idSelectionSaveData ??= IDSelectionSaveData.CreateDefault();
        idSelectionSaveData.Normalize();
    }

    public static SensorHeatmapSaveData CreateDefault()
    {
        var data = new SensorHeatmapSaveData();
        data.Normalize();
        return data;
    }
}
