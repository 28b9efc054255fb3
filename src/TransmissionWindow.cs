/*
 * Window for composing CAN frames. The user enters a name, hex ID, decimal DLC and hex payload,
 * picks a parse mode, and saves the result as a user preset through TransmissionManager, which
 * also holds the current selection. Only one instance is kept. Start rebuilds one
 * TransmissionPreset button per user preset, and their select and delete clicks come back here
 * through callbacks. Send takes the manager's selected preset and, in a coroutine, sends it
 * through CANManager and then switches the CAN mode if the preset has one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransmissionWindow : LayoutWindow
{
	/// <summary>
	/// Set by TryRegisterInstance and cleared in OnDestroy only while it still points to this
	/// window.
	/// </summary>
	public static TransmissionWindow instance;

	[Header("Input Components")]
	[SerializeField]
	private TMP_InputField nameInput;

	[SerializeField]
	private TMP_InputField idInput;

	[SerializeField]
	private TMP_InputField dlcInput;

	[SerializeField]
	private TMP_InputField dataInput;

	[SerializeField]
	private TMP_Dropdown parseModeDropdown;

	[SerializeField]
	private TMP_Dropdown windowModeDropdown;

	[SerializeField]
	private Button addPresetButton;

	[SerializeField]
	private Button sendButton;

	[Header("Preset Components")]
	[SerializeField]
	private GameObject presetButtonsContainer;

	[SerializeField]
	private TransmissionPreset presetButtonPrefab;

	[Header("Runtime State")]
	private TransmissionPreset selectedPresetView;

	protected override void Awake()
	{
		base.Awake();
		// Dropdowns and listeners are set up only on the registered instance; a duplicate has
		// already been passed to Destroy.
		if (TryRegisterInstance())
		{
			InitDropdowns();
			BindUiEvents();
		}
	}

	private void Start()
	{
		BuildPresetButtons();
	}

	private void OnDestroy()
	{
		UnbindUiEvents();
		if (instance == this)
		{
			instance = null;
		}
	}

	private bool TryRegisterInstance()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return false;
		}
		instance = this;
		return true;
	}

	private void InitDropdowns()
	{
		if (parseModeDropdown != null)
		{
			parseModeDropdown.ClearOptions();
			// Option 0 is None, so index 0 means no mode. Other enum names are shown with CAN20
			// written as CAN2.0, and TryBuildPresetFromInput strips the dot to parse them back.
			List<string> options = new List<string> { "None" };
			CANMode[] modes = Enum.GetValues(typeof(CANMode)) as CANMode[];
			foreach (CANMode mode in modes)
			{
				if (mode != CANMode.None)
				{
					options.Add(mode.ToString().Replace("CAN20", "CAN2.0"));
				}
			}
			parseModeDropdown.AddOptions(options);
			parseModeDropdown.value = 0;
			parseModeDropdown.RefreshShownValue();
		}
		if (windowModeDropdown != null)
		{
			windowModeDropdown.ClearOptions();
			// ProtoType is the only option, and it stays non-interactable until a parse mode other
			// than None is picked.
			windowModeDropdown.AddOptions(new List<string> { "ProtoType" });
			windowModeDropdown.value = 0;
			windowModeDropdown.RefreshShownValue();
		}
	}

	private void BindUiEvents()
	{
		if (addPresetButton != null)
		{
			addPresetButton.onClick.AddListener(OnClickAddPreset);
		}
		if (sendButton != null)
		{
			sendButton.onClick.AddListener(OnClickSend);
		}
		if (parseModeDropdown != null)
		{
			parseModeDropdown.onValueChanged.AddListener(OnParseModeChanged);
		}
		if (windowModeDropdown != null)
		{
			windowModeDropdown.interactable = false;
		}
	}

	private void UnbindUiEvents()
	{
		if (addPresetButton != null)
		{
			addPresetButton.onClick.RemoveListener(OnClickAddPreset);
		}
		if (sendButton != null)
		{
			sendButton.onClick.RemoveListener(OnClickSend);
		}
		if (parseModeDropdown != null)
		{
			parseModeDropdown.onValueChanged.RemoveListener(OnParseModeChanged);
		}
	}

	private void OnParseModeChanged(int index)
	{
		if (windowModeDropdown != null)
		{
			windowModeDropdown.interactable = index != 0;
		}
	}

	private void BuildPresetButtons()
	{
		if (TransmissionManager.instance != null)
		{
			// Defaults are ensured before the list is cleared and rebuilt from UserPresets;
			// nothing is built without a manager.
			TransmissionManager.instance.EnsureDefaults();
			ClearPresetButtons();
			SpawnUserPresetButtons();
			RefreshPresetLayout();
		}
	}

	private void ClearPresetButtons()
	{
		// The manager's selection is cleared along with the views so a destroyed button cannot
		// stay selected.
		TransmissionManager.instance?.ClearSelectedPreset();
		selectedPresetView = null;
		if (presetButtonsContainer == null)
		{
			return;
		}
		foreach (Transform item in presetButtonsContainer.transform)
		{
			// Destroy takes effect after the current update, so the old children still exist while
			// new buttons are spawned in the same call.
			Destroy(item.gameObject);
		}
	}

	private void SpawnUserPresetButtons()
	{
		foreach (TransmissionPresetData userPreset in TransmissionManager.instance.UserPresets)
		{
			SpawnPresetButton(userPreset);
		}
	}

	private void OnClickAddPreset()
	{
		if (TransmissionManager.instance != null)
		{
			// A button is spawned only if parsing and the manager's TryAddUserPreset both succeed.
			// Either failure is logged and also sent to SpyManager as a warning.
			if (!TryBuildPresetFromInput(out var newPreset, out var failureReason))
			{
				Debug.LogError(failureReason);
				SpyManager.instance?.Warn("TransmissionWindow", failureReason);
			}
			else if (!TransmissionManager.instance.TryAddUserPreset(newPreset, out failureReason))
			{
				Debug.LogError(failureReason);
				SpyManager.instance?.Warn("TransmissionWindow", failureReason);
			}
			else
			{
				SpawnPresetButton(newPreset);
				RefreshPresetLayout();
			}
		}
	}

	private bool TryBuildPresetFromInput(out TransmissionPresetData newPreset, out string failureReason)
	{
		newPreset = null;
		failureReason = string.Empty;
		string text = nameInput != null ? nameInput.text.Trim() : string.Empty;
		if (string.IsNullOrWhiteSpace(text))
		{
			failureReason = "Preset 이름이 비어 있습니다.";
			return false;
		}
		if (!TryParseId(out var id, out failureReason))
		{
			return false;
		}
		if (!TryParseDlc(out var dlc, out failureReason))
		{
			return false;
		}
		byte[] data;
		if (!TryParsePayload(dlc, out data, out failureReason))
		{
			return false;
		}
		CANMode parsedMode;
		WindowMode parsedWindowMode;
		// Mode comes from the selected option text with dots removed. None or text that does not
		// parse gives CANMode.None, and the window mode falls back to Index.
		newPreset = new TransmissionPresetData
		{
			name = text,
			id = id,
			dlc = dlc,
			data = data,
			mode = parseModeDropdown != null && Enum.TryParse<CANMode>(parseModeDropdown.options[parseModeDropdown.value].text.Replace(".", ""), out parsedMode) ? parsedMode : CANMode.None,
			windowMode = windowModeDropdown != null && Enum.TryParse<WindowMode>(windowModeDropdown.options[windowModeDropdown.value].text, out parsedWindowMode) ? parsedWindowMode : WindowMode.Index,
			canDelete = true
		};
		return true;
	}

	private bool TryParseId(out uint id, out string failureReason)
	{
		string text = idInput != null ? idInput.text.Trim() : string.Empty;
		// The 0x or 0X prefix is stripped because HexNumber parsing rejects it, so "0x1A3" and
		// "1A3" both give 419. Empty or non-hex text fails.
		if (text.StartsWith("0x") || text.StartsWith("0X"))
		{
			text = text.Substring(2);
		}
		if (!uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id))
		{
			failureReason = "CAN ID 형식이 잘못되었습니다.";
			return false;
		}
		failureReason = string.Empty;
		return true;
	}

	private bool TryParseDlc(out byte dlc, out string failureReason)
	{
		// The DLC is decimal, from 0 to CANDlcUtility.ClassicMaxDataLength. Text outside the byte
		// range, such as "300", fails as well.
		if (!byte.TryParse(dlcInput != null ? dlcInput.text.Trim() : string.Empty, out dlc) || dlc > CANDlcUtility.ClassicMaxDataLength)
		{
			failureReason = "DLC 형식이 잘못되었습니다.";
			return false;
		}
		failureReason = string.Empty;
		return true;
	}

	private bool TryParsePayload(byte dlc, out byte[] data, out string failureReason)
	{
		string text = dataInput != null ? dataInput.text.Trim() : string.Empty;
		text = text.Replace(" ", "");
		// Spaces were removed first, and exactly two hex digits are required per DLC byte. For
		// example, DLC 3 needs 6 characters, and DLC 0 accepts only empty input and yields an
		// empty array.
		if (text.Length % 2 != 0 || text.Length != dlc * 2)
		{
			data = Array.Empty<byte>();
			failureReason = "Data 길이가 DLC와 일치하지 않습니다.";
			return false;
		}
		string[] byteTexts = new string[dlc];
		for (int i = 0; i < dlc; i++)
		{
			byteTexts[i] = text.Substring(i * 2, 2);
		}
		data = new byte[dlc];
		for (int j = 0; j < dlc; j++)
		{
			// The failure message carries the zero-based index of the first bad byte.
			if (!byte.TryParse(byteTexts[j], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[j]))
			{
				failureReason = $"데이터 바이트 형식이 잘못되었습니다. 위치: {j}";
				return false;
			}
		}
		failureReason = string.Empty;
		return true;
	}

	private void SpawnPresetButton(TransmissionPresetData presetData)
	{
		if (presetButtonsContainer == null || presetButtonPrefab == null)
		{
			Debug.LogError("TransmissionWindow: 프리셋 컨테이너 또는 프리팹 참조 없음");
			return;
		}
		// Each button gets this window's select and delete handlers, so all list actions return
		// here.
		TransmissionPreset transmissionPreset = Instantiate(presetButtonPrefab, presetButtonsContainer.transform);
		transmissionPreset.Initialize(presetData, OnPresetSelectRequested, OnPresetDeleteRequested);
	}

	private void OnPresetSelectRequested(TransmissionPreset presetView)
	{
		if (presetView != null)
		{
			// Clicking the selected button again deselects it both here and in the manager.
			if (selectedPresetView == presetView)
			{
				SetSelectedPresetView(null);
				TransmissionManager.instance?.ClearSelectedPreset();
				return;
			}
			SetSelectedPresetView(presetView);
			TransmissionManager.instance?.SetSelectedPreset(presetView.Data);
			TransmissionPresetData data = presetView.Data;
			if (data != null)
			{
				// The ID is logged as hex and the payload as dash-separated hex, for example 1A3
				// and 01-A2.
				Debug.Log($"Selected CAN Frame {data.name} - ID: {data.id:X} , DLC: {data.dlc}, Data: {BitConverter.ToString(data.data)}");
			}
		}
	}

	private void OnPresetDeleteRequested(TransmissionPreset presetView)
	{
		if (presetView == null || TransmissionManager.instance == null)
		{
			return;
		}
		// The manager must remove the data first; if it refuses, the button stays in the list.
		if (!TransmissionManager.instance.RemoveUserPreset(presetView.Data, out var failureReason))
		{
			Debug.LogError(failureReason);
			return;
		}
		if (selectedPresetView == presetView)
		{
			SetSelectedPresetView(null);
		}
		// Detaching right away removes the button from the container before the layout rebuild
		// below, even though Destroy is deferred.
		presetView.transform.SetParent(null);
		Destroy(presetView.gameObject);
		RefreshPresetLayout();
	}

	private void SetSelectedPresetView(TransmissionPreset newSelection)
	{
		if (selectedPresetView != null)
		{
			selectedPresetView.SetSelectedVisual(isSelected: false);
		}
		selectedPresetView = newSelection;
		if (selectedPresetView != null)
		{
			selectedPresetView.SetSelectedVisual(isSelected: true);
		}
	}

	private void RefreshPresetLayout()
	{
		if (presetButtonsContainer == null)
		{
			return;
		}
		RectTransform rectTransform = presetButtonsContainer.GetComponent<RectTransform>();
		if (rectTransform != null)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
		}
	}

	public void OnClickSend()
	{
		// Sends the preset the manager reports as selected, not the current field contents. When
		// nothing is selected, the manager's failure reason is logged.
		if (TransmissionManager.instance == null)
		{
			Debug.LogError("TransmissionWindow: TransmissionManager 인스턴스 없음");
		}
		else if (!TransmissionManager.instance.TryGetSelectedPreset(out var presetData, out var failureReason))
		{
			Debug.LogError(failureReason);
		}
		else
		{
			SendPreset(presetData);
		}
	}

	private void SendPreset(TransmissionPresetData presetData)
	{
		if (CANManager.instance != null && presetData != null)
		{
			StartCoroutine(SendPresetCoroutine(presetData));
		}
	}

	private System.Collections.IEnumerator SendPresetCoroutine(TransmissionPresetData presetData)
	{
		CANManager.instance.SendCommand(presetData.id, presetData.dlc, presetData.data, true);
		// The mode switch waits at least 2 ms, which in a coroutine means a later frame. It runs
		// only for presets whose mode is not None.
		yield return new WaitForSeconds(0.002f);
		if (presetData.mode != CANMode.None)
		{
			CANManager.instance.SetCANMode(presetData.mode, presetData.windowMode);
		}
	}
}
