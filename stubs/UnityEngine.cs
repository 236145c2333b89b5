// Stand-in for the Unity engine: only the members that the scripts, the start and the tests call.
// It draws nothing and simulates nothing: the host (example/) moves the bodies, sets Time and Input
// and sends the messages. Positions are world positions; a child does not follow its parent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = Clone(original as GameObject ?? (original as Component).gameObject);
            return original is GameObject ? copy as T : copy.GetComponent<T>();
        }

        static GameObject Clone(GameObject source)
        {
            var copy = new GameObject(source.name) { tag = source.tag };
            copy.SetActive(source.activeSelf);
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Skip(1))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in source.transform.children)
                Clone(child.gameObject).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>
        /// Only GameObjects can be passed here: a component makes the cast throw, unlike Unity,
        /// which destroys just that component. A reference kept afterwards does not compare equal
        /// to null, as it does in Unity.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            var gameObject = (GameObject)obj;
            gameObject.SendMessage("OnDestroy");
            foreach (var child in gameObject.transform.children.ToArray())
                DestroyImmediate(child.gameObject);
            gameObject.transform.SetParent(null);
            GameObject.scene.Remove(gameObject);
        }

        /// <summary>
        /// Inactive objects are found too, unlike Unity, whose FindObjectsOfType skips them.
        /// </summary>
        public static T[] FindObjectsOfType<T>() =>
            GameObject.scene.SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new();
        internal readonly List<Component> components = new();
        public string name;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            scene.Add(this);
        }

        /// <summary>
        /// Only the flag changes, unlike Unity, which also stops the object's updates and sends
        /// OnDisable or OnEnable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            scene.Where(g => g.activeSelf && g.tag == tag).ToArray();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        // Calls the method, public or not, on every MonoBehaviour of this object that has it.
        public void SendMessage(string methodName, object value = null)
        {
            // A method that no behaviour has is skipped silently, unlike Unity's default, which
            // logs an error when there is no receiver.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                var method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Vector3 position;
        public Vector3 localScale = new(1, 1, 1);
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    // Forces add up until the host's physics step, which changes the velocity by totalForce ×
    // Time.deltaTime (unit mass).
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public Vector2 totalForce;
        public bool simulated = true;
        public void AddForce(Vector2 force) => totalForce += force;
    }

    public class Collider2D : Behaviour { }
    public class CapsuleCollider2D : Collider2D { }
    public class CircleCollider2D : Collider2D { }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Vector2 size;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new();
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.GetValueOrDefault(name);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    // The host sets the state of the axes and of the buttons pressed this frame.
    public static class Input
    {
        public static readonly Dictionary<string, float> axes = new();
        public static readonly HashSet<string> buttonsDown = new();
        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class Random
    {
        static readonly System.Random random = new();
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    // Keeps the scene asked for; the host loads it at the end of the frame.
    public static class SceneManager
    {
        public static string requested;
        public static void LoadScene(string sceneName) => requested = sceneName;
    }
}
