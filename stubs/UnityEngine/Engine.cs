// Stand-in for the Unity engine: the host's side (not Unity API), which runs frames and keeps the scene and asset registries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The last exceptions caught in game code (messages, coroutines, invokes).</summary>
        public static List<Exception> Errors = new List<Exception>();

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static string pendingScene;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>An asset for Resources.Load; a game object leaves the scene and becomes a template.</summary>
        public static void RegisterAsset(string path, Object asset)
        {
            assets[path] = asset;
            if (asset is GameObject go && !go.template)
            {
                bool was = go.activeInHierarchy;
                go.transform.Attach(null);
                go.template = true;
                Runtime.Changed(go, was);
            }
        }

        /// <summary>Runs make; the objects it makes wake after it returns, in creation order.</summary>
        public static void Build(Action make)
        {
            Runtime.building++;
            try
            {
                make();
            }
            finally
            {
                Runtime.building--;
            }
            if (Runtime.building == 0)
            {
                Runtime.WakeAll();
            }
        }

        /// <summary>
        /// One frame: advances the clock, runs Start of new components, Update, due invokes and coroutines,
        /// then the end-of-frame coroutines, then a pending scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Runtime.delta = deltaTime;
            Runtime.now += deltaTime;
            Runtime.frame++;
            Input.keysUp.Clear();
            Input.keysUp.UnionWith(keys);
            keys.Clear();
            Runtime.inFrame = true;
            try
            {
                foreach (Behaviour b in Behaviours())
                {
                    if (b.Ready && !b.started)
                    {
                        b.started = true;
                        Runtime.Send(b, "Start");
                    }
                }
                foreach (Behaviour b in Behaviours())
                {
                    if (b.Ready && b.started)
                    {
                        Runtime.Send(b, "Update");
                    }
                }
                Runtime.RunInvokes();
                Runtime.RunCoroutines(false);
                Runtime.RunCoroutines(true);
            }
            finally
            {
                Runtime.inFrame = false;
                Input.keysUp.Clear();
            }
            if (pendingScene != null)
            {
                LoadPending();
            }
        }

        static List<Behaviour> Behaviours() => Runtime.objects.SelectMany(go => go.comps).OfType<Behaviour>().ToList();

        public static void KeyUp(KeyCode key) => keys.Add(key);

        /// <summary>Destroys every object and forgets scenes, assets, keys, errors and the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Runtime.objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentT == null)
                {
                    Object.Destroy(go);
                }
            }
            Runtime.objects.Clear();
            Runtime.coroutines.Clear();
            Runtime.invokes.Clear();
            Runtime.building = 0;
            Runtime.now = 0;
            Runtime.delta = 0;
            Runtime.frame = 0;
            scenes.Clear();
            assets.Clear();
            keys.Clear();
            pendingScene = null;
            SceneManager.Clear();
            PlayerPrefs.Forget();
            RenderTexture.active = null;
            (Errors ??= new List<Exception>()).Clear();
        }

        /// <summary>Live scene objects without a parent, in creation order.</summary>
        public static List<GameObject> Roots() => Runtime.objects.Where(go => go.transform.parentT == null && !go.template).ToList();

        internal static void RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered");
            }
            pendingScene = name;
        }

        static void LoadPending()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject go in Runtime.objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentT == null && !go.kept && !go.template)
                {
                    Object.Destroy(go);
                }
            }
            SceneManager.active = new Scene { sceneName = name };
            Build(scenes[name]);
            SceneManager.Loaded();
        }
    }
}
