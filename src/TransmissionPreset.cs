/*
 * List entry for one CAN transmission preset. Initialize stores the data and two callbacks and
 * sets the label, which is prefixed with the window and CAN mode when a mode is set. It also shows
 * the delete button only for deletable presets. Select and delete clicks are forwarded to those
 * callbacks with this entry, and the owner toggles the highlight through SetSelectedVisual.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransmissionPreset : MonoBehaviour
{
	[Header("Components")]
	[SerializeField]
	private TMP_Text nameText;

	[SerializeField]
	private Button selectButton;

	[SerializeField]
	private Button deleteButton;

	[SerializeField]
	private Image backgroundImage;

	[Header("Runtime State")]
	[SerializeField]
	private TransmissionPresetData data;

	/// <summary>
	/// These callbacks are supplied by Initialize. A click before Initialize does nothing because
	/// of the null-conditional Invoke.
	/// </summary>
	private Action<TransmissionPreset> onSelectRequested;

	private Action<TransmissionPreset> onDeleteRequested;

	public TransmissionPresetData Data => data;

	private void Awake()
	{
		ResolveReferences();
		if (selectButton != null)
		{
			selectButton.onClick.AddListener(OnClickSelect);
		}
		if (deleteButton != null)
		{
			deleteButton.onClick.AddListener(OnClickDelete);
		}
	}

	private void OnDestroy()
	{
		if (selectButton != null)
		{
			selectButton.onClick.RemoveListener(OnClickSelect);
		}
		if (deleteButton != null)
		{
			deleteButton.onClick.RemoveListener(OnClickDelete);
		}
	}

	public void Initialize(TransmissionPresetData presetData, Action<TransmissionPreset> selectRequested, Action<TransmissionPreset> deleteRequested)
	{
		if (presetData == null)
		{
			Debug.LogWarning("TransmissionPreset: 초기화된 프리셋 데이터가 없습니다. 버튼이 비어 있는 상태로 표시됩니다.", this);
			// A null preset is replaced by a placeholder so the label code below can read
			// presetData without further checks.
			presetData = new TransmissionPresetData
			{
				name = "Empty Preset",
				id = 0u,
				dlc = 0,
				data = Array.Empty<byte>(),
				mode = CANMode.None,
				windowMode = WindowMode.Index,
				canDelete = true
			};
		}
		data = presetData;
		onSelectRequested = selectRequested;
		onDeleteRequested = deleteRequested;
		if (deleteButton != null)
		{
			deleteButton.gameObject.SetActive(presetData != null && presetData.canDelete);
		}
		if (nameText != null)
		{
			nameText.text = "";
			// With mode None only the name is shown; any other mode prefixes "(windowMode -> mode)
			// ".
			if (presetData.mode != CANMode.None)
			{
				nameText.text += $"({presetData.windowMode} -> {presetData.mode}) ";
			}
			nameText.text += presetData.name;
		}
		SetSelectedVisual(isSelected: false);
	}

	public void SetSelectedVisual(bool isSelected)
	{
		if (backgroundImage != null)
		{
			backgroundImage.color = isSelected ? Color.lightGray : Color.white;
		}
	}

	private void OnClickSelect()
	{
		onSelectRequested?.Invoke(this);
	}

	private void OnClickDelete()
	{
		onDeleteRequested?.Invoke(this);
	}

	private void ResolveReferences()
	{
		// Falls back to a Button and an Image on this same GameObject when the serialized fields
		// are empty. Awake calls this before adding listeners, so the fallback button gets the
		// select listener.
		if (selectButton == null)
		{
			Debug.LogWarning("TransmissionPreset: selectButton 참조가 누락되었습니다. 같은 GameObject에서 자동으로 참조를 시도합니다.", this);
			selectButton = GetComponent<Button>();
		}
		if (backgroundImage == null)
		{
			Debug.LogWarning("TransmissionPreset: backgroundImage 참조가 누락되었습니다. 같은 GameObject에서 Image 컴포넌트를 자동으로 참조를 시도합니다.", this);
			backgroundImage = GetComponent<Image>();
		}
	}
}
