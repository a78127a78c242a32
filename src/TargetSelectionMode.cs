/*
 * Names two tower targeting choices: longest in tower range, or closest to base.
 */
using UnityEngine;


public enum TargetSelectionMode { LongestInTowerRange, ClosestToBase }
