/*
 * Holds a command's ordered step enumerators and runs them on the dropship one after another, each
 * as its own coroutine. OnCommandComplete fires once after the last step. Each enumerator can be
 * used only once, so a command runs only once.
 */
using System;
using System.Collections;
using UnityEngine;


public class DropshipCommand {
    IEnumerator[] routines;
    Dropship dropship;
    Coroutine currentRoutine;

    public Action OnCommandComplete { get; set; }
    public Action OnCommandCanceled { get; set; }
    public string Tag { get; private set; }
    public Sprite Icon { get; private set; }

    public DropshipCommand (Dropship dropship, Sprite icon, string tag, params IEnumerator[] routines) {
        this.dropship = dropship;
        this.routines = routines;
        this.Tag = tag;
        this.Icon = icon;

        currentRoutine = null;
        OnCommandComplete = null;
        OnCommandCanceled = null;
    }

    public IEnumerator ExecuteCommand () {
        foreach (var routine in routines) {
            currentRoutine = dropship.StartCoroutine(routine);
            yield return currentRoutine;
        }

        if (OnCommandComplete != null) {
            OnCommandComplete();
            OnCommandComplete = null;
        }
    }

    /// <summary>
    /// Stops only the running step; the outer ExecuteCommand coroutine is stopped by the dropship.
    /// Both callbacks are cleared, so the canceled one fires at most once and the complete one
    /// cannot fire afterwards.
    /// </summary>
    public void CancelCommand () {
        if (currentRoutine != null) {
            dropship.StopCoroutine(currentRoutine);
        }

        routines = null;
        if (OnCommandCanceled != null) {
            OnCommandCanceled();
        }
        OnCommandCanceled = null;
        OnCommandComplete = null;
    }
}
