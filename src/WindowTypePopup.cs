/*
 * Lets the user pick a new window type from a popup. Open shows the two buttons that belong to the
 * given category, moves the popup to the mouse, shows it and tells NewWindowManager it is open.
 * Each button forwards its WindowType to NewWindowManager.OnTypeSelected; Close only hides the
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowTypePopup : Singleton<WindowTypePopup>
{
    [Header("Buttons")] 
    [SerializeField] private Button valueButton;
    [SerializeField] private Button modelButton;
    [SerializeField] private Button contactPointButton;
    [SerializeField] private Button contactPointListButton;
    
    protected override void Awake()
    {
        // 싱글톤 초기화
        base.Awake();
        // Hidden at startup; it appears only through Open.
        gameObject.SetActive(false);
        
        // 버튼 이벤트 리스너 등록
        valueButton.onClick.AddListener(() => OnSelectType(WindowType.Value));
        modelButton.onClick.AddListener(() => OnSelectType(WindowType.Model));
        contactPointButton.onClick.AddListener(() => OnSelectType(WindowType.ContactPoint));
        contactPointListButton.onClick.AddListener(() => OnSelectType(WindowType.ContactPointList));
    }
    
    #region Call from NewWindowManager
    // 항목 생성창 열기 (NewWindowManager에서 호출)
    public void Open(WindowCategory category)
    {
        switch (category)
        {
            case WindowCategory.Model:
                valueButton.gameObject.SetActive(true);
                modelButton.gameObject.SetActive(true);
                contactPointButton.gameObject.SetActive(false);
                contactPointListButton.gameObject.SetActive(false);
                break;
            
            case WindowCategory.ContactPoint:
                valueButton.gameObject.SetActive(false);
                modelButton.gameObject.SetActive(false);
                contactPointButton.gameObject.SetActive(true);
                contactPointListButton.gameObject.SetActive(true);
                break;
            
            // Any other category logs and returns before the popup is shown or NewWindowManager is
            // told anything.
            default:
                Debug.LogError("Unsupported category: " + category);
                return;
        }
        
        PositionAtMouse();
        gameObject.SetActive(true);
        NewWindowManager.instance.SetPopupOpened(true);
    }
    
    // 팝업창 닫기
    public void Close()
    {
        // Only hides the popup; NewWindowManager's opened flag is not changed here.
        gameObject.SetActive(false);
    }
    #endregion

    #region Call from Item
    // 실제 항목 버튼이 눌렀을 때 호출
    private void OnSelectType(WindowType type)
    {
        NewWindowManager.instance.OnTypeSelected(type);
    }
    #endregion
    
    #region Utility
    // 마우스 위치 중앙쯤에 팝업창 열기
    private void PositionAtMouse()
    {
        // 현재 오브젝트 transform은 자신이 둘러싼 영역 transform
        RectTransform parentRect = transform.parent as RectTransform;
        // Without a RectTransform parent, the popup stays where it was.
        if (parentRect == null) return;
        Vector2 mousePosition;
        
        // 마우스 위치를 기준으로 RectTransform의 localPosition 취득
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, Input.mousePosition, null, out mousePosition);
        GetComponent<RectTransform>().anchoredPosition = mousePosition;
    }
    #endregion
}
