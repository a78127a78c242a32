using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public enum GameState
{
    Initializing,
    Playing,
    Ending
}

/// <summary>
/// Holds global state and the time scale. The permanent speed is in _gameSpeed, and temporary
/// speeds stack on top, with the top entry winning. Time.timeScale changes are eased over several
/// frames rather than applied at once.
/// </summary>
public class Game : MonoBehaviour
{
    private static float _gameSpeed = 1f;

    private static Stack<float> _tempGameSpeed = new Stack<float>();

    // Easing data to ease from one global time scale to another 
    private static GameSpeedEasingData speedEasingData;

    [SerializeField]
    private AnimationCurve timeEasingCurve;

    public static GameState GameState { get; private set; }

    // Whether user can interact with the game
    public static bool CanUserInteract { get; private set; }

    // Whether camera is being dragged
    public static bool IsDraggingCamera { get; set; }

    public static bool CanDragCamera { get; set; }

    // Whether to load last wave on start
    public static bool LoadFromSave { get; set; }

    public static void LogGameEnd(EndGameCause cause)
    {
        var levelBase = FindObjectOfType<Base>();

        // livesLeft is 0 when no Base is in the scene.
        Analytics.CustomEvent("gameEnd", new Dictionary<string, object>()
        {
            { "level", LevelUnlocker.GetCurrentLevel() },
            { "status", cause.ToString() },
            { "playTime", Time.timeSinceLevelLoad },
            { "livesLeft", levelBase ? levelBase.CurrentHp : 0 },
        });
    }

    public static float GameSpeed
    {
        get { return Time.timeScale; }
        set
        {
            // While a temporary speed is active, the new speed is only stored and takes effect
            // once the stack empties.
            if (_tempGameSpeed.Count == 0)
            {
                ChangeToTime(value);
            }
            _gameSpeed = value;
            OnGameSpeedChanged?.Invoke();
        }
    }

    public static void SetTempGameSpeed(float speed)
    {
        _tempGameSpeed.Push(speed);
        ChangeToTime(speed);
        // A temporary speed of 0 also disables input.
        CanUserInteract = speed > 0;
    }

    public static void ClearTempGameSpeed()
    {
        if (_tempGameSpeed.Count > 0)
        {
            _tempGameSpeed.Pop();
        }

        // An empty stack restores the stored speed and allows input. Otherwise the next temporary
        // speed down applies.
        if (_tempGameSpeed.Count == 0)
        {
            ChangeToTime(_gameSpeed);
            CanUserInteract = true;
        }
        else
        {
            float speed = _tempGameSpeed.Peek();
            ChangeToTime(speed);
            CanUserInteract = speed > 0;
        }
    }

    // Whenever the global time scale should change
    public static Action OnGameSpeedChanged { get; set; }

    // Invoked when we should rebuild the game state. This may come from reloading the game or going onto a new level
    public static Action OnGameRestart { get; set; }

    private void Awake()
    {
        CanDragCamera = true;
        _tempGameSpeed.Clear();
    }

    private IEnumerator Start()
    {
        FindObjectOfType<VictoryDefeatManager>().OnGameEnd += OnGameEnd;

        // Wait a frame to let others subscribe first
        yield return null;

        // Waiting a frame lets other components subscribe to OnGameRestart in their own Start
        // before it fires.
        RestartGame(LoadFromSave);
        LoadFromSave = false;
    }

    public void RestartGame(bool loadLastWave)
    {
        // Ending first turns interaction off and resets speed while state is rebuilt.
        OnGameEnd();
        GameState = GameState.Initializing;
        OnGameRestart?.Invoke();

        if (loadLastWave)
        {
            // Time is held at 0 while the save is applied.
            GameSpeed = 0;
            FindObjectOfType<SaveLoadManager>().Load();
        }

        // Every temporary speed is dropped, then the stored speed applies and input is re-enabled
        // before the normal speed of 1 is set.
        _tempGameSpeed.Clear();
        ClearTempGameSpeed();
        GameSpeed = 1;
        GameState = GameState.Playing;
        CanUserInteract = true;
    }

    public void OnGameEnd()
    {
        GameState = GameState.Ending;
        CanUserInteract = false;
        GameSpeed = 1;
    }

    private void OnApplicationQuit()
    {
        GameState = GameState.Ending;
        LogGameEnd(EndGameCause.CloseGame);
    }

    /// <summary>
    /// Starts an ease toward the given speed. If one is still running toward a different speed and
    /// the time scale lies between that old target and the new one, the new ease starts from the old
    /// target and partway along; else it starts from the time scale.
    /// </summary>
    private static void ChangeToTime(float speed)
    {
        // Asking again for the speed already being eased to restarts from the current time scale.
        if (speedEasingData != null && speed == speedEasingData.TargetSpeed)
        {
            speedEasingData = null;
        }

        // If we have no easing data, or the time scale is not between its target and the new one,
        // then ease in from current game speed.
        // If it is, then start from its target, as far along as the time scale already is
        float resumeT = speedEasingData == null ? -1f : (Time.timeScale - speedEasingData.TargetSpeed) / (speed - speedEasingData.TargetSpeed);
        bool resume = resumeT >= 0f && resumeT <= 1f;
        speedEasingData = new GameSpeedEasingData()
        {
            TargetSpeed = speed,
            LerpT = resume ? resumeT : 0f,
            StartSpeed = resume ? speedEasingData.TargetSpeed : Time.timeScale
        };
    }

    private void Update()
    {
        if (speedEasingData == null)
        {
            return;
        }

        // Unscaled time keeps the ease advancing even when the time scale is 0.
        speedEasingData.LerpT += Time.unscaledDeltaTime * timeEasingCurve.length;
        Time.timeScale = Mathf.Lerp(speedEasingData.StartSpeed, speedEasingData.TargetSpeed, timeEasingCurve.Evaluate(speedEasingData.LerpT));

        // Snapping to the exact target means the result does not depend on the curve's last value.
        if (speedEasingData.LerpT >= 1)
        {
            // Finish lerp
            Time.timeScale = speedEasingData.TargetSpeed;
            speedEasingData = null;
        }
    }
}

// Data used to lerp between one game time scale and another
internal class GameSpeedEasingData
{
    public float TargetSpeed { get; set; }

    public float StartSpeed { get; set; }

    // [0-1] how far along the lerp is
    public float LerpT { get; set; }
}
