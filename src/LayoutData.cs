/*
 * Serializable form of the dock layout tree. NodeData tags each node as Split or Window and
 * carries the matching payload. SplitNodeData holds a direction, a ratio clamped to the dock rules
 * and up to two child NodeData, and WindowNodeData names the window to respawn.
 * TryPrepareForRestore normalizes a node and then validates it, and its checks decide which saved
 * nodes DockSerializer rebuilds.
 */
using System;
using UnityEngine;

[Serializable]
public class NodeData
{
    [Header("Node Info")]
    public NodeType type = NodeType.Unknown;

    [Header("Payload")]
    public SplitNodeData split;
    public WindowNodeData window;

    public bool IsSplitNode => type == NodeType.Split;
    public bool IsWindowNode => type == NodeType.Window;
    public bool IsSupportedNodeType => IsSplitNode || IsWindowNode;

    /// <summary>
    /// Exactly one payload must be set and it must match type, so a Split node that also carries a
    /// window payload fails.
    /// </summary>
    public bool HasConsistentPayload()
    {
        if (IsSplitNode)
        {
            return split != null && window == null;
        }

        if (IsWindowNode)
        {
            return window != null && split == null;
        }

        return false;
    }

    /// <summary>
    /// Clears whichever payload does not fit the type, so a node holding both passes the
    /// consistency check afterwards, while a missing matching payload still fails it.
    /// </summary>
    public void NormalizePayload()
    {
        if (IsSplitNode)
        {
            window = null;
            split?.Normalize();
            return;
        }

        if (IsWindowNode)
        {
            split = null;
            return;
        }

        split = null;
        window = null;
    }

    public bool TryPrepareForRestore(out string failureReason)
    {
        if (!IsSupportedNodeType)
        {
            failureReason = $"지원하지 않는 NodeType입니다. ({type})";
            return false;
        }

        // Because normalizing runs before the check, a stray extra payload is discarded and does
        // not cause rejection; only a missing payload fails here.
        NormalizePayload();

        if (!HasConsistentPayload())
        {
            failureReason = "NodeData payload 구성이 올바르지 않습니다.";
            return false;
        }

        // Only this node is validated here; children are checked when DockSerializer restores them
        // one by one.
        if (IsSplitNode)
        {
            return split.TryValidateForRestore(out failureReason);
        }

        return window.TryValidateForRestore(out failureReason);
    }

    public static NodeData CreateSplit(SplitNodeData splitData)
    {
        return new NodeData
        {
            type = NodeType.Split,
            split = splitData,
            window = null
        };
    }

    public static NodeData CreateWindow(WindowNodeData windowData)
    {
        return new NodeData
        {
            type = NodeType.Window,
            split = null,
            window = windowData
        };
    }
}

// 구획 슬라이드(스플릿) 데이터
[Serializable]
public class SplitNodeData
{
    [Header("Split Info")]
    public SplitDirection direction;
    public float ratio = DockLayoutRules.DefaultSplitRatio;
    [Header("Split Children")]
    public NodeData first;
    public NodeData second;

    /// <summary>
    /// One child is enough to restore, because DockSerializer collapses the split into that child.
    /// </summary>
    public bool HasAnyChild => first != null || second != null;

    public void Normalize()
    {
        ratio = DockLayoutRules.ClampSplitRatio(ratio);
    }

    public bool TryValidateForRestore(out string failureReason)
    {
        // Enum.IsDefined rejects a numeric value that matches no named member, such as an
        // out-of-range number read from a save.
        if (!Enum.IsDefined(typeof(SplitDirection), direction))
        {
            failureReason = $"지원하지 않는 SplitDirection 값입니다. ({direction})";
            return false;
        }

        if (!HasAnyChild)
        {
            failureReason = "SplitNodeData에 복원할 자식 노드가 없습니다.";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    public static SplitNodeData Create(SplitDirection direction, float ratio, NodeData first, NodeData second)
    {
        SplitNodeData splitData = new SplitNodeData
        {
            direction = direction,
            ratio = ratio,
            first = first,
            second = second
        };

        // The ratio is clamped at creation too, so a ratio of 0.9 is stored as 0.7.
        splitData.Normalize();
        return splitData;
    }
}

// Window 데이터
[Serializable]
public class WindowNodeData
{
    [Header("Window Identity")]
    public WindowType windowType;
    public WindowMode windowMode;
    public uint targetId;

    public bool TryValidateForRestore(out string failureReason)
    {
        // None is a defined member but is still refused.
        if (!Enum.IsDefined(typeof(WindowType), windowType) || windowType == WindowType.None)
        {
            failureReason = $"지원하지 않는 WindowType 값입니다. ({windowType})";
            return false;
        }

        if (!Enum.IsDefined(typeof(WindowMode), windowMode))
        {
            failureReason = $"지원하지 않는 WindowMode 값입니다. ({windowMode})";
            return false;
        }

        // Only ProtoType windows can be restored; every other defined mode fails here.
        if (windowMode != WindowMode.ProtoType)
        {
            failureReason = $"ProtoType 이외의 WindowMode는 복원할 수 없습니다. ({windowMode})";
            return false;
        }

        if (targetId == 0)
        {
            failureReason = "targetId가 0인 창은 복원할 수 없습니다.";
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    /// <summary>
    /// targetId defaults to 0, which TryValidateForRestore refuses, so a window that is to be
    /// restored needs a nonzero ID.
    /// </summary>
    public static WindowNodeData Create(WindowType windowType, WindowMode windowMode, uint targetId = 0)
    {
        return new WindowNodeData
        {
            windowType = windowType,
            windowMode = windowMode,
            targetId = targetId
        };
    }
}
