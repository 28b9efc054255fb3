// Stand-in for Unity's UnityEvents, uGUI (Graphic, Image, RawImage, Selectable, Button, Toggle, Slider,
// ScrollRect, layout) and the EventSystem (raycasts over the active graphics, pointer and drag handlers),
// with Unity's meaning. No pixels are drawn; a graphic marked dirty rebuilds its mesh at the canvas update.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() => current = this;

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>Every active graphic under the point, front-most first: later in hierarchy order draws on top.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = EngineLoop.SceneObjects(true)
                .Where(go => go.components.OfType<UI.Graphic>().Any(g => g.enabled && g.raycastTarget
                    && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)))
                .Reverse();
            raycastResults.AddRange(hits.Select(go => new RaycastResult { gameObject = go }));
        }
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { PostLayout = 2 }

    public class VertexHelper
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => positions.Count;
        public int currentIndexCount => indices.Count;

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            indices.Clear();
        }

        /// <summary>
        /// The uv0 argument is dropped. Unity's VertexHelper stores it with each vertex.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> dirty = new HashSet<Graphic>();

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        /// <summary>The mesh built at the last canvas update.</summary>
        internal readonly VertexHelper mesh = new VertexHelper();

        /// <summary>
        /// The setter only stores the color. Unity's Graphic also marks its vertices dirty when the
        /// color changes, so in this stub a color change alone never queues a mesh rebuild.
        /// </summary>
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;

        public virtual void SetVerticesDirty() { lock (dirty) dirty.Add(this); }

        protected override void OnEnable() => SetVerticesDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        internal static void RebuildDirty()
        {
            Graphic[] due;
            lock (dirty)
            {
                due = dirty.ToArray();
                dirty.Clear();
            }
            foreach (Graphic graphic in due)
            {
                if (graphic.isDestroyed || !graphic.isActiveAndEnabled || !graphic.gameObject.InScene) continue;
                try { graphic.OnPopulateMesh(graphic.mesh); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        /// <summary>A change fires onValueChanged; setting the same value fires nothing.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (clamped == m_Value) return;
            m_Value = clamped;
            if (sendCallback) onValueChanged.Invoke(clamped);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        /// <summary>
        /// This is a plain stored value in the stub, and setting it does not move the content.
        /// Unity's ScrollRect moves the content rectangle to match the new position.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
        /// <summary>
        /// The body is empty here. Unity's ScrollRect updates its bounds and scrollbars when called
        /// at PostLayout.
        /// </summary>
        public void Rebuild(CanvasUpdate executing) { }
    }

    /// <summary>With no layout components in the scene, a rebuild changes nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
