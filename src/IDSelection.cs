/*
 * Presents the user's CAN ID presets as a list of buttons and turns a chosen preset into a new
 * window. IDSelectionWindow rebuilds the list from IDSelectionManager.instance.UserPresets on each
 * Initialize, creating one IDSelectionPreset per preset and handing it the data plus two
 * callbacks. A preset button only forwards its own clicks to those callbacks. On select, the
 * window spawns the window type it was opened for, with the preset's id and mode, and then closes.
 * On delete, it removes the preset from the manager, closes windows targeting that id and destroys
 * the button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One list entry that holds a preset's data and reports select or delete clicks to the owning
/// window; it never changes the data itself.
/// </summary>
public class IDSelectionPreset : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private Button selectButton;
    [SerializeField] private Button deleteButton;

    [Header("Runtime State")]
    [SerializeField] private IDSelectionPresetData data;
    private Action<IDSelectionPreset> onSelectRequested;
    private Action<IDSelectionPreset> onDeleteRequested;

    public IDSelectionPresetData Data => data;

    /// <summary>
    /// References are resolved before listeners are added, so a Button found as a fallback on this
    /// object still gets the select handler.
    /// </summary>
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

    /// <summary>
    /// Called by the window for each spawned button. The label shows the mode and the inclusive ID
    /// range the preset covers: if GetIdRangeSize returned 4 for the mode, id 0x100 would read
    /// "(ProtoType) 0x100 ~ 0x103". A null preset gives an empty label.
    /// </summary>
    public void Initialize(
        IDSelectionPresetData presetData,
        Action<IDSelectionPreset> selectRequested,
        Action<IDSelectionPreset> deleteRequested)
    {
        data = presetData;
        onSelectRequested = selectRequested;
        onDeleteRequested = deleteRequested;

        if (nameText != null)
        {
            nameText.text = presetData != null
                ? $"({presetData.mode}) 0x{presetData.id:X} ~ 0x{presetData.id + SensorFrameLayout.GetIdRangeSize(data.mode) - 1u:X}"
                : string.Empty;
        }
    }

    /// <summary>
    /// Passes the view itself rather than the data, so the receiver can both read Data and destroy
    /// this GameObject.
    /// </summary>
    private void OnClickSelect()
    {
        onSelectRequested?.Invoke(this);
    }

    private void OnClickDelete()
    {
        onDeleteRequested?.Invoke(this);
    }

    /// <summary>
    /// Only the select button has a fallback; a missing delete button stays null, and this entry
    /// then offers no delete.
    /// </summary>
    private void ResolveReferences()
    {
        // SerializeField 누락 대비: 같은 오브젝트에서 Button 자동 탐색
        if (selectButton == null)
        {
            Debug.LogWarning("IDSelectionPreset: selectButton 참조가 누락되었습니다. 같은 GameObject에서 자동으로 참조를 시도합니다.", this);
            selectButton = GetComponent<Button>();
        }
    }
}

/// <summary>
/// Kept to one live instance through the static field, which NewWindowManager also checks before it
/// opens a selection window.
/// </summary>
public class IDSelectionWindow : LayoutWindow
{
    public static IDSelectionWindow instance;

    [SerializeField] private WindowType windowToOpen;

    [Header("Input Components")]
    [SerializeField] private TMP_InputField idInput;
    [SerializeField] private TMP_Dropdown fingerTypeDropdown;
    [SerializeField] private Button addPresetButton;

    [Header("Preset Components")]
    [SerializeField] private GameObject presetButtonsContainer;
    [SerializeField] private IDSelectionPreset presetButtonPrefab;

    protected override void Awake()
    {
        base.Awake();

        // A duplicate destroys itself and skips dropdown setup and button binding; its OnDestroy
        // then leaves the existing instance registered because of the identity check.
        if (!TryRegisterInstance())
        {
            return;
        }

        InitDropdowns();
        BindUiEvents();
    }

    public override void Initialize(string title, WindowType type, WindowMode mode, uint targetID = 0)
    {
        base.Initialize(title, type, mode, targetID);
        // Stores the type given by the caller, which decides what a selected preset will open;
        // mode and targetID only go to the base.
        windowToOpen = type;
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
        if (fingerTypeDropdown == null)
        {
            return;
        }

        // The dropdown offers a single option whose text must match a WindowMode name exactly,
        // because TryParseFingerType parses the text rather than the index.
        fingerTypeDropdown.ClearOptions();

        fingerTypeDropdown.AddOptions(new System.Collections.Generic.List<string>
        {
            "ProtoType"
        });

        fingerTypeDropdown.value = 0;
        fingerTypeDropdown.RefreshShownValue();
    }

    private void BindUiEvents()
    {
        if (addPresetButton != null)
        {
            addPresetButton.onClick.AddListener(OnClickAddPreset);
        }
    }

    private void UnbindUiEvents()
    {
        if (addPresetButton != null)
        {
            addPresetButton.onClick.RemoveListener(OnClickAddPreset);
        }
    }

    private void BuildPresetButtons()
    {
        if (IDSelectionManager.instance == null)
        {
            return;
        }

        // EnsureDefaults runs before the old buttons are cleared, so UserPresets is ready when the
        // new ones are spawned.
        IDSelectionManager.instance.EnsureDefaults();
        ClearPresetButtons();
        SpawnUserPresetButtons();
        RefreshPresetLayout();
    }

    private void ClearPresetButtons()
    {
        if (presetButtonsContainer == null)
        {
            return;
        }

        // Unity defers Destroy to the end of the frame, so these children stay in the hierarchy
        // for the rest of the current call.
        foreach (Transform child in presetButtonsContainer.transform)
        {
            // 재생성 시 이전 버튼 제거
            Destroy(child.gameObject);
        }
    }

    private void SpawnUserPresetButtons()
    {
        foreach (IDSelectionPresetData preset in IDSelectionManager.instance.UserPresets)
        {
            SpawnPresetButton(preset);
        }
    }

    private void OnClickAddPreset()
    {
        if (IDSelectionManager.instance == null)
        {
            return;
        }

        // The input is checked first, then the manager applies its own rules. Either failure is
        // written to the Unity log and shown in red in the Spy window, and no button is added.
        if (!TryBuildPresetFromInput(out IDSelectionPresetData newPreset, out string failureReason))
        {
            Debug.LogError(failureReason);
            SpyManager.instance?.Warn(nameof(IDSelectionWindow), failureReason);
            return;
        }

        if (!IDSelectionManager.instance.TryAddUserPreset(newPreset, out failureReason))
        {
            Debug.LogError(failureReason);
            SpyManager.instance?.Warn(nameof(IDSelectionWindow), failureReason);
            return;
        }

        SpawnPresetButton(newPreset);
        ClearPresetButtons();
        SpawnUserPresetButtons();
        RefreshPresetLayout();
    }

    private bool TryBuildPresetFromInput(out IDSelectionPresetData newPreset, out string failureReason)
    {
        newPreset = null;
        failureReason = string.Empty;

        if (!TryParseId(out uint id, out failureReason))
        {
            return false;
        }

        if (!TryParseFingerType(out WindowMode mode, out failureReason))
        {
            return false;
        }

        newPreset = new IDSelectionPresetData
        {
            id = id,
            mode = mode
        };

        return true;
    }

    private bool TryParseId(out uint id, out string failureReason)
    {
        // An optional 0x or 0X prefix is stripped because NumberStyles.HexNumber rejects it, so
        // "0x1A" and "1a" both give 26. Empty input, non-hex characters and values above
        // 0xFFFFFFFF make TryParse fail.
        string idText = idInput != null ? idInput.text.Trim() : string.Empty;
        if (idText.StartsWith("0x") || idText.StartsWith("0X"))
        {
            idText = idText.Substring(2);
        }

        const System.Globalization.NumberStyles hexStyle =
            System.Globalization.NumberStyles.HexNumber;

        if (!uint.TryParse(idText, hexStyle, null, out id))
        {
            failureReason = "CAN ID 형식이 잘못되었습니다.";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    private bool TryParseFingerType(out WindowMode mode, out string failureReason)
    {
        if (fingerTypeDropdown == null)
        {
            mode = WindowMode.ProtoType;
            failureReason = "Finger Type 드롭다운 참조가 없습니다.";
            return false;
        }

        // Reads the text of the currently selected option; with the single "ProtoType" option this
        // parses to WindowMode.ProtoType.
        string selectedFingerText = fingerTypeDropdown.options[fingerTypeDropdown.value].text;
        if (!Enum.TryParse(selectedFingerText, out mode))
        {
            mode = WindowMode.ProtoType;
            failureReason = $"알 수 없는 {nameof(WindowMode)}: {selectedFingerText}";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    // 설정창에서 동적으로 버튼 생성.
    private void SpawnPresetButton(IDSelectionPresetData presetData)
    {
        if (presetButtonsContainer == null || presetButtonPrefab == null)
        {
            Debug.LogError("IDSelectionWindow: 프리셋 컨테이너 또는 프리팹 참조 없음");
            return;
        }

        IDSelectionPreset button = Instantiate(presetButtonPrefab, presetButtonsContainer.transform);
        button.Initialize(presetData, OnPresetSelectRequested, OnPresetDeleteRequested);
    }

    private void OnPresetSelectRequested(IDSelectionPreset presetView)
    {
        if (presetView == null)
        {
            return;
        }

        IDSelectionPresetData presetData = presetView.Data;
        // Uses the type given to Initialize, so a selection window opened for Graph spawns a Graph
        // window for the chosen preset before it closes.
        CreateWindow(windowToOpen, presetData);
        Close();
    }

    private void OnPresetDeleteRequested(IDSelectionPreset presetView)
    {
        if (presetView == null || IDSelectionManager.instance == null)
        {
            return;
        }

        IDSelectionPresetData presetData = presetView.Data;
        if (!IDSelectionManager.instance.RemoveUserPreset(presetData, out string failureReason))
        {
            Debug.LogError(failureReason);
            return;
        }
        // Runs only after the manager has accepted the removal, so a rejected delete leaves both
        // the open windows and the button untouched.
        DockRoot.instance?.CloseWindowsByTargetId(presetData.id);

        // Detaching first takes the button out of the container at once, because the deferred
        // Destroy would otherwise leave it counted by the layout rebuild below.
        presetView.transform.SetParent(null);
        Destroy(presetView.gameObject);
        RefreshPresetLayout();
    }

    /// <summary>
    /// Only the value, model, graph and contact-point types are initialized. The title is the type plus
    /// the hex ID, for example "Graph_0x100" for id 0x100.
    /// </summary>
    public void CreateWindow(WindowType type, IDSelectionPresetData presetData)
    {
        GameObject windowObj = WindowFactory.instance.SpawnWindowFloating(type, presetData.mode, presetData.id);
        LayoutWindow window = windowObj.GetComponent<LayoutWindow>();

        // Other types are still spawned by the factory but are left uninitialized; only an error
        // is logged.
        if (type == WindowType.Value || type == WindowType.Model || type == WindowType.ContactPoint
            || type == WindowType.Graph || type == WindowType.ContactPointList)
        {
            window.Initialize($"{type}_0x{presetData.id:X}", type, presetData.mode, presetData.id);
        }
        else
        {
            Debug.LogError("알 수 없는 WindowType");
        }
    }

    private void RefreshPresetLayout()
    {
        if (presetButtonsContainer == null)
        {
            return;
        }

        RectTransform rt = presetButtonsContainer.GetComponent<RectTransform>();
        if (rt != null)
        {
            // Forces the container's layout groups to recalculate now rather than on the next
            // layout pass, so added or removed buttons are placed immediately.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }
}
