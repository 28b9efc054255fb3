/*
 * Binds seven sliders, each paired with a text field, to the shared ProgramSettingsData held by
 * SettingsManager. Awake registers a single instance, attaches the handlers, then copies the
 * current settings into the controls. Moving a slider writes its value straight to the data and
 * mirrors it in the field. Finishing a text edit parses the text, clamps it to the slider's range
 * and stores it, or restores the slider's value when the text does not parse. Every UI update goes
 * through the WithoutNotify setters, so one control updating its partner does not re-enter these
 * handlers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 프로그램 설정값(히트맵, 분석 파라미터 등)을 UI에서 조정하기 위한 창.
/// SettingsManager.settingsData를 초기 값으로 읽고, UI 변경이 일어날 때마다 값을 갱신한다.
/// SettingsWindow에서 열 수 있도록 LayoutWindow를 상속한다.
/// </summary>
public class ProgramSettingsWindow : LayoutWindow
{
    /// <summary>
    /// Holds the one live window and is cleared in OnDestroy; SettingsWindow checks it before
    /// spawning another.
    /// </summary>
    public static ProgramSettingsWindow instance;

    [Header("Heatmap Settings")]
    [SerializeField] private Slider heatBlendSlider;
    [SerializeField] private TMP_InputField heatBlendInput;
    [SerializeField] private Slider radiusSlider;
    [SerializeField] private TMP_InputField radiusInput;
    [SerializeField] private Slider intensitySlider;
    [SerializeField] private TMP_InputField intensityInput;
    [SerializeField] private Slider maxForceSlider;
    [SerializeField] private TMP_InputField maxForceInput;

    [Header("Analysis Settings")]
    [SerializeField] private Slider emaAlphaSlider;
    [SerializeField] private TMP_InputField emaAlphaInput;
    [SerializeField] private Slider graphRangeSlider;
    [SerializeField] private TMP_InputField graphRangeInput;
    [SerializeField] private Slider contactPointThresholdSlider;
    [SerializeField] private TMP_InputField contactPointThresholdInput;

    // SettingsManager가 보유한 공유 설정 데이터.
    private ProgramSettingsData SettingsData => SettingsManager.instance.settingsData;

    protected override void Awake()
    {
        base.Awake();
        // A duplicate stops here while it is being destroyed, so it neither binds handlers nor
        // fills its controls from the shared settings.
        if (!TryRegisterInstance())
            return;

        // Binding before the sync does not cause writes during the sync, because ApplyFloatSetting
        // and ApplyIntSetting use the WithoutNotify setters.
        BindUiEvents();
        SyncUiFromSettings();
    }

    private void OnDestroy()
    {
        UnbindUiEvents();

        if (instance == this)
            instance = null;
    }

    private bool TryRegisterInstance()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError($"{nameof(ProgramSettingsWindow)} 인스턴스가 이미 존재합니다.");
            Destroy(gameObject);
            return false;
        }

        instance = this;
        return true;
    }

    /// <summary>
    /// Each setting has an overloaded handler pair. The float overload serves the slider's
    /// onValueChanged, and the string overload serves the field's onEndEdit, which fires when
    /// editing ends rather than on every keystroke.
    /// </summary>
    private void BindUiEvents()
    {
        heatBlendSlider.onValueChanged.AddListener(OnHeatBlendChanged);
        radiusSlider.onValueChanged.AddListener(OnRadiusChanged);
        intensitySlider.onValueChanged.AddListener(OnIntensityChanged);
        maxForceSlider.onValueChanged.AddListener(OnMaxForceChanged);
        emaAlphaSlider.onValueChanged.AddListener(OnEmaAlphaChanged);
        graphRangeSlider.onValueChanged.AddListener(OnGraphRangeChanged);
        contactPointThresholdSlider.onValueChanged.AddListener(OnContactPointThresholdChanged);

        heatBlendInput.onEndEdit.AddListener(OnHeatBlendChanged);
        radiusInput.onEndEdit.AddListener(OnRadiusChanged);
        intensityInput.onEndEdit.AddListener(OnIntensityChanged);
        maxForceInput.onEndEdit.AddListener(OnMaxForceChanged);
        emaAlphaInput.onEndEdit.AddListener(OnEmaAlphaChanged);
        graphRangeInput.onEndEdit.AddListener(OnGraphRangeChanged);
        contactPointThresholdInput.onEndEdit.AddListener(OnContactPointThresholdChanged);
    }

    /// <summary>
    /// Must list the same pairs as BindUiEvents so that every listener added there is removed.
    /// </summary>
    private void UnbindUiEvents()
    {
        heatBlendSlider.onValueChanged.RemoveListener(OnHeatBlendChanged);
        radiusSlider.onValueChanged.RemoveListener(OnRadiusChanged);
        intensitySlider.onValueChanged.RemoveListener(OnIntensityChanged);
        maxForceSlider.onValueChanged.RemoveListener(OnMaxForceChanged);
        emaAlphaSlider.onValueChanged.RemoveListener(OnEmaAlphaChanged);
        graphRangeSlider.onValueChanged.RemoveListener(OnGraphRangeChanged);
        contactPointThresholdSlider.onValueChanged.RemoveListener(OnContactPointThresholdChanged);

        heatBlendInput.onEndEdit.RemoveListener(OnHeatBlendChanged);
        radiusInput.onEndEdit.RemoveListener(OnRadiusChanged);
        intensityInput.onEndEdit.RemoveListener(OnIntensityChanged);
        maxForceInput.onEndEdit.RemoveListener(OnMaxForceChanged);
        emaAlphaInput.onEndEdit.RemoveListener(OnEmaAlphaChanged);
        graphRangeInput.onEndEdit.RemoveListener(OnGraphRangeChanged);
        contactPointThresholdInput.onEndEdit.RemoveListener(OnContactPointThresholdChanged);
    }

    private void SyncUiFromSettings()
    {
        if (SettingsManager.instance == null)
        {
            Debug.LogError($"{nameof(ProgramSettingsWindow)}: {nameof(SettingsManager)} 인스턴스가 없습니다.", this);
            return;
        }

        SettingsManager.instance.EnsureDefaults();

        // Values flow only from the data into the controls here; nothing is written back.
        ApplyFloatSetting(heatBlendSlider, heatBlendInput, SettingsData.heatBlend);
        ApplyFloatSetting(radiusSlider, radiusInput, SettingsData.radius);
        ApplyFloatSetting(intensitySlider, intensityInput, SettingsData.intensity);
        ApplyFloatSetting(emaAlphaSlider, emaAlphaInput, SettingsData.emaAlpha);
        // graphRange is an integer, so it uses the integer path, which writes the text without
        // decimals.
        ApplyIntSetting(graphRangeSlider, graphRangeInput, SettingsData.graphRange);
        ApplyFloatSetting(contactPointThresholdSlider, contactPointThresholdInput, SettingsData.contactPointThreshold);
        ApplyFloatSetting(maxForceSlider, maxForceInput, SettingsData.maxForce);
    }

    private void OnHeatBlendChanged(float value)
    {
        SettingsData.heatBlend = value;
        ApplyFloatSetting(heatBlendSlider, heatBlendInput, value);
    }

    private void OnHeatBlendChanged(string value)
    {
        HandleFloatInputChange(value, heatBlendSlider, heatBlendInput, result => SettingsData.heatBlend = result);
    }

    private void OnRadiusChanged(float value)
    {
        SettingsData.radius = value;
        ApplyFloatSetting(radiusSlider, radiusInput, value);
    }

    private void OnRadiusChanged(string value)
    {
        HandleFloatInputChange(value, radiusSlider, radiusInput, result => SettingsData.radius = result);
    }

    private void OnIntensityChanged(float value)
    {
        SettingsData.intensity = value;
        ApplyFloatSetting(intensitySlider, intensityInput, value);
    }

    private void OnIntensityChanged(string value)
    {
        HandleFloatInputChange(value, intensitySlider, intensityInput, result => SettingsData.intensity = result);
    }

    private void OnMaxForceChanged(float value)
    {
        SettingsData.maxForce = value;
        ApplyFloatSetting(maxForceSlider, maxForceInput, value);
    }

    private void OnMaxForceChanged(string value)
    {
        HandleFloatInputChange(value, maxForceSlider, maxForceInput, result => SettingsData.maxForce = result);
    }

    private void OnEmaAlphaChanged(float value)
    {
        SettingsData.emaAlpha = value;
        ApplyFloatSetting(emaAlphaSlider, emaAlphaInput, value);
    }

    private void OnEmaAlphaChanged(string value)
    {
        HandleFloatInputChange(value, emaAlphaSlider, emaAlphaInput, result => SettingsData.emaAlpha = result);
    }

    private void OnGraphRangeChanged(float value)
    {
        // Slider values are floats even for this integer setting. Rounding, for example 12.6 to
        // 13, keeps the data, the slider and the field equal.
        int intValue = Mathf.RoundToInt(value);
        SettingsData.graphRange = intValue;
        ApplyIntSetting(graphRangeSlider, graphRangeInput, intValue);
    }

    private void OnGraphRangeChanged(string value)
    {
        HandleIntInputChange(value, graphRangeSlider, graphRangeInput, result => SettingsData.graphRange = result);
    }

    private void OnContactPointThresholdChanged(float value)
    {
        SettingsData.contactPointThreshold = value;
        ApplyFloatSetting(contactPointThresholdSlider, contactPointThresholdInput, value);
    }

    private void OnContactPointThresholdChanged(string value)
    {
        HandleFloatInputChange(value, contactPointThresholdSlider, contactPointThresholdInput, result => SettingsData.contactPointThreshold = result);
    }

    /// <summary>
    /// The default "F2" format shows two decimals, so 3.14159 appears as "3.14" and 2 as "2.00".
    /// The field can therefore show a rounded form of the value held in the data. Both this
    /// ToString and float.TryParse use the current culture, so the decimal separator stays
    /// consistent between them.
    /// </summary>
    private static void ApplyFloatSetting(Slider slider, TMP_InputField inputField, float value, string format = "F2")
    {
        if (slider != null)
            slider.SetValueWithoutNotify(value);

        if (inputField != null)
            inputField.SetTextWithoutNotify(value.ToString(format));
    }

    private static void ApplyIntSetting(Slider slider, TMP_InputField inputField, int value)
    {
        if (slider != null)
            slider.SetValueWithoutNotify(value);

        if (inputField != null)
            inputField.SetTextWithoutNotify(value.ToString());
    }

    /// <summary>
    /// Parses the text, clamps it to the slider's own min and max, pushes the result silently to
    /// both controls, then stores it through applyValue. With a slider range of 0..1, the input
    /// "1.7" stores 1 and the field shows "1.00". Text such as "abc" leaves the data unchanged and
    /// resets the field to the slider's current value, which is the last accepted value.
    /// </summary>
    private static void HandleFloatInputChange(string value, Slider slider, TMP_InputField inputField, System.Action<float> applyValue, string format = "F2")
    {
        // If either control is missing, nothing is parsed or stored.
        if (slider == null || inputField == null)
            return;

        if (float.TryParse(value, out float parsedValue))
        {
            float clampedValue = Mathf.Clamp(parsedValue, slider.minValue, slider.maxValue);
            slider.SetValueWithoutNotify(clampedValue);
            inputField.SetTextWithoutNotify(clampedValue.ToString(format));
            applyValue?.Invoke(clampedValue);
            return;
        }

        inputField.SetTextWithoutNotify(slider.value.ToString(format));
    }

    /// <summary>
    /// Integer counterpart of HandleFloatInputChange. The slider bounds are rounded before
    /// clamping, so a range of 0.4..99.6 accepts 0..100, and with a range of 10..500 the input
    /// "600" stores 500. Text such as "2.5" fails int.TryParse, and the field reverts to the
    /// slider's rounded value.
    /// </summary>
    private static void HandleIntInputChange(string value, Slider slider, TMP_InputField inputField, System.Action<int> applyValue)
    {
        if (slider == null || inputField == null)
            return;

        if (int.TryParse(value, out int parsedValue))
        {
            int clampedValue = Mathf.Clamp(parsedValue, Mathf.RoundToInt(slider.minValue), Mathf.RoundToInt(slider.maxValue));
            slider.SetValueWithoutNotify(clampedValue);
            inputField.SetTextWithoutNotify(clampedValue.ToString());
            applyValue?.Invoke(clampedValue);
            return;
        }

        inputField.SetTextWithoutNotify(Mathf.RoundToInt(slider.value).ToString());
    }
}
