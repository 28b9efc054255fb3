// Stand-in for the Unity engine's rendering side (Camera, Canvas, Renderer, Material, Shader, textures,
// LayerMask, ArticulationBody, the render pipeline's camera callback and URP's camera data). No pixels are
// drawn: the objects keep the values set on them, and each frame beginCameraRendering is raised per camera.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private Color m_BackgroundColor = Color.black;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_Depth;
        [SerializeField] private RenderTexture m_TargetTexture;

        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None)
            .FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public void CopyFrom(Camera other)
        {
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            cullingMask = other.cullingMask;
            depth = other.depth;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() => UI.Graphic.RebuildDirty();
    }

    public sealed class CanvasRenderer : Component { }

    public class Renderer : Component
    {
        [SerializeField] private Material m_SharedMaterial;
        private Material instance;

        public Material sharedMaterial { get => m_SharedMaterial; set => m_SharedMaterial = value; }

        /// <summary>A copy of the shared material, made on first read.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name here, unlike Unity, which appends "
                // (Instance)" to the name of the material it makes.
                if (instance == null) instance = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material((Shader)null);
                return instance;
            }
            set => instance = value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, int> globalInts = new Dictionary<int, int>();

        /// <summary>
        /// Every name gives a new Shader here, unlike Unity, which returns null when no shader of
        /// that name is found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalInt(int nameID, int value) => globalInts[nameID] = value;
        public static int GetGlobalInt(string name) => globalInts.TryGetValue(PropertyToID(name), out int value) ? value : 0;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? "Material"; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.values) values[pair.Key] = pair.Value;
        }

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetFloatArray(string name, float[] array) => values[name] = (float[])array.Clone();
        public void SetVectorArray(string name, Vector4[] array) => values[name] = (Vector4[])array.Clone();
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? Convert.ToSingle(v) : 0f;
        public float[] GetFloatArray(string name) => values.TryGetValue(name, out object v) ? (float[])v : null;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture { }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public sealed class RenderTexture : Texture
    {
        private bool created;

        /// <summary>
        /// depth and format are ignored here, unlike Unity, which keeps them in the texture's depth
        /// and format properties.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => created = true;
        public bool IsCreated() => created && !isDestroyed;
        public void Release() => created = false;
    }

    /// <summary>Layer names come from the project's settings; the host registers them.</summary>
    public struct LayerMask
    {
        private static readonly string[] names = new string[32];

        public static void DefineLayer(int layer, string name) => names[layer] = name;
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct ArticulationDrive
    {
        public float target;
    }

    public sealed class ArticulationBody : Behaviour
    {
        [SerializeField] private ArticulationDrive m_XDrive;
        public ArticulationDrive xDrive { get => m_XDrive; set => m_XDrive = value; }
    }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        internal static void RaiseBeginCameraRendering(Camera camera) =>
            beginCameraRendering?.Invoke(new ScriptableRenderContext(), camera);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public CameraRenderType renderType { get; set; }
        public List<Camera> cameraStack { get; } = new List<Camera>();
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
