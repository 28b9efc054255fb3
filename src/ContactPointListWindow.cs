/*
 * A text panel that lists the contact points for this window's targetId and rebuilds the text
 * every frame from ContactPointManager. Each line shows a numbered point, the triangle indices
 * when the manager has a triangle for that point, and coordinates to two decimals, or "None". The
 * window registers with the manager while enabled. Its start and stop buttons forward logging
 * requests for the same id, and disabling the window stops logging before it unregisters.
 */
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ContactPointListWindow : LayoutWindow
{
    [Header("Runtime State")]
    private readonly StringBuilder sb = new StringBuilder(512);

    [Header("UI References")]
    public TMP_Text valueText;

    [SerializeField] private Button startLogButton;
    [SerializeField] private Button stopLogButton;

    protected override void Awake()
    {
        base.Awake();
        windowType = WindowType.ContactPointList;
        ResolveReferences();
        BindUiEvents();
    }

    private void Start()
    {
        RefreshText();
        // Forces the text's parent layout to resize to the first content right away; this assumes
        // the parent has a RectTransform.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)valueText.transform.parent);
    }

    private void OnEnable()
    {
        ContactPointManager.instance?.RegisterWindow(this);
    }

    private void Update()
    {
        RefreshText();
    }

    private void OnDisable()
    {
        // Logging for this target is stopped before unregistering, so hiding the window also ends
        // any running log.
        StopLogging();
        ContactPointManager.instance?.UnregisterWindow(this);
    }

    private void OnDestroy()
    {
        UnbindUiEvents();
    }

    private void ResolveReferences()
    {
        if (valueText == null)
        {
            // Fallback: the first TMP_Text among the children, including inactive ones.
            valueText = GetComponentInChildren<TMP_Text>(true);
        }

        if (startLogButton == null || stopLogButton == null)
        {
            Button[] buttons = GetComponentsInChildren<Button>(true);

            if (startLogButton == null)
            {
                // Buttons are matched by a case-insensitive substring of their GameObject name;
                // the first match wins. Stop accepts either "Stop" or "End".
                startLogButton = buttons.FirstOrDefault(button =>
                    button.name.IndexOf("Start", StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (stopLogButton == null)
            {
                stopLogButton = buttons.FirstOrDefault(button =>
                    button.name.IndexOf("Stop", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    button.name.IndexOf("End", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }
    }

    private void BindUiEvents()
    {
        // A button that could not be resolved is simply not bound; UnbindUiEvents in OnDestroy
        // removes the same listeners.
        startLogButton?.onClick.AddListener(StartLogging);
        stopLogButton?.onClick.AddListener(StopLogging);
    }

    private void UnbindUiEvents()
    {
        startLogButton?.onClick.RemoveListener(StartLogging);
        stopLogButton?.onClick.RemoveListener(StopLogging);
    }

    public void StartLogging()
    {
        ContactPointManager.instance?.StartLogging(targetId);
    }

    public void StopLogging()
    {
        ContactPointManager.instance?.StopLogging(targetId);
    }

    private void RefreshText()
    {
        if (!TryGetContactPointData(out Vector3?[] points))
        {
            // With no data, the panel is cleared instead of keeping stale text.
            if (valueText != null)
                valueText.text = string.Empty;
            return;
        }

        sb.Clear();

        for (int pointIndex = 0; pointIndex < points.Length; pointIndex++)
        {
            AppendPointLine(pointIndex, points[pointIndex]);
            // Every line, including the last, ends with a newline.
            sb.Append('\n');
        }

        valueText.text = sb.ToString();
    }

    private bool TryGetContactPointData(out Vector3?[] points)
    {
        points = null;

        if (valueText == null ||
            ContactPointManager.instance == null)
        {
            return false;
        }

        // Reports no data when the manager has none, or when it returns a null or empty array.
        return ContactPointManager.instance.TryGetContactPoints(targetId, out points) &&
            points != null &&
            points.Length > 0;
    }

    private void AppendPointLine(int pointIndex, Vector3? point)
    {
        AppendPointHeader(pointIndex);

        if (point.HasValue)
        {
            Vector3 value = point.Value;
            // Example: (1.234, -0.5, 2) is written as "(X=1.23, Y=-0.50, Z=2.00)".
            sb.Append($"(X={value.x:F2}, Y={value.y:F2}, Z={value.z:F2})");
            return;
        }

        sb.Append("None");
    }

    private void AppendPointHeader(int pointIndex)
    {
        if (ContactPointManager.instance != null &&
            ContactPointManager.instance.TryGetTriangleForPoint(targetId, pointIndex, out Triangle triangle))
        {
            // The point number is 1-based and two digits, so index 0 becomes "Point 01". The
            // fourth index is added only when nonzero, giving for example "(3, 5, 7)" or "(3, 5,
            // 7, 9)".
            sb.Append($"Point {pointIndex + 1:00} ({triangle.a}, {triangle.b}, {triangle.c}");

            if (triangle.d != 0)
                sb.Append($", {triangle.d}");

            sb.Append(") : ");
            return;
        }

        // Used when there is no manager or no triangle mapped to this point.
        sb.Append($"Point {pointIndex + 1:00} : ");
    }
}
