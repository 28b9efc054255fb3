using TMPro;
using UnityEngine;

public class ScreenSizeDropDown : Singleton<ScreenSizeDropDown>
{
    [Header("UI Elements")]
    public TMP_Dropdown dropdown;

    protected override void Awake()
    {
        base.Awake();
        
        // Replaces any Inspector-assigned dropdown with the one on this GameObject.
        dropdown = GetComponent<TMP_Dropdown>();
    }

    /// <summary>
    /// Subscribing in Start lets ScreenSizeManager finish its own Awake first.
    /// </summary>
    private void Start()
    {
        // 드롭다운 값 변경 이벤트 리스너 등록
        dropdown.onValueChanged.AddListener(OnDropdownChanged);

        // ScreenSizeManager 이벤트 리스너 등록
        ScreenSizeManager.instance.OnScreenSizeChanged += OnScreenSizeChanged;
    }

    private void OnDestroy()
    {
        // 이벤트 리스너 해제
        if (ScreenSizeManager.instance != null)
        {
            ScreenSizeManager.instance.OnScreenSizeChanged -= OnScreenSizeChanged;
        }
    }

    #region Call from ScreenSizeManager
    // 화면 크기 변경 이벤트 핸들러
    private void OnScreenSizeChanged(ScreenSize size)
    {
        // Relies on the ScreenSize enum order matching the dropdown option order.
        int index = (int)size;
        
        // 드롭다운 값이 변경되지 않았을 경우에만 UI 업데이트
        if (dropdown.value != index)
        {
            // Setting the value without notifying keeps OnDropdownChanged from calling
            // SetPresetLayout again.
            dropdown.SetValueWithoutNotify(index);
            dropdown.RefreshShownValue(); // TMP 드롭다운 강제 갱신 (텍스트 미반영 방지)
        }
    }
    #endregion

    #region Call from Dropdown
    // 드롭다운 값 변경 이벤트 핸들러
    private void OnDropdownChanged(int index)
    {
        // Option index N maps to the ScreenSize value N.
        ScreenSizeManager.instance.SetPresetLayout((ScreenSize)index);
    }
    #endregion
}
