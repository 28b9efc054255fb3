/*
 * Drives the new-window flow. The attached button opens the category popup, category and type
 * choices route back here, and this class spawns either an ID selection window or the transmission
 * window through WindowFactory. The opened flag, set by the category popup, makes Update close the
 * popups on any left click outside them. Each creation method refuses to open a second instance
 * and closes the popups on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewWindowManager : Singleton<NewWindowManager>
{
    [Header("State")]
    [SerializeField] private bool opened;

    [Header("Components")]
    private Button newButton;

    [Header("References")]
    [SerializeField] private GameObject idSelectionWindowPrefab;
    [SerializeField] private GameObject transmissionWindowPrefab;

    protected override void Awake()
    {
        base.Awake();

        // 필수 컴포넌트 참조 누락 방지를 위해 자동 할당
        newButton = GetComponent<Button>();

        // 각 컴포넌트 참조 실패시
        if (newButton == null)
        {
            Debug.LogError("Button 컴포넌트 없음");
            return;
        }

        // 버튼 Click 바인딩
        newButton.onClick.AddListener(OnClickNew);
    }

    /// <summary>
    /// Checks every frame, but only while a popup is marked open; a left click on any active popup
    /// keeps the popups open.
    /// </summary>
    void Update()
    {
        if (!opened)
        {
            return;
        }

        // 입력 처리의 방식이 SetActive 위주 방식임으로 자체적 팝업 활성화 확인을 거침.
        if (Input.GetMouseButtonDown(0) && !IsPointerOnAnyPopup())
        {
            CloseAllPopups();
        }
    }

    public void SetPopupOpened(bool isOpened)
    {
        opened = isOpened;
    }

    /// <summary>
    /// Hides the category and type popups and clears the flag, so Update stops checking clicks.
    /// </summary>
    void CloseAllPopups()
    {
        WindowCategoryPopup.instance?.Close();
        WindowTypePopup.instance?.Close();
        opened = false;
    }

    bool IsPointerOnAnyPopup()
    {
        return IsPointerOnPopup(WindowCategoryPopup.instance)
            || IsPointerOnPopup(WindowTypePopup.instance)
            || IsPointerOnPopup(WindowModePopup.instance);
    }

    /// <summary>
    /// A missing or inactive popup never counts as hit. The null camera matches Screen Space
    /// Overlay canvases, where screen and canvas coordinates coincide.
    /// </summary>
    static bool IsPointerOnPopup(MonoBehaviour popup)
    {
        if (popup == null || !popup.gameObject.activeSelf)
        {
            return false;
        }

        RectTransform rect = popup.GetComponent<RectTransform>();
        return rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, null);
    }

    // 버튼 클릭으로 보조 창 열어낼 때마다 호출됨
    public void OnClickNew()
    {
        WindowCategoryPopup.instance.Open();
    }

    /// <summary>
    /// Model and ContactPoint first ask the user for a concrete type, while Graph skips that step;
    /// any other category does nothing.
    /// </summary>
    public void OnCategorySelected(WindowCategory category)
    {
        switch (category)
        {
            case WindowCategory.Model:
            case WindowCategory.ContactPoint:
                WindowTypePopup.instance.Open(category);
                break;

            case WindowCategory.Graph:
                CreateIDSelectionWindow(WindowType.Graph);
                break;

            case WindowCategory.Transmission:
                CreateTransmissionWindow();
                break;
        }
    }

    public void OnTypeSelected(WindowType type)
    {
        CreateIDSelectionWindow(type);
    }

    /// <summary>
    /// Ignores both arguments and only closes the popups.
    /// </summary>
    public void OnModeSelected(WindowType type, WindowMode mode)
    {
        CloseAllPopups();
    }

    /// <summary>
    /// This guard relies on IDSelectionWindow setting its static instance in Awake and clearing it
    /// in OnDestroy.
    /// </summary>
    public void CreateIDSelectionWindow(WindowType type)
    {
        // 스팸 방지
        if (IDSelectionWindow.instance != null)
        {
            Debug.LogWarning("IDSelectionWindow 인스턴스가 이미 열려 있습니다.");
            SpyManager.instance?.Warn("NewWindowButton", "IDSelectionWindow가 이미 열려 있습니다.");
            return;
        }

        // 창 생성
        if (idSelectionWindowPrefab == null)
        {
            Debug.LogError("NewWindowButton: IDSelectionWindow 프리팹 참조 없음", this);
            return;
        }

        if (WindowFactory.instance == null)
        {
            Debug.LogError("NewWindowButton: WindowFactory 인스턴스가 없습니다.", this);
            return;
        }

        GameObject windowObj = WindowFactory.instance.SpawnPrefab(idSelectionWindowPrefab);
        IDSelectionWindow window = windowObj.GetComponent<IDSelectionWindow>();

        if (window == null)
        {
            Debug.LogError("NewWindowButton: 프리팹에 IDSelectionWindow 컴포넌트가 없습니다.", this);
            return;
        }

        // WindowMode.Index goes only to the base; the selection window keeps the type and later
        // uses it to spawn the chosen window.
        window.Initialize("IDSelection", type, WindowMode.Index);

        // 팝업 즉시 닫힘
        CloseAllPopups();
    }

    public void CreateTransmissionWindow()
    {
        if (TransmissionWindow.instance != null)
        {
            Debug.LogWarning("TransmissionWindow 인스턴스가 이미 열려 있습니다.");
            SpyManager.instance?.Warn("NewWindowButton", "TransmissionWindow가 이미 열려 있습니다.");
            return;
        }

        if (transmissionWindowPrefab == null)
        {
            Debug.LogError("NewWindowButton: TransmissionWindow 프리팹 참조 없음", this);
            return;
        }

        if (WindowFactory.instance == null)
        {
            Debug.LogError("NewWindowButton: WindowFactory 인스턴스가 없습니다.", this);
            return;
        }

        GameObject windowObj = WindowFactory.instance.SpawnPrefab(transmissionWindowPrefab);
        TransmissionWindow window = windowObj.GetComponent<TransmissionWindow>();

        if (window == null)
        {
            Debug.LogError("NewWindowButton: 프리팹에 TransmissionWindow 컴포넌트가 없습니다.", this);
            return;
        }

        window.Initialize("Transmission", WindowType.None, WindowMode.Index);
        CloseAllPopups();
    }
}
