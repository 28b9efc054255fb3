/*
 * Converts between the live dock tree of SplitNode and WindowNode objects and its serializable
 * NodeData form. ToData walks the tree recursively and turns a window node with no LayoutWindow
 * into null. ToNode first has NodeData normalize and validate itself, then rebuilds splits
 * recursively and spawns each window through WindowFactory. Restoring needs
 * WindowFactory.instance, and a split whose children only partly restore is replaced by its
 * surviving child instead of failing the whole tree.
 */
using UnityEngine;

public static class DockSerializer
{
    public static NodeData ToData(DockNode node)
    {
        if (node == null)
        {
            return null;
        }

        // Any DockNode subtype other than these two is logged and serialized as null.
        if (node is SplitNode sNode)
        {
            return SerializeSplitNode(sNode);
        }

        if (node is WindowNode wNode)
        {
            return SerializeWindowNode(wNode);
        }

        Debug.LogError($"DockSerializer: 지원하지 않는 노드 타입입니다. ({node.GetType()})");
        return null;
    }

    public static DockNode ToNode(NodeData data)
    {
        if (data == null)
        {
            return null;
        }

        // TryPrepareForRestore also rewrites data: it clears the payload field that does not match
        // type and clamps a split's ratio.
        if (!data.TryPrepareForRestore(out string failureReason))
        {
            Debug.LogError($"DockSerializer: {failureReason}");
            return null;
        }

        if (data.IsSplitNode)
        {
            return DeserializeSplitNode(data.split);
        }

        return DeserializeWindowNode(data.window);
    }

    private static NodeData SerializeSplitNode(SplitNode splitNode)
    {
        // Children are serialized first by recursion, and a child that fails to serialize is
        // stored as null; SplitNodeData.Create clamps the ratio.
        return NodeData.CreateSplit(
            SplitNodeData.Create(
                splitNode.direction,
                splitNode.ratio,
                ToData(splitNode.first),
                ToData(splitNode.second)));
    }

    private static NodeData SerializeWindowNode(WindowNode windowNode)
    {
        if (windowNode.window == null)
        {
            Debug.LogError("DockSerializer: WindowNode에 연결된 LayoutWindow가 없습니다.");
            return null;
        }

        return NodeData.CreateWindow(
            WindowNodeData.Create(
                windowNode.window.windowType,
                windowNode.window.windowMode,
                windowNode.window.targetId));
    }

    private static DockNode DeserializeSplitNode(SplitNodeData splitData)
    {
        if (splitData == null)
        {
            Debug.LogError("DockSerializer: SplitNodeData가 비어 있습니다.");
            return null;
        }

        if (!DockLayoutRules.IsSplitRatioInRange(splitData.ratio))
        {
            Debug.LogWarning($"DockSerializer: split ratio {splitData.ratio} 값이 범위를 벗어나 보정되었습니다.");
        }

        splitData.Normalize();

        SplitNode splitNode = new SplitNode
        {
            direction = splitData.direction,
            ratio = splitData.ratio
        };

        // Each child is restored recursively, so a failure deep in the tree removes only that
        // branch.
        splitNode.first = ToNode(splitData.first);
        splitNode.second = ToNode(splitData.second);

        if (splitNode.first == null || splitNode.second == null)
        {
            Debug.LogWarning("DockSerializer: SplitNode 자식 중 일부를 복원하지 못해 대체 복원을 시도합니다.");
            // If first restored and second did not, first takes the split's place and the split
            // node is dropped; if neither restored, this returns null and the parent split
            // collapses in turn.
            return splitNode.first ?? splitNode.second;
        }

        // Parents are set only after both children exist, so a collapsed survivor never points at
        // the discarded split.
        splitNode.first.parent = splitNode;
        splitNode.second.parent = splitNode;

        return splitNode;
    }

    private static DockNode DeserializeWindowNode(WindowNodeData windowData)
    {
        if (windowData == null)
        {
            Debug.LogError("DockSerializer: WindowNodeData가 비어 있습니다.");
            return null;
        }

        WindowFactory factory = WindowFactory.instance;
        if (factory == null)
        {
            Debug.LogError("DockSerializer: WindowFactory 인스턴스가 아직 준비되지 않았습니다.");
            return null;
        }

        // Restoring creates real windows here, so ToNode has effects beyond building the node
        // tree.
        LayoutWindow window = factory.SpawnWindow(
            windowData.windowType,
            windowData.windowMode,
            windowData.targetId);

        if (window == null)
        {
            Debug.LogError($"DockSerializer: Window 생성에 실패했습니다. ({windowData.windowType}, {windowData.windowMode})");
            return null;
        }

        return new WindowNode(window);
    }
}
