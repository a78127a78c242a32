/*
 * Decides when a level ends: Base HP changes trigger a defeat check and completed waves trigger a
 * victory check, both only while the game state is Playing. Victory records stats, deletes the
 * level's save file, then either loads the cinematic scene on the last level or unlocks the next
 * level and shows the victory panel. Defeat shows the defeat panel. Both log the end cause and
 * raise OnGameEnd.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


public class VictoryDefeatManager : MonoBehaviour {
    [SerializeField]
    private Animator victoryDisplay = null;
    [SerializeField]
    private Animator defeatDisplay = null;
    [SerializeField]
    private string lastLevelName = null;
    [SerializeField]
    private string cinematicSceneName = null;

    WaveManager waveManager;
    Base levelBase;
    SaveLoadManager saveLoadManager;

    static int hashKey_isVisible = Animator.StringToHash("isVisible");

    public Action OnGameEnd;


    void Start () {
        Game.OnGameRestart += OnGameRestart;

        waveManager = FindObjectOfType<WaveManager>();
        levelBase = FindObjectOfType<Base>();
        saveLoadManager = FindObjectOfType<SaveLoadManager>();

        levelBase.OnHpChange += CheckForDefeat;
        waveManager.OnWaveComplete += CheckForVictory;
    }

    void OnDestroy () {
        Game.OnGameRestart -= OnGameRestart;
    }

    /// <summary>
    /// Hides both panels and stops them taking clicks or raycasts, so they do not block play after
    /// a restart.
    /// </summary>
    void OnGameRestart () {
        victoryDisplay.SetBool(hashKey_isVisible, false);
        defeatDisplay.SetBool(hashKey_isVisible, false);

        victoryDisplay.GetComponent<CanvasGroup>().interactable = false;
        defeatDisplay.GetComponent<CanvasGroup>().interactable = false;

        victoryDisplay.GetComponent<CanvasGroup>().blocksRaycasts = false;
        defeatDisplay.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }
    
    /// <summary>
    /// A win needs the Playing state, HP above 0 and the whole wave set done, so a wave that
    /// completes after the base has fallen does not count.
    /// </summary>
    void CheckForVictory () {
        if (Game.GameState != GameState.Playing) {
            return;
        }
        if (levelBase.CurrentHp <= 0) {
            return;
        }
        if (!waveManager.IsWaveSetComplete) {
        return;
        }

        GoToVictory();
    }

    void CheckForDefeat () {
        if (Game.GameState != GameState.Playing) {
            return;
        }
        if (levelBase.CurrentHp > 0) {
            return;
        }

        GoToDefeat();
    }

    /// <summary>
    /// The ContextMenu attribute also lets this run from the component's context menu in the
    /// editor.
    /// </summary>
    [ContextMenu("Win")]
    void GoToVictory () {
        Game.LogGameEnd(EndGameCause.Victory);
        LevelStats.SaveStats(LevelUnlocker.GetCurrentLevel(), levelBase.CurrentHp, levelBase.MaxHp);
        saveLoadManager.DeleteCurrentLevelFile();
        EndGame();

        if (IsLastLevel()) {
            // The last level is recognised by comparing the current level with lastLevelName; no
            // panel is shown because another scene is loaded.
            SceneManager.LoadScene(cinematicSceneName);
        }
        else {
            LevelUnlocker.UnlockNextLevel();

            victoryDisplay.SetBool(hashKey_isVisible, true);
            victoryDisplay.GetComponent<CanvasGroup>().interactable = true;
            victoryDisplay.GetComponent<CanvasGroup>().blocksRaycasts = true;
        }
    }

    private void GoToDefeat () {
        defeatDisplay.SetBool(hashKey_isVisible, true);
        defeatDisplay.GetComponent<CanvasGroup>().interactable = true;
        defeatDisplay.GetComponent<CanvasGroup>().blocksRaycasts = true;

        Game.LogGameEnd(EndGameCause.Defeat);

        EndGame();
    }

    private void EndGame () {
        if (OnGameEnd != null) {
            OnGameEnd();
        }
    }

    private bool IsLastLevel () {
        return (LevelUnlocker.GetCurrentLevel() == lastLevelName);
    }
}
