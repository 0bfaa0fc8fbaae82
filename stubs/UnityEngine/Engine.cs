// Stand-in for the Unity engine's host side: the object registry, the frame loop, scene loading and
// the calls the host (player/ and tests/) makes: register and load scenes, step a frame, send pause,
// resume and quit, read the screen as text and tap a button, feed touches.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<string> sceneOrder = new List<string>();
        internal static bool buildingAsset;
        static int building;
        static string pendingScene;
        internal static long frame;

        /// <summary>The scene that is loaded now.</summary>
        public static string activeScene { get; private set; }
        /// <summary>What the host's touch screen holds this frame (Input.touches).</summary>
        public static Touch[] touches = new Touch[0];
        /// <summary>Every exception a script threw (they are logged and the frame goes on, as in Unity).</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        public static void RegisterScene(string name, Action build)
        {
            if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        /// <summary>The game's request: the scene is loaded at the end of the frame.</summary>
        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad and builds the named scene anew.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (Transform root in roots.ToArray())
                if (!root.gameObject.keep) Destroy(root.gameObject);
            activeScene = name;
            Build(scenes[name]);
        }

        /// <summary>Runs one frame: Start, Update, coroutines, end of frame, then a requested scene load.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] now = behaviours.ToArray();
            foreach (MonoBehaviour b in now)
                if (b.awoken && !b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; b.Send("Start"); }
            foreach (MonoBehaviour b in now)
                if (b.started && !b.destroyed && b.isActiveAndEnabled) b.Send("Update");
            RunCoroutines(false);
            RunCoroutines(true);
            if (pendingScene != null) LoadScene(pendingScene);
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Destroys everything, kept objects too, and sets the clock back (for tests).</summary>
        public static void Reset()
        {
            foreach (Transform root in roots.ToArray()) Destroy(root.gameObject);
            coroutines.Clear();
            exceptions.Clear();
            touches = new Touch[0];
            pendingScene = null;
            activeScene = null;
            Time.time = 0f;
            frame = 0;
        }

        /// <summary>The visible texts in tree order, each interactable button as "[n] label".</summary>
        public static List<string> Screen(List<Button> buttons)
        {
            List<string> lines = new List<string>();
            foreach (Transform root in roots.ToArray()) Visit(root, lines, buttons);
            return lines;
        }

        public static List<string> Screen() { return Screen(new List<Button>()); }

        /// <summary>Taps button n (from 1) of the screen; false when there is none.</summary>
        public static bool Tap(int n)
        {
            List<Button> buttons = new List<Button>();
            Screen(buttons);
            if (n < 1 || n > buttons.Count) return false;
            buttons[n - 1].onClick.Invoke();
            return true;
        }

        static void Visit(Transform t, List<string> lines, List<Button> buttons)
        {
            GameObject go = t.gameObject;
            if (!go.selfActive) return;
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled && button.interactable)
            {
                buttons.Add(button);
                Text label = go.transform.GetComponentInChildren<Text>();
                lines.Add("[" + buttons.Count + "] " + (label != null && !string.IsNullOrEmpty(label.text) ? label.text : go.name));
                return;
            }
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) lines.Add(text.text);
            foreach (Transform child in t.children.ToArray()) Visit(child, lines, buttons);
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled) b.Send(message, args);
        }

        static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building == 0) Flush();
        }

        static void Flush()
        {
            MonoBehaviour[] woken = pending.ToArray();
            pending.Clear();
            foreach (MonoBehaviour b in woken) Wake(b);
        }

        internal static void Register(GameObject go)
        {
            if (!go.live) return;
            objects.Add(go);
            roots.Add(go.transform);
        }

        internal static void Added(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || !c.gameObject.live) return;
            behaviours.Add(b);
            if (building > 0) pending.Add(b);
            else Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnableCalled = true; b.Send("OnEnable"); }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (b.onEnableCalled) { b.onEnableCalled = false; b.Send("OnDisable"); }
            b.StopAllCoroutines();
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.gameObject.live || building > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.onEnableCalled) { b.onEnableCalled = false; b.Send("OnDisable"); }
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (!go.live || building > 0 || was == go.activeInHierarchy) return;
            Walk(go, true, go.activeInHierarchy);
        }

        static void Walk(GameObject go, bool top, bool active)
        {
            if (!top && !go.selfActive) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null) continue;
                if (active) Wake(b); else Sleep(b);
            }
            foreach (Transform child in go.transform.children.ToArray()) Walk(child.gameObject, false, active);
        }

        internal static void Unlink(Transform t)
        {
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else roots.Remove(t);
            t.parentTransform = null;
        }

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is T && !c.destroyed) yield return (T)(Object)c;
            }
        }

        static void RunCoroutines(bool frameEnd)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && !c.owner.destroyed && c.Ready(frameEnd)) c.Advance();
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour b in behaviours) b.coroutines.RemoveAll(c => c.done);
        }

        /// <summary>
        /// Destruction happens at once in this stub: OnDisable and OnDestroy run and the object
        /// leaves the lists before the call returns, whereas Unity defers the actual destroy until
        /// after the current Update loop.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.destroyed) return;
                if (go.live && go.activeInHierarchy) Walk(go, true, false);
                DestroyTree(go);
                Unlink(go.transform);
                return;
            }
            Component c = obj as Component;
            if (c == null || c.destroyed) return;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null) { Sleep(b); if (b.awoken) b.Send("OnDestroy"); behaviours.Remove(b); }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null) { b.StopAllCoroutines(); if (b.awoken) b.Send("OnDestroy"); behaviours.Remove(b); }
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Instantiate: a fresh copy of the object's tree, references inside the tree pointing at the copies.</summary>
        internal static Object Clone(Object original)
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> copies = new List<Component>();
            GameObject result = null;
            Build(() => { result = CloneTree(source, null, map, copies); Remap(copies, map); });
            return component != null ? map[component] : result;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject go = new GameObject(source.name);
            go.selfActive = source.selfActive;
            if (parent != null) go.transform.SetParent(parent, false);
            // Only position, scale, rotation, sizeDelta and anchors are copied to the new
            // RectTransform, so pivot and other layout values keep their defaults, unlike Unity's
            // Instantiate, which copies every serialized value.
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            to.localRotation = from.localRotation;
            to.sizeDelta = from.sizeDelta;
            to.anchorMin = from.anchorMin;
            to.anchorMax = from.anchorMax;
            map[source] = go;
            map[from] = to;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component copy = (Component)source.components[i].ShallowCopy();
                MonoBehaviour b = copy as MonoBehaviour;
                if (b != null) { b.awoken = b.onEnableCalled = b.started = false; b.coroutines = new List<Coroutine>(); }
                go.Attach(copy);
                map[source.components[i]] = copy;
                copies.Add(copy);
                Added(copy);
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map, copies);
            return go;
        }

        static void Remap(List<Component> copies, Dictionary<Object, Object> map)
        {
            foreach (Component copy in copies)
                for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(copy);
                        Object target;
                        // Each UnityEvent in a copy is replaced by a fresh, empty event, so the
                        // clone loses even inspector-set listeners, which Unity's Instantiate
                        // keeps.
                        if (value is Events.UnityEvent) field.SetValue(copy, Activator.CreateInstance(value.GetType()));
                        else if (value is Object && map.TryGetValue((Object)value, out target)) field.SetValue(copy, target);
                    }
        }
    }
}
