/*
 * Static operations on the dock tree rooted at DockRoot.instance.root. They turn drop zones into a
 * split direction and order, split a node to insert a new window, remove a node and collapse its
 * parent split, and hit-test screen points against windows and drop edges. Stored node references
 * can be stale, so TrySplit and RemoveNode first look the WindowNode up again by its window in the
 * live tree. Both tree searches skip floating windows, meaning those with a non-null
 * currentFloating. These methods only change the tree; they create no UI and run no layout.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public static class DockSystem
{
    /// <summary>
    /// Fraction of the target's width or height counted as an edge drop zone; 0.2 means the outer
    /// 20% on each side.
    /// </summary>
    public static float edgeSize = 0.2f;

    /// <summary>
    /// Left and Top put the new window first, while Right and Bottom put it after the target;
    /// Center and any other value return false.
    /// </summary>
    public static bool TryResolveDropType(DropType dropType, out SplitDirection direction, out bool insertAfter)
    {
        switch (dropType)
        {
            case DropType.Left:
                direction = SplitDirection.Horizontal;
                insertAfter = false;
                return true;
            case DropType.Right:
                direction = SplitDirection.Horizontal;
                insertAfter = true;
                return true;
            case DropType.Top:
                direction = SplitDirection.Vertical;
                insertAfter = false;
                return true;
            case DropType.Bottom:
                direction = SplitDirection.Vertical;
                insertAfter = true;
                return true;
            default:
                direction = SplitDirection.Horizontal;
                insertAfter = false;
                return false;
        }
    }

    public static bool TrySplit(DockNode target, LayoutWindow newWindow, SplitDirection direction, bool insertAfter, out SplitNode createdSplit)
    {
        createdSplit = null;
        if (target == null || newWindow == null || DockRoot.instance == null) return false;

        // 실제 도킹 시점에 가장 최신 부모를 확인해 등록값이 오래된 경우 즉시 보정한다.
        DockNode liveTarget = ResolveLiveTarget(target);
        if (liveTarget == null)
        {
            Debug.LogWarning("DockSystem.TrySplit: live target을 찾지 못했습니다.");
            return false;
        }

        // 중요 : 기존 부모 관계를 먼저 확보해둬야한다.
        DockNode liveParent = liveTarget.parent; 

        WindowNode newNode = new WindowNode(newWindow);
        SplitNode splitNode = new SplitNode { direction = direction, ratio = DockLayoutRules.DefaultSplitRatio };

        // Example: a Right drop on window A produces Split(Horizontal, A, new).
        if (insertAfter) splitNode.SetChildren(liveTarget, newNode);
        else splitNode.SetChildren(newNode, liveTarget);

        // 중요 : 삽입전 기존 부모 관계로 먼저 치환을 시도
        if (!ReplaceNode(liveTarget, splitNode, liveParent))
        {
            Debug.LogWarning("DockSystem.TrySplit: target replacement failed, docking was skipped.");
            return false;
        }

        createdSplit = splitNode;
        return true;
    }

    private static DockNode ResolveLiveTarget(DockNode target)
    {
        if (target == null) return null;

        // 창 단위로 저장된 대상은 창으로 다시 찾아 현재 실제 노드로 교체한다.
        if (target is WindowNode wn && wn.window != null && DockRoot.instance != null)
            return FindNodeByWindow(DockRoot.instance.root, wn.window) ?? target;

        return target;
    }

    private static bool ReplaceNode(DockNode oldNode, DockNode newNode, DockNode originalParent = null)
    {
        if (oldNode == null || newNode == null || DockRoot.instance == null) return false;

        // 최상위 노드 교체
        if (DockRoot.instance.root == oldNode)
        {
            DockRoot.instance.root = newNode;
            newNode.SetParent(null);
            return true;
        }

        DockNode liveParent = originalParent ?? oldNode.parent;

        // TrySplit에서 받은 부모 스냅샷이 아직 유효하면 우선 그 경로로 교체한다.
        if (liveParent is SplitNode splitParent && IsNodeInTree(DockRoot.instance.root, splitParent))
        {
            if (splitParent.first == oldNode)
            {
                splitParent.first = newNode;
                newNode.SetParent(splitParent);
                return true;
            }
            else if (splitParent.second == oldNode)
            {
                splitParent.second = newNode;
                newNode.SetParent(splitParent);
                return true;
            }
        }

        // 스냅샷 경로가 어긋나도 실제 top-level에서 다시 찾아서 한 번 더 시도한다.
        return ReplaceNodeInTree(DockRoot.instance.root, oldNode, newNode);
    }

    private static bool IsNodeInTree(DockNode current, DockNode target)
    {
        if (current == null || target == null) return false;
        // Nodes are compared by reference, not by contents.
        if (ReferenceEquals(current, target)) return true;
        if (current is not SplitNode split) return false;
        return IsNodeInTree(split.first, target) || IsNodeInTree(split.second, target);
    }

    private static bool ReplaceNodeInTree(DockNode current, DockNode oldNode, DockNode newNode)
    {
        // Window nodes have no children, so the search stops at them; each split's first subtree
        // is searched before its second.
        if (current is not SplitNode split) return false;

        if (split.first == oldNode)
        {
            split.first = newNode;
            newNode.SetParent(split);
            return true;
        }
        else if (split.second == oldNode)
        {
            split.second = newNode;
            newNode.SetParent(split);
            return true;
        }

        return ReplaceNodeInTree(split.first, oldNode, newNode) || ReplaceNodeInTree(split.second, oldNode, newNode);
    }

    public static void RemoveNode(DockNode target)
    {
        if (target == null || DockRoot.instance == null) return;

        // 언도킹 직후도 목표 창을 다시 찾아 현재 실제 부모 체인을 사용한다.
        DockNode liveTarget = ResolveLiveTarget(target);
        if (liveTarget == null) return;

        // A node without a SplitNode parent is treated as the root, and the tree is emptied.
        SplitNode parent = liveTarget.parent as SplitNode;

        // root 이므로 제거함
        if (parent == null)
        {
            DockRoot.instance.root = null;
            liveTarget.SetParent(null);
            return;
        }

        // The removed node's sibling takes the parent split's place. Example: root Split(A,
        // Split(B, C)) with B removed becomes Split(A, C), and C's parent becomes the root.
        DockNode other = (parent.first == liveTarget) ? parent.second : parent.first;
        DockNode grand = parent.parent;

        if (grand == null)
        {
            // When the parent split was the root, the sibling becomes the new root.
            DockRoot.instance.root = other;
            other?.SetParent(null);
        }
        else
        {
            if (grand is SplitNode gs)
            {
                if (gs.first == parent)
                    gs.first = other;
                else if (gs.second == parent)
                    gs.second = other;
            }
            other?.SetParent(grand);
        }

        // Detaches the removed split and node so they no longer reference the tree.
        parent.first = null;
        parent.second = null;
        liveTarget.SetParent(null);
    }

    public static DockNode FindNodeByWindow(DockNode node, LayoutWindow window)
    {
        if (node == null || window == null) return null;
        if (node is WindowNode wn)
        {
            // 자동 제외 대상이 아닌 창만 검색 대상을 삼는다.
            if(wn.window == window && wn.window.currentFloating == null)
                return wn;
            return null;
        }
        if (node is SplitNode sn)
        {
            var result = FindNodeByWindow(sn.first, window);
            if (result != null) return result;
            return FindNodeByWindow(sn.second, window);
        }
        return null;
    }

    /// <summary>
    /// Depth-first search, first child before second, for the first docked window whose rect
    /// contains the screen point.
    /// </summary>
    public static DockNode FindNodeAtPosition(DockNode node, Vector2 screenPos)
    {
        if (node == null) return null;
        if (node is SplitNode sn)
        {
            var result = FindNodeAtPosition(sn.first, screenPos);
            if (result != null) return result;
            return FindNodeAtPosition(sn.second, screenPos);
        }
        if (node is WindowNode wn)
        {
            if(wn.window == null || wn.window.currentFloating != null)
                return null;

            // 공유 DockBase 기준좌표와 맞지 않게 창 기준 말고 노드 자신의 레이아웃 기준으로 판단함.
            RectTransform localRect = wn.rect != null ? wn.rect : wn.window.GetComponent<RectTransform>();
            wn.rect = localRect;

            if (localRect != null && RectTransformUtility.RectangleContainsScreenPoint(localRect, screenPos))
                return wn;
        }
        return null;
    }

    public static DropType GetDropType(RectTransform target, Vector2 mousePos)
    {
        // 마우스 좌표를 타깃의 로컬 좌표로 변환한다
        RectTransformUtility.ScreenPointToLocalPointInRectangle(target, mousePos, null, out Vector2 localPoint);

        Rect rect = target.rect;

        // The local point is normalized against the rect, measured from a top-left pivot with y
        // growing downward. Example: width 500 with x 50 gives 0.1, which is Left. Left and Right
        // are tested first, so corner zones count as horizontal drops.
        float x = localPoint.x / rect.width;
        float y = -localPoint.y / rect.height;

        if (x < edgeSize) return DropType.Left;
        if (x > 1 - edgeSize) return DropType.Right;
        if (y < edgeSize) return DropType.Top;
        if (y > 1 - edgeSize) return DropType.Bottom;
        return DropType.Center;
    }

    public static bool IsPointerOverDockBase(Vector2 screenPos)
    {
        if (DockRoot.instance == null) return false; 
        // Checks against DockRoot's own RectTransform.
        RectTransform rectDockBase = DockRoot.instance.GetComponent<RectTransform>();
        return RectTransformUtility.RectangleContainsScreenPoint(rectDockBase, screenPos);
    }
}
