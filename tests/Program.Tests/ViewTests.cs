/*
 * Checks the views that draw sensor results: the contact point list and its CSV log, the contact
 * point markers and their camera controls, the model window's render texture, its input routing
 * and its axis overlay, and how the dock tree collapses and how saved layouts are restored. Sensor
 * input comes from frames written to the bus file before StartProgram, and the UI is driven
 * through the host's text commands.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>Contact points, the model view, and the layout rules they rest on.</summary>
public class ViewTests : TestScene
{
    /// <summary>
    /// Five baseline pairs, then 25 pairs that raise sensors 0–2 of board 0x1 from 1000 to 1100,
    /// while sensor 3 and the second frame stay at baseline.
    /// </summary>
    private void PressProtoTypeSensors()
    {
        for (int i = 0; i < 5; i++) AppendFrames((0x1, U16(new[] { 1000, 1000, 1000, 1000 })), (0x2, U16(new[] { 1000, 1000, 1000 }, 25, 0)));
        for (int i = 0; i < 25; i++) AppendFrames((0x1, U16(new[] { 1100, 1100, 1100, 1000 })), (0x2, U16(new[] { 1000, 1000, 1000 }, 25, 0)));
    }

    /// <summary>
    /// Opens a window the way a user does: New, the category, the type, then the first ID preset
    /// row, which in a fresh start is the default 0x1.
    /// </summary>
    private void OpenWindow(string category, string type)
    {
        Enter("click New", "click CategoryPopup/" + category, "click TypePopup/" + type, "click IDSelectionWindow/Presets/IDPresetRow");
    }

    /// <summary>
    /// Single throws unless exactly one transform has the name, so duplicated view rigs fail the
    /// test here.
    /// </summary>
    private static Transform Named(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Single(t => t.name == name);

    [Fact]
    public void ContactPointsAreListedLoggedAndMarked()
    {
        PressProtoTypeSensors();
        // A board in the scene with no ID preset, and so no triangles, leaves the others' points alone.
        new GameObject("Board").AddComponent<HeatmapSensorManager>().Initialize(0x250);
        StartProgram();
        OpenWindow("ContactPoint", "ContactPointList");
        Click("ContactPointListWindow/StartLog");
        var list = Find<TMP_Text>("ContactPointListWindow/Body/Points");
        // The list shows each point's sensor group and its position, or None when the point has no
        // contact; the wait covers the smoothed values rising.
        RunUntil(() => list.text.Contains("Point 01 (1, 2, 3) : (X=1.00, Y=0.00, Z=0.00)"));
        Assert.Contains("Point 03 (4, 5, 6, 7) : None", list.text);
        // 21 more frames produce log rows before logging stops.
        Run(21);
        Click("ContactPointListWindow/StopLog");
        // The log file name carries the board ID, and one file is expected for the logging run.
        string[] log = File.ReadAllLines(Directory.GetFiles(Path.Combine(Folder, "SensorLogs"), "ContactPointLog_0x1_*.csv").Single());
        Assert.Equal("Time,\"Point_01 (1, 2, 3)\",\"Point_02 (2, 3, 4, 5)\",\"Point_03 (4, 5, 6, 7)\"", log[0]);
        // Each row holds the time, then one quoted (x,y,z) per point, with None for a point
        // without contact.
        Assert.EndsWith(",\"(1.0000,0.0000,0.0000)\",\"(1.5000,0.0000,0.0000)\",None", log[1]);

        OpenWindow("ContactPoint", "ContactPoint");
        // Two markers are expected, for the two points that have positions.
        RunUntil(() => Object.FindObjectsByType<Billboard>(FindObjectsSortMode.None).Length == 2, 1);
        Assert.All(Object.FindObjectsByType<Billboard>(FindObjectsSortMode.None),
            marker => Assert.Equal(LayerMask.NameToLayer("Contact Point Ptype"), marker.gameObject.layer));
        Material markerMaterial = Object.FindObjectsByType<Billboard>(FindObjectsSortMode.None)[0].GetComponent<Renderer>().material;
        Run(21);
        // Unity's == treats a destroyed object as null where Assert.Null would not, so this shows
        // that the marker's material was destroyed within the 21 frames.
        Assert.True(markerMaterial == null);

        Transform pivot = Named("ContactPointWindowPivot");
        Transform camera = Named("ContactPointWindowCamera");
        Quaternion before = pivot.rotation;
        // A left drag turns the pivot; the 0.5 scroll moves the camera from -30 to -27.5.
        Enter("mouse 480 250", "press 0", "move 20 5", "release 0", "scroll 0.5");
        Assert.NotEqual(before, pivot.rotation);
        Assert.Equal(-27.5f, camera.localPosition.z, 3);
        AssertRightDragRolls(pivot, "mouse 480 250");
    }

    /// <summary>A right-button drag turns the view around the camera's line of sight.</summary>
    private void AssertRightDragRolls(Transform pivot, string mouse)
    {
        // The line of sight must stay within 1e-4 while up moves by more than 0.1, which separates
        // a roll from a turn.
        Vector3 forward = pivot.rotation * Vector3.forward, up = pivot.rotation * Vector3.up;
        Enter(mouse, "press 1", "move 20 0", "release 1");
        Assert.True((forward - pivot.rotation * Vector3.forward).magnitude < 1e-4f);
        Assert.True((up - pivot.rotation * Vector3.up).magnitude > 0.1f);
    }

    [Fact]
    public void ModelViewRendersAtItsSizeAndTurnsOnlyWhenTopmost()
    {
        StartProgram();
        OpenWindow("Model", "Model");
        var model = Object.FindObjectsByType<ModelWindow>(FindObjectsSortMode.None).Single();
        var view = Find<UnityEngine.UI.RawImage>("ModelWindow/View");
        // A floating model window renders at 300×270.
        Assert.Equal((300, 270), (view.texture.width, view.texture.height));
        Shader.SetGlobalInt(Shader.PropertyToID("_CameraBaseID"), 0);
        Run(1);
        // Within one frame the window sets _CameraBaseID to 1, overwriting the 0 written just
        // before.
        Assert.Equal(1, Shader.GetGlobalInt("_CameraBaseID"));
        Command("drag ModelWindow/TitleBar 480 400 480 250");
        // Dropping the title bar at the screen centre docks the window, and the render texture
        // follows the docked size, 960×470.
        Assert.Equal((960, 470), (view.texture.width, view.texture.height));

        OpenWindow("Model", "Value");
        Transform pivot = Named("ModelWindowPivot");
        Quaternion before = pivot.rotation;
        Enter("mouse 480 250", "press 0", "move 20 5", "release 0", "scroll 0.5");
        // At 480,250 the floating Value window lies over the model, so the drag and scroll do not
        // reach it: the rotation is unchanged and the camera is still at -30.
        Assert.Equal(before, pivot.rotation);
        Assert.Equal(-30f, Named("ModelWindowCamera").localPosition.z, 3);

        // At 50,250 nothing covers the model, so the same input turns it and zooms to -27.5.
        Enter("mouse 50 250", "press 0", "move 20 5", "release 0", "scroll 0.5");
        Assert.NotEqual(before, pivot.rotation);
        Assert.Equal(-27.5f, Named("ModelWindowCamera").localPosition.z, 3);
        AssertRightDragRolls(pivot, "mouse 50 250");

        Camera axis = Named("ModelWindowAxisCamera").GetComponent<Camera>();
        Assert.False(axis.enabled);
        Command("toggle ModelWindow/TitleBar/AxisToggle on");
        Assert.True(axis.enabled);
        // Turning the toggle on enables the axis camera and stacks it on the model camera, which
        // draws only the Axis layer.
        Assert.Contains(axis, Named("ModelWindowCamera").GetComponent<Camera>().GetUniversalAdditionalCameraData().cameraStack);
        Assert.Equal(LayerMask.GetMask("Axis"), axis.cullingMask);
    }

    [Fact]
    public void RemovingADockedWindowCollapsesItsSplit()
    {
        StartProgram();
        LayoutWindow Spawn() => WindowFactory.instance.SpawnWindow(WindowType.Value, WindowMode.ProtoType, 0x1);
        LayoutWindow a = Spawn(), b = Spawn(), c = Spawn();
        DockRoot.instance.TryAddRootWindow(a);
        // b docks to the right of a and c below b, giving an outer split whose second child is a
        // vertical split of b over c.
        DockRoot.instance.TryDockWindow(DockRoot.instance.root, b, DropType.Right);
        DockRoot.instance.TryDockWindow(DockSystem.FindNodeByWindow(DockRoot.instance.root, b), c, DropType.Bottom);
        var outer = Assert.IsType<SplitNode>(DockRoot.instance.root);
        Assert.Equal(SplitDirection.Vertical, Assert.IsType<SplitNode>(outer.second).direction);

        // Removing b leaves its split with one child, so c replaces that split directly under
        // outer and takes outer as its parent.
        Assert.True(DockRoot.instance.TryRemoveDockedWindow(b));
        Assert.Same(c, ((WindowNode)outer.second).window);
        Assert.Same(outer, outer.second.parent);

        // Removing a collapses the outer split too; c becomes the root with no parent, and once c
        // goes the tree is empty and a second removal returns false.
        DockRoot.instance.TryRemoveDockedWindow(a);
        Assert.Same(c, Assert.IsType<WindowNode>(DockRoot.instance.root).window);
        Assert.Null(DockRoot.instance.root.parent);
        DockRoot.instance.TryRemoveDockedWindow(c);
        Assert.Null(DockRoot.instance.root);
        Assert.False(DockRoot.instance.TryRemoveDockedWindow(c));
    }

    [Fact]
    public void SavedLayoutsRestoreOnlyWhatIsValid()
    {
        StartProgram();
        NodeData Window(WindowMode mode, uint id) => NodeData.CreateWindow(WindowNodeData.Create(WindowType.Graph, mode, id));

        // An empty node, target ID 0 and WindowType.None each restore to null.
        Assert.Null(DockSerializer.ToNode(new NodeData()));
        Assert.Null(DockSerializer.ToNode(Window(WindowMode.ProtoType, 0)));
        Assert.Null(DockSerializer.ToNode(NodeData.CreateWindow(WindowNodeData.Create(WindowType.None, WindowMode.ProtoType, 1))));

        // 0x240 has no ID preset in a fresh start, which holds only 0x1, so that half is dropped
        // and the split collapses to its surviving window.
        var survivor = DockSerializer.ToNode(NodeData.CreateSplit(new SplitNodeData
        {
            direction = SplitDirection.Vertical, ratio = 0.5f, first = Window(WindowMode.Index, 0x240), second = Window(WindowMode.ProtoType, 1)
        }));
        Assert.Equal(1u, Assert.IsType<WindowNode>(survivor).window.targetId);

        var both = Window(WindowMode.ProtoType, 1);
        // With both a window and a split set, the window is used.
        both.split = new SplitNodeData();
        Assert.IsType<WindowNode>(DockSerializer.ToNode(both));

        var split = Assert.IsType<SplitNode>(DockSerializer.ToNode(NodeData.CreateSplit(new SplitNodeData
        {
            ratio = 0.9f, first = Window(WindowMode.ProtoType, 1), second = Window(WindowMode.ProtoType, 1)
        })));
        // A saved ratio of 0.9 comes back as 0.7, the same upper bound the divider drag meets, and
        // the children get the split as their parent.
        Assert.Equal(0.7f, split.ratio);
        Assert.Same(split, split.first.parent);
    }
}
