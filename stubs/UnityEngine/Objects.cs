// Stand-in for the Unity engine: scene objects, components, transforms and the engine's static
// services, written from what the game and its player call. It is not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static T FindFirstObjectByType<T>() where T : Object => Host.Live().OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Host.Scene.Add(this);
            // Every object is laid out on the canvas, so its transform is always a RectTransform.
            transform = (Transform)Attach(typeof(RectTransform));
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) Attach(type);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        internal bool Live => active && (transform.parent == null || transform.parent.gameObject.Live);

        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component => (T)Attach(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        private Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Unity wakes a behaviour as soon as it is added to a live object; one added to an
            // inactive object wakes before its first frame instead.
            if (component is MonoBehaviour behaviour)
            {
                Host.Behaviours.Add(behaviour);
                if (Live) behaviour.Wake();
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        /// <summary>
        /// The object itself first, then its active children, depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = gameObject.GetComponent<T>();
            foreach (Transform child in transform.children)
                if (found == null && child.gameObject.activeSelf) found = child.GetComponentInChildren<T>();
            return found;
        }
    }

    public class MonoBehaviour : Component
    {
        private bool awake;

        internal void Wake()
        {
            if (awake) return;
            awake = true;
            Call("Awake");
        }

        internal void Call(string message) => Host.Message(GetType(), message)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;
        internal Transform parent { get; private set; }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// A child goes after its siblings, so the order of children is the order they were
        /// parented in, which is the draw order.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        // Unity's defaults for a new UI element: centred anchors and pivot, 100 × 100.
        public Vector2 anchorMin = new Vector2(.5f, .5f);
        public Vector2 anchorMax = new Vector2(.5f, .5f);
        public Vector2 pivot = new Vector2(.5f, .5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// The lower-left corner's offset from the lower-left anchor.
        /// </summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set => SetOffsets(value, offsetMax);
        }

        /// <summary>
        /// The upper-right corner's offset from the upper-right anchor.
        /// </summary>
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set => SetOffsets(offsetMin, value);
        }

        /// <summary>
        /// Bottom-left, top-left, top-right and bottom-right, in screen pixels from the bottom-left
        /// corner. Rotation and scale are not applied.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = WorldRect();
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        internal Rect WorldRect()
        {
            // The canvas at the root covers the whole screen, at scale 1 on the 1600×900 screen.
            if (!(parent is RectTransform container)) return new Rect(0f, 0f, Screen.width, Screen.height);
            Rect area = container.WorldRect();
            float width = (anchorMax.x - anchorMin.x) * area.width + sizeDelta.x;
            float height = (anchorMax.y - anchorMin.y) * area.height + sizeDelta.y;
            // The pivot sits at anchoredPosition from the point between the anchors that the pivot
            // names.
            float x = area.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * area.width + anchoredPosition.x - pivot.x * width;
            float y = area.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * area.height + anchoredPosition.y - pivot.y * height;
            return new Rect(x, y, width, height);
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
            anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode;
    }

    public sealed class Font : Object
    {
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat }
    public enum SpriteMeshType { FullRect }

    /// <summary>
    /// The stand-in draws nothing, so textures and sprites keep none of what they are made from.
    /// </summary>
    public sealed class Texture2D : Object
    {
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public void SetPixels(Color[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            new Sprite();
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
        internal RuntimeInitializeLoadType loadType { get; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode { Return, KeypadEnter, Space, Escape, Q, A, W, S, R, F11 }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Host.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Host.Down.Contains(key);
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
        internal static int width => 1600;
        public static int height => 900;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = 60;
        public static void Quit() => Host.Quitting = true;
    }
}
