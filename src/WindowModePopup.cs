/*
 * Marked obsolete, this singleton holds the window type a mode popup was opened for and four mode
 * buttons. Only Close has behavior: it hides the GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Any reference to this type raises a build warning with this message.
/// </summary>
[Obsolete("WindowModePopup은 더 이상 사용되지 않습니다.")]
public class WindowModePopup : Singleton<WindowModePopup>
{
    [Header("State")]
    public WindowType currentType; // 어떤 창에서 모드 팝업 열어줬다는 정보 포함
    
    [Header("Buttons")] 
    [SerializeField] private Button modeIndexButton;
    [SerializeField] private Button modeThumbButton;
    [SerializeField] private Button modePtypeButton;
    [SerializeField] private Button modeGripperButton;
    
    protected override void Awake()
    {
        // 싱글톤 초기화
        base.Awake();
    }
    
    #region Call from WindowManager
    public void Open(WindowType type)
    {
    }
    
    // 팝업창 닫기
    public void Close()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #region Call from Item
    public void OnClickMode(WindowMode mode)
    {
    }
    #endregion
    
    #region Utility
    private void PositionAtMouse()
    {
    }
    #endregion
}
