// Stand-in for the Unity engine: the one scene, and the host that plays the engine's part for the
// player and the tests: it starts the game, runs its frames, and takes keys and clicks. It is not
// Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        private static Scene active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>
        /// As in Unity, the load completes after the frame that asks for it, before the next one.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Host.PendingLoad = sceneBuildIndex;

        internal static void Load(int index)
        {
            // The game has one scene and no scene asset: a load destroys every object and starts
            // the scene empty.
            Host.Scene.Clear();
            Host.Behaviours.Clear();
            active = new Scene { buildIndex = index };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset() => sceneLoaded = null;
    }
}

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int? PendingLoad;
        internal static Vector2? Click;

        /// <summary>
        /// Set once the game calls Application.Quit.
        /// </summary>
        public static bool Quitting { get; internal set; }

        /// <summary>
        /// Each sound as it starts: its clip, the volume it is heard at, and whether it loops.
        /// </summary>
        public static Action<AudioClip, float, bool> SoundStarted;
        public static Action<AudioClip> SoundStopped;

        /// <summary>
        /// Starts the game afresh: the methods the game marks to run before the first scene loads,
        /// then scene 0, then the other marked methods.
        /// </summary>
        public static void Start(Assembly game)
        {
            Held.Clear();
            Down.Clear();
            PendingLoad = null;
            Click = null;
            Quitting = false;
            Time.time = 0f;
            Screen.fullScreen = false;
            AudioListener.volume = 1f;
            SceneManager.Reset();
            var marked = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null).ToList();
            foreach (MethodInfo method in marked.Where(BeforeLoad)) method.Invoke(null, null);
            SceneManager.Load(0);
            foreach (MethodInfo method in marked.Where(m => !BeforeLoad(m))) method.Invoke(null, null);
        }

        /// <summary>
        /// One frame at the target frame rate: Update on every live behaviour, oldest first. Keys
        /// pressed for this frame leave GetKeyDown after it.
        /// </summary>
        public static void Frame()
        {
            Time.deltaTime = 1f / Application.targetFrameRate;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (!behaviour.gameObject.Live) continue;
                behaviour.Wake();
                behaviour.Call("Update");
            }
            Down.Clear();
            Click = null;
            if (PendingLoad is int index)
            {
                PendingLoad = null;
                SceneManager.Load(index);
            }
        }

        public static void KeyDown(KeyCode key)
        {
            Held.Add(key);
            Down.Add(key);
        }

        public static void KeyUp(KeyCode key) => Held.Remove(key);

        /// <summary>
        /// A click at a point in screen pixels from the bottom-left corner, handled by the event
        /// system in the next frame.
        /// </summary>
        public static void ClickAt(Vector2 point) => Click = point;

        /// <summary>
        /// Every component on a live object, in draw order: the roots in the order they were made,
        /// each object before its children, and children in sibling order.
        /// </summary>
        public static IEnumerable<Component> Live() => Scene.Where(o => o.transform.parent == null).ToList().SelectMany(o => Live(o.transform));

        private static IEnumerable<Component> Live(Transform t) =>
            t.gameObject.activeSelf ? t.gameObject.components.Concat(t.children.SelectMany(Live)) : Enumerable.Empty<Component>();

        internal static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue((type, name), out MethodInfo method))
                messages[(type, name)] = method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return method;
        }

        private static bool BeforeLoad(MethodInfo m) => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.BeforeSceneLoad;
    }
}
