/*
 * Stand-in for the Unity engine (UnityEngine, .UI, .SceneManagement, .Rendering, .Events) and the
 * fixed string of its Collections package: the engine is not here, so these plain types hold only
 * the members the plug-in uses. Game objects keep a list of components and a transform tree so
 * lookups by type and path work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which overloads == so that a destroyed object compares equal to null, this
    /// class keeps default equality, so a reference to a destroyed object stays non-null.
    /// </summary>
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal static readonly List<Object> Live = new List<Object>();

        public Object() { lock (Live) Live.Add(this); }

        public virtual string name { get; set; } = "";

        public int GetInstanceID() { return id; }

        // As in Unity, destroying a game object destroys its components, and each gets OnDestroy.
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which delays destruction to the end of the current frame and also
            // destroys child game objects, this removes the object at once and leaves its children
            // alive.
            if (obj is GameObject owner)
                foreach (Component component in owner.components.ToArray()) Destroy(component);
            if (obj is Component part && part.gameObject != null) part.gameObject.components.Remove(part);
            obj?.SendMessage("OnDestroy");
            lock (Live) Live.Remove(obj);
        }

        // Calls the engine message (Awake, OnDestroy) that the object's class declares, if any.
        internal void SendMessage(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(this, null);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            // Unity asks whether a component's object is active in the hierarchy and skips
            // inactive game objects; this checks only the component's own object, so a component
            // under an inactive parent, or an inactive GameObject itself, is still returned.
            lock (Live)
                return Live.OfType<T>().Where(o => includeInactive || !(o is Component c) || c.gameObject == null || c.gameObject.activeSelf).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject == null ? null : gameObject.transform; } }

        // As in Unity, a component goes by its game object's name.
        public override string name
        {
            get { return gameObject == null ? base.name : gameObject.name; }
            set { if (gameObject == null) base.name = value; else gameObject.name = value; }
        }

        public T GetComponent<T>() { return gameObject == null ? default : gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject == null ? null : gameObject.GetComponent(type); }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component found = t.gameObject.GetComponent(type);
                if (found != null) return found;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject == null ? default : gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject == null ? new T[0] : gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Unity names an object made this way "New Game Object"; here its name is null.
        /// </summary>
        public GameObject() : this(null) { }

        // As in Unity, asking for a RectTransform makes it the object's transform.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Unity adds every listed component type; here only RectTransform is honoured and the
            // other types are ignored.
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public int layer { get; set; }
        /// <summary>
        /// Unity's scene is read-only and set by the engine when the object is created; here it is
        /// a default Scene with no name until the host assigns one.
        /// </summary>
        public SceneManagement.Scene scene { get; set; }

        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable runs; only the flag changes.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // As in Unity, the new component is attached and its Awake runs at once.
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject owner, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !owner.activeSelf) return;
            found.AddRange(owner.components.OfType<T>());
            foreach (Transform child in owner.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == other) return true;
            return false;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Rect rect { get; set; }
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        // Drawn by a camera when it is on, not forced off or shadow-only, active up its parents,
        // and on a layer in the camera's culling mask.
        internal bool DrawnBy(Camera camera)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            return enabled && !forceRenderingOff && shadowCastingMode != Rendering.ShadowCastingMode.ShadowsOnly
                && (camera.cullingMask & (1 << gameObject.layer)) != 0;
        }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Material : Object { }

    public class Animator : Behaviour { }

    public class AudioSource : Behaviour { }

    public class AudioClip : Object { }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Vector4 zero { get { return new Vector4(); } }
    }

    public struct Rect
    {
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(true); }
    }
}

namespace Unity.Collections
{
    // A fixed-size string as Unity's Collections package keeps it; here it simply holds the text.
    public struct FixedString4096Bytes
    {
        readonly string value;

        public FixedString4096Bytes(string source) { value = source; }

        public static implicit operator FixedString4096Bytes(string source) { return new FixedString4096Bytes(source); }

        public override string ToString() { return value ?? ""; }
    }
}

namespace UnityEngine.Events
{
    // The plug-in only imports this namespace; a namespace needs one type to exist.
    public class UnityEvent { }
}

namespace UnityEngine.UI
{
    public class UIBehaviour : MonoBehaviour { }

    public class Graphic : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Empty here; in Unity it marks the graphic's layout, vertices and material for
        /// rebuilding.
        /// </summary>
        public void SetAllDirty() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Selectable : UIBehaviour { }

    public class Image : MaskableGraphic { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; isLoaded = true; }

        public string name { get; }
        public bool isLoaded { get; }

        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return Object.FindObjectsOfType<GameObject>(true).Where(o => o.transform.parent == null && o.scene.name == self.name).ToArray();
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The host loads a scene by name: its objects are those whose scene has that name.
        public static void LoadScene(string sceneName)
        {
            // Unity loads the scene on the next frame and, in Single mode, unloads the current
            // scene's objects; here nothing is created or destroyed and sceneLoaded fires at once.
            sceneLoaded?.Invoke(new Scene(sceneName), LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        // The host renders a frame: the pipeline's events fire as in Unity, and each camera draws
        // the renderers it can see; the names each camera drew are returned in camera order.
        public static List<string>[] RenderFrame(params Camera[] cameras)
        {
            ScriptableRenderContext context = new ScriptableRenderContext();
            beginFrameRendering?.Invoke(context, cameras);
            List<string>[] drawn = new List<string>[cameras.Length];
            for (int i = 0; i < cameras.Length; i++)
            {
                beginCameraRendering?.Invoke(context, cameras[i]);
                drawn[i] = Object.FindObjectsOfType<Renderer>(true).Where(r => r.DrawnBy(cameras[i])).Select(r => r.name).ToList();
                endCameraRendering?.Invoke(context, cameras[i]);
            }
            return drawn;
        }
    }
}
