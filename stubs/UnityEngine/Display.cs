// A plain stand-in for Unity's engine API: animation, UI, effects, materials and sound. It renders
// nothing; each member keeps the state the scripts set and read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<int, bool> bools = new Dictionary<int, bool>();

        /// <summary>
        /// Uses string.GetHashCode, which .NET may vary between runs; Unity's hash of a name stays
        /// the same.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(int id, bool value) => bools[id] = value;

        public bool GetBool(int id) => bools.TryGetValue(id, out var value) && value;
    }

    public class CanvasGroup : Component
    {
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material[] materials { get; } = { new Material() };

        /// <summary>
        /// Gives every read the same material, unlike Unity, where reading material gives the
        /// renderer its own copy.
        /// </summary>
        public Material material
        {
            get => materials[0];
            set => materials[0] = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;

        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var value) ? value : Vector2.zero;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Only prints the clip and position; Unity plays the clip at that point.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Console.WriteLine($"Sound: {clip.name} at {position}");
    }

    public struct Keyframe
    {
        public float time { get; }
        public float value { get; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Linear between keys, clamped past the ends.
    /// </summary>
    public class AnimationCurve
    {
        readonly Keyframe[] keys;

        public int length => keys.Length;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys.OrderBy(k => k.time).ToArray();

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    var from = keys[i - 1];
                    return Mathf.Lerp(from.value, keys[i].value, (time - from.time) / (keys[i].time - from.time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color cyan => new Color(0f, 1f, 1f);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// Draws nothing; Unity draws in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }
}
