/*
 * Renders a scene view into a RawImage through an offscreen camera rig; subclasses supply its
 * culling mask, pivot position, controller and texture settings. Awake finds the RawImage, makes
 * or recreates the render texture and hooks the axis toggle. RefreshCameraState then builds the
 * rig on demand, moves the pivot, applies the axis overlay and matches the texture to the image
 * size. The rig is a pivot holding the main camera, which holds a URP overlay camera that draws
 * only the axis layer. The rig is torn down on disable and destroy; the texture is destroyed only
 * if this class made it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public abstract class RenderCameraWindowBase : LayoutWindow
{
    [Header("Runtime State")]
    protected Camera cam;
    protected Camera axisCam;
    protected Transform pivot;
    /// <summary>
    /// Filled by the subclass when the rig is built; ApplyAxisGizmoState resets the main camera to
    /// it each time.
    /// </summary>
    protected int baseCullingMask;
    /// <summary>
    /// True only while the current texture was created here; only then do release and resize
    /// destroy it, so an assigned texture is left alone.
    /// </summary>
    protected bool ownsRenderTexture;

    protected abstract RawImage WindowRawImage { get; set; }

    protected abstract Toggle AxisGizmoToggle { get; }
    protected abstract RenderTexture WindowRenderTexture { get; set; }
    protected abstract Vector2Int RenderTextureSize { get; }
    protected abstract int RenderTextureDepth { get; }

    protected virtual Color CameraBackgroundColor => Color.black;
    protected virtual string AxisLayerName => "Axis";
    protected virtual Vector3 DefaultCameraLocalPosition => new Vector3(0f, 0f, -30f);
    protected virtual Quaternion DefaultCameraLocalRotation => Quaternion.identity;

    protected abstract bool TryGetBaseCullingMask(out int cullingMask);
    protected abstract bool TryGetPivotPosition(out Vector3 pivotPosition);
    protected abstract void AttachCameraController(GameObject cameraObject, Transform pivotTransform);

    protected override void Awake()
    {
        base.Awake();
        ResolveReferences();
        EnsureRenderTexture();
        BindUiEvents();
    }

    /// <summary>
    /// Only the rig goes; the texture stays, and a later RefreshCameraState builds a new rig.
    /// </summary>
    protected virtual void OnDisable()
    {
        DestroyCameraRig();
    }

    protected virtual void OnDestroy()
    {
        UnbindUiEvents();
        DestroyCameraRig();
        ReleaseRenderTexture();
    }

    /// <summary>
    /// Does nothing until the rig and RawImage exist, since UpdateAspect checks both.
    /// </summary>
    protected virtual void OnRectTransformDimensionsChange()
    {
        UpdateAspect();
    }

    /// <summary>
    /// Order matters: the texture must exist before the rig so the new camera targets it, and the
    /// pivot must exist before it can be moved.
    /// </summary>
    protected void RefreshCameraState()
    {
        if (!WindowRawImage) return;

        EnsureRenderTexture();
        CreateCameraRigIfNeeded();
        ApplyTargetPivotPosition();
        ApplyAxisGizmoState();
        UpdateAspect();
    }

    public bool IsPointerOverWindow()
    {
        // A null camera treats the rect as being on a screen-space overlay canvas.
        return WindowRawImage &&
               RectTransformUtility.RectangleContainsScreenPoint(
                   WindowRawImage.rectTransform,
                   Input.mousePosition,
                   null);
    }

    public bool IsTopMostWindow()
    {
        if (!WindowRawImage || EventSystem.current == null)
            return false;

        var pointerEventData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        var hits = new System.Collections.Generic.List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, hits);

        // Only the frontmost hit counts; the window is topmost when that hit is the RawImage or
        // one of its children.
        if (hits.Count > 0)
        {
            return hits[0].gameObject.transform.IsChildOf(WindowRawImage.transform);
        }

        return false;
    }

    private void ResolveReferences()
    {
        if (!WindowRawImage)
            WindowRawImage = GetComponentInChildren<RawImage>();

        if (!WindowRawImage)
        {
            Debug.LogError($"{GetType().Name}: RawImage 컴포넌트를 찾을 수 없습니다.", this);
            return;
        }

        // An assigned texture is shown right away; otherwise EnsureRenderTexture creates one and
        // assigns it next.
        if (WindowRenderTexture)
            WindowRawImage.texture = WindowRenderTexture;
    }

    private void BindUiEvents()
    {
        if (AxisGizmoToggle == null)
        {
            Debug.LogWarning($"{GetType().Name}: axisGizmoToggle이 연결되지 않았습니다. 에디터에서 직접 연결해야 합니다.", this);
            return;
        }

        AxisGizmoToggle.onValueChanged.AddListener(OnAxisGizmoToggleChanged);
    }

    private void UnbindUiEvents()
    {
        if (AxisGizmoToggle)
            AxisGizmoToggle.onValueChanged.RemoveListener(OnAxisGizmoToggleChanged);
    }

    protected void EnsureRenderTexture()
    {
        if (!WindowRenderTexture)
        {
            // Sizes under 64 are raised to 64, so a 0 x 0 setting still yields a 64 x 64 texture.
            int width = Mathf.Max(64, RenderTextureSize.x);
            int height = Mathf.Max(64, RenderTextureSize.y);

            WindowRenderTexture = new RenderTexture(width, height, RenderTextureDepth, RenderTextureFormat.ARGB32)
            {
                name = $"{GetType().Name}RT_{GetInstanceID()}"
            };
            WindowRenderTexture.Create();
            ownsRenderTexture = true;
        }
        else if (!WindowRenderTexture.IsCreated())
        {
            WindowRenderTexture.Create();
        }

        if (WindowRawImage)
            WindowRawImage.texture = WindowRenderTexture;
    }

    private void ReleaseRenderTexture()
    {
        if (!WindowRenderTexture || !ownsRenderTexture)
            return;

        if (WindowRenderTexture.IsCreated())
            WindowRenderTexture.Release();

        Destroy(WindowRenderTexture);
        WindowRenderTexture = null;
        ownsRenderTexture = false;
    }

    private void CreateCameraRigIfNeeded()
    {
        if (cam)
            return;

        // With no mask from the subclass no rig is built and cam stays null, so every later
        // RefreshCameraState tries again.
        if (!TryGetBaseCullingMask(out baseCullingMask))
        {
            Debug.LogError($"{GetType().Name}: 지원되지 않는 Target ID (0x{targetId:X3})입니다.", this);
            return;
        }

        var pivotObj = new GameObject($"{GetType().Name}Pivot");
        pivot = pivotObj.transform;
        // With the pivot turned 180 degrees about Y, the default local position (0,0,-30) puts the
        // camera 30 units along world +Z from the pivot, facing -Z back at it.
        pivot.localRotation = Quaternion.Euler(0f, 180f, 0f);

        var camObj = new GameObject($"{GetType().Name}Camera");
        camObj.transform.SetParent(pivot, false);

        cam = camObj.AddComponent<Camera>();
        cam.targetTexture = WindowRenderTexture;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = CameraBackgroundColor;
        cam.cullingMask = baseCullingMask;

        AttachCameraController(camObj, pivot);

        var axisObj = new GameObject($"{GetType().Name}AxisCamera");
        axisObj.transform.SetParent(cam.transform, false);
        axisCam = axisObj.AddComponent<Camera>();
        ConfigureAxisCamera();
        // The overlay starts off; ApplyAxisGizmoState turns it on from the toggle.
        axisCam.enabled = false;

        ApplyCameraTransform();
    }

    private void ConfigureAxisCamera()
    {
        if (!cam || !axisCam)
            return;

        // CopyFrom takes all main camera settings, so the following lines override what must
        // differ: no target, depth-only clear, axis layer only, drawn one depth step above.
        axisCam.CopyFrom(cam);
        axisCam.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        axisCam.targetTexture = null;
        axisCam.clearFlags = CameraClearFlags.Depth;
        axisCam.backgroundColor = Color.clear;
        axisCam.cullingMask = LayerMask.GetMask(AxisLayerName);
        axisCam.depth = cam.depth + 1f;

        var baseData = cam.GetUniversalAdditionalCameraData();
        var axisData = axisCam.GetUniversalAdditionalCameraData();

        // URP draws an overlay camera only through a base camera's stack; the Contains check stops
        // repeat calls from adding it twice.
        baseData.renderType = CameraRenderType.Base;
        axisData.renderType = CameraRenderType.Overlay;

        if (!baseData.cameraStack.Contains(axisCam))
            baseData.cameraStack.Add(axisCam);
    }

    private void ApplyCameraTransform()
    {
        if (!cam)
            return;

        cam.transform.localPosition = DefaultCameraLocalPosition;
        cam.transform.localRotation = DefaultCameraLocalRotation;
    }

    private void ApplyTargetPivotPosition()
    {
        if (!pivot)
            return;

        if (TryGetPivotPosition(out var pivotPosition))
        {
            pivot.position = pivotPosition;
        }
        else
        {
            Debug.LogWarning($"{GetType().Name}: targetId 0x{targetId:X3}의 카메라 pivot을 찾지 못했습니다.", this);
        }
    }

    private void UpdateAspect()
    {
        if (!cam || !WindowRawImage)
            return;

        // For a 300.4 x 199.6 rect the texture becomes 300 x 200; a 40 x 40 rect gives 64 x 64.
        Rect r = WindowRawImage.rectTransform.rect;

        // Zero or negative sizes, as during layout, leave the texture unchanged.
        if (r.height <= 0f || r.width <= 0f)
            return;

        int w = Mathf.Max(64, Mathf.RoundToInt(r.width));
        int h = Mathf.Max(64, Mathf.RoundToInt(r.height));

        // Same size means no reallocation.
        if (WindowRenderTexture && WindowRenderTexture.width == w && WindowRenderTexture.height == h)
            return;

        ResizeRenderTexture(w, h);
    }

    private void ResizeRenderTexture(int width, int height)
    {
        // The old texture is destroyed only when owned; an assigned one is just dropped.
        if (ownsRenderTexture && WindowRenderTexture)
        {
            if (WindowRenderTexture.IsCreated())
                WindowRenderTexture.Release();

            Destroy(WindowRenderTexture);
        }

        WindowRenderTexture = new RenderTexture(width, height, RenderTextureDepth, RenderTextureFormat.ARGB32)
        {
            name = $"{GetType().Name}RT_{GetInstanceID()}"
        };

        WindowRenderTexture.Create();
        ownsRenderTexture = true;

        if (WindowRawImage)
            WindowRawImage.texture = WindowRenderTexture;

        // The camera still points at the old texture, so it must be repointed.
        cam.targetTexture = WindowRenderTexture;
    }

    private void ApplyAxisGizmoState()
    {
        if (!cam)
            return;

        // Resets the main camera each time so only the overlay draws the axis layer.
        cam.cullingMask = baseCullingMask;

        if (!axisCam)
            return;

        // Reconfiguring recopies any main camera settings changed since the rig was built.
        ConfigureAxisCamera();
        // Stays off when no toggle is assigned.
        axisCam.enabled = AxisGizmoToggle && AxisGizmoToggle.isOn;
    }

    private void OnAxisGizmoToggleChanged(bool _)
    {
        ApplyAxisGizmoState();
    }

    private void DestroyCameraRig()
    {
        // The axis camera is a child of the camera object and goes with it; the pivot is then
        // destroyed on its own.
        if (cam)
        {
            Destroy(cam.gameObject);
            cam = null;
            axisCam = null;
        }

        if (pivot)
        {
            Destroy(pivot.gameObject);
            pivot = null;
        }
    }
}
