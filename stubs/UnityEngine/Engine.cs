// Stand-in for the Unity player: the player loop (messages, coroutines, destroys, canvas update),
// Instantiate's cloning, Time, Application, Debug, Screen, QualitySettings and Input, with Unity's
// meaning. EngineLoop is the stand-in's own entry point for the host that starts the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int loading;
        private static double lastFrameStart = double.NaN;

        /// <summary>True until Application.Quit has been handled by a frame.</summary>
        public static bool Running { get; private set; } = true;

        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>Scene loading: objects made inside get Awake and OnEnable only when build returns.</summary>
        public static void LoadScene(Action build)
        {
            loading++;
            try { build(); }
            finally { loading--; }
            foreach (GameObject root in roots.ToArray()) RefreshActivation(root);
        }

        /// <summary>A prefab is not in the scene: it and its children get no messages.</summary>
        public static GameObject MarkPrefab(GameObject prefab)
        {
            prefab.isPrefab = true;
            return prefab;
        }

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        internal static IEnumerable<GameObject> SceneObjects(bool activeOnly)
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.InScene).Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (go.isDestroyed || (activeOnly && !go.activeInHierarchy)) continue;
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--) stack.Push(go.transform.children[i].gameObject);
            }
        }

        // ---------- messages ----------

        internal static void Invoke(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Add(behaviour);
                RefreshBehaviour(behaviour);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour behaviour)
        {
            GameObject go = behaviour.gameObject;
            if (loading > 0 || behaviour.isDestroyed || !go.InScene) return;
            if (go.activeInHierarchy)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Invoke(behaviour, "Awake");
                }
                if (behaviour.enabled && !behaviour.onEnableCalled && go.activeInHierarchy && !behaviour.isDestroyed)
                {
                    behaviour.onEnableCalled = true;
                    Invoke(behaviour, "OnEnable");
                }
                else if (!behaviour.enabled && behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Invoke(behaviour, "OnDisable");
                }
            }
            else if (behaviour.onEnableCalled)
            {
                behaviour.onEnableCalled = false;
                Invoke(behaviour, "OnDisable");
            }
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (loading > 0 || !go.InScene) return;
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray()) RefreshBehaviour(behaviour);
            foreach (Transform child in go.transform.children.ToArray()) RefreshActivation(child.gameObject);
        }

        /// <summary>Raises OnRectTransformDimensionsChange on each object under rect whose size changed.</summary>
        internal static void NotifyRectChanged(Transform transform)
        {
            if (transform.gameObject == null || loading > 0) return;
            if (transform is RectTransform rect)
            {
                Vector2 size = rect.rect.size;
                if (size.x != rect.lastSize.x || size.y != rect.lastSize.y)
                {
                    rect.lastSize = size;
                    if (rect.gameObject.InScene)
                        foreach (MonoBehaviour b in rect.gameObject.components.OfType<MonoBehaviour>().ToArray())
                            if (b.onEnableCalled) Invoke(b, "OnRectTransformDimensionsChange");
                }
            }
            foreach (Transform child in transform.children.ToArray()) NotifyRectChanged(child);
        }

        internal static void NotifyAllRects()
        {
            foreach (GameObject root in roots.ToArray()) NotifyRectChanged(root.transform);
        }

        // ---------- the frame ----------

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && Running; i++)
            {
                // QualitySettings.vSyncCount is never read, so targetFrameRate paces frames even
                // where Unity would ignore it under vSync.
                if (Application.targetFrameRate > 0 && !double.IsNaN(lastFrameStart))
                {
                    double wait = lastFrameStart + 1.0 / Application.targetFrameRate - Time.clock.Elapsed.TotalSeconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                lastFrameStart = Time.clock.Elapsed.TotalSeconds;
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            Time.BeginFrame();
            while (true)
            {
                var due = behaviours.Where(b => b.onEnableCalled && !b.started && !b.isDestroyed && b.gameObject.InScene).ToArray();
                if (due.Length == 0) break;
                foreach (MonoBehaviour b in due)
                {
                    if (b.started || !b.onEnableCalled || b.isDestroyed) continue;
                    b.started = true;
                    Invoke(b, "Start");
                }
            }
            // FixedUpdate, OnGUI and the other player-loop messages are never sent, unlike Unity.
            Dispatch("Update");
            StepCoroutines();
            Dispatch("LateUpdate");
            foreach (Camera cam in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                if (cam.enabled) RenderPipelineManager.RaiseBeginCameraRendering(cam);
            Canvas.ForceUpdateCanvases();
            ProcessDestroys();
            Input.EndFrame();
            if (Application.quitRequested) Quit();
        }

        private static void Dispatch(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.onEnableCalled && !b.isDestroyed && b.gameObject.InScene) Invoke(b, message);
        }

        /// <summary>OnApplicationQuit on every behaviour, then the scene is torn down and the loop ends.</summary>
        private static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.isDestroyed && b.gameObject.InScene) Invoke(b, "OnApplicationQuit");
            foreach (GameObject root in roots.ToArray()) ScheduleDestroy(root);
            ProcessDestroys();
            Running = false;
        }

        /// <summary>For tests: play mode stops (as at quit), then a fresh player, as after Unity's domain reload.</summary>
        public static void Reset()
        {
            if (Running) Quit();
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            Input.EndFrame();
            Input.ReleaseAll();
            Application.quitRequested = false;
            Application.targetFrameRate = -1;
            Screen.SetResolution(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, false);
            Running = true;
            lastFrameStart = double.NaN;
            // Unity's domain reload resets every static field; here only static fields holding
            // destroyed objects are set to null, and all other statics keep their values.
            ClearDestroyedStatics();
        }

        private static void ClearDestroyedStatics()
        {
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .SelectMany(t => Enumerable.Repeat(t, 1).Concat(BaseTypes(t)))
                .Where(t => !t.ContainsGenericParameters).Distinct();
            foreach (Type type in types)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly && typeof(Object).IsAssignableFrom(field.FieldType)
                        && field.GetValue(null) is Object value && value.isDestroyed)
                        field.SetValue(null, null);
        }

        private static IEnumerable<Type> BaseTypes(Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType) yield return t;
        }

        // ---------- destroy ----------

        internal static void ScheduleDestroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.isDestroyed || pendingDestroy.Contains(obj)) return;
            pendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (obj.isDestroyed) continue;
                if (obj is GameObject go) DestroyGameObject(go);
                else if (obj is Component component && !(component is Transform)) DestroyComponent(component);
                else obj.isDestroyed = true;
            }
            behaviours.RemoveAll(b => b.isDestroyed);
            coroutines.RemoveAll(c => c.owner.isDestroyed);
        }

        private static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                if (!child.gameObject.isDestroyed) DestroyGameObject(child.gameObject);
            foreach (Component component in go.components.ToArray())
                if (!(component is Transform)) DestroyComponent(component);
            Transform parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            roots.Remove(go);
            go.transform.isDestroyed = true;
            go.isDestroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component.isDestroyed) return;
            if (component is MonoBehaviour behaviour && component.gameObject.InScene)
            {
                if (behaviour.onEnableCalled)
                {
                    behaviour.onEnableCalled = false;
                    Invoke(behaviour, "OnDisable");
                }
                if (behaviour.awoken) Invoke(behaviour, "OnDestroy");
            }
            component.gameObject.components.Remove(component);
            component.isDestroyed = true;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            if (Advance(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Runs to the next yield; false once the routine has ended.</summary>
        private static bool Advance(Coroutine coroutine)
        {
            while (coroutine.stack.Count > 0)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); return false; }
                if (!more)
                {
                    coroutine.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                // Any yield other than WaitForSeconds or an IEnumerator waits exactly one frame:
                // WaitForEndOfFrame resumes next frame after Update, and a yielded Coroutine is
                // not waited for, unlike Unity.
                coroutine.resumeFrame = Time.frameCount + 1;
                coroutine.resumeTime = current is WaitForSeconds wait ? Time.time + wait.seconds : float.MinValue;
                return true;
            }
            return false;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.owner.isDestroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(coroutine);
                    continue;
                }
                if (Time.frameCount < coroutine.resumeFrame || Time.time < coroutine.resumeTime) continue;
                if (!Advance(coroutine)) coroutines.Remove(coroutine);
            }
        }

        // ---------- Instantiate ----------

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate takes a GameObject or a Component here.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            loading++;
            try
            {
                clone = CloneObject(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from) CopySerializedFields(from, (Component)pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally { loading--; }
            RefreshActivation(clone);
            NotifyRectChanged(clone.transform);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                layer = source.layer,
                tag = source.tag
            };
            if (!source.activeSelf) clone.SetActive(false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                if (copy is MonoBehaviour behaviour) behaviours.Add(behaviour);
                if (component is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[component] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObject(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
                field.SetValue(to, CloneValue(field.GetValue(from), map, 0));
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSerializable(f.FieldType))
                        yield return f;
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            // Unity serializes UnityEvents, so its clones keep their persistent listeners; here
            // such fields are skipped and the copy keeps only what its own constructor made.
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(Events.UnityEventBase).IsAssignableFrom(type)) return false;
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            if (type.IsValueType && type.Namespace == "UnityEngine") return true;
            return !type.IsAbstract && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field of a Serializable class type stays null in the clone, where Unity's
                // serializer gives it a new default instance.
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _: return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(CloneValue(item, map, depth + 1));
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
            object copy = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) CopySerializedFields(value, copy, map);
            return copy;
        }
    }

    public static class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            // The time is the real clock with no Time.timeScale, and deltaTime is not capped at
            // Time.maximumDeltaTime as in Unity.
            deltaTime = frameCount == 0 ? 0.02f : now - time;
            time = now;
            frameCount++;
        }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static bool quitRequested;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>~/.config/unity3d/Program, or the folder named by UNITY_PERSISTENT_DATA_PATH.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Program");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => quitRequested = true;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        private static readonly object consoleLock = new object();

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            // Plain Log messages reach listeners with an empty stack trace, while Unity gives them
            // one by default.
            string stackTrace = type == LogType.Log ? string.Empty : new StackTrace(2, false).ToString();
            lock (consoleLock)
                Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 960;
        public static int height { get; private set; } = 540;
        /// <summary>A fixed monitor.</summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size applies at once and rects are told immediately; Unity switches
            // resolution when the current frame ends, and the fullscreen flag is ignored here.
            Screen.width = width;
            Screen.height = height;
            EngineLoop.NotifyAllRects();
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode { None = 0, Tab = 9, Space = 32, RightShift = 303, LeftShift = 304 }

    /// <summary>State for the current frame; the host sets it from the user's commands.</summary>
    public static class Input
    {
        private static readonly HashSet<int> buttonsHeld = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        private static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static void PressMouseButton(int button) { buttonsDown.Add(button); buttonsHeld.Add(button); }
        public static void ReleaseMouseButton(int button) { buttonsUp.Add(button); buttonsHeld.Remove(button); }
        /// <summary>Down and held for this frame only.</summary>
        public static void TapKey(KeyCode key) { keysDown.Add(key); keysHeld.Add(key); }
        public static void HoldKey(KeyCode key) => keysHeld.Add(key);
        /// <summary>For this frame only.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
            keysDown.Clear();
            // Held keys and axes are cleared every frame, so the host must set them again each
            // frame, unlike Unity, where a key stays held until released; held mouse buttons do
            // persist here.
            keysHeld.Clear();
            axes.Clear();
        }

        internal static void ReleaseAll()
        {
            buttonsHeld.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
