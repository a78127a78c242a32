using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the waves in order from CurrentWaveNumber. A wave is counted once every unit it spawned is
/// gone, killed or at the base.
/// </summary>
public class WaveManager : MonoBehaviour
{
    [SerializeField]
    private BezierDistanceSpline path;

    [SerializeField]
    private Wave[] waves;

    // Seconds before each wave
    [SerializeField]
    private float timeBetweenWaves = 5f;

    // Units spawned since the last restart
    private readonly List<EnemyUnit> units = new List<EnemyUnit>();

    private Coroutine wavesRoutine;

    public Action<EnemyUnit> OnUnitSpawn { get; set; }

    public Action OnWaveStart { get; set; }

    public Action OnWaveComplete { get; set; }

    public bool IsWaveInProgress { get; private set; }

    public bool IsWaveSetComplete => CurrentWaveNumber >= waves.Length;

    // Number of waves completed
    public static int CurrentWaveNumber { get; set; }

    private void Awake()
    {
        Game.OnGameRestart += OnGameRestart;
    }

    private void OnDestroy()
    {
        Game.OnGameRestart -= OnGameRestart;
    }

    private void OnGameRestart()
    {
        if (wavesRoutine != null)
        {
            StopCoroutine(wavesRoutine);
        }

        foreach (var unit in units)
        {
            if (unit)
            {
                Destroy(unit.gameObject);
            }
        }
        units.Clear();

        IsWaveInProgress = false;
        CurrentWaveNumber = 0;
        wavesRoutine = StartCoroutine(RunWaves());
    }

    private IEnumerator RunWaves()
    {
        // CurrentWaveNumber is first read after this wait, because loading a save sets it in the
        // same frame, right after the restart.
        yield return new WaitForSeconds(timeBetweenWaves);

        while (CurrentWaveNumber < waves.Length)
        {
            var wave = waves[CurrentWaveNumber];
            IsWaveInProgress = true;
            OnWaveStart?.Invoke();

            for (int i = 0; i < wave.count; i++)
            {
                if (i > 0)
                {
                    yield return new WaitForSeconds(wave.spawnInterval);
                }

                var unit = Instantiate(wave.enemyPrefab, transform);
                unit.Initialize(path);
                units.Add(unit);
                OnUnitSpawn?.Invoke(unit);
            }

            while (units.Any(u => u))
            {
                yield return null;
            }

            CurrentWaveNumber++;
            IsWaveInProgress = false;
            OnWaveComplete?.Invoke();

            yield return new WaitForSeconds(timeBetweenWaves);
        }
    }
}
