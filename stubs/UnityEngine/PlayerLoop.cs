// A plain stand-in for Unity's player loop, time and input, driven by a host program or a test.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's runtime does around the scripts: loads scenes through the host's builder and
    /// runs frames. Objects created while a scene loads are awakened at the next frame.
    /// </summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// Every frame advances time by this fixed step, whatever real time passes, and no
        /// FixedUpdate is sent. Unity measures deltaTime from the real frame and runs FixedUpdate
        /// on its own timestep.
        /// </summary>
        public const float FrameStep = 1f / 30f;

        // Scene names in build order; a scene's build index is its place here.
        public static string[] ScenesInBuild { get; set; } = new string[0];

        // Builds the named scene's objects; set by the host.
        public static Action<string> SceneBuilder { get; set; }

        internal static List<GameObject> sceneObjects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool loading = true;
        internal static int cloning;
        internal static Scene activeScene;
        static string pendingScene;
        static bool inFrame;
        static Collider pressed;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Keeps an object out of the scene: it gets no messages and Find skips it.
        /// </summary>
        public static void MakePrefab(GameObject gameObject)
        {
            gameObject.isPrefab = true;
            sceneObjects.Remove(gameObject);
            foreach (var child in gameObject.transform.children)
            {
                MakePrefab(child.gameObject);
            }
        }

        /// <summary>
        /// Starts over as a new process would: every object unloaded, time and input fresh.
        /// </summary>
        public static void Reset()
        {
            Unload();
            Time.Reset();
            Input.Reset();
            pressed = null;
            inFrame = false;
        }

        internal static void LoadScene(string name)
        {
            pendingScene = name;
            // Called outside a frame, the load happens at once, before LoadScene returns. Unity's
            // SceneManager.LoadScene always completes the load on a later frame.
            if (!inFrame)
            {
                ApplySceneLoad();
            }
        }

        static void ApplySceneLoad()
        {
            Unload();
            // A name missing from ScenesInBuild still loads here, with build index -1. Unity
            // refuses a scene that is not in the build settings and logs an error.
            activeScene = new Scene(pendingScene, Array.IndexOf(ScenesInBuild, pendingScene));
            pendingScene = null;
            Time.timeSinceLevelLoad = 0;
            SceneBuilder?.Invoke(activeScene.name);
        }

        static void Unload()
        {
            foreach (var go in sceneObjects.Where(go => !go.transform.parent).ToArray())
            {
                DestroyNow(go);
            }
            sceneObjects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            loading = true;
        }

        public static void Frame()
        {
            inFrame = true;
            if (loading)
            {
                loading = false;
                foreach (var go in sceneObjects.Where(go => go.activeSelf && !go.transform.parent).ToArray())
                {
                    Activate(go);
                }
            }
            Time.Advance(FrameStep);
            Input.Advance();
            SendMouseMessages();

            foreach (var behaviour in Behaviours().Where(b => !b.started && IsLive(b)))
            {
                behaviour.started = true;
                if (Send(behaviour, "Start") is System.Collections.IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            foreach (var behaviour in Behaviours().Where(b => b.started && IsLive(b)))
            {
                Send(behaviour, "Update");
            }
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.stopped && !coroutine.done && coroutine.waitingOn == null && Time.frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeTime)
                {
                    Step(coroutine);
                }
            }
            foreach (var behaviour in Behaviours().Where(b => b.started && IsLive(b)))
            {
                Send(behaviour, "LateUpdate");
            }

            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            inFrame = false;
            if (pendingScene != null)
            {
                ApplySceneLoad();
            }
        }

        public static void Quit()
        {
            foreach (var behaviour in Behaviours().Where(IsLive))
            {
                Send(behaviour, "OnApplicationQuit");
            }
        }

        // Awakened behaviours, taken before the phase runs; each is checked again as its turn comes.
        static MonoBehaviour[] Behaviours() => sceneObjects
            .SelectMany(go => go.components.OfType<MonoBehaviour>())
            .Where(b => b.awoken)
            .ToArray();

        static bool IsLive(MonoBehaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy && behaviour;

        /// <summary>
        /// Only OnMouseUp is sent, to the collider hit when the button went down. Unity also sends
        /// OnMouseDown, OnMouseDrag, OnMouseUpAsButton and the enter, over and exit messages.
        /// </summary>
        static void SendMouseMessages()
        {
            if (Input.GetMouseButtonDown(0) && Camera.main)
            {
                Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity);
                pressed = hit.collider;
            }
            else if (Input.mouseReleased && pressed)
            {
                foreach (var behaviour in pressed.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToArray())
                {
                    Send(behaviour, "OnMouseUp");
                }
                pressed = null;
            }
        }

        internal static object Send(Component target, string message)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[(type, message)] = method;
            }
            return method?.Invoke(target, null);
        }

        internal static void Awaken(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                if (behaviour.enabled && !behaviour.destroyed)
                {
                    Send(behaviour, "OnEnable");
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            if (loading || go.isPrefab)
            {
                return;
            }
            foreach (var component in go.components.ToArray())
            {
                Awaken(component);
            }
            foreach (var child in go.transform.children.Where(c => c.gameObject.activeSelf).ToArray())
            {
                Activate(child.gameObject);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                foreach (var coroutine in coroutines.Where(c => c.owner == behaviour).ToArray())
                {
                    behaviour.StopCoroutine(coroutine);
                }
                if (behaviour.enabled)
                {
                    Send(behaviour, "OnDisable");
                }
            }
            foreach (var child in go.transform.children.Where(c => c.gameObject.activeSelf).ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            var go = obj as GameObject;
            if (go == null)
            {
                var component = (Component)obj;
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            if (go.activeInHierarchy)
            {
                Deactivate(go);
            }
            foreach (var child in go.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.awoken))
            {
                Send(behaviour, "OnDestroy");
            }
            foreach (var component in go.components)
            {
                component.destroyed = true;
            }
            go.destroyed = true;
            go.transform.SetParent(null, false);
            sceneObjects.Remove(go);
        }

        /// <summary>
        /// Runs the routine to its next yield. A finished routine at once wakes those waiting on it.
        /// </summary>
        internal static void Step(Coroutine coroutine)
        {
            while (true)
            {
                coroutine.waitingOn = null;
                if (!coroutine.routine.MoveNext())
                {
                    if (coroutine.stopped)
                    {
                        return;
                    }
                    coroutine.done = true;
                    coroutines.Remove(coroutine);
                    foreach (var waiting in coroutines.Where(c => c.waitingOn == coroutine).ToArray())
                    {
                        Step(waiting);
                    }
                    return;
                }
                if (coroutine.stopped)
                {
                    return;
                }
                switch (coroutine.routine.Current)
                {
                    case Coroutine other when other.done:
                        continue;
                    case Coroutine other:
                        coroutine.waitingOn = other;
                        break;
                    case WaitForSeconds wait:
                        coroutine.resumeFrame = 0;
                        coroutine.resumeTime = Time.time + wait.seconds;
                        break;
                    default:
                        coroutine.resumeFrame = Time.frameCount + 1;
                        coroutine.resumeTime = 0;
                        break;
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        internal static int frameCount;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = timeSinceLevelLoad = 0;
            frameCount = 0;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// The host or a test sets the pointer and touches; the frame works out presses and releases.
    /// </summary>
    public static class Input
    {
        static bool held, heldLastFrame, wasHeld;

        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches { get; set; } = new Touch[0];

        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index) => touches[index];

        public static void SetMouseButton(bool isHeld) => held = isHeld;

        /// <summary>
        /// Every button number reads the one held flag, where Unity keeps the left, right and
        /// middle buttons apart.
        /// </summary>
        public static bool GetMouseButton(int button) => held;

        public static bool GetMouseButtonDown(int button) => held && !wasHeld;

        internal static bool mouseReleased => !held && wasHeld;

        internal static void Advance()
        {
            wasHeld = heldLastFrame;
            heldLastFrame = held;
        }

        internal static void Reset()
        {
            held = wasHeld = heldLastFrame = false;
            touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, where Unity reports the real window or display size.
        /// </summary>
        public const int width = 1280;
        public const int height = 720;
    }
}
