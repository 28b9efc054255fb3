/*
 * A render camera window for the contact point view. It gives its base class a RawImage, an axis
 * gizmo toggle and a square 1024 render texture with a 16-bit depth buffer. It also attaches a
 * ContactPointCameraController to the camera object passed to AttachCameraController. The culling
 * mask is chosen by windowMode, and the camera pivot position comes from ContactPointManager for
 * this window's targetId. The window registers with the manager on enable and unregisters on both
 * disable and destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContactPointWindow : RenderCameraWindowBase
{
    [Header("UI References")]
    public RawImage rawImage;
    [SerializeField] private Toggle axisGizmoToggle;

    [Header("Runtime Resources")]
    public RenderTexture renderTexture;

    [Header("Render Settings")]
    private const int DefaultRenderTextureSize = 1024;
    private const int DefaultRenderTextureDepth = 16;

    /// <summary>
    /// These overrides expose the serialized fields to the base class, which can also replace the
    /// image and texture through the setters.
    /// </summary>
    protected override RawImage WindowRawImage
    {
        get
        {
            return rawImage;
        }

        set
        {
            rawImage = value;
        }
    }

    protected override Toggle AxisGizmoToggle
    {
        get
        {
            return axisGizmoToggle;
        }
    }

    protected override RenderTexture WindowRenderTexture
    {
        get
        {
            return renderTexture;
        }

        set
        {
            renderTexture = value;
        }
    }

    protected override Vector2Int RenderTextureSize
    {
        get
        {
            // Square texture; both sides use the same constant.
            return new Vector2Int(DefaultRenderTextureSize, DefaultRenderTextureSize);
        }
    }

    protected override int RenderTextureDepth
    {
        get
        {
            return DefaultRenderTextureDepth;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        windowType = WindowType.ContactPoint;
    }

    private void OnEnable()
    {
        ContactPointManager.instance?.RegisterWindow(this);
    }

    public override void Initialize(string windowName, WindowType windowType, WindowMode windowMode, uint targetID = 0)
    {
        base.Initialize(windowName, windowType, windowMode, targetID);
        // Runs after base.Initialize, so the refresh sees the name, type, mode and target values
        // the base has just received.
        RefreshCameraState();
    }

    protected override void OnDisable()
    {
        // Unregisters before the base teardown runs.
        ContactPointManager.instance?.UnregisterWindow(this);
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        // Unregistration is repeated here as well as in OnDisable, so the manager may receive it
        // twice for one window.
        ContactPointManager.instance?.UnregisterWindow(this);
        base.OnDestroy();
    }

    protected override bool TryGetBaseCullingMask(out int cullingMask)
    {
        // Each mode shows its own contact point layer together with the mode's general layer.
        // Unknown modes return false with a mask of 0.
        switch (windowMode)
        {
            case WindowMode.ProtoType:
                cullingMask = LayerMask.GetMask("Contact Point Ptype", "Ptype");
                return true;
            case WindowMode.Index:
                cullingMask = LayerMask.GetMask("Contact Point Index", "Index");
                return true;
            case WindowMode.Thumb:
                cullingMask = LayerMask.GetMask("Contact Point Thumb", "Thumb");
                return true;
            case WindowMode.Gripper:
                cullingMask = LayerMask.GetMask("Contact Point Gripper", "Gripper");
                return true;
            default:
                cullingMask = 0;
                return false;
        }
    }

    protected override bool TryGetPivotPosition(out Vector3 pivotPosition)
    {
        // Stays at zero whenever no manager exists or the manager has no pivot for this target.
        pivotPosition = Vector3.zero;

        return ContactPointManager.instance != null &&
            ContactPointManager.instance.TryGetCameraPivotPosition(targetId, out pivotPosition);
    }

    protected override void AttachCameraController(GameObject cameraObject, Transform pivotTransform)
    {
        // When the object is active, AddComponent runs the controller's Awake first, which the
        // controller needs to find its Camera before Initialize registers it.
        ContactPointCameraController controller = cameraObject.AddComponent<ContactPointCameraController>();
        controller.Initialize(this, pivotTransform);
    }
}
