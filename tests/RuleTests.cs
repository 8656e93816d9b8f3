/*
 * Checks single rules the jobs depend on: label padding, choosing a free spawn point, unlock and
 * level bounds, pause on a result screen, how often ads are asked for, push messages and a second
 * crash. Most tests go through Run, and some call the manager, the fader or the messaging bridge
 * directly.
 */
using System;
using System.Linq;
using Firebase.Messaging;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, where a fault would hide.
/// </summary>
public class RuleTests : IDisposable
{
    private readonly Run run = new Run();

    public void Dispose()
    {
        run.Dispose();
    }

    [Fact]
    public void TheCarsLabelPadsBothNumbersBelowTen()
    {
        run.Gm.Level = 0;
        run.Gm.CarsCrossed = 3;
        // Level 0 aims for 9 cars and level 1 for 12, so "03/09" has both numbers padded and
        // "10/12" has neither.
        Assert.Equal("03/09", run.Gm.SetCarsLeftText());
        run.Gm.Level = 1;
        run.Gm.CarsCrossed = 10;
        Assert.Equal("10/12", run.Gm.SetCarsLeftText());
    }

    [Fact]
    public void CarsSpawnAtAFreeSpawnPointAndWaitWhileAllAreBlocked()
    {
        run.Do("play");
        run.Do("level 1");
        CarSpawn[] spawns = run.Gm.CarSpawns_Pool;
        // With the first three spawn points blocked, the one car must come from the fourth.
        for (int i = 0; i < 3; i++)
            spawns[i].Blocked = true;
        run.Player.Wait(1.0f);
        Car car = run.ActiveCars.Single();
        Assert.Equal(spawns[3].transform.position.x, car.transform.position.x);

        run.TapAllBarriers();
        // The car drives off within three seconds and frees its spawn point, which is then blocked
        // again, so no car spawns for eight seconds.
        Assert.True(run.WaitUntil(() => !spawns[3].Blocked, 3));
        spawns[3].Blocked = true;
        run.Player.Wait(8.0f);
        Assert.Single(run.ActiveCars);

        // Blocked intervals leave their slots free for the next one.
        foreach (CarSpawn spawn in spawns)
            spawn.Blocked = false;
        // 2.1 seconds is just over the two-second car timer seen at level start, so exactly one
        // more car appears.
        run.Player.Wait(2.1f);
        Assert.Equal(2, run.ActiveCars.Length);
    }

    [Fact]
    public void FinishingStaysAtTheLastLevelAndNeverLowersLevelsUnlocked()
    {
        PlayerPrefs.SetInt("LevelsUnlocked", 3);
        run.StartLevel(1);
        run.FinishLevel();
        Assert.Equal(1, run.Gm.Level);
        // Finishing level 1 moves Level to index 1 but keeps the higher saved unlock count of 3.
        Assert.Equal(3, PlayerPrefs.GetInt("LevelsUnlocked"));

        run.Do("menu");
        run.StartLevel(3);
        run.FinishLevel();
        // Index 2 is the last level, so finishing it leaves Level at 2.
        Assert.Equal(2, run.Gm.Level);
        Assert.Equal(3, PlayerPrefs.GetInt("LevelsUnlocked"));
    }

    [Fact]
    public void PauseIsIgnoredOnAResultScreen()
    {
        run.StartLevel(1);
        Assert.True(run.WaitUntil(() => run.Gm.UI_LevelFailed.activeSelf, 120));
        run.Gm.PauseTheGame();
        Assert.True(run.Gm.PauseGame);
        Assert.StartsWith("screens: UI_LevelFailed |", run.Player.Status());
    }

    [Fact]
    public void AnInterstitialIsAskedForOnEveryThirdResult()
    {
        for (int i = 1; i <= 6; i++)
        {
            run.Scene.Fader.ShowAdvertisement();
            // Integer division makes the expected count 0, 0, 1, 1, 1, 2 for calls 1 to 6, so an
            // ad is asked for on the third and sixth calls.
            Assert.Equal(i / 3, run.Logged.Split("Ads: interstitial asked for").Length - 1);
        }
        // After six calls the counter has come back to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("ShowAdvertisement"));
    }

    [Fact]
    public void AMessageRaisesANotificationOnlyWithTitleAndBodyAndTheFlagReadsOnce()
    {
        // This first read clears any flag left set by earlier tests.
        FCMBridge.CheckNotificationReceivedFlag();
        run.Do("message Sale Two trains for one");
        Assert.Contains("Native com.dalderio.fcmclient.FCMManager.sendNotification(Sale, Two trains for one)", run.Logged);
        Assert.True(FCMBridge.CheckNotificationReceivedFlag());
        Assert.False(FCMBridge.CheckNotificationReceivedFlag());

        FirebaseNotification untitled = new FirebaseNotification { Title = "", Body = "No title" };
        FirebaseMessaging.DeliverMessage(new FirebaseMessage { Notification = untitled });
        Assert.DoesNotContain("No title", run.Logged);
        // A message without a title raises no notification, yet it still sets the flag.
        Assert.True(FCMBridge.CheckNotificationReceivedFlag());
    }

    [Fact]
    public void ASecondCrashWhileTheLevelFailsLetsReplayWork()
    {
        run.StartLevel(1);
        Assert.True(run.WaitUntil(() => run.Gm.PauseGame, 120));
        // Another car runs into a train while the failed screen fades in.
        Transform car = run.ActiveCars.First().transform;
        // The car is sent far away for one frame, so placing it on the active train afterwards
        // counts as a new collision.
        car.position = new Vector3(0, 0, 1000);
        Engine.Frame(Player.FrameTime);
        car.position = run.Gm.Trains_Pool.First(t => t.gameObject.activeSelf).transform.position;
        run.Player.Wait(2.0f);
        run.Do("replay");
        run.Player.Wait(1.0f);
        Assert.StartsWith("screens: UI_InGame", run.Player.Status());
        // Only one GameOver event is logged even though the level was hit twice.
        Assert.Single(run.Logged.Split("GameOver Level").Skip(1));
    }
}
