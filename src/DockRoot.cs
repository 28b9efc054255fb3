/*
 * Owns the root of a dock tree and rebuilds its UI whenever that tree changes. Start checks the
 * required references, hides the drop preview and builds once. Each call that changes the tree
 * (adding a root window, removing a window, docking by a drop type or loading serialized data)
 * replaces or edits root and then calls ReBuild. ReBuild clears the node container, builds the
 * tree under this transform and lays it out over this RectTransform's size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DockRoot : Singleton<DockRoot>
{
    [Header("Containers")]
    public RectTransform windowContainer;
    public RectTransform nodeContainer;

    [Header("Prefabs")]
    public GameObject dividerPrefab;

    [Header("Preview")]
    public RectTransform previewRect;

    [Header("Runtime State")]
    public DockNode root;

    private void Start()
    {
        if (
            windowContainer == null
            || nodeContainer == null
            || previewRect == null
        )
        {
            Debug.LogError("DockRoot: 필수 컴포넌트 누락");
            return;
        }
        
        InitializePreview();
        
        ReBuild();
    }

    private void InitializePreview()
    {
        // Anchors and pivot sit at the top-left corner, so the preview's position is measured from
        // that corner.
        previewRect.anchorMin = new(0f, 1f);
        previewRect.anchorMax = new(0f, 1f);
        previewRect.pivot = new(0f, 1f);

        previewRect.gameObject.SetActive(false);
    }

    // =========================
    // UI 재구성
    // =========================
    public void ReBuild()
    {
        if (nodeContainer == null) return;

        ClearNodeContainer();

        // With no tree, the container is still cleared, leaving only window objects.
        if (root == null) return;

        root.Build(transform);
        UpdateLayout();
    }

    private void ClearNodeContainer()
    {
        List<Transform> toRemove = new();

        foreach (Transform child in nodeContainer)
        {
            // Children carrying a LayoutWindow survive a rebuild; every other child of the
            // container is destroyed.
            if (child.GetComponent<LayoutWindow>() == null)
                toRemove.Add(child);
        }

        foreach (Transform t in toRemove)
            Destroy(t.gameObject);
    }

    public void UpdateLayout()
    {
        if (root == null) return;

        var rect = GetComponent<RectTransform>();
        // The layout area starts at the origin and uses the panel's current size; an 800 by 600
        // panel gives Rect(0, 0, 800, 600).
        var visibleRect = new Rect(
            0,
            0,
            rect.rect.width,
            rect.rect.height
        );

        root.UpdateLayout(visibleRect);
    }

    // =========================
    // 윈도우 도킹
    // =========================
    public bool TryAddRootWindow(LayoutWindow window)
    {
        if (window == null) return false;

        // Replaces any existing tree with a single-window node; earlier nodes are not kept.
        root = new WindowNode(window);
        root.SetParent(null);
        ReBuild();
        return true;
    }

    public bool TryRemoveDockedWindow(LayoutWindow window)
    {
        if (window == null || root == null)
            return false;

        // Fails without changing anything when the window is not in the current tree.
        var node = DockSystem.FindNodeByWindow(root, window);
        if (node == null)
            return false;

        DockSystem.RemoveNode(node);
        ReBuild();
        return true;
    }

    public void CloseWindowsByTargetId(uint targetId)
    {
        // Searches every LayoutWindow in the scene, docked or not, and closes each one whose
        // targetId matches.
        var windows = FindObjectsByType<LayoutWindow>(FindObjectsSortMode.None);
        foreach (var w in windows)
        {
            if (w.targetId == targetId)
                w.Close();
        }
    }

    public bool TryDockWindow(
        DockNode target,
        LayoutWindow newWindow,
        DropType dropType
    )
    {
        if (
            target == null
            || newWindow == null
        )
            return false;

        // The drop type must map to a split direction and to whether the new window goes first; if
        // it does not map, the call fails and leaves the tree unchanged.
        if (!DockSystem.TryResolveDropType(
            dropType,
            out var direction,
            out var insertFirst
        ))
            return false;

        if (!DockSystem.TrySplit(
            target,
            newWindow,
            direction,
            insertFirst,
            out _
        ))
            return false;

        ReBuild();
        return true;
    }

    public NodeData GetDockingData()
    {
        if (root == null)
            return null;

        // Returns null when there is no tree, and that null is what gets saved.
        return DockSerializer.ToData(root);
    }

    public void LoadDockingData(NodeData data)
    {
        if (data == null)
            return;

        // The loaded tree replaces root entirely.
        root = DockSerializer.ToNode(data);
        ReBuild();
    }

}
