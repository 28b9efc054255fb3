// Stand-in for the Unity engine's Transform, RectTransform and RectTransformUtility: the parent chain,
// local and world placement, and Unity's rect rule for UI (a screen-space overlay canvas, no pixels drawn).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Positions here combine only the parents' rotations and positions, because this stub keeps no
    /// scale. Unity's position also applies each parent's scale.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] private Vector3 m_LocalPosition;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value
                : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else EngineLoop.RemoveRoot(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else EngineLoop.AddRoot(gameObject);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            EngineLoop.RefreshActivation(gameObject);
            EngineLoop.NotifyRectChanged(this);
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        public void SetLocalPositionAndRotation(Vector3 localPos, Quaternion localRot)
        {
            localPosition = localPos;
            localRotation = localRot;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        /// <summary>
        /// Scale is ignored here. Unity's InverseTransformPoint also undoes the transform's scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                if (ReferenceEquals(t, other)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>Adding a RectTransform to an object replaces its Transform, as in Unity.</summary>
        internal RectTransform ConvertToRect()
        {
            var rect = new RectTransform { localRotation = localRotation };
            rect.parentTransform = parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = rect;
            rect.children.AddRange(children);
            foreach (Transform child in children) child.parentTransform = rect;
            gameObject.Attach(rect);
            isDestroyed = true;
            return rect;
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 lastSize;

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; EngineLoop.NotifyRectChanged(this); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; EngineLoop.NotifyRectChanged(this); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; EngineLoop.NotifyRectChanged(this); } }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
                sizeDelta -= offset;
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_AnchoredPosition += Vector2.Scale(offset, pivot);
                sizeDelta += offset;
            }
        }

        /// <summary>A root canvas covers the screen, bottom-left (0,0) to (Screen.width, Screen.height).</summary>
        private bool IsRootCanvas => parentTransform == null && gameObject.hasCanvas;

        private Rect ParentRect => parentTransform is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>Relative to this rect's pivot, from the anchors inside the parent's rect plus sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                if (IsRootCanvas) return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height);
                Rect parentRect = ParentRect;
                Vector2 size = Vector2.Scale(parentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's place in the parent's space, whose origin is the parent's pivot.</summary>
        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                Rect parentRect = ParentRect;
                Vector2 min = new Vector2(parentRect.x, parentRect.y);
                Vector2 anchorLow = min + Vector2.Scale(parentRect.size, anchorMin);
                Vector2 anchorHigh = min + Vector2.Scale(parentRect.size, anchorMax);
                return anchorLow + Vector2.Scale(anchorHigh - anchorLow, pivot) + anchoredPosition;
            }
            set => m_AnchoredPosition += (Vector2)value - (Vector2)localPosition;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Overlay canvas: the camera is null and screen points are canvas points.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera and the rect's rotation are ignored, and the result is always true. Unity
            // maps the screen point through the rect's full transform into its local space, so a
            // rotated or scaled rect gives a different point there.
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        /// <summary>
        /// Containment likewise only offsets the point by the rect's position and ignores the
        /// camera. Rotation and scale change nothing here, unlike in Unity.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.rect.Contains(screenPoint - (Vector2)rect.position);
    }
}
