// Stand-in for the Unity engine: the scene objects, components, time, input, log and application
// that src/ calls, plus what the example host sets to drive them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class Material : Object
    {
    }

    public class SerializeField : Attribute
    {
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        readonly List<Component> components = new List<Component>();

        /// <summary>True while AddComponent runs a component's constructor and field initializers.</summary>
        internal static bool constructing;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
            all.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        /// <summary>
        /// Only the flag changes here; Unity would also run OnDisable or OnEnable on the object's
        /// components when it is switched.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public Component AddComponent(Type type)
        {
            constructing = true;
            // Only the constructor runs here; on an active object Unity would also call Awake and
            // OnEnable on the new component, which this stub never does.
            var component = (Component)Activator.CreateInstance(type);
            constructing = false;
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>The first active object of that name, or null.</summary>
        public static GameObject Find(string name) => all.Find(o => o.activeSelf && o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>No hierarchy is modelled, so this is the object's own component.</summary>
        public T GetComponentInChildren<T>() => GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Collider : Component
    {
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        /// <summary>Degrees in 0..360, applied Z first, then X, then Y.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 forward = rotation * new Vector3(0, 0, 1), right = rotation * new Vector3(1, 0, 0);
                float pitch = Mathf.Asin(Mathf.Clamp(-forward.y, -1, 1));
                return new Vector3(Degrees(pitch), Degrees(Mathf.Atan2(forward.x, forward.z)), Degrees(Mathf.Atan2(right.y, up.y)));
            }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 up => rotation * new Vector3(0, 1, 0);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        static float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360f) % 360f;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode
    {
        None, UpArrow, DownArrow, RightArrow, LeftArrow, A, Q, Z
    }

    /// <summary>The host sets these fields frame by frame.</summary>
    public static class Input
    {
        public static KeyCode pressed;
        public static bool leftButtonDown, leftButtonUp;
        public static float mouseX;
        public static Vector3 acceleration;

        public static bool anyKey => pressed != KeyCode.None;

        /// <summary>
        /// Only one key can be down per frame here, while Unity can report several keys pressed in
        /// the same frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key == pressed;

        public static bool GetMouseButtonDown(int button) => button == 0 && leftButtonDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && leftButtonUp;

        /// <summary>
        /// Any axis other than Mouse X gives 0 here, where Unity reads the axes set up in its input
        /// settings, such as Horizontal.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>As in the engine, it can't be read while a component is being made.</summary>
        public static string dataPath => GameObject.constructing
            ? throw new InvalidOperationException("dataPath can't be read while a component is being made; read it in Awake or Start.")
            : AppContext.BaseDirectory;

        /// <summary>Raised by Quit; the host stops on it.</summary>
        public static event Action quitting;

        /// <summary>
        /// Only the event is raised here; Unity would also close the running player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }
}
