// Stand-in for the Unity engine: the frame loop, the behaviour lifecycle, destruction and scene loading.
// This type is the stand-in's own handle for the host program (Unity's player loop has no public API).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static bool buildingPrefab;
        internal static int deferNewComponents;
        static bool loadingScene;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;

        /// <summary>Length of one frame in game seconds.</summary>
        public static float FrameTime = 1f / 30f;
        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }
        /// <summary>Every exception logged, in order: those thrown by script callbacks (the engine logs them and goes on)
        /// and those a script logs itself.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Where the engine's own visible output goes (OpenURL, Vibrate).</summary>
        public static Action<string> Output = Console.WriteLine;

        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

        /// <summary>Builds prefab assets: objects created inside take no part in the frame loop.</summary>
        public static T BuildPrefab<T>(Func<T> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try { return build(); }
            finally { buildingPrefab = was; }
        }

        /// <summary>Destroys every object and clears the engine's state, as a fresh start of the program.</summary>
        public static void Reset()
        {
            // The scene's objects go first, as when a scene unloads, then those kept across scenes; objects made
            // while destroying are destroyed too.
            for (int pass = 0; pass < 4 && objects.Any(g => !g.destroyed); pass++)
                foreach (GameObject go in objects.OrderBy(g => g.dontDestroyOnLoad).ToList())
                    if (go.transform.parent == null && !go.destroyed) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            ActiveScene = "";
            QuitRequested = false;
            Exceptions.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            EventSystems.EventSystem.current = null;
            SceneManagement.SceneManager.Reset();
            GUI.Reset();
        }

        public static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = name;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, OnGUI, then destruction and scene loading.</summary>
        public static void Frame()
        {
            // Game time moves by the fixed FrameTime each frame, whereas Unity measures the real
            // time elapsed. This loop also never calls FixedUpdate, which Unity runs on its own
            // fixed timestep.
            Time.Advance(FrameTime);
            Input.BeginFrame();
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    object result = Call(mb, "Start", null);
                    if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
            foreach (MonoBehaviour mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update", null);
            foreach (MonoBehaviour mb in Snapshot())
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.coroutines.ToList())
                {
                    if (!co.done && co.Ready) Guard(co.Step);
                    if (co.done) mb.coroutines.Remove(co);
                }
            }
            foreach (MonoBehaviour mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "LateUpdate", null);
            // OnGUI runs once per frame here, whereas Unity calls it once per GUI event, so at
            // least twice a frame (layout and repaint) plus once for each input event.
            foreach (MonoBehaviour mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled) Call(mb, "OnGUI", null);
            GUI.EndFrame();
            EndOfFrame();
        }

        /// <summary>Live root objects of the loaded scenes, in creation order.</summary>
        public static List<GameObject> RootObjects()
        {
            return objects.Where(g => !g.destroyed && g.transform.parent == null).ToList();
        }

        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToList(); }

        static List<MonoBehaviour> Snapshot() { return behaviours.Where(b => !b.destroyed).ToList(); }

        static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> queue = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in queue)
                    if (!o.destroyed) DestroyNow(o);
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                DoLoadScene(name);
            }
        }

        static void DoLoadScene(string name)
        {
            foreach (GameObject go in objects.ToList())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            loadingScene = true;
            try { scenes[name](); }
            finally { loadingScene = false; }
            foreach (MonoBehaviour mb in Snapshot())
                if (!mb.awoken && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
            ActiveScene = name;
            SceneManagement.SceneManager.FireLoaded(name);
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset || deferNewComponents > 0 || !(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (!loadingScene && c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void Created(List<GameObject> created)
        {
            List<MonoBehaviour> added = new List<MonoBehaviour>();
            foreach (GameObject go in created)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb) added.Add(mb);
            behaviours.AddRange(added);
            if (loadingScene) return;
            foreach (MonoBehaviour mb in added)
                if (!mb.destroyed && !mb.awoken && mb.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
        }

        internal static void ActivationChanged(List<GameObject> tree, List<bool> before)
        {
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                bool now = go.activeInHierarchy;
                if (now == before[i] || go.isAsset || loadingScene) continue;
                foreach (Component c in go.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed || !behaviours.Contains(mb)) continue;
                    if (now)
                    {
                        if (!mb.awoken) AwakeAndEnable(mb);
                        else if (mb.enabled) Call(mb, "OnEnable", null);
                    }
                    else
                    {
                        if (mb.awoken && mb.enabled) Call(mb, "OnDisable", null);
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject.isAsset || loadingScene || !mb.awoken || !b.gameObject.activeInHierarchy) return;
            Call(mb, b.enabled ? "OnEnable" : "OnDisable", null);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                List<GameObject> tree = go.transform.Subtree();
                foreach (GameObject g in tree)
                    if (g.activeInHierarchy)
                        foreach (Component c in g.components.ToList())
                            if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) Call(mb, "OnDisable", null);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy", null);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                    g.destroyed = true;
                }
                go.transform.SetParentRaw(null);
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (o is Transform t)
            {
                // Destroying a Transform here destroys its whole GameObject, whereas Unity
                // refuses, logs an error and leaves the object in place.
                DestroyNow(t.gameObject);
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                    Call(mb, "OnDestroy", null);
                    mb.StopAllCoroutines();
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                behaviours.RemoveAll(b => b.destroyed);
            }
            else
            {
                o.destroyed = true;
            }
        }

        /// <summary>Runs a script callback; an exception is logged and kept, and the loop goes on.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        internal static object Call(MonoBehaviour mb, string method, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), method);
            if (m == null) return null;
            object result = null;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            Guard(() => result = m.Invoke(mb, args));
            return result;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            (Type, string) key = (type, name);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                    if (found != null) break;
                }
                methodCache[key] = found;
                return found;
            }
        }
    }
}
