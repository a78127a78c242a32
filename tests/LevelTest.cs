using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a freshly loaded level, as the host loads it, with its own
/// persistent-data folder, and reads what the stand-in prints.
/// </summary>
public abstract class LevelTest
{
    protected readonly StringWriter output = new StringWriter();

    protected LevelTest()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(output);
        Load(false);
    }

    protected static void Load(bool continueFromSave, string level = "Level1")
    {
        Level.Load(level, continueFromSave);
        // Runs one frame so that whatever the load created is awakened and started, since the
        // player loop defers that to the next frame.
        PlayerLoop.Frame();
    }

    protected static void Play(params string[] commands)
    {
        foreach (var command in commands)
        {
            Program.Run(command);
        }
    }

    // Closes the tutorial, as the player does first.
    protected static void Begin() => Play("wait 0.1", "call TutorialWindow Close");

    protected static T Find<T>(string name = null) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().First(c => name == null || c.name == name);

    protected static GameObject Child(string parent, int index) => Find<Transform>(parent).GetChild(index).gameObject;

    protected static void WaitUntil(Func<bool> condition, float seconds = 60f)
    {
        // The budget is counted in frames: 60 s at 1/30 s a frame is 1800 frames. The loop stops
        // early once the condition holds, and the assert after it fails a wait that ran out.
        for (int frame = 0; frame < seconds / PlayerLoop.FrameStep && !condition(); frame++)
        {
            PlayerLoop.Frame();
        }
        Assert.True(condition());
    }

    protected static void WaitForWave() => WaitUntil(() => Find<WaveManager>().IsWaveInProgress);

    // Kills each enemy as it spawns until the level ends.
    protected static void ClearWaves() => WaitUntil(() =>
    {
        foreach (var enemy in UnityEngine.Object.FindObjectsOfType<EnemyUnit>())
        {
            enemy.TakeDamage(100f);
        }
        return Game.GameState == GameState.Ending;
    }, 120f);

    protected static TowerPlatform BuildGunTower(string platform = "Platform1")
    {
        // Any platform other than Platform1 is tapped at 6 -4.
        Play(platform == "Platform1" ? "tap -6 4" : "tap 6 -4", "call TowerPurchaseMenu BuyTower 0");
        WaitUntil(() => Find<TowerPlatform>(platform).CurrentTower);
        return Find<TowerPlatform>(platform);
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    protected static bool IsVisible(string panel) => Find<Animator>(panel).GetBool(Animator.StringToHash("isVisible"));
}
