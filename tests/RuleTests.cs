/*
 * Checks core game rules by starting a level with Begin, driving it with WaitUntil and Play waits,
 * and asserting on the resulting state. It covers how a weapon picks its target, how a spline
 * walker moves, when dropship energy listeners fire, how temporary game speeds stack and ease, and
 * the drill and base limits.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that play rests on.
public class RuleTests : LevelTest
{
    /// <summary>
    /// Each case pairs a mode with whether the hit should land on the enemy that spawned second and
    /// has walked past the first.
    /// </summary>
    [Theory]
    [InlineData(TargetSelectionMode.LongestInTowerRange, false)]
    [InlineData(TargetSelectionMode.ClosestToBase, true)]
    public void AWeaponPicksItsTargetByItsSelectionMode(TargetSelectionMode mode, bool hitsTheLaterEnemy)
    {
        Begin();
        // A zero interval and tiny damage let the weapon keep firing while the targets stay alive,
        // so target always holds the unit it hit last.
        var weapon = new GameObject("TestWeapon", typeof(Weapon)).GetComponent<Weapon>()
            .Set("range", 100f).Set("damage", 0.01f).Set("fireInterval", 0f).Set("targetSelectionMode", mode);
        EnemyUnit target = null;
        weapon.OnDamagedTarget += (unit, share) => target = unit;

        // The first enemy stands still at the start while the second walks past it.
        WaitUntil(() => Object.FindObjectsOfType<EnemyUnit>().Any());
        var first = Find<EnemyUnit>();
        first.AddSlow(1f, 100f);
        WaitUntil(() => Object.FindObjectsOfType<EnemyUnit>().Length == 2);
        // Single throws unless exactly one other enemy exists.
        var second = Object.FindObjectsOfType<EnemyUnit>().Single(e => e != first);
        Play("wait 0.5");
        Assert.Same(hitsTheLaterEnemy ? second : first, target);
    }

    [Fact]
    public void AWalkerMovesAtConstantSpeedAndLandsOnThePathsEnd()
    {
        Begin();
        var spline = new GameObject("TestPath", typeof(BezierDistanceSpline)).GetComponent<BezierDistanceSpline>();
        spline.Reset();
        spline.CalculateDistance();
        bool reached = false;
        var walker = new GameObject("TestWalker", typeof(SplineWalker)).GetComponent<SplineWalker>();
        // At speed 1.5, one second moves the walker from x = -1 to -2.5 and leaves 1.5 of the
        // 3-unit path, so it reaches -4 at 2 seconds, within the 2.1 seconds waited.
        walker.Initialize(spline, 1.5f, () => reached = true);

        Play("wait 1");
        AssertNear(new Vector3(-2.5f, 0, 0), walker.transform.position);
        Assert.Equal(1.5f, walker.GetSplineDistRemaining(), 2);
        Play("wait 1.1");
        Assert.True(reached);
        AssertNear(new Vector3(-4, 0, 0), walker.transform.position);
    }

    [Fact]
    public void EnergyListenersHearOnlyZeroCrossings()
    {
        Begin();
        var dropship = Find<Dropship>();
        int changes = 0;
        dropship.OnEnergyEmptyStatusChange += () => changes++;
        Assert.False(dropship.ConsumeEnergy(80));
        Assert.False(dropship.ConsumeEnergy(1));
        dropship.CurrentEnergy = 2;
        dropship.CurrentEnergy = 3;
        Assert.True(dropship.ConsumeEnergy(1));
        // Setting 3 straight after 2 must not add a change, so only two are expected.
        Assert.Equal(2, changes);
    }

    [Fact]
    public void TemporarySpeedsStackAndANewEaseGoesOnFromTheCurrentScale()
    {
        Begin();
        Game.SetTempGameSpeed(0.5f);
        // Clearing removes only the latest speed, 0, and leaves 0.5 in force until the second
        // clear restores 1.
        Game.SetTempGameSpeed(0);
        Game.ClearTempGameSpeed();
        Assert.True(Game.CanUserInteract);
        Play("wait 1");
        Assert.Equal(0.5f, Time.timeScale);
        Game.ClearTempGameSpeed();
        Play("wait 1");
        Assert.Equal(1f, Time.timeScale);

        Game.SetTempGameSpeed(0);
        WaitUntil(() => Time.timeScale <= 0.8f);
        float reached = Time.timeScale;
        Game.ClearTempGameSpeed();
        Play("wait 0.04");
        // The ease must continue from the partly eased scale rather than jump back down.
        Assert.True(Time.timeScale >= reached, $"eased back from {reached} to {Time.timeScale}");

        Game.SetTempGameSpeed(2);
        WaitUntil(() => Time.timeScale >= 1.2f);
        reached = Time.timeScale;
        Game.SetTempGameSpeed(3);
        Play("wait 0.04");
        // After 0.04 seconds the new target of 3 may raise the scale by at most 0.2 from where it
        // stood.
        Assert.InRange(Time.timeScale, reached, reached + 0.2f);
    }

    [Fact]
    public void TheDrillStopsAtItsMaximumAndBaseHpAtZero()
    {
        Begin();
        var drill = Find<Drill>();
        // The energy stays at 49.9 until a wave starts, then stops at the 50 maximum, and child 0
        // of the drill turns off.
        drill.SetCurrentEnergy(49.9f);
        Play("wait 1");
        Assert.Equal(49.9f, drill.CurrentEnergy);
        WaitForWave();
        Play("wait 1");
        Assert.Equal(50f, drill.CurrentEnergy);
        Assert.False(Child("Drill", 0).activeSelf);

        Find<Base>().CurrentHp = 1;
        WaitUntil(() => WaveManager.CurrentWaveNumber == 1);
        // The hit taken at 1 HP must leave 0, not a negative value.
        Assert.Equal(0, Find<Base>().CurrentHp);
    }
}
