/*
 * Shows the text held by SpyManager in a scrolling panel and keeps the newest content in view.
 * Awake registers the single instance and wires the clear button, and OnEnable and OnDisable
 * attach and detach the TextChanged handler. Start pushes the current text once, so the window is
 * filled before the first change arrives. Each Apply replaces the text, forces layout rebuilds so
 * the content size is current, then scrolls to the bottom.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SpyManager.CurrentText를 구독하여 텍스트를 표시하는 창.
/// 버튼 클릭 이벤트로 SpyClear 버튼을 연결한다.
/// OnEnable/OnDisable에서 SpyManager 이벤트를 명시적으로 등록/해제한다.
/// </summary>
public class SpyWindow : LayoutWindow
{
    public static SpyWindow instance;

    [Header("Components")]
    public TMP_Text valueText;
    public Button clearButton;
    [SerializeField] private ScrollRect scrollRect;

    protected override void Awake()
    {
        base.Awake();
        if (!TryRegisterInstance())
            return;

        windowType = WindowType.None;

        ResolveReferences();
        BindUiEvents();
    }

    /// <summary>
    /// Start runs after OnEnable, so the handler is already attached when the initial text is
    /// pulled.
    /// </summary>
    private void Start()
    {
        ApplyCurrentText();
    }

    private void OnEnable()
    {
        // 활성화될 때마다 이벤트 구독 재등록 (중복 방지를 위해 Unbind 먼저)
        BindManagerEvents();
    }

    private void OnDisable()
    {
        // 비활성화 시 이벤트 해제 → 비활성 상태에서 리소스 낭비 방지
        UnbindManagerEvents();
    }

    private void OnDestroy()
    {
        UnbindUiEvents();
        UnbindManagerEvents();

        if (instance == this)
            instance = null;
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

    private void ResolveReferences()
    {
        if (valueText == null)
        {
            Debug.LogWarning("SpyWindow: valueText 참조가 누락되었습니다. 자식 TMP_Text 컴포넌트에서 자동으로 참조를 시도합니다.", this);
            valueText = GetComponentInChildren<TMP_Text>();
        }

        if (scrollRect == null)
        {
            Debug.LogWarning("SpyWindow: scrollRect 참조가 누락되었습니다. 자식 ScrollRect 컴포넌트에서 자동으로 참조를 시도합니다.", this);
            scrollRect = GetComponentInChildren<ScrollRect>();
        }
    }

    private void BindUiEvents()
    {
        if (clearButton != null)
            clearButton.onClick.AddListener(OnClickClear);
    }

    private void UnbindUiEvents()
    {
        if (clearButton != null)
            clearButton.onClick.RemoveListener(OnClickClear);
    }

    private void BindManagerEvents()
    {
        // If SpyManager does not exist when the window is enabled, the window stays unsubscribed
        // until it is enabled again.
        if (SpyManager.instance == null)
            return;

        // 중복 등록 방지: Unbind 후 Bind
        SpyManager.instance.TextChanged -= Apply;
        SpyManager.instance.TextChanged += Apply;
    }

    private void UnbindManagerEvents()
    {
        if (SpyManager.instance != null)
            SpyManager.instance.TextChanged -= Apply;
    }

    private void ApplyCurrentText()
    {
        if (SpyManager.instance != null)
            Apply(SpyManager.instance.CurrentText);
    }

    public void OnClickClear()
    {
        // Only asks SpyManager to clear; the displayed text changes when SpyManager raises
        // TextChanged, if it does.
        SpyManager.instance?.Clear();
    }

    /// <summary>
    /// Public so that it can serve as the TextChanged handler and also be called directly.
    /// </summary>
    public void Apply(string text)
    {
        if (valueText == null)
            return;

        valueText.text = text;
        RefreshScrollLayout();
        ScrollToBottom();
    }

    /// <summary>
    /// Regenerates the text mesh first so that sizes reflect the new string. It then rebuilds the
    /// text rect, then its content parent (skipped when that is the same rect), then the scroll
    /// rect. With no ScrollRect, the text's parent stands in as the content.
    /// </summary>
    private void RefreshScrollLayout()
    {
        valueText.ForceMeshUpdate();
        RectTransform contentRect = valueText.rectTransform;
        RectTransform contentParentRect = scrollRect != null ? scrollRect.content : contentRect.parent as RectTransform;

        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
        if (contentParentRect != null && contentParentRect != contentRect)
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentParentRect);

        if (scrollRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.GetComponent<RectTransform>());
            Canvas.ForceUpdateCanvases();
            scrollRect.Rebuild(CanvasUpdate.PostLayout);
            return;
        }
    }
    
    public void ScrollToBottom()
    {
        if (scrollRect == null)
            return;

        // Canvases are flushed before the position is set. A value of 0 is the bottom of the
        // vertical range, so the last lines are shown.
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 0f;
    }
}
