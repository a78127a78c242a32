/*
 * Drives a whole level through the player loop and checks game state, UI, saved preferences and
 * printed output after each step. Each test starts from the level the base class loaded, and most
 * close the tutorial with Begin. They then issue tap, drag, pinch, wait and call commands. No
 * frame runs between calls, so values read right after a call reflect only the frames that call
 * ran.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// One test for each thing the level does, in play order.
public class PlayTests : LevelTest
{
    [Fact]
    public void LevelStartRestartsTheGameAndFreezesTimeUnderTheTutorial()
    {
        // Setting the resources to 5 before the first wait means the 100 asserted below can only
        // come from the level start resetting them.
        Find<ResourceManager>().CurrentValue = 5;
        Play("wait 0.1");

        Assert.Equal(GameState.Playing, Game.GameState);
        Assert.Equal(Find<Base>().MaxHp, Find<Base>().CurrentHp);
        Assert.Equal(100, Find<ResourceManager>().CurrentValue);
        Assert.Equal(50f, Find<Dropship>().CurrentEnergy);
        Assert.Equal(0f, Find<Drill>().CurrentEnergy);
        Assert.True(Find<TutorialWindow>().transform.parent.name == "TutorialHolder");
        Assert.Equal(1f, Time.timeScale);
        // Time still runs 0.1 s in. After one more second the open tutorial is expected to have
        // stopped it.
        Play("wait 1");
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void TutorialPagesThroughItsCardsAndCloses()
    {
        Play("wait 1.1");
        GameObject next = Child("TutorialWindow", 0), previous = Child("TutorialWindow", 1);
        Assert.True(next.activeSelf && !previous.activeSelf);
        // Two steps reach the last card, where only Previous shows. One step back, on the middle
        // card, both show.
        Play("call TutorialWindow Next", "call TutorialWindow Next");
        Assert.True(!next.activeSelf && previous.activeSelf);
        Play("call TutorialWindow Previous");
        Assert.True(next.activeSelf && previous.activeSelf);

        Play("call TutorialWindow Close", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Object.FindObjectsOfType<TutorialWindow>());

        // Continuing with no save closes the tutorial and starts over.
        Load(true);
        // 1.5 s is past the point where an open tutorial froze time in the start test, so a time
        // scale of 1 shows that none was opened.
        Play("wait 1.5");
        Assert.Empty(Object.FindObjectsOfType<TutorialWindow>());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0, WaveManager.CurrentWaveNumber);
    }

    [Fact]
    public void EnemiesWalkThePathAndDamageTheBase()
    {
        Begin();
        WaitUntil(() => Object.FindObjectsOfType<EnemyUnit>().Any());
        var walker = Find<SplineWalker>();
        float remaining = walker.GetSplineDistRemaining();
        Play("wait 1");
        // The precision argument rounds both sides to one decimal, so the enemy must cover about 4
        // units in one second.
        Assert.Equal(4f, remaining - walker.GetSplineDistRemaining(), 1);
        Assert.True(Find<Drill>().CurrentEnergy > 0);

        WaitUntil(() => Find<Base>().CurrentHp < 10);
        // The wait ends at the first hit, so a single enemy reaching the base costs exactly 1 HP.
        // The walker is then expected at the path's end.
        Assert.Equal(9, Find<Base>().CurrentHp);
        AssertNear(new Vector3(20, 0, -10), walker.transform.position);
    }

    [Fact]
    public void TowersKillEnemiesForResourcesAndTheSlowTowerSlowsThem()
    {
        Begin();
        BuildGunTower();
        WaitUntil(() => WaveManager.CurrentWaveNumber == 1);
        // The base still has 10 HP, so the tower stopped every enemy in the first wave.
        Assert.Equal(10, Find<Base>().CurrentHp);
        // 100 at the start, minus 50 for the gun tower, plus 10 for each of three kills.
        Assert.Equal(50 + 3 * 10, Find<ResourceManager>().CurrentValue);

        Play("tap 6 -4", "call TowerPurchaseMenu BuyTower 1");
        // The wait ends once some enemy has a fractional health below 3. That enemy is the one
        // whose speed is then measured.
        WaitUntil(() => Object.FindObjectsOfType<EnemyUnit>().Any(e => e.Health < 3 && e.Health % 1 != 0));
        var walker = Object.FindObjectsOfType<EnemyUnit>().First(e => e.Health % 1 != 0).GetComponent<SplineWalker>();
        float remaining = walker.GetSplineDistRemaining();
        Play("wait 0.5");
        // 1 unit in 0.5 s is 2 units a second, half the 4 units a second measured in the walking
        // test.
        Assert.Equal(1f, remaining - walker.GetSplineDistRemaining(), 1);
    }

    [Fact]
    public void TappingTheGroundFliesTheDropshipThereAndANewMoveReplacesTheOld()
    {
        Begin();
        Play("tap 5 5");
        Assert.True(Find<ParticleSystem>().isPlaying);
        AssertNear(new Vector3(5, 0.2f, 5), Find<ParticleSystem>().transform.position);
        Play("wait 3");
        AssertNear(new Vector3(5, 10, 5), Find<Dropship>().transform.position);

        // The second tap comes before any frame of the first move, and the ship ends at the second
        // point. The empty first HUD slot shows that no command was queued.
        Play("tap -5 -5", "tap 8 0", "wait 3");
        AssertNear(new Vector3(8, 10, 0), Find<Dropship>().transform.position);
        Assert.False(Child("DropshipHud", 0).activeSelf);
    }

    [Fact]
    public void TappingTheDrillGathersItsEnergyOnceAndItMinesAgain()
    {
        Begin();
        WaitForWave();
        var drill = Find<Drill>();
        drill.SetCurrentEnergy(20);
        // Tapping the drill twice queues one gather only: the first HUD slot shows and the second
        // stays hidden.
        Play("tap -10 -5", "tap -10 -5");
        Assert.True(Child("DropshipHud", 0).activeSelf);
        Assert.False(Child("DropshipHud", 1).activeSelf);

        WaitUntil(() => !Child("DropshipHud", 0).activeSelf);
        // The first slot hiding marks the gather's end. The ship is expected to hold more than its
        // starting 50 plus the drill's 20.
        Assert.True(Find<Dropship>().CurrentEnergy > 70);
        Play("wait 1");
        Assert.True(drill.CurrentEnergy > 0);
        Assert.True(Child("Drill", 0).activeSelf);
    }

    [Fact]
    public void BuyingATowerPaysForItAndTheDropshipBuildsIt()
    {
        Begin();
        Find<ResourceManager>().CurrentValue = 40;
        Play("tap -6 4");
        Assert.True(TowerPurchaseMenu.IsShowing);
        Play("call TowerPurchaseMenu BuyTower 0");
        // 40 is below the gun tower's price, so the purchase changes nothing.
        Assert.Equal(40, Find<ResourceManager>().CurrentValue);

        Find<ResourceManager>().CurrentValue = 100;
        Play("call TowerPurchaseMenu BuyTower 0", "wait 2.5");
        Assert.False(TowerPurchaseMenu.IsShowing);
        // 100 less the price leaves 50, so the gun tower costs 50.
        Assert.Equal(50, Find<ResourceManager>().CurrentValue);
        Assert.Contains(Object.FindObjectsOfType<FillDisplay>(), display => display.name == "BuildProgress(Clone)");

        var platform = Find<TowerPlatform>("Platform1");
        WaitUntil(() => platform.CurrentTower);
        Assert.Equal("GunTower", platform.CurrentTower.TowerName);
        Assert.True(platform.CurrentTower.GetComponent<Weapon>().enabled);
        Assert.Equal("Tier1", Find<MeshRenderer>("Platform1Model").material.name);
        Assert.Contains("Sound: TowerActivate", output.ToString());
        Assert.Contains("Analytics: towerPurchaes tower=GunTower, level=Level1, wave=0", output.ToString());
    }

    [Fact]
    public void UpgradingBuildsTheNextTierAndSellingRefundsThePlatform()
    {
        Begin();
        Find<ResourceManager>().CurrentValue = 200;
        var platform = BuildGunTower();
        Play("tap -6 4");
        Assert.True(TowerUpgradeMenu.IsShowing);
        Play("call TowerUpgradeMenu Upgrade");
        // 200 less 50 for the gun tower and 60 for the upgrade.
        Assert.Equal(90, Find<ResourceManager>().CurrentValue);
        WaitUntil(() => platform.CurrentTower.TowerName == "HeavyGunTower");
        Assert.Equal(2, platform.CurrentTier);
        Assert.Equal("Tier2", Find<MeshRenderer>("Platform1Model").material.name);
        Assert.Contains("Analytics: towerUpgrade", output.ToString());

        Play("tap -6 4", "call TowerUpgradeMenu Sell");
        // 90 back up to 200 is a 110 refund, the full cost of the tower and its upgrade.
        Assert.Equal(200, Find<ResourceManager>().CurrentValue);
        Assert.False(platform.CurrentTower);
        Assert.False(platform.IsInUse);
    }

    [Fact]
    public void CancellingQueuedCommandsUndoesThem()
    {
        Begin();
        WaitForWave();
        Find<Drill>().SetCurrentEnergy(40);
        Play("tap -10 -5", "tap -6 4", "call TowerPurchaseMenu BuyTower 0", "tap 6 -4", "call TowerPurchaseMenu BuyTower 1");
        Assert.Equal(new[] { "DrillIcon", "GunTowerIcon", "SlowTowerIcon" },
            Enumerable.Range(0, 3).Select(i => Child("DropshipHud", i).GetComponent<Image>().sprite.name));
        // 100 less 50 for the gun tower and 40 for the slow tower. Both are charged when queued,
        // not when built.
        Assert.Equal(10, Find<ResourceManager>().CurrentValue);

        // A queued build is refunded.
        Play("call DropshipHud CancelCommand 2");
        // Slot 2 holds the slow tower build, and its 40 comes back.
        Assert.Equal(50, Find<ResourceManager>().CurrentValue);
        Assert.False(Child("DropshipHud", 2).activeSelf);

        // The running gather lets the drill mine again.
        Play("wait 2");
        Assert.False(Child("Drill", 0).activeSelf);
        Play("call DropshipHud CancelCommand 0");
        Assert.True(Child("Drill", 0).activeSelf);

        // The running build is refunded and its platform restored.
        var platform = Find<TowerPlatform>("Platform1");
        // After the gather is cancelled, the gun tower build moves to slot 0. Waiting for
        // PotentialTower makes sure it is under way before it is cancelled.
        WaitUntil(() => platform.PotentialTower);
        Play("call DropshipHud CancelCommand 0");
        Assert.Equal(100, Find<ResourceManager>().CurrentValue);
        Assert.False(platform.PotentialTower || platform.IsInUse);
        Assert.DoesNotContain(Object.FindObjectsOfType<FillDisplay>(), display => display.name == "BuildProgress(Clone)");
    }

    [Fact]
    public void AbilitiesBoostWhileOnAndDrainEnergy()
    {
        Begin();
        var dropship = Find<Dropship>();
        Play("wait 0.5", "call SpeedBoostButton ToggleAbility", "call SpeedBoostButton ToggleAbility");
        Assert.True(dropship.Abilities[0].IsActive);
        Assert.Equal(2f, dropship.SpeedBoostMultiplier);
        Play("wait 1");
        // 50 to 45 in one second is a drain of 5 energy a second, compared to the nearest whole
        // number.
        Assert.Equal(45f, dropship.CurrentEnergy, 0);

        dropship.CurrentEnergy = 0.05f;
        // At 5 a second, 0.05 energy lasts 0.01 s, less than one frame of the 0.1 s wait, so the
        // ability switches itself off.
        Play("wait 0.1");
        Assert.False(dropship.Abilities[0].IsActive);
        Assert.Equal(1f, dropship.SpeedBoostMultiplier);

        dropship.CurrentEnergy = 50;
        Play("call BuildBoostButton ToggleAbility");
        Assert.Equal(2f, dropship.BuildBoostMultiplier);
        // A restart is expected to switch the build boost off and put its multiplier back to 1.
        Find<Game>().RestartGame(false);
        Assert.False(dropship.Abilities[1].IsActive);
        Assert.Equal(1f, dropship.BuildBoostMultiplier);
    }

    [Fact]
    public void TheAbilityDisplayFollowsADragOverTheGround()
    {
        Begin();
        Game.CanDragCamera = false;
        // With camera dragging off, the drag goes to the ability display, which is expected to end
        // over the ground at 5 0 5.
        Play("call DropshipAbilityDisplay BeginDisplayMode 3", "drag 0 0 5 5");
        AssertNear(new Vector3(5, 0, 5), Find<DropshipAbilityDisplay>().EndDisplayMode());
    }

    [Fact]
    public void DraggingPansAndPinchingZoomsTheCameraWithinItsLimits()
    {
        Begin();
        var camera = Find<Camera>();
        Play("drag 0 0 5 0");
        // The camera starts at x = 0, and a rightward drag moves it left. Only a range is checked,
        // not an exact distance.
        Assert.InRange(camera.transform.position.x, -14f, -1f);
        Assert.Equal(10f, Find<Dropship>().transform.position.y);
        Assert.False(Child("DropshipHud", 0).activeSelf);
        // A 40-unit drag would go far past the limit, so x stops at -15.
        Play("drag -20 0 20 0");
        Assert.Equal(-15f, camera.transform.position.x);

        Play("pinch 200");
        Assert.InRange(camera.fieldOfView, 25.1f, 59.9f);
        // A pinch this large would zoom past the limit, so the field of view stops at its 25
        // degree minimum. A restart brings back 60.
        Play("pinch 5000");
        Assert.Equal(25f, camera.fieldOfView);

        Find<Game>().RestartGame(false);
        AssertNear(new Vector3(0, 25, -22), camera.transform.position);
        Assert.Equal(60f, camera.fieldOfView);
    }

    [Fact]
    public void ClearingTheLastWaveWinsTheLevel()
    {
        Begin();
        ClearWaves();
        Assert.True(IsVisible("VictoryPanel"));
        Assert.Contains("Analytics: gameEnd level=Level1, status=Victory", output.ToString());
        // Winning Level1 unlocks level 2, stores the final base HP of 10 and deletes the level's
        // save file.
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
        Assert.Equal(10, PlayerPrefs.GetInt("Level1_Hp"));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "Level1.sav")));

        Load(false, "Level3");
        Begin();
        ClearWaves();
        Play("wait 0.1");
        // After the last level is won, the cinematic scene loads on a later frame, which is why
        // the test waits 0.1 s.
        Assert.Equal("Cinematic", SceneManager.GetActiveScene().name);
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
    }

    [Fact]
    public void LosingAllHpLosesTheLevelAndStopsInput()
    {
        Begin();
        Find<Base>().CurrentHp = 1;
        WaitUntil(() => Game.GameState == GameState.Ending);
        Assert.True(IsVisible("DefeatPanel"));
        Assert.Contains("Analytics: gameEnd level=Level1, status=Defeat", output.ToString());

        // After the defeat, taps are ignored and the dropship stays where it was.
        Play("tap 5 5", "wait 2");
        AssertNear(new Vector3(0, 10, -10), Find<Dropship>().transform.position);

        // Clearing the waves after a defeat is no victory.
        ClearWaves();
        // GameState is already Ending, so ClearWaves returns after a single pass of kills. This
        // wait runs out the remaining waves, which must not show the victory panel.
        WaitUntil(() => Find<WaveManager>().IsWaveSetComplete, 120f);
        Assert.False(IsVisible("VictoryPanel"));
    }

    [Fact]
    public void AWaveStartSavesTheLevelAndContinuingRestoresIt()
    {
        Begin();
        Find<ResourceManager>().CurrentValue = 200;
        BuildGunTower();
        Play("tap -6 4", "call TowerUpgradeMenu Upgrade");
        WaitUntil(() => WaveManager.CurrentWaveNumber == 1);
        Find<Base>().CurrentHp = 7;
        float[] saved = null;
        // The handler fires at the start of the next wave, when the level is saved. It captures
        // the values that continuing should restore.
        Find<WaveManager>().OnWaveStart += () => saved = new[] { Find<ResourceManager>().CurrentValue, Find<Dropship>().CurrentEnergy, Find<Drill>().CurrentEnergy };
        WaitUntil(() => saved != null);

        Load(true);
        Play("wait 0.1");
        Assert.Equal(1, WaveManager.CurrentWaveNumber);
        Assert.Equal(7, Find<Base>().CurrentHp);
        Assert.Equal(saved, new[] { Find<ResourceManager>().CurrentValue, Find<Dropship>().CurrentEnergy, Find<Drill>().CurrentEnergy });
        Assert.Equal("HeavyGunTower", Find<TowerPlatform>("Platform1").CurrentTower.TowerName);
        Assert.Equal(2, Find<TowerPlatform>("Platform1").CurrentTier);
        Assert.False(Find<TowerPlatform>("Platform2").CurrentTower);

        // Restarting without the save resets the wave, resources and towers. Restarting with it
        // brings back the saved HP and tier.
        Find<Game>().RestartGame(false);
        Assert.Equal(0, WaveManager.CurrentWaveNumber);
        Assert.Equal(100, Find<ResourceManager>().CurrentValue);
        Assert.False(Find<TowerPlatform>("Platform1").CurrentTower);

        Find<Game>().RestartGame(true);
        Assert.Equal(7, Find<Base>().CurrentHp);
        Assert.Equal(2, Find<TowerPlatform>("Platform1").CurrentTier);
    }

    [Fact]
    public void GameSpeedsEaseTheTimeScale()
    {
        Begin();
        int changes = 0;
        Game.OnGameSpeedChanged += () => changes++;
        Game.GameSpeed = 2;
        Play("wait 0.1");
        // 0.1 s after the change, the scale sits between the two speeds, because it eases rather
        // than jumping. One second later it has reached 2, with one change event.
        Assert.InRange(Time.timeScale, 1.01f, 1.99f);
        Play("wait 1");
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal(1, changes);

        Game.SetTempGameSpeed(0);
        Assert.False(Game.CanUserInteract);
        Play("wait 1");
        Assert.Equal(0f, Time.timeScale);
        // Clearing the temporary speed returns to the chosen speed of 2, not to 1.
        Game.ClearTempGameSpeed();
        Play("wait 1");
        Assert.Equal(2f, Time.timeScale);
        Assert.True(Game.CanUserInteract);
        // The event is static and would outlive this test, so the handler is removed.
        Game.OnGameSpeedChanged = null;
    }

    [Fact]
    public void ScrollingMovesTheTextureOffsetByRateTimesTime()
    {
        Begin();
        var material = Find<ScrollBehaviour>().GetComponent<Renderer>().materials[0];
        float start = material.GetTextureOffset("_MainTex").x;
        Play("wait 2");
        // An offset change of 2 in 2 s is a rate of 1 a second, checked to two decimals.
        Assert.Equal(2f, material.GetTextureOffset("_MainTex").x - start, 2);
    }

    [Fact]
    public void PathEditingKeepsPointsModesAndSamples()
    {
        var spline = new GameObject("TestPath", typeof(BezierDistanceSpline)).GetComponent<BezierDistanceSpline>();
        spline.Reset();
        spline.CalculateDistance();
        // The default path is 3 units long, and its sample points lie less than 1 unit apart.
        Assert.Equal(3f, spline.TotalDist, 3);
        Assert.All(Enumerable.Range(1, spline.DistancePointCount - 1),
            i => Assert.True(Vector3.Distance(spline.GetDistancePointAtIndex(i - 1), spline.GetDistancePointAtIndex(i)) < 1f));

        spline.AddCurve();
        // The first curve has 4 control points, and each added curve shares its start anchor and
        // adds 3 more.
        Assert.Equal((7, 2), (spline.ControlPointCount, spline.CurveCount));
        spline.SetControlPoint(2, new Vector3(-3, 1, 0));
        // Point 4 mirrors point 2 through their shared anchor, point 3. The expected value puts
        // that anchor at (-4, 0, 0).
        AssertNear(new Vector3(-5, -1, 0), spline.GetControlPoint(4));
        // GetPoint at 1 is the end of the whole path, the last control point.
        AssertNear(spline.GetControlPoint(6), spline.GetPoint(1));
        AssertNear(new Vector3(-1, 0, 0), spline.GetDirection(0));

        // A deleted curve takes its end anchor's mode with it.
        spline.SetControlPointMode(6, BezierControlPointMode.Free);
        spline.DeleteLastCurve();
        spline.AddCurve();
        Assert.Equal(BezierControlPointMode.Mirrored, spline.GetControlPointMode(6));
    }

    [Fact]
    public void QuittingLogsTheGameEnd()
    {
        Begin();
        PlayerLoop.Quit();
        // Quit sends OnApplicationQuit, and the level is expected to log its end as CloseGame.
        Assert.Contains("Analytics: gameEnd level=Level1, status=CloseGame", output.ToString());
    }
}
