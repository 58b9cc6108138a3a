// Stand-in for Unity's player loop, scene manager and Resources: the host API (Engine) that builds
// scenes and prefabs, runs frames and passes input on; messages found by name; SceneManager and
// Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine. A frame: pending scene load; Start for new behaviours; FixedUpdate
    /// steps (0.02 s of scaled time each), each followed by the physics step and its trigger messages;
    /// Update; coroutines; LateUpdate; end-of-frame coroutines; deferred Destroy.
    /// </summary>
    public static class Engine
    {
        internal const double FrameTime = 1.0 / 60.0;

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        private static bool buildingAsset;
        private static bool deferring;
        private static string pendingScene;
        private static string sceneName = "";

        /// <summary>
        /// Destroys every object (OnDisable and OnDestroy run), drops built prefab assets (their builders
        /// stay registered) and puts the clock, input, PlayerPrefs (reloaded from PLAYERPREFS_PATH) and the
        /// stand-in's statics (ads, billing, clipboard) back to their start.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in sceneObjects.ToArray())
            {
                if (Object.Alive(go) && (object)go.transformField.parentField == null)
                {
                    DestroyNow(go);
                }
            }
            sceneObjects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            Coroutine.all.Clear();
            Physics2D.Clear();
            prefabAssets.Clear();
            pendingScene = null;
            sceneName = "";
            deferring = false;
            buildingAsset = false;

            Time.Reset();
            Input.Reset();
            PlayerPrefs.Load();
            GUIUtility.systemCopyBuffer = "";
            Application.targetFrameRate = -1;
            GoogleMobileAds.Api.MobileAds.ResetStandIn();
            UnityEngine.Purchasing.StoreBilling.ResetStandIn();
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            prefabs[path] = build;
            prefabAssets.Remove(path);
        }

        /// <summary>
        /// Objects made inside build are a prefab asset: in no scene, they get no messages. Instantiate
        /// clones them into the scene.
        /// </summary>
        public static GameObject Asset(Func<GameObject> build)
        {
            bool was = buildingAsset;
            buildingAsset = true;
            try
            {
                return build();
            }
            finally
            {
                buildingAsset = was;
            }
        }

        public static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();

            LoadPendingScene();
            StartPass();

            while (Time.NextFixedStep())
            {
                Time.inFixedStep = true;
                try
                {
                    foreach (var b in behaviours.ToArray())
                    {
                        if (b.started && b.messages.FixedUpdate != null && Runs(b))
                        {
                            Send(b, b.messages.FixedUpdate, null);
                        }
                    }
                    Physics2D.Simulate(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }

            StartPass();
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && b.messages.Update != null && Runs(b))
                {
                    Send(b, b.messages.Update, null);
                }
            }
            Coroutine.RunPhase(false);
            foreach (var b in behaviours.ToArray())
            {
                if (b.started && b.messages.LateUpdate != null && Runs(b))
                {
                    Send(b, b.messages.LateUpdate, null);
                }
            }
            Coroutine.RunPhase(true);

            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            sceneObjects.RemoveAll(go => go.destroyed);
            Input.EndFrame();
        }

        /// <summary>
        /// Runs seconds * 60 frames (rounded).
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>
        /// A touch that Input shows during the next frame only (touchCount 1, GetTouch(0)); positions are
        /// world units since ScreenToWorldPoint is the identity.
        /// </summary>
        public static void Touch(TouchPhase phase, Vector2 worldPosition)
        {
            Input.QueueTouch(phase, worldPosition);
        }

        /// <summary>
        /// Input.GetKey and GetKeyDown are true for the key during the next frame only.
        /// </summary>
        public static void Key(KeyCode key)
        {
            Input.QueueKey(key);
        }

        public static string SceneName { get { return sceneName; } }

        /// <summary>
        /// Every live scene GameObject, active or not, in creation order.
        /// </summary>
        public static IReadOnlyList<GameObject> Objects
        {
            get
            {
                var list = new List<GameObject>();
                foreach (var go in sceneObjects)
                {
                    if (!go.destroyed)
                    {
                        list.Add(go);
                    }
                }
                return list;
            }
        }

        internal static void Register(GameObject go)
        {
            if (buildingAsset)
            {
                go.isAsset = true;
            }
            else
            {
                sceneObjects.Add(go);
            }
        }

        internal static bool MessagesAllowed(GameObject go)
        {
            return !go.isAsset && !deferring;
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabledField && b.gameObjectField.activeInHierarchy;
        }

        private static void StartPass()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.awoken || !Runs(b))
                {
                    continue;
                }
                b.started = true;
                if (Send(b, b.messages.Start, null) is IEnumerator routine)
                {
                    b.StartCoroutine(routine);
                }
            }
        }

        // ---- scenes ----

        internal static void RequestScene(string name)
        {
            pendingScene = name;
        }

        /// <summary>
        /// Destroys the root objects not kept by DontDestroyOnLoad, builds the scene with messages held
        /// back, then runs Awake and OnEnable on its active objects in creation order.
        /// </summary>
        private static void LoadPendingScene()
        {
            if (pendingScene == null)
            {
                return;
            }
            string name = pendingScene;
            pendingScene = null;

            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }

            foreach (var go in sceneObjects.ToArray())
            {
                if (!go.destroyed && (object)go.transformField.parentField == null && !go.keepOnLoad)
                {
                    DestroyNow(go);
                }
            }
            sceneObjects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            sceneName = name;

            deferring = true;
            try
            {
                build();
            }
            finally
            {
                deferring = false;
            }

            foreach (var go in sceneObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour b && !b.destroyed && go.activeInHierarchy)
                    {
                        Wake(b);
                    }
                }
            }
        }

        // ---- resources ----

        internal static GameObject LoadPrefab(string path)
        {
            GameObject asset;
            if (prefabAssets.TryGetValue(path, out asset))
            {
                return asset;
            }
            Func<GameObject> build;
            if (!prefabs.TryGetValue(path, out build))
            {
                return null;
            }
            asset = Asset(build);
            prefabAssets[path] = asset;
            return asset;
        }

        // ---- messages and object life ----

        /// <summary>
        /// Awake the first time, then OnEnable when enabled.
        /// </summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, b.messages.Awake, null);
            }
            if (!b.destroyed && b.enabledField && !b.enableCalled && b.gameObjectField.activeInHierarchy)
            {
                b.enableCalled = true;
                Send(b, b.messages.OnEnable, null);
            }
        }

        internal static void Activate(GameObject root)
        {
            if (root.activeInHierarchy)
            {
                ActiveChanged(root, true);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var changed = new List<GameObject>();
            CollectChanged(go, changed);

            if (active)
            {
                if (!MessagesAllowed(go))
                {
                    return;
                }
                foreach (var g in changed)
                {
                    foreach (var c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour b && !b.destroyed && g.activeInHierarchy)
                        {
                            Wake(b);
                        }
                    }
                }
                return;
            }

            foreach (var g in changed)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        if (b.enableCalled)
                        {
                            b.enableCalled = false;
                            Send(b, b.messages.OnDisable, null);
                        }
                        b.StopAllCoroutines();
                    }
                    else if (c is Collider2D collider)
                    {
                        Physics2D.Forget(collider);
                    }
                }
            }
        }

        private static void CollectChanged(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transformField.children)
            {
                if (child.gameObject.activeSelfField)
                {
                    CollectChanged(child.gameObject, list);
                }
            }
        }

        private static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transformField.children)
            {
                CollectAll(child.gameObject, list);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if ((object)go != null && go.isAsset)
            {
                LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (obj is Transform)
            {
                LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            if (obj is Component component)
            {
                DestroyComponent(component);
                return;
            }

            var go = (GameObject)obj;
            var all = new List<GameObject>();
            CollectAll(go, all);

            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.enableCalled)
                    {
                        b.enableCalled = false;
                        Send(b, b.messages.OnDisable, null);
                    }
                }
            }
            foreach (var g in all)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b && b.awoken && !b.destroyed)
                    {
                        b.StopAllCoroutines();
                        Send(b, b.messages.OnDestroy, null);
                    }
                }
            }
            foreach (var g in all)
            {
                foreach (var c in g.components)
                {
                    if (c is MonoBehaviour b)
                    {
                        b.StopAllCoroutines();
                    }
                    else if (c is Collider2D collider)
                    {
                        Physics2D.Forget(collider);
                    }
                    c.destroyed = true;
                }
                g.destroyed = true;
            }

            Transform parent = go.transformField.parentField;
            if ((object)parent != null)
            {
                parent.children.Remove(go.transformField);
                go.transformField.parentField = null;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.enableCalled)
                {
                    b.enableCalled = false;
                    Send(b, b.messages.OnDisable, null);
                }
                b.StopAllCoroutines();
                if (b.awoken)
                {
                    Send(b, b.messages.OnDestroy, null);
                }
                b.StopAllCoroutines();
            }
            else if (c is Collider2D collider)
            {
                Physics2D.Forget(collider);
            }
            c.destroyed = true;
            c.gameObjectField.components.Remove(c);
        }

        /// <summary>
        /// Calls a message; an exception is written out as Unity's console shows it and the frame goes on.
        /// </summary>
        internal static object Send(MonoBehaviour b, MethodInfo message, object argument)
        {
            if (message == null)
            {
                return null;
            }
            try
            {
                return message.Invoke(b, argument == null ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// The device pausing or resuming the player (a full-screen ad does both): OnApplicationPause
        /// goes to every running behaviour.
        /// </summary>
        internal static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.messages.OnApplicationPause != null && Runs(b))
                {
                    Send(b, b.messages.OnApplicationPause, paused);
                }
            }
        }

        internal static void LogException(Exception e)
        {
            Console.Out.WriteLine(e.GetType().Name + ": " + e.Message);
            Console.Out.WriteLine(e.StackTrace);
        }

        internal static void LogError(string message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>
        /// The message methods of a MonoBehaviour type, found by name among its private, protected and
        /// public instance methods; the most derived declaration wins.
        /// </summary>
        internal sealed class Messages
        {
            private static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

            internal MethodInfo Awake;
            internal MethodInfo OnEnable;
            internal MethodInfo Start;
            internal MethodInfo Update;
            internal MethodInfo FixedUpdate;
            internal MethodInfo LateUpdate;
            internal MethodInfo OnDisable;
            internal MethodInfo OnDestroy;
            internal MethodInfo OnTriggerEnter2D;
            internal MethodInfo OnTriggerExit2D;
            internal MethodInfo OnApplicationPause;

            internal static Messages For(Type type)
            {
                Messages m;
                if (cache.TryGetValue(type, out m))
                {
                    return m;
                }
                m = new Messages();
                m.Awake = Find(type, "Awake", 0);
                m.OnEnable = Find(type, "OnEnable", 0);
                m.Start = Find(type, "Start", 0);
                m.Update = Find(type, "Update", 0);
                m.FixedUpdate = Find(type, "FixedUpdate", 0);
                m.LateUpdate = Find(type, "LateUpdate", 0);
                m.OnDisable = Find(type, "OnDisable", 0);
                m.OnDestroy = Find(type, "OnDestroy", 0);
                m.OnTriggerEnter2D = Find(type, "OnTriggerEnter2D", 1);
                m.OnTriggerExit2D = Find(type, "OnTriggerExit2D", 1);
                m.OnApplicationPause = Find(type, "OnApplicationPause", 1);
                cache[type] = m;
                return m;
            }

            private static MethodInfo Find(Type type, string name, int parameters)
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name == name && method.GetParameters().Length == parameters)
                        {
                            return method;
                        }
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// GameObject prefabs come from the host's registry (null when unknown); Sprite and AudioClip are
    /// blank placeholders named after the path as given.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
            {
                // Only prefabs registered by the host can come back here, so a path that has no
                // registered builder gives null.
                return Engine.LoadPrefab(path) as T;
            }
            // For any path, sprites and clips are blank placeholders cached by type and path,
            // unlike Unity, which gives null when no asset exists at the path and the stored asset
            // when one does.
            if (typeof(T) == typeof(Sprite) || typeof(T) == typeof(AudioClip))
            {
                string key = typeof(T).Name + ":" + path;
                Object placeholder;
                if (!Engine.placeholders.TryGetValue(key, out placeholder))
                {
                    placeholder = typeof(T) == typeof(Sprite) ? (Object)new Sprite() : new AudioClip();
                    placeholder.objectName = path;
                    Engine.placeholders[key] = placeholder;
                }
                return (T)placeholder;
            }
            // Every other asset type gives null in this stub, whereas Unity loads an asset of any
            // type stored at the path.
            return null;
        }

        public static Object Load(string path)
        {
            // Only registered prefabs are found here, whereas Unity's untyped Load returns
            // whatever asset is stored at the path.
            return Engine.LoadPrefab(path);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The scene loads at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(sceneName);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.SceneName };
        }
    }
}
