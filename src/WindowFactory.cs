/*
 * Builds UI windows from prefabs, either by window type through a lookup filled on Awake from the
 * inspector list, or from a given prefab. Each path instantiates the prefab, requires a
 * LayoutWindow component and destroys the instance when it lacks one. Typed windows are named and
 * initialized with type, mode and target id. Floating variants are then wrapped in a
 * FloatingWindow and centered, and are destroyed if that wrapping fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowFactory : Singleton<WindowFactory>
{
    public GameObject floatingWindowPrefab;

    [Header("Inspector References")]
    public List<WindowPrefabEntry> windowPrefabs = new List<WindowPrefabEntry>();

    [Header("Runtime Cache")]
    private readonly Dictionary<WindowType, GameObject> prefabLookup = new Dictionary<WindowType, GameObject>();

    protected override void Awake()
    {
        base.Awake();
        RebuildPrefabLookup();
    }

    /// <summary>
    /// Does not call InitializeWindow, so the window gets no name, type or target id here.
    /// </summary>
    public GameObject SpawnPrefab(GameObject prefab)
    {
        LayoutWindow window = CreateWindowInstance(prefab, out GameObject instance);
        if (window == null)
            return null;

        if (!TryAttachFloatingWindow(window))
        {
            Destroy(instance);
            return null;
        }

        return instance;
    }

    /// <summary>
    /// Attaches no FloatingWindow; the instance stays where Instantiate put it.
    /// </summary>
    public LayoutWindow SpawnWindow(WindowType windowType, WindowMode mode, uint targetId = 0)
    {
        if (!TryGetWindowPrefab(windowType, out GameObject prefab))
            return null;

        LayoutWindow window = CreateWindowInstance(prefab, out GameObject instance);
        if (window == null)
            return null;

        InitializeWindow(window, windowType, mode, targetId);
        return window;
    }

    public GameObject SpawnWindowFloating(WindowType windowType, WindowMode mode, uint targetId)
    {
        LayoutWindow window = SpawnWindow(windowType, mode, targetId);
        if (window == null)
            return null;

        if (!TryAttachFloatingWindow(window))
        {
            Destroy(window.gameObject);
            return null;
        }

        return window.gameObject;
    }

    private void RebuildPrefabLookup()
    {
        prefabLookup.Clear();

        if (windowPrefabs == null)
            return;

        foreach (var entry in windowPrefabs)
        {
            if (!entry.prefab)
            {
                Debug.LogWarning($"WindowFactory: prefab is missing for windowType '{entry.type}'.");
                continue;
            }

            // A later entry with the same type replaces an earlier one.
            prefabLookup[entry.type] = entry.prefab;
        }
    }

    private bool TryGetWindowPrefab(WindowType windowType, out GameObject prefab)
    {
        // An empty lookup only warns; the lookup below then fails and logs an error.
        if (prefabLookup.Count == 0)
        {
            Debug.LogWarning("WindowFactory: prefabLookup이 비어 있습니다. 인스펙터에서 windowPrefabs를 설정했는지 확인하세요.");
        }

        // The null check also rejects a prefab destroyed after the lookup was built.
        if (prefabLookup.TryGetValue(windowType, out prefab) && prefab != null)
            return true;

        Debug.LogError($"WindowFactory: No prefab found for windowType '{windowType}'.");
        return false;
    }

    private static LayoutWindow CreateWindowInstance(GameObject prefab, out GameObject instance)
    {
        instance = null;

        if (!prefab)
        {
            Debug.LogError("WindowFactory: prefab is null.");
            return null;
        }

        instance = Instantiate(prefab);
        var window = instance.GetComponent<LayoutWindow>();
        if (window != null)
            return window;

        Debug.LogError("WindowFactory: windowPrefab에 LayoutWindow 컴포넌트가 없습니다.");
        Destroy(instance);
        instance = null;
        return null;
    }

    private static void InitializeWindow(LayoutWindow window, WindowType windowType, WindowMode mode, uint targetId = 0)
    {
        if (!window)
            return;

        // None is refused and the window is left uninitialized.
        if (windowType == WindowType.None)
        {
            Debug.LogError("WindowFactory: WindowType.None 은 생성할 수 없습니다.");
            return;
        }

        string instanceName = BuildWindowName(windowType, targetId);
        window.Initialize(instanceName, windowType, mode, targetId);
    }

    private static string BuildWindowName(WindowType windowType, uint targetId)
    {
        // For id 255 the name is the type name followed by _0xFF; the hex has no padding.
        return $"{windowType}_0x{targetId:X}";
    }

    private bool TryAttachFloatingWindow(LayoutWindow window)
    {
        if (!window)
            return false;

        // Only the field's presence is checked; it is not passed to FloatingWindow.Create.
        if (!floatingWindowPrefab)
        {
            Debug.LogError("WindowFactory: floatingWindowPrefab이 연결되지 않았습니다.");
            return false;
        }

        FloatingWindow.Create(window);
        // Success is judged by whether Create set window.currentFloating.
        if (!window.currentFloating)
            return false;

        window.currentFloating.MoveToCenter();
        return true;
    }
}
