/*
 * Holds the program and connection settings and pushes the selected CAN FD preset into CANManager.
 * EnsureDefaults replaces missing data with defaults and normalizes both objects; it runs in Awake
 * and again before each preset lookup.
 */
using UnityEngine;

public class SettingsManager : Singleton<SettingsManager>
{
    [Header("Runtime Settings")]
    public ProgramSettingsData settingsData = ProgramSettingsData.CreateDefault();
    public ConnectionSettingsData connectionSettingsData = ConnectionSettingsData.CreateDefault();

    public ProgramSettingsData ProgramSettings => settingsData;
    public ConnectionSettingsData ConnectionSettings => connectionSettingsData;

    protected override void Awake()
    {
        base.Awake();
        EnsureDefaults();
    }

    public void EnsureDefaults()
    {
        if (settingsData == null)
        {
            settingsData = ProgramSettingsData.CreateDefault();
        }

        if (connectionSettingsData == null)
        {
            connectionSettingsData = ConnectionSettingsData.CreateDefault();
        }

        settingsData.Normalize();
        connectionSettingsData.Normalize();
    }

    public bool TryGetSelectedCanPreset(out CANFDSettings selectedPreset, out string failureReason)
    {
        EnsureDefaults();
        return connectionSettingsData.TryGetSelectedPreset(out selectedPreset, out failureReason);
    }

    public void ApplySelectedCanPresetToCanManager()
    {
        if (CANManager.instance == null)
        {
            Debug.LogWarning("SettingsManager: CANManager 인스턴스가 없어 프리셋을 적용할 수 없습니다.", this);
            return;
        }

        // If the stored selection is invalid, the reason is logged, CANFDSettings.CreateDefault is
        // used instead, and the stored selection index is reset to 0.
        if (!TryGetSelectedCanPreset(out CANFDSettings preset, out string failureReason))
        {
            Debug.LogWarning($"SettingsManager: 저장된 CAN FD 프리셋이 유효하지 않아 기본값으로 대체합니다. 사유: {failureReason}", this);
            preset = CANFDSettings.CreateDefault();
            connectionSettingsData.selectedCANFDPresetIndex = 0;
        }

        CANManager.instance.currentSettings = preset;
        CANManager.instance.ApplyConnectionSettings();
    }
}
