// A plain stand-in for Unity's engine API: objects, components, cloning and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        // A component's name is its GameObject's.
        public string name
        {
            get => this is Component component ? component.gameObject.name : objectName;
            // Setting a component's name stores it where the getter never looks, so the name stays
            // unchanged; in Unity it renames the GameObject.
            set => objectName = value;
        }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        /// <summary>
        /// Gives the bare name; Unity's ToString adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the GameObject with its children and components. References into the original's
        /// hierarchy point into the clone; the clone keeps the original's active state.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            PlayerLoop.cloning++;
            var clone = CloneStructure(source, map);
            foreach (var pair in map)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            PlayerLoop.cloning--;
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            if (clone.activeInHierarchy)
            {
                PlayerLoop.Activate(clone);
            }
            return (T)map[original];
        }

        static GameObject CloneStructure(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.activeSelf = source.activeSelf;
            map[source] = clone;
            foreach (var component in source.components)
            {
                var copy = component is Transform ? clone.transform : clone.AddComponent(component.GetType());
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CloneStructure(child.gameObject, map).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<NonSerializedAttribute>() != null || typeof(Delegate).IsAssignableFrom(field.FieldType) ||
                        (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// Only engine objects and arrays are remapped or copied, so a List field is shared with
        /// the original, whereas Unity gives the clone its own deserialized copy of a serialized
        /// list.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out var clone) ? clone : obj;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Deferred to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => PlayerLoop.destroyQueue.Add(obj);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.sceneObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool isPrefab;

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Activator.CreateInstance(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            transform.gameObject = this;
            this.components.Add(transform);
            PlayerLoop.sceneObjects.Add(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.type) == null)
                {
                    AddComponent(required.type);
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (PlayerLoop.cloning == 0 && !PlayerLoop.loading && !isPrefab && activeInHierarchy)
            {
                PlayerLoop.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            if (wasActive)
            {
                PlayerLoop.Deactivate(this);
            }
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                PlayerLoop.Activate(this);
            }
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            PlayerLoop.sceneObjects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get => owner; internal set => owner = value; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => Collect<T>(transform).ToArray();

        static IEnumerable<T> Collect<T>(Transform root) =>
            root.gameObject.activeInHierarchy
                ? root.gameObject.components.OfType<T>().Concat(root.children.SelectMany(Collect<T>))
                : Enumerable.Empty<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (this is MonoBehaviour behaviour && behaviour.awoken && gameObject.activeInHierarchy)
                {
                    PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            PlayerLoop.coroutines.Add(coroutine);
            PlayerLoop.Step(coroutine);
            // As in the engine, a routine that ends before its first yield hands back no Coroutine.
            return coroutine.done ? null : coroutine;
        }

        /// <summary>
        /// Stops only this routine, not one it waits on.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
            PlayerLoop.coroutines.Remove(routine);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Calls no Awake or OnEnable, unlike Unity, which calls both on a new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done, stopped;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitingOn;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
