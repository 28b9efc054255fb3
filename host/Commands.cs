// The user's input, one command a line, applied between frames; and `show`, which prints the open windows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Commands
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Applies one command and returns how many frames to run after it.</summary>
    public static int Apply(string line, TextWriter output)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return 0;
        string rest = line.Trim().Substring(words[0].Length).Trim();
        try
        {
            switch (words[0])
            {
                case "click":
                    if (Find<Button>(rest, output) is Button button && button.interactable) button.onClick.Invoke();
                    return 1;
                case "type":
                    if (Find<TMP_InputField>(words[1], output) is TMP_InputField field)
                    {
                        string text = rest.Substring(words[1].Length).Trim();
                        EventSystem.current?.SetSelectedGameObject(field.gameObject);
                        field.text = text;
                        field.onEndEdit.Invoke(text);
                    }
                    return 1;
                case "choose":
                    if (Find<TMP_Dropdown>(words[1], output) is TMP_Dropdown dropdown) dropdown.value = int.Parse(words[2]);
                    return 1;
                case "toggle":
                    if (Find<Toggle>(words[1], output) is Toggle toggle) toggle.isOn = words[2] == "on";
                    return 1;
                case "slide":
                    if (Find<Slider>(words[1], output) is Slider slider) slider.value = float.Parse(words[2], Invariant);
                    return 1;
                case "key":
                    Input.TapKey(Enum.Parse<KeyCode>(words[1], true));
                    if (words.Length > 2 && words[2] == "shift") Input.HoldKey(KeyCode.LeftShift);
                    return 1;
                case "mouse":
                    Input.mousePosition = new Vector3(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant), 0f);
                    return 1;
                case "press":
                    Input.PressMouseButton(int.Parse(words[1]));
                    PointerDown(Input.mousePosition);
                    return 1;
                case "release":
                    Input.ReleaseMouseButton(int.Parse(words[1]));
                    return 1;
                case "move":
                    float dx = float.Parse(words[1], Invariant), dy = float.Parse(words[2], Invariant);
                    Input.mousePosition += new Vector3(dx, dy, 0f);
                    Input.SetAxis("Mouse X", dx * 0.1f);
                    Input.SetAxis("Mouse Y", dy * 0.1f);
                    return 1;
                case "scroll":
                    Input.SetAxis("Mouse ScrollWheel", float.Parse(words[1], Invariant));
                    return 1;
                case "drag":
                    Drag(words[1], Point(words, 2), Point(words, 4), output);
                    return 1;
                case "wait":
                    return int.Parse(words[1]);
                case "show":
                    Show(output);
                    return 0;
                case "quit":
                    Application.Quit();
                    return 1;
                default:
                    output.WriteLine($"unknown command: {words[0]}");
                    return 0;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            output.WriteLine($"bad command: {line.Trim()} ({e.Message})");
            return 0;
        }
    }

    private static Vector2 Point(string[] words, int index) =>
        new Vector2(float.Parse(words[index], Invariant), float.Parse(words[index + 1], Invariant));

    /// <summary>Begin-drag at the first point, drag and end-drag at the second, on NAME's handlers.</summary>
    private static void Drag(string name, Vector2 from, Vector2 to, TextWriter output)
    {
        GameObject target = Find(name, output);
        if (target == null) return;
        var begin = new PointerEventData(EventSystem.current) { position = from };
        var end = new PointerEventData(EventSystem.current) { position = to };
        Input.mousePosition = to;
        foreach (IBeginDragHandler handler in target.GetComponents<IBeginDragHandler>()) handler.OnBeginDrag(begin);
        foreach (IDragHandler handler in target.GetComponents<IDragHandler>()) handler.OnDrag(end);
        foreach (IEndDragHandler handler in target.GetComponents<IEndDragHandler>()) handler.OnEndDrag(end);
    }

    /// <summary>As the EventSystem's input module does: the front-most graphic's pointer-down handler, searched upward.</summary>
    private static void PointerDown(Vector2 position)
    {
        if (EventSystem.current == null) return;
        var eventData = new PointerEventData(EventSystem.current) { position = position };
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, hits);
        if (hits.Count == 0) return;
        for (Transform t = hits[0].gameObject.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<IPointerDownHandler>() is IPointerDownHandler handler)
            {
                handler.OnPointerDown(eventData);
                return;
            }
        }
    }

    private static T Find<T>(string name, TextWriter output) where T : Component
    {
        GameObject go = Find(name, output);
        if (go == null) return null;
        T component = go.GetComponent<T>();
        if (component == null) output.WriteLine($"{name} has no {typeof(T).Name}");
        return component;
    }

    /// <summary>A name or the end of a path ("(Clone)" left out); "NAME#N" takes the N-th active match.</summary>
    public static GameObject Find(string name, TextWriter output)
    {
        int index = 1;
        int hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) name = name.Substring(0, hash);
        GameObject match = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Select(t => t.gameObject)
            .Where(go => Path(go) == name || Path(go).EndsWith("/" + name))
            .Skip(Math.Max(0, index - 1))
            .FirstOrDefault();
        if (match == null) output.WriteLine($"no active object named {name}");
        return match;
    }

    private static string Path(GameObject go)
    {
        string own = go.name.Replace("(Clone)", string.Empty);
        Transform parent = go.transform.parent;
        return parent == null ? own : Path(parent.gameObject) + "/" + own;
    }

    /// <summary>Every open window: title, floating or docked, its screen rect, and the text of each active TMP text.</summary>
    public static void Show(TextWriter output)
    {
        LayoutWindow[] windows = Object.FindObjectsByType<LayoutWindow>(FindObjectsSortMode.None);
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        output.WriteLine($"== {windows.Length} window(s), screen {Screen.width}x{Screen.height}"
            + (selected != null ? $", selected {Path(selected)}" : string.Empty));
        foreach (LayoutWindow window in windows)
        {
            var rect = (RectTransform)window.transform;
            Vector2 corner = (Vector2)rect.position + new Vector2(rect.rect.x, rect.rect.y);
            string state = window.currentFloating != null ? "floating" : "docked";
            output.WriteLine($"[{window.windowName}] {state} x={corner.x:F0} y={corner.y:F0} w={rect.rect.width:F0} h={rect.rect.height:F0}");
            foreach (TMP_Text text in window.GetComponentsInChildren<TMP_Text>())
                if (!string.IsNullOrEmpty(text.text))
                    output.WriteLine("  " + text.name + ": " + text.text.TrimEnd().Replace("\n", "\n    "));
            foreach (RawImage image in window.GetComponentsInChildren<RawImage>())
                if (image.texture != null) output.WriteLine($"  {image.name}: texture {image.texture.width}x{image.texture.height}");
        }
    }
}
