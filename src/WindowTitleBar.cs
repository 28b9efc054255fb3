/*
 * Lets a title bar drag its window between the dock tree and floating mode. On drag start a docked
 * window is removed from the tree, set to its undocked size and wrapped in a FloatingWindow under
 * the pointer. During the drag the wrapper follows the pointer while a preview rectangle shows
 * where it would dock. On release the window docks at a node's edge or into an empty root, and the
 * old wrapper is destroyed. Floating references on the window, this bar and the window's title bar
 * are cleared before docking and restored if docking fails.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowTitleBar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("References")]
    public LayoutWindow window;
    /// <summary>
    /// Preferred over window.currentFloating when moving; docking clears both.
    /// </summary>
    public FloatingWindow floating;

    // 드래그 시작
    public void OnBeginDrag(PointerEventData eventData)
    {
        EnsureFloatingFromDock(eventData);
    }

    // 드래그 중
    public virtual void OnDrag(PointerEventData eventData)
    {
        MoveFloatingToPointer(eventData);
        UpdateDockPreview(eventData.position);
    }

    // 드래그 종료
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        HidePreview();
        TryDockOnDrop(eventData.position);
    }

    // 도킹된 창 -> Floating 붙이기
    protected void EnsureFloatingFromDock(PointerEventData eventData)
    {
        if (!window)
            return;

        if (DockRoot.instance == null)
            return;

        // An already floating window is only moved, not rewrapped.
        if (window.currentFloating != null)
            return;

        // The warning fires only when a tree exists; with no root, a failed removal is expected.
        if (!DockRoot.instance.TryRemoveDockedWindow(window) && DockRoot.instance.root != null)
        {
            Debug.LogWarning($"WindowTitleBar: Dock tree에서 window '{window.name}'를 찾지 못했습니다.");
        }

        // Floating으로 떼어낼 때 크기 스냅
        var windowRt = window.GetComponent<RectTransform>();
        // The undocked size is set before the wrapper is created and positioned.
        windowRt.sizeDelta = window.undockedSize;
        FloatingWindow.Create(window);
        PositionFloatingAtPointer(eventData);
    }

    private void PositionFloatingAtPointer(PointerEventData eventData)
    {
        if (window == null || window.currentFloating == null)
            return;

        var floatingRt = window.currentFloating.GetComponent<RectTransform>();
        var parentRt = floatingRt.parent as RectTransform;

        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parentRt,
            eventData.position,
            eventData.pressEventCamera,
            out localPos
        );

        RectTransform titleBarRt = GetComponent<RectTransform>();

        // Measured from the parent's top-left, shifted half a title bar: parent x -500..500, y
        // -300..300, pointer at (0,0), 200 x 30 bar gives (0+500-100, 0-300+15) = (400, -285).
        Vector2 targetPos = new Vector2(
            localPos.x - parentRt.rect.xMin - (titleBarRt.rect.width * 0.5f),
            localPos.y - parentRt.rect.yMax + (titleBarRt.rect.height * 0.5f)
        );

        floatingRt.anchoredPosition = targetPos;
    }

    // Floating 이동
    protected void MoveFloatingToPointer(PointerEventData eventData)
    {
        // Falls back to the window's current wrapper when this bar has none.
        FloatingWindow targetFloating = floating != null ? floating : window.currentFloating;
        if (targetFloating == null)
            return;

        RectTransform floatingRt = targetFloating.GetComponent<RectTransform>();
        RectTransform parentRt = floatingRt.parent as RectTransform;

        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parentRt,
            eventData.position,
            eventData.pressEventCamera,
            out localPos
        );

        RectTransform titleBarRt = GetComponent<RectTransform>();

        // Same formula as PositionFloatingAtPointer, applied through MoveTo.
        Vector2 targetPos = new Vector2(
            localPos.x - parentRt.rect.xMin - (titleBarRt.rect.width * 0.5f),
            localPos.y - parentRt.rect.yMax + (titleBarRt.rect.height * 0.5f)
        );

        targetFloating.MoveTo(targetPos);
    }

    // preview
    protected void UpdateDockPreview(Vector2 pointerPosition)
    {
        if (DockRoot.instance == null || DockRoot.instance.previewRect == null)
            return;

        RectTransform preview = DockRoot.instance.previewRect;

        if (DockRoot.instance.root == null)
        {
            UpdateEmptyRootPreview(pointerPosition, preview);
            return;
        }

        if (!TryResolveDockTarget(pointerPosition, out WindowNode targetWindowNode, out DropType dropType))
        {
            preview.gameObject.SetActive(false);
            return;
        }

        ShowWindowDockPreview(preview, targetWindowNode, dropType);
    }

    private void UpdateEmptyRootPreview(Vector2 pointerPosition, RectTransform preview)
    {
        if (!DockSystem.IsPointerOverDockBase(pointerPosition))
        {
            preview.gameObject.SetActive(false);
            return;
        }

        RectTransform rootArea = DockRoot.instance.GetComponent<RectTransform>();
        preview.gameObject.SetActive(true);
        preview.anchoredPosition = Vector2.zero;
        // Fills the whole dock area, because a drop there makes the window the root.
        preview.sizeDelta = rootArea.rect.size;
    }

    private bool TryResolveDockTarget(Vector2 pointerPosition, out WindowNode targetWindow, out DropType dropType)
    {
        targetWindow = null;
        dropType = DropType.Center;

        // Only window nodes count; the cast gives null for any other node.
        WindowNode hoveredWindow = DockSystem.FindNodeAtPosition(DockRoot.instance.root, pointerPosition) as WindowNode;
        if (hoveredWindow == null)
            return false;

        dropType = DockSystem.GetDropType(hoveredWindow.rect, pointerPosition);
        // Center drops count as no target, so nothing is previewed or docked.
        if (dropType == DropType.Center)
            return false;

        targetWindow = hoveredWindow;
        return true;
    }

    private void ShowWindowDockPreview(RectTransform preview, WindowNode windowNode, DropType dropType)
    {
        preview.gameObject.SetActive(true);

        Rect rect = windowNode.rect.rect;
        Vector2 anchoredPosition = windowNode.rect.anchoredPosition;
        // Y is negated to work top-down: if edgeSize were 0.25, a 400 x 300 node at (100,-50)
        // dropped Right previews at x 100+300 = 400, 100 wide; Bottom gives y 50+225 = 275, so
        // anchored -275 and 75 high.
        Rect fullRect = new Rect(anchoredPosition.x, -anchoredPosition.y, rect.width, rect.height);

        float w = fullRect.width;
        float h = fullRect.height;

        switch (dropType)
        {
            case DropType.Left:
                fullRect.width = w * DockSystem.edgeSize;
                break;
            case DropType.Right:
                fullRect.x += w * (1f - DockSystem.edgeSize);
                fullRect.width = w * DockSystem.edgeSize;
                break;
            case DropType.Top:
                fullRect.height = h * DockSystem.edgeSize;
                break;
            case DropType.Bottom:
                fullRect.y += h * (1f - DockSystem.edgeSize);
                fullRect.height = h * DockSystem.edgeSize;
                break;
        }

        preview.anchoredPosition = new Vector2(fullRect.x, -fullRect.y);
        preview.sizeDelta = new Vector2(fullRect.width, fullRect.height);
    }

    protected void HidePreview()
    {
        if (DockRoot.instance?.previewRect != null)
            DockRoot.instance.previewRect.gameObject.SetActive(false);
    }

    private FloatingWindow DetachFloatingForDock()
    {
        // Returns the old wrapper so it can be restored or destroyed after the dock attempt.
        FloatingWindow previousFloating = window.currentFloating != null ? window.currentFloating : floating;
        if (previousFloating == null)
            return null;

        window.currentFloating = null;
        floating = null;

        // The window's own title bar may be another component than this one, so it is cleared too.
        if (window.titleBar != null)
            window.titleBar.floating = null;

        return previousFloating;
    }

    private void RestoreFloatingReference(FloatingWindow previousFloating)
    {
        if (previousFloating == null)
            return;

        window.currentFloating = previousFloating;
        floating = previousFloating;

        if (window.titleBar != null)
            window.titleBar.floating = previousFloating;
    }

    protected void TryDockOnDrop(Vector2 pointerPosition)
    {
        if (DockRoot.instance == null)
            return;

        if (DockRoot.instance.root == null)
        {
            TryDockToEmptyRoot(pointerPosition);
            return;
        }

        if (!TryResolveDockTarget(pointerPosition, out WindowNode targetWindow, out DropType dropType))
            return;

        // Dropping onto the window's own node does nothing.
        if (targetWindow.window == window)
            return;

        // References are cleared before docking and put back on failure, so a failed drop leaves
        // the window floating as before.
        var previousFloating = DetachFloatingForDock();

        if (!DockRoot.instance.TryDockWindow(targetWindow, window, dropType))
        {
            RestoreFloatingReference(previousFloating);
            return;
        }

        // The wrapper is destroyed only after docking succeeds.
        previousFloating?.DestroyWindow();
    }

    private void TryDockToEmptyRoot(Vector2 pointerPosition)
    {
        // A drop outside the dock base leaves the window floating.
        if (!DockSystem.IsPointerOverDockBase(pointerPosition))
            return;

        var previousFloating = DetachFloatingForDock();

        if (!DockRoot.instance.TryAddRootWindow(window))
        {
            RestoreFloatingReference(previousFloating);
            return;
        }

        previousFloating?.DestroyWindow();
    }
}
