/*
 * First popup of the new-window flow: four buttons each report a fixed WindowCategory to
 * NewWindowManager. The popup is hidden from Awake on. Open shows it at the mouse position and
 * tells NewWindowManager to start closing popups on outside clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowCategoryPopup : Singleton<WindowCategoryPopup>
{
    // 각 버튼의 컴포넌트 (카테고리별 생성 트리거)
    [Header("Buttons")]
    [SerializeField] private Button modelButton;
    [SerializeField] private Button contactPointButton;
    [SerializeField] private Button graphButton;
    [SerializeField] private Button transmissionButton;

    protected override void Awake()
    {
        base.Awake();

        // 팝업 생성시 비활성화하여 사용자 조작에 의한것으로만 확장되어 보임 처리
        // UI닫기 방식이 SetActive 위주 방식임으로 이같은 자체적 처리를 거침.
        gameObject.SetActive(false);

        modelButton.onClick.AddListener(() => OnClickCategory(WindowCategory.Model));
        contactPointButton.onClick.AddListener(() => OnClickCategory(WindowCategory.ContactPoint));
        graphButton.onClick.AddListener(() => OnClickCategory(WindowCategory.Graph));
        transmissionButton.onClick.AddListener(() => OnClickCategory(WindowCategory.Transmission));
    }

    public void Open()
    {
        PositionAtMouse();
        gameObject.SetActive(true);
        NewWindowManager.instance.SetPopupOpened(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnClickCategory(WindowCategory category)
    {
        NewWindowManager.instance.OnCategorySelected(category);
    }

    /// <summary>
    /// Converts the screen mouse position into the parent's local space and places the popup there;
    /// if the parent has no RectTransform, the popup keeps its previous position.
    /// </summary>
    void PositionAtMouse()
    {
        RectTransform canvasRect = transform.parent as RectTransform;
        if (canvasRect == null)
        {
            return;
        }

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            Input.mousePosition,
            null,
            out Vector2 localPos
        );

        GetComponent<RectTransform>().anchoredPosition = localPos;
    }
}
