/*
 * Orbits a camera around a pivot transform for a contact point window. Holding the left button
 * yaws and pitches the pivot, holding the right button rolls it, and the scroll wheel moves the
 * camera along its local Z between 20 and 50 units. Initialize must be called with the owning
 * window and pivot, and until then Update does nothing. Drags and zoom only start while the window
 * reports itself topmost. The camera is registered with RenderCameraIDManager under the window's
 * targetId and unregistered on disable.
 */
using UnityEngine;

public class ContactPointCameraController : MonoBehaviour
{
    [Header("Settings")]
    public float rotateSpeed = 5f;
    public float zoomSpeed = 5f;
    /// <summary>
    /// Zoom range for the camera's distance behind the pivot; ScrollEpsilon filters out scroll axis
    /// noise so idle frames skip repositioning.
    /// </summary>
    private const float MinDistance = 20f;
    private const float MaxDistance = 50f;
    private const float ScrollEpsilon = 0.001f;

    [Header("State")]
    [SerializeField] private float distance = 30f;
    private bool isDragging = false;
    private bool isRollDragging = false;

    [Header("References")]
    private ContactPointWindow contactPointWindow;
    private Transform pivot;
    private Camera myCamera;

    void Awake()
    {
        myCamera = GetComponent<Camera>();
    }

    public void Initialize(ContactPointWindow window, Transform pivotTransform)
    {
        contactPointWindow = window;
        pivot = pivotTransform;
        // Relies on Awake having already found the Camera component.
        RenderCameraIDManager.instance.Register(myCamera, window.targetId);
        UpdateCameraPosition();
    }

    void OnDisable()
    {
        RenderCameraIDManager.instance?.Unregister(myCamera);
        // Clears drag flags so a button still held when the object was disabled does not resume
        // dragging on re-enable.
        isDragging = false;
        isRollDragging = false;
    }

    void Update()
    {
        if (!CanControlCamera())
            return;

        ProcessZoom();
        ProcessDragInput();

        if (isDragging)
        {
            Rotate();
            return;
        }

        if (isRollDragging)
        {
            RollCamera();
        }
    }

    private bool CanControlCamera()
    {
        return pivot != null && contactPointWindow != null;
    }

    private void ProcessDragInput()
    {
        // A left press is ignored during a roll drag and a right press during a rotate drag, so
        // only one mode is active at a time. If both buttons go down in the same frame, the left
        // one wins because it is checked first. A press while the window is not topmost sets the
        // flag to false.
        if (Input.GetMouseButtonDown(0) && !isRollDragging)
            isDragging = contactPointWindow.IsTopMostWindow();

        if (Input.GetMouseButtonUp(0))
            isDragging = false;

        if (Input.GetMouseButtonDown(1) && !isDragging)
            isRollDragging = contactPointWindow.IsTopMostWindow();

        if (Input.GetMouseButtonUp(1))
            isRollDragging = false;
    }

    void Rotate()
    {
        // The axis delta is scaled to degrees; for example Mouse X 0.4 at speed 5 turns 2 degrees.
        // Yaw uses world up so the horizon stays level, and pitch uses the pivot's own right axis.
        float mouseX = Input.GetAxis("Mouse X") * rotateSpeed;
        float mouseY = Input.GetAxis("Mouse Y") * rotateSpeed;

        pivot.Rotate(Vector3.up, mouseX, Space.World);
        pivot.Rotate(Vector3.right, -mouseY, Space.Self);
    }

    void RollCamera()
    {
        float rollAmount = Input.GetAxis("Mouse X") * rotateSpeed;
        // The camera looks along the pivot's local Z, so turning around it rolls the view.
        pivot.Rotate(Vector3.forward, rollAmount, Space.Self);
    }

    void ProcessZoom()
    {
        if (!contactPointWindow.IsTopMostWindow())
        {
            return;
        }

        float scroll = Input.GetAxis("Mouse ScrollWheel");

        if (Mathf.Abs(scroll) <= ScrollEpsilon)
            return;

        // Scrolling forward shrinks the distance and zooms in; for example scroll 0.1 at speed 5
        // takes 30 to 29.5, and the clamp then keeps it within 20 to 50.
        distance -= scroll * zoomSpeed;
        distance = Mathf.Clamp(distance, MinDistance, MaxDistance);

        UpdateCameraPosition();
    }

    void UpdateCameraPosition()
    {
        // The camera is placed on the negative local Z axis, relative to its parent, at the
        // current distance.
        transform.localPosition = new Vector3(0f, 0f, -distance);
    }
}
