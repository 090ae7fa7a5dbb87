// Stand-in for the Unity engine (namespace UnityEngine), which cannot run here. It holds only what the
// plug-in and the host's part call: a scene of GameObjects with components, the frame loop that runs
// Awake, Start and Update, a text-file AssetBundle, and the small maths that the generators use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name;

        // Copies the tree with fresh components of the same types, so listeners added to one copy
        // never reach another.
        public static GameObject Instantiate(GameObject original, Transform parent) {
            // Unlike Unity, the copy keeps the original's name without a "(Clone)" suffix, and of
            // its components' state only enabled is carried over; Unity copies the serialized
            // fields too.
            GameObject copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.SetActive(original.activeSelf);
            foreach (Component component in original.components) {
                Component fresh = copy.AddComponent(component.GetType());
                if (component is Behaviour behaviour) {
                    ((Behaviour)fresh).enabled = behaviour.enabled;
                }
            }
            foreach (Transform child in original.transform.children) {
                Instantiate(child.gameObject, copy.transform);
            }
            copy.transform.SetParent(parent);
            return copy;
        }

        public static void Destroy(GameObject obj) {
            // Unlike Unity, which destroys the object at the end of the frame, this stub only
            // detaches it from the scene at once, so its components stay reachable through any
            // references held to them.
            obj.transform.SetParent(null);
            GameObject.SceneRoots.Remove(obj);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        // Runs the first step now and the rest one step a frame, as the engine does.
        public void StartCoroutine(IEnumerator routine) {
            // The value the routine yields is ignored, so a wait object such as WaitForSeconds
            // still resumes on the next frame, unlike Unity.
            if (routine.MoveNext()) {
                EngineLoop.Coroutines.Add(routine);
            }
        }
    }

    /// <summary>The engine's frame loop; the host's part calls RunFrame once a frame.</summary>
    public static class EngineLoop {
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();

        public static void RunFrame() {
            List<MonoBehaviour> live = GameObject.SceneRoots.ToList().SelectMany(root => root.transform.Tree())
                .Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<MonoBehaviour>())
                .Where(behaviour => behaviour.enabled).ToList();
            foreach (MonoBehaviour behaviour in live.Where(Started.Add)) {
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in live) {
                Call(behaviour, "Update");
            }
            foreach (IEnumerator routine in Coroutines.ToList()) {
                if (!routine.MoveNext()) {
                    Coroutines.Remove(routine);
                }
            }
        }

        internal static void Call(Component component, string message) {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
        }
    }

    public class GameObject : Object {
        internal static readonly List<GameObject> SceneRoots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            SceneRoots.Add(this);
            foreach (Type type in components.Where(type => type != typeof(RectTransform))) {
                AddComponent(type);
            }
        }

        // Among the active objects of the scene.
        public static GameObject Find(string name) {
            return SceneRoots.SelectMany(root => root.transform.Tree()).FirstOrDefault(obj => obj.name == name && obj.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Awake runs even when the object is inactive, unlike Unity, which delays it until the
            // object first becomes active.
            EngineLoop.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => transform as T ?? components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) {
            // Unlike Unity, no OnEnable or OnDisable message is sent; only the flag changes.
            activeSelf = value;
        }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        /// <summary>
        /// A plain field that ignores the parent, unlike Unity's world position, which follows the
        /// parent's transform.
        /// </summary>
        public Vector3 position;

        // Among its direct children.
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);

        public void SetParent(Transform newParent) {
            (parent?.children)?.Remove(this);
            GameObject.SceneRoots.Remove(gameObject);
            parent = newParent;
            if (newParent == null) {
                GameObject.SceneRoots.Add(gameObject);
            } else {
                newParent.children.Add(this);
            }
        }

        internal IEnumerable<GameObject> Tree() => children.SelectMany(child => child.Tree()).Prepend(gameObject);
    }

    public class RectTransform : Transform {
        public Vector3 localPosition;
        public Vector2 sizeDelta;
    }

    public struct Vector2 {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public static class Mathf {
        public const float PI = (float)Math.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        // 2D gradient noise in 0..1: a fixed shuffled lattice, a gradient per lattice point, and a
        // smooth blend of the four around (x, y).
        private static readonly int[] Lattice = BuildLattice();

        private static int[] BuildLattice() {
            System.Random shuffle = new System.Random(0);
            int[] order = Enumerable.Range(0, 256).OrderBy(i => shuffle.Next()).ToArray();
            return order.Concat(order).ToArray();
        }

        public static float PerlinNoise(float x, float y) {
            int cellX = (int)Math.Floor(x);
            int cellY = (int)Math.Floor(y);
            float fx = x - cellX;
            float fy = y - cellY;
            cellX &= 255;
            cellY &= 255;
            float u = fx * fx * fx * (fx * (fx * 6 - 15) + 10);
            float v = fy * fy * fy * (fy * (fy * 6 - 15) + 10);
            float bottom = Blend(Gradient(Lattice[Lattice[cellX] + cellY], fx, fy), Gradient(Lattice[Lattice[cellX + 1] + cellY], fx - 1, fy), u);
            float top = Blend(Gradient(Lattice[Lattice[cellX] + cellY + 1], fx, fy - 1), Gradient(Lattice[Lattice[cellX + 1] + cellY + 1], fx - 1, fy - 1), u);
            return Math.Clamp(0.5f + 0.5f * Blend(bottom, top, v), 0f, 1f);
        }

        private static float Gradient(int hash, float x, float y) {
            return ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
        }

        private static float Blend(float a, float b, float t) => a + (b - a) * t;
    }

    public class Material : Object {
    }

    /// <summary>
    /// Reads a bundle written as text: one object a line, two spaces of indent a level deeper,
    /// and after a colon the comma-separated names of its components. Every object is a UI
    /// object (RectTransform); the top-level objects are the prefabs, kept outside the scene.
    /// </summary>
    public class AssetBundle : Object {
        private readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromStream(Stream stream) {
            AssetBundle bundle = new AssetBundle();
            List<GameObject> open = new List<GameObject>();
            using StreamReader reader = new StreamReader(stream);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) {
                    continue;
                }
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split(':');
                IEnumerable<Type> types = parts.Length < 2 ? Type.EmptyTypes
                    : parts[1].Split(',').Select(typeName => typeof(AssetBundle).Assembly.GetTypes().Single(type => type.Name == typeName.Trim()));
                GameObject obj = new GameObject(parts[0].Trim(), types.Prepend(typeof(RectTransform)).ToArray());
                open.RemoveRange(depth, open.Count - depth);
                if (depth == 0) {
                    GameObject.SceneRoots.Remove(obj);
                    bundle.Prefabs[obj.name] = obj;
                } else {
                    obj.transform.SetParent(open[depth - 1].transform);
                }
                open.Add(obj);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => Prefabs.GetValueOrDefault(name) as T;
    }

    public enum KeyCode {
        LeftAlt,
        RightAlt
    }

    public static class Input {
        /// <summary>The keys held down now; the host's part presses and releases them.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    public static class Random {
        // The engine's own random state; nothing here draws from it.
        public static void InitState(int seed) {
        }
    }
}
