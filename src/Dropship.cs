/*
 * Runs the player's ship as a queue of commands, each a list of coroutine steps: flying to a
 * point, building a tower or draining energy from a drill. EnqueueNewCommand cancels any pending
 * or running move, appends the command and starts the ExecuteCommands runner if it is idle. The
 * runner takes one command at a time off the queue and waits for it to finish. Abilities spend
 * energy through ConsumeEnergy and drill commands refill it. A game restart stops all commands and
 * returns the ship to its start pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[RequireComponent(typeof(Animator))]
public class Dropship : MonoBehaviour, IFillable {
    [SerializeField]
    [Header("Movement")]
    float moveSpeed = 10f;
    [SerializeField]
    float rotationSpeed = 20f;
    [SerializeField]
    float maxBankDegrees = 40f;
    [SerializeField]
    float yPlane = 10f;
    [SerializeField]
    ParticleSystem moveDisplayPrefab = null;
    [SerializeField]
    AnimationCurve bankCurve = null;
    [SerializeField]
    GameObject gatherEnergyVfxObject = null;
    [SerializeField]
    [Header("Energy/Abilities")]
    float maxEnergy = 100f;
    [SerializeField]
    [Range(0f, 1f)]
    float startEnergyPercent = 1f;
    [SerializeField]
    Transform abilityLocation = null;
    [SerializeField]
    DropshipAbility[] abilityPrefabs = null;
    [SerializeField]
    [Header("Tower Building")]
    GameObject buildVfxObject = null;
    [SerializeField]
    FillDisplay towerProgressDisplayPrefab = null;
    [SerializeField]
    [Header("Dropship Model")]
    Transform displayModel = null;

    const string TAG_DRILL = "Drill";
    const string TAG_MOVE = "Move";
    const string TAG_BUILD = "Build";
    
    Vector3 startPos;
    Quaternion startRotation;
    Animator animator;

    /// <summary>
    /// Handle of the ExecuteCommands runner; non-null means a runner is live, which is what
    /// ExecuteNextCommand checks before starting one.
    /// </summary>
    Coroutine executeAllCommandRoutine = null;
    Coroutine currentCommandRoutine = null;
    DropshipCommand currentCommand = null;
    LinkedList<DropshipCommand> commandQueue = new LinkedList<DropshipCommand>();

    float currentEnergy;
    float towerBuildProgressPercent = 0f;
    FillDisplay currentFillDisplay;

    public DropshipAbility[] Abilities { get; private set; }
    public float CurrentEnergy {
        get {
            return currentEnergy;
        }
        // OnEnergyEmptyStatusChange fires only when the value crosses the empty boundary: 5 to 0
        // or 0 to 3 raises it, while 5 to 2 or 0 to 0 does not. No clamping happens here;
        // ConsumeEnergy and the drill step keep the value between 0 and maxEnergy.
        set {
            var previous = currentEnergy;
            currentEnergy = value;

            if (OnEnergyEmptyStatusChange != null) {
                if ((previous <= 0 && currentEnergy > 0) ||
                    (currentEnergy <= 0 && previous > 0)) {
                        OnEnergyEmptyStatusChange();
                    }
            }
        }
    }
    public float CurrentEnergyPercent {
        get { return CurrentEnergy / maxEnergy; }
    }
    public Action<DropshipCommand> OnNewCommandEnqueued { get; set; }
    public Action OnEnergyEmptyStatusChange { get; set; }
    public ParticleSystem MoveDisplayPrefab {
        get { return moveDisplayPrefab; }
    }

    /// <summary>
    /// These scale elapsed time in the move and build loops; OnGameRestart sets both to 1, so a
    /// value of 2 halves a move or a build.
    /// </summary>
    public float SpeedBoostMultiplier { get; set; }
    public float BuildBoostMultiplier { get; set; }

    static int hash_IsMoving = Animator.StringToHash("IsMoving");


    void Awake () {
        SpawnAbilities();
        Game.OnGameRestart += OnGameRestart;
        animator = GetComponent<Animator>();
    }

    void OnDestroy () {
        Game.OnGameRestart -= OnGameRestart;
    }

    void Start () {
        startRotation = transform.rotation;
        transform.position = startPos = new Vector3(transform.position.x, yPlane, transform.position.z);

        StopBuildVfx();
        StopGatherEnergyVfx();
    }

    void SpawnAbilities () {
        Abilities = new DropshipAbility[abilityPrefabs.Length];
        for (int i = 0; i < abilityPrefabs.Length; i++) {
            Abilities[i] = Instantiate(abilityPrefabs[i], abilityLocation);
            Abilities[i].transform.localPosition = Vector3.zero;
            Abilities[i].transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Order matters: the runner is stopped and the queue emptied before TerminateCurrentCommand,
    /// so its call to ExecuteNextCommand finds nothing to start and no queued command survives the
    /// restart.
    /// </summary>
    void OnGameRestart () {
        if (executeAllCommandRoutine != null) {
            StopCoroutine(executeAllCommandRoutine);
            executeAllCommandRoutine = null;
        }

        commandQueue.Clear();
        TerminateCurrentCommand();

        SpeedBoostMultiplier = 1f;
        BuildBoostMultiplier = 1f;

        CurrentEnergy = maxEnergy * startEnergyPercent;

        StopBuildVfx();
        StopGatherEnergyVfx();
        transform.position = startPos;
        transform.rotation = startRotation;
        animator.SetBool(hash_IsMoving, false);

        if (currentFillDisplay) {
            currentFillDisplay.Deactivate();
            currentFillDisplay = null;
        }
    }

    /// <summary>
    /// Does nothing unless a command step is running. It stops that command's coroutine and the
    /// runner, cancels the command so its inner step stops and its canceled callback runs, then
    /// calls ExecuteNextCommand to start a fresh runner for whatever is still queued.
    /// </summary>
    void TerminateCurrentCommand () {
        // Stop current command from executing
        if (currentCommandRoutine != null) {
            StopCoroutine(currentCommandRoutine);
            currentCommandRoutine = null;
            if (executeAllCommandRoutine != null) {
                StopCoroutine(executeAllCommandRoutine);
                executeAllCommandRoutine = null;
            }
            if (currentCommand != null) {
                currentCommand.CancelCommand();
                currentCommand = null;
            }

            ExecuteNextCommand();
        }
    }

    /// <summary>
    /// A running command is terminated so the next one starts; a waiting one is only unlinked from
    /// the queue and cancelled, which still fires its canceled callback.
    /// </summary>
    public void CancelCommand (DropshipCommand command) {
        if (currentCommand != null && currentCommand == command) {
            TerminateCurrentCommand();
        } else {
            commandQueue.Remove(command);
            command.CancelCommand();
        }
    }

    public void CommandMoveToPoint (Vector3 point, Sprite moveIcon) {
        // The enumerator is created now but its body runs only when the command executes, so the
        // move reads the ship's position at that moment, not at enqueue time.
        EnqueueNewCommand(moveIcon, TAG_MOVE, Coroutine_MoveToPoint(point));
    }

    /// <summary>
    /// Two steps: fly to the platform, then build. On cancel the build display and VFX are torn
    /// down only if this command is the running one, because a queued command has created neither;
    /// onCanceledPlaceTower gets the platform in both cases.
    /// </summary>
    public void CommandPlaceTower (TowerPlatform platform, Tower tower, Action<TowerPlatform> onCanceledPlaceTower) {
        var command = EnqueueNewCommand(
            tower.Icon,
            TAG_BUILD,
            Coroutine_MoveToPoint(platform.transform.position),
            Coroutine_BuildTowerOnPlatform(platform, tower)
        );

        command.OnCommandCanceled += () => {
            if (currentCommand == command) {
                EndBuildTowerCommand();
            }

            onCanceledPlaceTower(platform);
        };
    }

    public void CommandGatherEnergyFromDrill (Drill drill) {
        // Drill command cannot follow a drill command
        if (DoesLastCommandHaveTag(TAG_DRILL)) {
            return;
        }

        var drillCommand = EnqueueNewCommand(drill.CommandIcon, TAG_DRILL,
            Coroutine_MoveToPoint(drill.transform.position),
            Coroutine_GatherEnergyFromDrill(drill)
        );

        // Drill mining is restarted and the VFX hidden on any cancel, whether or not the gather
        // step had begun.
        drillCommand.OnCommandCanceled += () => {
            drill.StartMining();
            StopGatherEnergyVfx();
        };
    }

    /// <summary>
    /// Checks the tail of the queue, and looks at the running command only when the queue is empty;
    /// with [Move] queued and a Drill running, the Drill tag gives false.
    /// </summary>
    bool DoesLastCommandHaveTag (string tag) {
        if (commandQueue.Count > 0) {
            if (commandQueue.Last.Value.Tag == tag) {
                return true;
            }
        }
        else if (currentCommand != null && currentCommand.Tag == tag) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Any new command, whatever its tag, first cancels the pending or running move, so ordering a
    /// build while flying stops that flight. OnNewCommandEnqueued sees the command before it can
    /// start.
    /// </summary>
    DropshipCommand EnqueueNewCommand (Sprite icon, string tag, params IEnumerator[] commands) {
        RemoveExistingMoveCommand();
        var command = new DropshipCommand(this, icon, tag, commands);

        commandQueue.AddLast(command);
        if (OnNewCommandEnqueued != null) {
            OnNewCommandEnqueued(command);
        }
        ExecuteNextCommand();

        return command;
    }

    void RemoveExistingMoveCommand () {
        var existingMove = commandQueue.FirstOrDefault(a => a.Tag == TAG_MOVE);
        if (existingMove == null) {
            if (currentCommand != null && currentCommand.Tag == TAG_MOVE) {
                existingMove = currentCommand;
            }
        }

        if (existingMove != null) {
            CancelCommand(existingMove);
        }
    }

    void ExecuteNextCommand () {
        // With nothing queued the runner would end at once, before its handle is stored here.
        if (executeAllCommandRoutine != null || commandQueue.Count == 0) {
            return; // We're already executing commands, or there are none
        }

        executeAllCommandRoutine = StartCoroutine(ExecuteCommands());
    }

    /// <summary>
    /// Each command leaves the queue before it starts, so CancelCommand and DoesLastCommandHaveTag
    /// treat it as current rather than queued. All three handles are cleared once the queue is
    /// empty.
    /// </summary>
    IEnumerator ExecuteCommands () {
        while (commandQueue.Count > 0) {
            currentCommand = commandQueue.First.Value;
            commandQueue.RemoveFirst();
            currentCommandRoutine = StartCoroutine(currentCommand.ExecuteCommand());

            yield return currentCommandRoutine;
        }

        currentCommand = null;
        currentCommandRoutine = null;
        executeAllCommandRoutine = null;
    }

    void PlayBuildVfx () {
        buildVfxObject.SetActive(true);
    }

    void StopBuildVfx () {
        buildVfxObject.SetActive(false);
    }

    void PlayGatherEnergyVfx () {
        gatherEnergyVfxObject.SetActive(true);
    }

    void StopGatherEnergyVfx () {
        gatherEnergyVfxObject.SetActive(false);
    }

    void EndBuildTowerCommand () {
        if (currentFillDisplay) {
            currentFillDisplay.Deactivate();
            currentFillDisplay = null;
        }

        StopBuildVfx();
    }

    /// <summary>
    /// Progress is timeSpentBuilding over BuildTime: with BuildTime 4 and BuildBoostMultiplier 2
    /// the build takes 2 seconds. The &lt;= test lets the last frame push the fraction slightly
    /// past 1 before the tower is finished. The fill display is given this ship, whose
    /// GetFillPercent returns that fraction.
    /// </summary>
    IEnumerator Coroutine_BuildTowerOnPlatform (TowerPlatform platform, Tower tower) {
        PlayBuildVfx();
        
        platform.BeginPlacePotentialTower(tower);

        towerBuildProgressPercent = 0f;
        float timeSpentBuilding = 0f;
        currentFillDisplay = Instantiate(towerProgressDisplayPrefab);
        currentFillDisplay.Initialize(this, platform.transform);

        while (timeSpentBuilding <= tower.BuildTime) {
            timeSpentBuilding += Time.deltaTime * BuildBoostMultiplier;
            towerBuildProgressPercent = timeSpentBuilding / tower.BuildTime;
            yield return null;
        }

        platform.FinishPlacePotentialTower();
        EndBuildTowerCommand();
    }

    /// <summary>
    /// Skipped when energy is already full. Each frame it asks for the smaller of rate times
    /// deltaTime and the room left: at 99.5 of 100 with rate 10 and deltaTime 0.1 it asks for 0.5,
    /// and the next pass breaks because energy is full. It also stops when the drill hands back 0,
    /// and then lets the drill mine again.
    /// </summary>
    IEnumerator Coroutine_GatherEnergyFromDrill (Drill drill) {
        if (CurrentEnergy < maxEnergy) {
            drill.StopMining();
            PlayGatherEnergyVfx();

            float gatheredEnergy = 0f;
            do {
                if (CurrentEnergy >= maxEnergy) {
                    break;
                }

                var desiredGatherAmount = Mathf.Min(drill.DropshipGatherRate * Time.deltaTime, maxEnergy - CurrentEnergy);
                gatheredEnergy = drill.GatherEnergy(desiredGatherAmount);
                CurrentEnergy += gatheredEnergy;

                yield return null;
            } while (gatheredEnergy > 0f);

            drill.StartMining();
            StopGatherEnergyVfx();
        }
    }

    /// <summary>
    /// Durations come from geometry: 50 units at moveSpeed 10 take 5 seconds. A 90 degree turn
    /// gives rotPercent 0.5 and, at rotationSpeed 20, a rotDuration of 0.25 seconds. A target on
    /// the right (positive dot with transform.right) banks to a negative roll scaled by rotPercent,
    /// so that turn banks 20 of the 40 degrees.
    /// </summary>
    IEnumerator Coroutine_MoveToPoint (Vector3 point) {
        point.y = yPlane;

        var startPos = transform.position;
        var dirToTarget = (point - startPos).normalized;
        var moveDuration = Vector3.Distance(startPos, point) / moveSpeed;

        var startRot = transform.rotation;
        var targetRot = dirToTarget != Vector3.zero ? Quaternion.LookRotation(dirToTarget) : transform.rotation;
        var rotPercent = Quaternion.Angle(startRot, targetRot) / 180;
        var rotDuration = rotPercent / (rotationSpeed / 10);

        var bankDuration = Mathf.Min(rotDuration, moveDuration);
        int bankDirection = (Vector3.Dot(dirToTarget, transform.right) > 0f) ? -1 : 1;
        float bankDegrees = Mathf.Lerp(0, maxBankDegrees * bankDirection, rotPercent);
        var bankRotation = Quaternion.Euler(0f, 0f, bankDegrees);

        animator.SetBool(hash_IsMoving, true);
        float timeSpentMoving = 0f;
        while (timeSpentMoving < moveDuration) {
            timeSpentMoving += Time.deltaTime * SpeedBoostMultiplier;
            var pos = Vector3.Lerp(startPos, point, timeSpentMoving / moveDuration);
            pos.y = yPlane;
            transform.position = pos;

            // Slerp starts from the current rotation each frame with a growing t, and Unity clamps
            // t to 1, so the turn completes by rotDuration and then holds.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, timeSpentMoving / rotDuration);
            displayModel.localRotation = Quaternion.Slerp(
                Quaternion.identity,
                bankRotation,
                bankCurve.Evaluate(timeSpentMoving / bankDuration)
            );
            
            yield return null;
        }

        animator.SetBool(hash_IsMoving, false);
    }

    public float GetFillPercent () {
        return towerBuildProgressPercent;
    }

    /// <summary>
    /// Clamps at 0 and reports whether any energy is left: 2 left and a request of 5 gives 0 and
    /// false. Setting CurrentEnergy raises the empty-status event when this empties the ship.
    /// </summary>
    public bool ConsumeEnergy (float energy) {
        CurrentEnergy = Mathf.Max(0f, CurrentEnergy - energy);
        return (CurrentEnergy > 0f);
    }
}
