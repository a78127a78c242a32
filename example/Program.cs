using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host: loads a level (arguments: [LEVEL] [--continue]) and runs the player loop on commands
/// read from standard input, one a line.
/// </summary>
public static class Program
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Level.Load(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "Level1", args.Contains("--continue"));
        PlayerLoop.Frame();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is TargetInvocationException)
            {
                Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
            }
        }
        PlayerLoop.Quit();
    }

    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "wait":
                Frames((int)Math.Round(Number(words[1]) / PlayerLoop.FrameStep));
                break;
            case "tap":
                Drag(ScreenPoint(words[1], words[2]), ScreenPoint(words[1], words[2]), 0);
                break;
            case "drag":
                Drag(ScreenPoint(words[1], words[2]), ScreenPoint(words[3], words[4]), 10);
                break;
            case "pinch":
                Pinch(Number(words[1]));
                break;
            case "call":
                Call(Find(words[1]), words[2], words.Skip(3).ToArray());
                break;
            case "get":
                Get(Find(words[1]), words[2]);
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
        }
    }

    static Vector3 ScreenPoint(string x, string z) => Camera.main.WorldToScreenPoint(new Vector3(Number(x), 0, Number(z)));

    // Presses over the first point, moves to the second over the given frames, releases.
    static void Drag(Vector3 from, Vector3 to, int frames)
    {
        Input.mousePosition = from;
        Input.SetMouseButton(true);
        PlayerLoop.Frame();
        for (int i = 1; i <= frames; i++)
        {
            Input.mousePosition = Vector3.Lerp(from, to, (float)i / frames);
            PlayerLoop.Frame();
        }
        Input.SetMouseButton(false);
        PlayerLoop.Frame();
    }

    // Two fingers move apart by distance pixels (together when negative) over 10 frames.
    static void Pinch(float distance)
    {
        var step = new Vector2(distance / 20f, 0);
        var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        for (int i = 1; i <= 10; i++)
        {
            var offset = new Vector2(100, 0) + step * i;
            Input.touches = new[]
            {
                new Touch { fingerId = 0, position = center - offset, deltaPosition = Vector2.zero - step, deltaTime = PlayerLoop.FrameStep, phase = TouchPhase.Moved },
                new Touch { fingerId = 1, position = center + offset, deltaPosition = step, deltaTime = PlayerLoop.FrameStep, phase = TouchPhase.Moved },
            };
            PlayerLoop.Frame();
        }
        Input.touches = new Touch[0];
        PlayerLoop.Frame();
    }

    // An active object, or a child of one
    static GameObject Find(string name) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().SelectMany(t => Enumerable.Range(0, t.childCount).Select(t.GetChild).Append(t))
            .FirstOrDefault(t => t.gameObject.name == name)?.gameObject ?? throw new ArgumentException("no object named " + name);

    // A UI button: a public method of a component on the object, static ones too.
    static void Call(GameObject target, string name, string[] args)
    {
        foreach (var component in target.GetComponents<Component>())
        {
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                var values = method.GetParameters()
                    .Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                var result = method.Invoke(method.IsStatic ? null : component, values);
                if (method.ReturnType != typeof(void))
                {
                    Console.WriteLine(Show(result));
                }
                return;
            }
        }
        throw new ArgumentException($"no method {name} with {args.Length} arguments on {target.name}");
    }

    static void Get(GameObject target, string name)
    {
        foreach (var component in target.GetComponents<UnityEngine.Object>().Prepend(target))
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, Members);
                var property = type.GetProperty(name, Members);
                if (field != null || property != null)
                {
                    Console.WriteLine(Show(field != null ? field.GetValue(component) : property.GetValue(component)));
                    return;
                }
            }
        }
        throw new ArgumentException($"no member {name} on {target.name}");
    }

    static string Show(object value) => value is Array array
        ? string.Join(", ", array.Cast<object>().Select(Show))
        : value?.ToString() ?? "null";
}
