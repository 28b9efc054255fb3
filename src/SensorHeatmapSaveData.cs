/*
 * Holds every persisted setting of the application: screen size, connection and program settings,
 * the dock layout root, transmission data and ID presets. Field initializers give a new object its
 * defaults, and Normalize repairs one that has been loaded.
 */
using System;
using UnityEngine;

/// <summary>
/// Root save object. Normalize replaces null sections with defaults and normalizes each one; root
/// is left as loaded.
/// </summary>
[Serializable]
public class SensorHeatmapSaveData
{
    [Header("Layout State")]
    public ScreenSize screenSize = ScreenSize.NULL;
    public ConnectionSettingsData connectionSettings = ConnectionSettingsData.CreateDefault();
    public ProgramSettingsData programSettings = ProgramSettingsData.CreateDefault();
    public NodeData root;

    [Header("Feature State")]
    public TransmissionSaveData transmissionSaveData = TransmissionSaveData.CreateDefault();
    public IDSelectionSaveData idSelectionSaveData = IDSelectionSaveData.CreateDefault();

    public void Normalize()
    {
        // ScreenSize.NULL marks an unset size and is replaced with Default.
        if (screenSize == ScreenSize.NULL)
        {
            screenSize = ScreenSize.Default;
        }

        if (connectionSettings == null)
        {
            connectionSettings = ConnectionSettingsData.CreateDefault();
        }

        if (programSettings == null)
        {
            programSettings = ProgramSettingsData.CreateDefault();
        }

        if (transmissionSaveData == null)
        {
            transmissionSaveData = TransmissionSaveData.CreateDefault();
        }

        if (idSelectionSaveData == null)
        {
            idSelectionSaveData = IDSelectionSaveData.CreateDefault();
        }

        // Null sections are replaced above, so none of these calls runs on null.
        connectionSettings.Normalize();
        programSettings.Normalize();
        transmissionSaveData.Normalize();
        idSelectionSaveData.Normalize();
    }

    public static SensorHeatmapSaveData CreateDefault()
    {
        // Field initializers already create each section; Normalize then turns the NULL screen
        // size into Default and leaves root null.
        SensorHeatmapSaveData data = new SensorHeatmapSaveData();
        data.Normalize();
        return data;
    }
}
