/*
 * Renders one target's model into a window through a camera that orbits a pivot. ModelWindow
 * supplies its RawImage, the render texture size and depth, the background color and a culling
 * layer chosen by WindowMode. It takes the pivot position from the target's HeatmapSensorManager
 * and attaches a ModelCameraController to the camera object it is given. The controller registers
 * that camera under the window's targetId. It accepts mouse input only while the pointer is over
 * the window and the window is topmost, and it keeps the camera at a clamped distance along local
 * Z.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// 마우스 왼클 회전, 우클 회전, 마우스 휠 줌-in/out만 가능
/// <summary>
/// Orbits the pivot with left drag, rolls it about the view axis with right drag, and zooms with
/// the wheel.
/// </summary>
public class ModelCameraController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ModelWindow modelWindow;
    [SerializeField] private Transform pivot;

    [Header("Settings")]
    [SerializeField] private float rotateSpeed = 5f; // 카메라 회전 속도

    [SerializeField] private float zoomSpeed = 5f; // 카메라 줌 속도
    private const float MinDistance = 20f; //카메라 최소거리 조절
    private const float MaxDistance = 50f; //카메라 최대거리 조절

    bool isDragging = false; // 드래그 중인지 아닌지
    /// <summary>
    /// Left and right drags exclude each other, because a press starts one only while the other is
    /// inactive.
    /// </summary>
    bool isRollDragging = false;

    [Header("State")]
    [SerializeField] private float distance = 30f; //초기 카메라 거리

    Camera myCamera;

    private void Awake() {
        myCamera = GetComponent<Camera>();
    }

    public void Initialize(ModelWindow ownerWindow, Transform pivotTarget)
    {
        modelWindow = ownerWindow;
        pivot = pivotTarget;
        // The serialized starting distance is forced into the 20 to 50 range before it is first
        // applied.
        distance = Mathf.Clamp(distance, MinDistance, MaxDistance);
        isDragging = false;
        RenderCameraIDManager.instance.Register(myCamera, ownerWindow.targetId);
        UpdateCameraPosition();
    }

    void OnDisable()
    {
        // Both drag flags are cleared so a button released while the component is disabled does
        // not leave a drag running after it is re-enabled.
        RenderCameraIDManager.instance?.Unregister(myCamera);
        isDragging = false;
        isRollDragging = false;
    }

    void Update()
    {
        if (!CanControlCamera()) return;

        HandleZoomInput();
        HandleDragInput();

        // 카메라 왼클 누른 채로 회전
        if (isDragging)
        {
            Rotate();
            // Returning here means an orbit and a roll never both apply in the same frame.
            return;
        }

        // 카메라 우클 누른 채로 회전
        if (isRollDragging)
        {
            RollCamera();
        }
    }

    bool CanControlCamera()
    {
        return pivot != null && modelWindow != null;
    }

    bool CanReceiveInput()
    {
        return modelWindow.IsPointerOverWindow() && modelWindow.IsTopMostWindow();
    }

    void HandleDragInput()
    {
        if (Input.GetMouseButtonDown(0) && !isRollDragging)
        {
            // A drag starts only if the press lands on this window while it is topmost, but
            // releasing the button anywhere ends it.
            isDragging = CanReceiveInput();
        }

        if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        if (Input.GetMouseButtonDown(1) && !isDragging)
        {
            isRollDragging = CanReceiveInput();
        }
        
        if (Input.GetMouseButtonUp(1))
        {
            isRollDragging = false;
        }
    }

    void Rotate()
    {
        float mouseX = Input.GetAxis("Mouse X") * rotateSpeed;
        float mouseY = Input.GetAxis("Mouse Y") * rotateSpeed;
        
        pivot.Rotate(Vector3.up, mouseX, Space.World);
        // Yaw turns around world up and pitch turns around the pivot's own right axis, so
        // horizontal drags keep a fixed vertical while vertical drags tilt the model.
        pivot.Rotate(Vector3.right, -mouseY, Space.Self);
    }

    void RollCamera()
    {
        float mouseX = Input.GetAxis("Mouse X") * rotateSpeed;
        
        // The camera looks along the pivot's local Z, so turning around it rolls the view.
        pivot.Rotate(Vector3.forward, mouseX, Space.Self);
    }

    void HandleZoomInput()
    {
        if (!CanReceiveInput()) return;

        float scroll = Input.GetAxis("Mouse ScrollWheel");
        // Tiny wheel values are ignored so the position is not rewritten every frame without real
        // scrolling.
        if (Mathf.Abs(scroll) <= 0.001f) return;

        // A positive scroll moves the camera closer: 0.1 times speed 5 takes 0.5 units off the
        // distance, and the result is then clamped to 20 to 50.
        distance -= scroll * zoomSpeed;
        distance = Mathf.Clamp(distance, MinDistance, MaxDistance);
        UpdateCameraPosition();
    }

    void UpdateCameraPosition() // ==> 카메라 거리 조절
    {
        // Only the local position changes, so a distance of 30 puts the camera at (0, 0, -30) in
        // its parent's space.
        transform.localPosition = new Vector3(0f, 0f, -distance);
    }
}


public class ModelWindow : RenderCameraWindowBase
{
    [Header("References")]
    [SerializeField] RawImage rawImage;
    [SerializeField] Toggle axisGizmoToggle;

    [Header("Settings")]
    [SerializeField] Vector2Int renderTextureSize = new Vector2Int(1024, 1024);
    [SerializeField] Color backgroundColor = Color.black;

    [Header("Runtime")]
    [SerializeField] RenderTexture renderTexture;

    protected override RawImage WindowRawImage
    {
        get { return rawImage; }
        set { rawImage = value; }
    }

    protected override Toggle AxisGizmoToggle
    {
        get { return axisGizmoToggle; }
    }

    protected override RenderTexture WindowRenderTexture
    {
        get { return renderTexture; }
        set { renderTexture = value; }
    }

    protected override Vector2Int RenderTextureSize
    {
        get { return renderTextureSize; }
    }

    protected override int RenderTextureDepth
    {
        // A 16-bit depth buffer is used for the window's render texture.
        get { return 16; }
    }

    protected override Color CameraBackgroundColor
    {
        get { return backgroundColor; }
    }

    public override void Initialize(string windowName, WindowType windowType, WindowMode windowMode, uint targetID = 0)
    {
        base.Initialize(windowName, windowType, windowMode, targetID);
        RefreshCameraState();
    }

    protected override bool TryGetBaseCullingMask(out int cullingMask)
    {
        // Each listed mode maps to one named layer; any other mode returns false with a mask of 0.
        switch (windowMode)
        {
            case WindowMode.ProtoType:
                cullingMask = LayerMask.GetMask("Ptype");
                return true;
            case WindowMode.Index:
                cullingMask = LayerMask.GetMask("Index");
                return true;
            case WindowMode.Thumb:
                cullingMask = LayerMask.GetMask("Thumb");
                return true;
            case WindowMode.Gripper:
                cullingMask = LayerMask.GetMask("Gripper");
                return true;
            default:
                cullingMask = 0;
                return false;
        }
    }

    protected override bool TryGetPivotPosition(out Vector3 pivotPosition)
    {
        pivotPosition = Vector3.zero;

        HeatmapSensorManager manager;
        // The pivot is unavailable when no manager is registered for this target or the manager
        // has no cameraPivot.
        if (HeatmapSensorManager.instances == null ||
            !HeatmapSensorManager.instances.TryGetValue(targetId, out manager) ||
            manager == null ||
            manager.cameraPivot == null)
        {
            return false;
        }

        pivotPosition = manager.cameraPivot.position;
        return true;
    }

    protected override void AttachCameraController(GameObject cameraObject, Transform pivotTransform)
    {
        ModelCameraController controller = cameraObject.AddComponent<ModelCameraController>();
        controller.Initialize(this, pivotTransform);
    }
}
