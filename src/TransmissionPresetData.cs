/*
 * Describes one CAN transmission preset and keeps its payload length matched to its DLC. Normalize
 * fills a blank name, caps dlc at the classic maximum, then resizes data to exactly dlc bytes,
 * keeping the leading bytes. TryValidate reports the first rule the preset breaks.
 */
using System;
using UnityEngine;

[Serializable]
public class TransmissionPresetData
{
    [Header("Default Values")]
    private const string DefaultPresetName = "New Preset";

    [Header("Preset Identity")]
    public string name;
    public CANMode mode = CANMode.None;
    public WindowMode windowMode = WindowMode.Index;
    public uint id;
    public byte dlc;

    [Header("Payload")]
    public byte[] data;

    public bool canDelete;

    public void Normalize()
    {
        if (string.IsNullOrWhiteSpace(name))
            name = DefaultPresetName;

        // Example with dlc 4 within the maximum: a 6-byte payload keeps its first 4 bytes, and a
        // 2-byte payload gets two zero bytes appended.
        int normalizedDlc = Mathf.Clamp(dlc, 0, CANDlcUtility.ClassicMaxDataLength);
        dlc = (byte)normalizedDlc;

        if (data == null)
        {
            data = new byte[normalizedDlc];
            return;
        }

        if (data.Length == normalizedDlc)
            return;

        byte[] normalizedData = new byte[normalizedDlc];
        Array.Copy(data, normalizedData, Math.Min(data.Length, normalizedDlc));
        data = normalizedData;
    }

    public bool TryValidate(out string failureReason)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            failureReason = "프리셋 이름이 비어 있습니다.";
            return false;
        }

        if (dlc > CANDlcUtility.ClassicMaxDataLength)
        {
            failureReason = $"DLC는 {CANDlcUtility.ClassicMaxDataLength} 이하여야 합니다.";
            return false;
        }

        if (data == null)
        {
            failureReason = "전송 데이터 배열이 없습니다.";
            return false;
        }

        // Also rejects a payload that has not been normalized to the DLC.
        if (data.Length != dlc)
        {
            failureReason = "데이터 길이와 DLC가 일치하지 않습니다.";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }
}
