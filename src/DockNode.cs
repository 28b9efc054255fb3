/*
 * A binary tree of dock layout nodes. SplitNode divides its area between two children with a
 * draggable divider, and WindowNode wraps one LayoutWindow. Build creates the UI objects flat
 * under DockRoot's containers: splits and dividers go under nodeContainer, and windows are
 * reparented to windowContainer. UpdateLayout then walks the tree from the top and gives each node
 * an absolute rect measured from the top-left, with y growing downward. Dragging a divider turns
 * the pointer into a split-local point, updates that split's ratio and asks DockRoot to lay
 * everything out again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public abstract class DockNode
{
    [Header("Hierarchy")]
    public DockNode parent; // 부모

    [Header("Runtime UI")]
    public RectTransform rect;

    /// <summary>
    /// Build creates or attaches the node's UI; UpdateLayout places it at an absolute top-left
    /// based rect.
    /// </summary>
    public abstract void Build(Transform parent);
    public abstract void UpdateLayout(Rect rect);

    public void SetParent(DockNode parentNode)
    {
        parent = parentNode;
    }

    protected void ConfigureDockRect(RectTransform targetRect)
    {
        if (targetRect == null) return;

        // DockNode는 좌상단 pivot 기준으로 절대 좌표를 배치한다.
        targetRect.anchorMin = new Vector2(0f, 1f);
        targetRect.anchorMax = new Vector2(0f, 1f);
        targetRect.pivot = new Vector2(0f, 1f);
    }

    /// <summary>
    /// Layout rects use a downward y, so y is negated for the top-left anchor; for example (100,
    /// 40, 300, 200) becomes anchoredPosition (100, -40) with size 300 by 200.
    /// </summary>
    protected void ApplyLayoutRect(RectTransform targetRect, Rect layoutRect)
    {
        if (targetRect == null) return;

        ConfigureDockRect(targetRect);
        // 왼쪽 위 좌표를 Unity RectTransform 좌표계로 변환해서 배치
        targetRect.anchoredPosition = new Vector2(layoutRect.x, -layoutRect.y);
        targetRect.sizeDelta = new Vector2(layoutRect.width, layoutRect.height);
    }
}

[System.Serializable]
public class SplitNode : DockNode
{
    [Header("Split Configuration")]
    public SplitDirection direction;
    /// <summary>
    /// Divider thickness in layout units; a negative value is treated as 0 when the children are
    /// laid out.
    /// </summary>
    public float dividerSize = 6;
    /// <summary>
    /// Fraction of the space left after the divider that goes to the first child.
    /// </summary>
    public float ratio = DockLayoutRules.DefaultSplitRatio;  // 현재 분할 위치

    [Header("Split Children")]
    public DockNode first;
    public DockNode second;

    [Header("Runtime UI")]
    public SplitNodeDivider divider;

    /// <summary>
    /// Only the children's parent links are set here; whatever previously pointed at them is left
    /// unchanged.
    /// </summary>
    public void SetChildren(DockNode firstChild, DockNode secondChild)
    {
        first = firstChild;
        second = secondChild;

        first?.SetParent(this);
        second?.SetParent(this);
    }

    public override void Build(Transform parent)
    {
        if (DockRoot.instance == null || DockRoot.instance.nodeContainer == null)
        {
            Debug.LogError("SplitNode: DockRoot.nodeContainer가 준비되지 않았습니다.");
            return;
        }

        GameObject go = new GameObject("SplitNode", typeof(RectTransform));
        // The parent argument is not used; splits are always placed under nodeContainer.
        go.transform.SetParent(DockRoot.instance.nodeContainer, false);

        rect = go.GetComponent<RectTransform>();
        ConfigureDockRect(rect);

        // Children receive this rect as their parent argument, but WindowNode ignores it and uses
        // windowContainer.
        first?.Build(rect);
        second?.Build(rect);

        EnsureDivider();
    }

    public override void UpdateLayout(Rect rect)
    {
        // Does nothing until Build has produced the rect and divider and both children are set.
        if (this.rect == null || first == null || second == null || divider == null)
            return;

        // Re-clamped here in case ratio was assigned directly rather than through
        // UpdateRatioFromLocalPoint.
        ratio = DockLayoutRules.ClampSplitRatio(ratio);

        // 분할 노드 자체의 절대 좌표 갱신
        ApplyLayoutRect(this.rect, rect);

        // 분리 막대와 자식 노드 레이아웃 계산 후 갱신
        RectTransform dividerRect = divider.GetComponent<RectTransform>();
        ConfigureDockRect(dividerRect);

        if (!TryCalculateChildLayout(
            rect,
            out Rect firstRect,
            out Rect secondRect,
            out Vector2 dividerPosition,
            out Vector2 dividerSizeDelta))
        {
            return;
        }

        // The divider's position is already in anchoredPosition form with y negated, so it is set
        // directly instead of going through ApplyLayoutRect.
        dividerRect.anchoredPosition = dividerPosition;
        dividerRect.sizeDelta = dividerSizeDelta;

        // Recursion carries the layout down the tree; each child gets its share in layout
        // coordinates.
        first.UpdateLayout(firstRect);
        second.UpdateLayout(secondRect);
    }

    public void UpdateRatioFromLocalPoint(Vector2 localPoint)
    {
        if (rect == null) return;

        if (direction == SplitDirection.Horizontal)
        {
            // ConfigureDockRect sets the pivot to the top-left, so local x counts from the left
            // edge. The width floor of 1 avoids division by zero. Example: width 600 with x 150
            // gives 0.25 before the rules clamp it.
            float width = Mathf.Max(1f, rect.rect.width);

            // 0 ~ 1로 정규화한 뒤 DockLayoutRules.ClampSplitRatio로 한 번만 제한.
            float ratioValue = Mathf.Clamp01(localPoint.x / width);
            ratio = DockLayoutRules.ClampSplitRatio(ratioValue);
        }
        else
        {
            float height = Mathf.Max(1f, rect.rect.height);

            // 0 ~ 1로 정규화한 뒤 DockLayoutRules.ClampSplitRatio로 한 번만 제한.
            float ratioValue = Mathf.Clamp01(-localPoint.y / height);
            ratio = DockLayoutRules.ClampSplitRatio(ratioValue);
        }
    }

    private void EnsureDivider()
    {
        // Only called from Build, which has already checked DockRoot.instance.
        if (DockRoot.instance.dividerPrefab == null)
        {
            Debug.LogError("SplitNode: dividerPrefab이 연결되지 않았습니다.");
            return;
        }

        GameObject dividerObj = Object.Instantiate(
            DockRoot.instance.dividerPrefab,
            DockRoot.instance.nodeContainer,
            false
        );

        // If the prefab lacks the component, divider stays null and UpdateLayout returns early for
        // this split.
        divider = dividerObj.GetComponent<SplitNodeDivider>();

        if (divider == null)
        {
            Debug.LogError("SplitNode: dividerPrefab에 SplitNodeDivider 컴포넌트가 없습니다.");
            return;
        }

        ConfigureDockRect(divider.GetComponent<RectTransform>());
        // Gives the divider a back-reference so its drag events adjust this split.
        divider.Bind(this);
    }

    private bool TryCalculateChildLayout(
        Rect targetRect,
        out Rect firstRect,
        out Rect secondRect,
        out Vector2 dividerPosition,
        out Vector2 dividerSizeDelta)
    {
        firstRect = default;
        secondRect = default;
        dividerPosition = default;
        dividerSizeDelta = default;

        float dividerWidth = Mathf.Max(0f, dividerSize);

        if (direction == SplitDirection.Horizontal)
        {
            // Example: target (0, 0, 606, 400) with divider 6 and ratio 0.5 leaves 600, so first
            // is (0, 0, 300, 400), second is (306, 0, 300, 400), and the divider sits at (300, 0)
            // with size 6 by 400.
            float availableWidth = Mathf.Max(0f, targetRect.width - dividerWidth);
            float firstWidth = availableWidth * ratio;
            float secondWidth = availableWidth - firstWidth;

            firstRect = new Rect(
                targetRect.x,
                targetRect.y,
                firstWidth,
                targetRect.height
            );

            secondRect = new Rect(
                targetRect.x + firstWidth + dividerWidth,
                targetRect.y,
                secondWidth,
                targetRect.height
            );

            dividerPosition = new Vector2(targetRect.x + firstWidth, -targetRect.y);
            dividerSizeDelta = new Vector2(dividerWidth, targetRect.height);
            return true;
        }

        // The vertical split mirrors the horizontal one along height: first on top, the divider
        // below it, and second after the divider.
        float availableHeight = Mathf.Max(0f, targetRect.height - dividerWidth);
        float firstHeight = availableHeight * ratio;
        float secondHeight = availableHeight - firstHeight;

        firstRect = new Rect(
            targetRect.x,
            targetRect.y,
            targetRect.width,
            firstHeight
        );

        secondRect = new Rect(
            targetRect.x,
            targetRect.y + firstHeight + dividerWidth,
            targetRect.width,
            secondHeight
        );

        // Unlike the child rects, the divider position is returned with y already negated for
        // anchoredPosition.
        dividerPosition = new Vector2(targetRect.x, -(targetRect.y + firstHeight));
        dividerSizeDelta = new Vector2(targetRect.width, dividerWidth);
        return true;
    }

    public override string ToString()
    {
        // For example "Split(Horizontal, 0.50)".
        return $"Split({direction}, {ratio:F2})";
    }
}

[RequireComponent(typeof(RectTransform))]
public class SplitNodeDivider : MonoBehaviour, IDragHandler
{
    [Header("Runtime Binding")]
    private SplitNode splitNode;

    public void Bind(SplitNode node)
    {
        splitNode = node;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (splitNode == null || splitNode.rect == null) return;
        // The screen point is converted with the press camera into the split's local space; if it
        // cannot be mapped, the drag event is dropped.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            splitNode.rect,
            eventData.position,
            eventData.pressEventCamera,
            out Vector2 localPoint))
        {
            return;
        }

        splitNode.UpdateRatioFromLocalPoint(localPoint);
        // After each drag event, the whole layout is recomputed from the root.
        if (DockRoot.instance != null)
            DockRoot.instance.UpdateLayout();
    }
}

[System.Serializable]
public class WindowNode : DockNode
{
    [Header("Window Reference")]
    public LayoutWindow window;

    public WindowNode(LayoutWindow window)
    {
        this.window = window;
    }

    public override void Build(Transform parent)
    {
        if (window == null)
        {
            Debug.LogWarning("WindowNode: 연결된 LayoutWindow가 없어 Build를 건너뜁니다.");
            return;
        }

        if (DockRoot.instance == null || DockRoot.instance.windowContainer == null)
        {
            Debug.LogError("WindowNode: DockRoot.windowContainer가 준비되지 않았습니다.");
            return;
        }
        // The parent argument is ignored. The window is reparented with worldPositionStays false,
        // so its existing local values are kept under the container.
        window.transform.SetParent(DockRoot.instance.windowContainer, false);
        rect = window.GetComponent<RectTransform>();
        ConfigureDockRect(rect);
    }

    public override void UpdateLayout(Rect rect)
    {
        if (this.rect == null) return;
        ApplyLayoutRect(this.rect, rect);
    }

    public override string ToString()
    {
        // A null window gives "WindowNode()", because concatenating null adds nothing.
        return "WindowNode(" + window?.name + ")";
    }
}
