/*
 * Drives a window for editing CAN FD bit-timing presets. It fills dropdowns and input fields from
 * the presets held in SettingsManager's connection data, and recomputes the shown nominal and data
 * bit rates and sample points whenever a timing control changes. On add, edit, delete and apply it
 * writes the form back into presets. Awake registers a single static instance, binds listeners,
 * then calls ResetUI, which every preset-list change also ends with to rebuild the dropdowns and
 * reselect the stored index. Controls are filled without notification so filling the form never
 * re-enters the handlers; CalcValueUIs is called explicitly instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConnectionSettingsWindow : LayoutWindow
{
    /// <summary>
    /// Holds the live window once Awake has registered it; OnDestroy clears it only when the same
    /// object is destroyed, so a destroyed duplicate leaves it pointing at the first window.
    /// </summary>
    public static ConnectionSettingsWindow instance;

    [Header("Preset Components")]
    [SerializeField] private TMP_Dropdown    bitRatePresetsDropdown;
    [SerializeField] private TMP_InputField  newPresetNameInput;
    [SerializeField] private Button          addBitRatePresetButton;
    [SerializeField] private Button          manageBitRatePresetButton;
    [SerializeField] private Button          deleteBitRatePresetButton;
    [SerializeField] private Button          applyButton;

    [Header("Data Components")]
    [SerializeField] private TMP_Dropdown    canModeDropdown;
    [SerializeField] private TMP_Dropdown    f_clockDropdown;

    [Header("Nominal CAN Settings")]
    [SerializeField] private TMP_Dropdown    nominalPrescalerDropdown;
    [SerializeField] private TMP_InputField  nominalTimeSeg1Input;
    [SerializeField] private TMP_InputField  nominalTimeSeg2Input;
    [SerializeField] private TMP_InputField  nominalSJWInput;
    [SerializeField] private TMP_Text        nominalBitRateText;
    [SerializeField] private TMP_Text        nominalSamplePointText;

    [Header("Data CAN Settings")]
    [SerializeField] private TMP_Dropdown    dataPrescalerDropdown;
    [SerializeField] private TMP_InputField  dataTimeSeg1Input;
    [SerializeField] private TMP_InputField  dataTimeSeg2Input;
    [SerializeField] private TMP_InputField  dataSJWInput;
    [SerializeField] private TMP_Text        dataBitRateText;
    [SerializeField] private TMP_Text        dataSamplePointText;

    /// <summary>
    /// Dropdown option positions map one-to-one onto these arrays, so a preset stores both the
    /// chosen index and the value looked up at that index.
    /// </summary>
    public static uint[] fClockValues  => CANFDTimingUtility.FClockValues;
    public static uint[] prescalerValues    => CANFDTimingUtility.PrescalerValues;

    /// <summary>
    /// Resolved through SettingsManager.instance on every access, so each use needs that instance
    /// to exist; ResetUI checks for it, the handlers do not.
    /// </summary>
    private ConnectionSettingsData ConnectionData => SettingsManager.instance.connectionSettingsData;

    protected override void Awake()
    {
        base.Awake();

        // A duplicate window destroys itself and stops here, so it never binds listeners or
        // touches the shared data.
        if(TryRegisterInstance() == false)
            return;

        BindUiEvents();
        // ResetUI runs after binding, but it sets every control without notification, so the new
        // listeners do not fire during the first fill.
        ResetUI();
    }

    private void OnDestroy()
    {
        UnbindUiEvents();

        if(instance == this)
            instance = null;
    }

    /// <summary>
    /// Returns false for a second window; OnDestroy on that duplicate then removes listeners it
    /// never added and leaves instance on the first window.
    /// </summary>
    private bool TryRegisterInstance()
    {
        if(instance != null && instance != this)
        {
            Debug.LogError("ConnectionSettingsWindow 인스턴스가 이미 존재합니다.");
            Destroy(gameObject);
            return false;
        }

        instance = this;
        return true;
    }

    /// <summary>
    /// Each control reference is optional and skipped when missing; UnbindUiEvents repeats the same
    /// checks so every added listener has a matching removal.
    /// </summary>
    private void BindUiEvents()
    {
        if(bitRatePresetsDropdown != null) bitRatePresetsDropdown.onValueChanged.AddListener(OnBitRatePresetSelected);
        if(addBitRatePresetButton != null) addBitRatePresetButton.onClick.AddListener(OnAddBitRatePresetButtonClicked);
        if(manageBitRatePresetButton != null) manageBitRatePresetButton.onClick.AddListener(OnEditBitRatePresetButtonClicked);
        if(deleteBitRatePresetButton != null) deleteBitRatePresetButton.onClick.AddListener(OnDeleteBitRatePresetButtonClicked);
        if(applyButton != null) applyButton.onClick.AddListener(OnApplyButtonClicked);
        // Dropdowns recompute as soon as the selection changes, while the text fields wait for
        // onEndEdit so partly typed values are not validated mid-edit.
        if(f_clockDropdown != null) f_clockDropdown.onValueChanged.AddListener(OnTimingDropdownChanged);
        if(nominalPrescalerDropdown != null) nominalPrescalerDropdown.onValueChanged.AddListener(OnTimingDropdownChanged);
        if(nominalTimeSeg1Input != null) nominalTimeSeg1Input.onEndEdit.AddListener(OnTimingInputEndEdit);
        if(nominalTimeSeg2Input != null) nominalTimeSeg2Input.onEndEdit.AddListener(OnTimingInputEndEdit);
        if(nominalSJWInput != null) nominalSJWInput.onEndEdit.AddListener(OnTimingInputEndEdit);
        if(dataPrescalerDropdown != null) dataPrescalerDropdown.onValueChanged.AddListener(OnTimingDropdownChanged);
        if(dataTimeSeg1Input != null) dataTimeSeg1Input.onEndEdit.AddListener(OnTimingInputEndEdit);
        if(dataTimeSeg2Input != null) dataTimeSeg2Input.onEndEdit.AddListener(OnTimingInputEndEdit);
        if(dataSJWInput != null) dataSJWInput.onEndEdit.AddListener(OnTimingInputEndEdit);
    }

    private void UnbindUiEvents()
    {
        if(bitRatePresetsDropdown != null) bitRatePresetsDropdown.onValueChanged.RemoveListener(OnBitRatePresetSelected);
        if(addBitRatePresetButton != null) addBitRatePresetButton.onClick.RemoveListener(OnAddBitRatePresetButtonClicked);
        if(manageBitRatePresetButton != null) manageBitRatePresetButton.onClick.RemoveListener(OnEditBitRatePresetButtonClicked);
        if(deleteBitRatePresetButton != null) deleteBitRatePresetButton.onClick.RemoveListener(OnDeleteBitRatePresetButtonClicked);
        if(applyButton != null) applyButton.onClick.RemoveListener(OnApplyButtonClicked);
        if(f_clockDropdown != null) f_clockDropdown.onValueChanged.RemoveListener(OnTimingDropdownChanged);
        if(nominalPrescalerDropdown != null) nominalPrescalerDropdown.onValueChanged.RemoveListener(OnTimingDropdownChanged);
        if(nominalTimeSeg1Input != null) nominalTimeSeg1Input.onEndEdit.RemoveListener(OnTimingInputEndEdit);
        if(nominalTimeSeg2Input != null) nominalTimeSeg2Input.onEndEdit.RemoveListener(OnTimingInputEndEdit);
        if(nominalSJWInput != null) nominalSJWInput.onEndEdit.RemoveListener(OnTimingInputEndEdit);
        if(dataPrescalerDropdown != null) dataPrescalerDropdown.onValueChanged.RemoveListener(OnTimingDropdownChanged);
        if(dataTimeSeg1Input != null) dataTimeSeg1Input.onEndEdit.RemoveListener(OnTimingInputEndEdit);
        if(dataTimeSeg2Input != null) dataTimeSeg2Input.onEndEdit.RemoveListener(OnTimingInputEndEdit);
        if(dataSJWInput != null) dataSJWInput.onEndEdit.RemoveListener(OnTimingInputEndEdit);
    }

    /// <summary>
    /// The index argument is ignored because CalcValueUIs rereads every control.
    /// </summary>
    private void OnTimingDropdownChanged(int _)
    {
        CalcValueUIs();
    }

    /// <summary>
    /// Checks all six timing fields, not only the edited one: any text that is not a valid uint is
    /// restored to the selected preset's stored value, or to 0 when no valid preset is selected
    /// (which also logs an error from TryGetPresetByIndex), and then the readouts are recomputed.
    /// </summary>
    private void OnTimingInputEndEdit(string _)
    {
        int selectedIndex = bitRatePresetsDropdown != null ? bitRatePresetsDropdown.value : -1;
        bool hasSelectedPreset = TryGetPresetByIndex(selectedIndex, out CANFDSettings selectedPreset);

        ValidateUIntInput(nominalTimeSeg1Input, hasSelectedPreset ? selectedPreset.nom_tseg1 : 0);
        ValidateUIntInput(nominalTimeSeg2Input, hasSelectedPreset ? selectedPreset.nom_tseg2 : 0);
        ValidateUIntInput(nominalSJWInput, hasSelectedPreset ? selectedPreset.nom_sjw : 0);
        ValidateUIntInput(dataTimeSeg1Input, hasSelectedPreset ? selectedPreset.data_tseg1 : 0);
        ValidateUIntInput(dataTimeSeg2Input, hasSelectedPreset ? selectedPreset.data_tseg2 : 0);
        ValidateUIntInput(dataSJWInput, hasSelectedPreset ? selectedPreset.data_sjw : 0);

        CalcValueUIs();
    }

    /// <summary>
    /// Leaves parseable text alone; otherwise writes the fallback without raising the field's
    /// change events. For example "abc" or "-5" becomes the fallback, while "12" stays.
    /// </summary>
    private static void ValidateUIntInput(TMP_InputField inputField, uint fallback)
    {
        if(inputField == null)
            return;

        if(uint.TryParse(inputField.text, out _))
            return;

        inputField.SetTextWithoutNotify(fallback.ToString());
    }

    #region UI 관련 메서드
    /// <summary>
    /// Options are refilled before any value is set because SetDropdownValueWithoutNotify clamps
    /// to, and skips on, the current option count. If the stored selection index is valid that
    /// preset is shown; otherwise every field is reset and the readouts are recomputed from that
    /// state.
    /// </summary>
    public void ResetUI()
    {
        if(SettingsManager.instance == null)
        {
            Debug.LogError("ConnectionSettingsWindow: SettingsManager 인스턴스가 없습니다.", this);
            return;
        }

        SettingsManager.instance.EnsureDefaults();

        RefreshPresetDropdown();
        RefreshTimingOptionDropdowns();

        if(TryGetPresetByIndex(ConnectionData.selectedCANFDPresetIndex, out CANFDSettings selectedPreset))
        {
            SetDropdownValueWithoutNotify(bitRatePresetsDropdown, ConnectionData.selectedCANFDPresetIndex);
            ApplyPresetToUi(selectedPreset);
            return;
        }

        ApplyEmptyState();
        CalcValueUIs();
    }

    /// <summary>
    /// Options follow the order of canfdSettings, so a dropdown index is also a list index
    /// throughout this class; with no presets the dropdown is left empty.
    /// </summary>
    private void RefreshPresetDropdown()
    {
        if(bitRatePresetsDropdown == null)
            return;

        bitRatePresetsDropdown.ClearOptions();

        List<string> options = ConnectionData.canfdSettings.Select(preset => preset.name).ToList();

        if(options.Count > 0)
            bitRatePresetsDropdown.AddOptions(options);
    }

    private void RefreshTimingOptionDropdowns()
    {
        if(f_clockDropdown != null)
        {
            // Labels use whole megahertz by integer division: a value of 80,000,000 shows as "80
            // MHz", and any remainder below one megahertz is dropped from the label only.
            List<string> f_clockOptions = fClockValues.Select(value => $"{value / 1_000_000u} MHz").ToList();
            f_clockDropdown.ClearOptions();
            f_clockDropdown.AddOptions(f_clockOptions);
            f_clockDropdown.RefreshShownValue();
        }

        if(nominalPrescalerDropdown != null)
        {
            // Both prescaler dropdowns receive the same list, so nom_brpIndex and data_brpIndex
            // index the same array.
            List<string> nominalPrescalerOptions = prescalerValues.Select(value => value.ToString()).ToList();
            nominalPrescalerDropdown.ClearOptions();
            nominalPrescalerDropdown.AddOptions(nominalPrescalerOptions);
            nominalPrescalerDropdown.RefreshShownValue();
        }

        if(dataPrescalerDropdown != null)
        {
            List<string> dataPrescalerOptions = prescalerValues.Select(value => value.ToString()).ToList();
            dataPrescalerDropdown.ClearOptions();
            dataPrescalerDropdown.AddOptions(dataPrescalerOptions);
            dataPrescalerDropdown.RefreshShownValue();
        }
    }

    /// <summary>
    /// Used when the stored selection is out of range. With both segments at "0" a bit is one time
    /// quantum, so the readouts then show f_clock / brp / 1000 kbps and a 100 % sample point.
    /// </summary>
    private void ApplyEmptyState()
    {
        SetDropdownValueWithoutNotify(canModeDropdown, 0);
        SetDropdownValueWithoutNotify(f_clockDropdown, 0);
        SetDropdownValueWithoutNotify(nominalPrescalerDropdown, 0);
        SetDropdownValueWithoutNotify(dataPrescalerDropdown, 0);
        SetInputFieldText(newPresetNameInput, string.Empty);
        SetInputFieldText(nominalTimeSeg1Input, "0");
        SetInputFieldText(nominalTimeSeg2Input, "0");
        SetInputFieldText(nominalSJWInput, "0");
        SetInputFieldText(dataTimeSeg1Input, "0");
        SetInputFieldText(dataTimeSeg2Input, "0");
        SetInputFieldText(dataSJWInput, "0");
    }

    /// <summary>
    /// Checks the index against canfdSettings and logs an error when it is out of range, so callers
    /// passing -1 for a missing dropdown also produce a log line. A null entry at a valid index
    /// returns false without logging.
    /// </summary>
    private bool TryGetPresetByIndex(int index, out CANFDSettings selectedPreset)
    {
        selectedPreset = null;

        if(index < 0 || index >= ConnectionData.canfdSettings.Count)
        {
            Debug.LogError($"유효하지 않은 프리셋 인덱스: {index}");
            return false;
        }

        selectedPreset = ConnectionData.canfdSettings[index];
        return selectedPreset != null;
    }

    private void ApplyPresetToUi(CANFDSettings selectedPreset)
    {
        // CAN mode always goes to its first option; no preset field is read for it here.
        SetDropdownValueWithoutNotify(canModeDropdown, 0);
        // Stored indices are clamped on the way in, so an index beyond the current options shows
        // the last option; index 7 with five options selects 4.
        SetDropdownValueWithoutNotify(f_clockDropdown, selectedPreset.f_clockIndex);
        SetDropdownValueWithoutNotify(nominalPrescalerDropdown, selectedPreset.nom_brpIndex);
        SetDropdownValueWithoutNotify(dataPrescalerDropdown, selectedPreset.data_brpIndex);
        SetInputFieldText(newPresetNameInput, selectedPreset.name);
        SetInputFieldText(nominalTimeSeg1Input, selectedPreset.nom_tseg1.ToString());
        SetInputFieldText(nominalTimeSeg2Input, selectedPreset.nom_tseg2.ToString());
        SetInputFieldText(nominalSJWInput, selectedPreset.nom_sjw.ToString());
        SetInputFieldText(dataTimeSeg1Input, selectedPreset.data_tseg1.ToString());
        SetInputFieldText(dataTimeSeg2Input, selectedPreset.data_tseg2.ToString());
        SetInputFieldText(dataSJWInput, selectedPreset.data_sjw.ToString());

        CalcValueUIs();
    }

    /// <summary>
    /// Stores the choice in ConnectionData at once, before any Apply, so later ResetUI calls
    /// reselect it.
    /// </summary>
    private void OnBitRatePresetSelected(int index)
    {
        if(TryGetPresetByIndex(index, out CANFDSettings selectedPreset) == false)
            return;

        ConnectionData.selectedCANFDPresetIndex = index;
        ApplyPresetToUi(selectedPreset);

        Debug.LogWarning($"{selectedPreset.name}, {f_clockDropdown.options[f_clockDropdown.value].text}, {nominalPrescalerDropdown.options[nominalPrescalerDropdown.value].text}, {dataPrescalerDropdown.options[dataPrescalerDropdown.value].text} 프리셋이 선택되었습니다.");
    }

    /// <summary>
    /// Reads every timing control, computes both bit rates and sample points, and writes the four
    /// labels; SJW takes no part. Any exception raised while reading or computing is logged, and
    /// the labels keep their previous text.
    /// </summary>
    private void CalcValueUIs()
    {
        try
        {
            // UI에서 값 읽기
            uint f_clock = GetFClockValue();
            uint nom_brp = GetPrescalerValue(nominalPrescalerDropdown);
            uint nom_tseg1 = GetInputValue(nominalTimeSeg1Input);
            uint nom_tseg2 = GetInputValue(nominalTimeSeg2Input);

            uint data_brp = GetPrescalerValue(dataPrescalerDropdown);
            uint data_tseg1 = GetInputValue(dataTimeSeg1Input);
            uint data_tseg2 = GetInputValue(dataTimeSeg2Input);

            // 비트레이트 계산 (kbps)
            double nomBitRate = CalculateBitRate(f_clock, nom_brp, nom_tseg1, nom_tseg2);
            double dataBitRate = CalculateBitRate(f_clock, data_brp, data_tseg1, data_tseg2);

            // 샘플 포인트 계산 (%)
            double nomSamplePoint = CalculateSamplePoint(nom_tseg1, nom_tseg2);
            double dataSamplePoint = CalculateSamplePoint(data_tseg1, data_tseg2);

            // UI 업데이트
            if(nominalBitRateText != null)
                nominalBitRateText.text = $"{nomBitRate:F2} kbps";

            if(nominalSamplePointText != null)
                nominalSamplePointText.text = $"{nomSamplePoint:F2} %";

            if(dataBitRateText != null)
                dataBitRateText.text = $"{dataBitRate:F2} kbps";

            if(dataSamplePointText != null)
                dataSamplePointText.text = $"{dataSamplePoint:F2} %";
        }
        catch(Exception e)
        {
            Debug.LogError($"CalcValueUIs 계산 중 오류: {e.Message}");
        }
    }
    #endregion

    #region 버튼 이벤트
    /// <summary>
    /// Edit and delete protect a preset only by the name "Default", so a copy made from the Default
    /// form is renamed to avoid creating a second protected entry.
    /// </summary>
    private void OnAddBitRatePresetButtonClicked()
    {
        if(newPresetNameInput.text == "Default")
            newPresetNameInput.text = "New Preset"; // Default는 편집불가 : 수정이 되면 생성으로 바꿔주기

        // 프리셋 생성
        CANFDSettings newPreset = CreatePresetFromCurrentUi();
        // Appended at the end, so its index is Count - 1 and ResetUI reselects it.
        ConnectionData.canfdSettings.Add(newPreset);
        ConnectionData.selectedCANFDPresetIndex = ConnectionData.canfdSettings.Count - 1;

        // 마지막에 추가할것이니 Reset으로 새로고쳐주기
        ResetUI();
    }

    /// <summary>
    /// Overwrites the selected preset object in place with the current form and then rebuilds the
    /// UI; list order and the dropdown index stay the same.
    /// </summary>
    private void OnEditBitRatePresetButtonClicked()
    {
        int selectedIndex = bitRatePresetsDropdown != null ? bitRatePresetsDropdown.value : -1;
        if(!TryGetPresetByIndex(selectedIndex, out CANFDSettings selectedPreset))
            return;

        // A plain name comparison, so any preset named exactly "Default" is blocked and a renamed
        // one is not.
        if(selectedPreset.name == "Default")
        {
            Debug.LogWarning("Default 프리셋은 수정 불가");
            SpyManager.instance?.Warn("ConnectionSettingsWindow", "Default 프리셋은 수정할 수 없습니다.");
            return;
        }

        ApplyCurrentUiToPreset(selectedPreset);
        ConnectionData.selectedCANFDPresetIndex = selectedIndex;
        ResetUI();
    }

    private void OnDeleteBitRatePresetButtonClicked()
    {
        int selectedIndex = bitRatePresetsDropdown != null ? bitRatePresetsDropdown.value : -1;
        if(!TryGetPresetByIndex(selectedIndex, out CANFDSettings selectedPreset))
            return;

        if(selectedPreset.name == "Default")
        {
            Debug.LogWarning("Default 프리셋은 삭제 불가");
            SpyManager.instance?.Warn("ConnectionSettingsWindow", "Default 프리셋은 삭제할 수 없습니다.");
            return;
        }

        ConnectionData.canfdSettings.RemoveAt(selectedIndex);
        // Selects the entry before the removed one: deleting index 3 selects 2, and deleting index
        // 0 selects 0, now the entry that followed it.
        ConnectionData.selectedCANFDPresetIndex = Mathf.Clamp(selectedIndex - 1, 0, ConnectionData.canfdSettings.Count - 1);

        ConnectionData.Normalize();
        ResetUI();
    }

    /// <summary>
    /// Saves the form before handing off to SettingsManager. With Default selected a new preset is
    /// appended and becomes the selection; otherwise the selected preset is overwritten in place.
    /// In both cases ApplySelectedCanPresetToCanManager runs last, once selectedCANFDPresetIndex
    /// points at the saved preset.
    /// </summary>
    private void OnApplyButtonClicked()
    {
        int selectedIndex = bitRatePresetsDropdown != null ? bitRatePresetsDropdown.value : -1;
        if(!TryGetPresetByIndex(selectedIndex, out CANFDSettings selectedPreset))
            return;

        if(selectedPreset.name == "Default")
        {
            OnAddBitRatePresetButtonClicked();
        }
        else
        {
            OnEditBitRatePresetButtonClicked();
            // Edit already stores this index; setting it again keeps the selection on the edited
            // preset.
            ConnectionData.selectedCANFDPresetIndex = selectedIndex;
        }

        SettingsManager.instance.ApplySelectedCanPresetToCanManager();
    }
    #endregion

    #region 헬퍼 메서드
    /// <summary>
    /// Any field that ApplyCurrentUiToPreset does not assign keeps the value CreateDefault gave it.
    /// </summary>
    private CANFDSettings CreatePresetFromCurrentUi()
    {
        CANFDSettings preset = CANFDSettings.CreateDefault();
        ApplyCurrentUiToPreset(preset);
        return preset;
    }

    /// <summary>
    /// Dropdowns supply both their index and the looked-up uint, and text fields go through
    /// GetInputValue, so unparseable text becomes 0. A blank or whitespace name becomes "New
    /// Preset"; otherwise surrounding spaces are trimmed. SJW values are stored here even though
    /// the readouts do not use them.
    /// </summary>
    private void ApplyCurrentUiToPreset(CANFDSettings preset)
    {
        if(preset == null)
            return;

        preset.name             = string.IsNullOrWhiteSpace(newPresetNameInput?.text) ? "New Preset" : newPresetNameInput.text.Trim();
        preset.f_clockIndex     = f_clockDropdown != null ? f_clockDropdown.value : 0;
        preset.f_clock          = GetFClockValue();
        preset.nom_brpIndex     = nominalPrescalerDropdown != null ? nominalPrescalerDropdown.value : 0;
        preset.nom_brp          = GetPrescalerValue(nominalPrescalerDropdown);
        preset.nom_tseg1        = GetInputValue(nominalTimeSeg1Input);
        preset.nom_tseg2        = GetInputValue(nominalTimeSeg2Input);
        preset.nom_sjw          = GetInputValue(nominalSJWInput);
        preset.data_brpIndex    = dataPrescalerDropdown != null ? dataPrescalerDropdown.value : 0;
        preset.data_brp         = GetPrescalerValue(dataPrescalerDropdown);
        preset.data_tseg1       = GetInputValue(dataTimeSeg1Input);
        preset.data_tseg2       = GetInputValue(dataTimeSeg2Input);
        preset.data_sjw         = GetInputValue(dataSJWInput);

        preset.Normalize();
    }


    /// <summary>
    /// Falls back to the first clock when the index is out of range, such as -1 on an empty
    /// dropdown.
    /// </summary>
    private uint GetFClockValue()
    {
        int index = f_clockDropdown.value;
        if(index < 0 || index >= fClockValues.Length)
        {
            return fClockValues[0];
        }
        return fClockValues[index];
    }

    private uint GetPrescalerValue(TMP_Dropdown prescalerDropdown)
    {
        int index = prescalerDropdown.value;
        if(index < 0 || index >= prescalerValues.Length)
            return prescalerValues[0];

        return prescalerValues[index];
    }

    /// <summary>
    /// Returns 0 for text that is empty, negative, non-numeric or above uint.MaxValue.
    /// </summary>
    private uint GetInputValue(TMP_InputField inputField)
    {
        if(uint.TryParse(inputField.text, out uint value))
            return value;
        return 0;
    }

    /// <summary>
    /// A bit spans brp × (1 + tseg1 + tseg2) clock cycles, the 1 being the sync quantum. For
    /// example 80,000,000 Hz with brp 1, tseg1 63 and tseg2 16 gives 80 cycles per bit, 1,000,000
    /// bits per second, shown as 1000 kbps.
    /// </summary>
    private double CalculateBitRate(uint f_clock, uint brp, uint tseg1, uint tseg2)
    {
        if(brp == 0 || (1 + tseg1 + tseg2) == 0)
            return 0.0;

        uint totalTQ = brp * (1 + tseg1 + tseg2);
        return (double)f_clock / totalTQ / 1000.0; // kbps
    }

    /// <summary>
    /// Share of the bit that has passed at the end of tseg1, counting the sync quantum: with tseg1
    /// 63 and tseg2 16 that is 64 / 80 = 80 %. Clock and prescaler do not affect it.
    /// </summary>
    private double CalculateSamplePoint(uint tseg1, uint tseg2)
    {
        uint totalTQ = 1 + tseg1 + tseg2;
        if(totalTQ == 0)
            return 0.0;

        return (double)(1 + tseg1) / totalTQ * 100.0; // %
    }

    /// <summary>
    /// Does nothing when the dropdown has no options; otherwise clamps the value into range and
    /// refreshes the shown caption.
    /// </summary>
    private static void SetDropdownValueWithoutNotify(TMP_Dropdown dropdown, int value)
    {
        if(dropdown == null || dropdown.options.Count == 0)
            return;

        int clampedValue = Mathf.Clamp(value, 0, dropdown.options.Count - 1);
        dropdown.SetValueWithoutNotify(clampedValue);
        dropdown.RefreshShownValue();
    }

    /// <summary>
    /// Skips missing fields and sets text without raising the field's value-change event.
    /// </summary>
    private static void SetInputFieldText(TMP_InputField inputField, string value)
    {
        if(inputField != null)
            inputField.SetTextWithoutNotify(value);
    }
    #endregion
}
