/*
 * Each test drives the level through Run: menu commands, screen taps and frame steps, then checks
 * screen status, pools, sounds, saved prefs and the text the run logged. Every test builds its own
 * Run, which sends console output to its own log and restores it on Dispose. Most level tests call
 * TapAllBarriers, StopTrains or change MaxActiveTrains first, so cars and trains are kept apart
 * and the check is not cut short by a crash.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Firebase.Messaging;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each thing the game offers, in the order a player meets them.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test starts from a fresh scene that
    /// has already waited out its opening second.
    /// </summary>
    private readonly Run run = new Run();

    public void Dispose()
    {
        run.Dispose();
    }

    [Fact]
    public void OpeningRevealsTheMainMenuPausedAndSilent()
    {
        // The Run constructor has already waited one second, so the opening fade is over and the
        // fader is disabled.
        Assert.StartsWith("screens: UI_MainMenu |", run.Player.Status());
        Assert.True(run.Gm.PauseGame);
        Assert.Equal(0.0f, run.Gm.TrainCrossing.volume);
        Assert.Empty(run.ActiveCars);
        Assert.All(run.Gm.Trains_Pool, t => Assert.False(t.gameObject.activeSelf));
        Assert.False(run.Scene.Fader.Fader.enabled);
    }

    [Fact]
    public void PlayShowsTheLevelButtonsLockedAboveLevelsUnlocked()
    {
        // This is set before "play" so the selection screen reads 2 when it marks the buttons.
        PlayerPrefs.SetInt("LevelsUnlocked", 2);
        string status = run.Do("play");
        Assert.StartsWith("screens: UI_LevelSelection |", status);
        Assert.EndsWith("buttons 01 open, 02 open, 03 locked", status);
    }

    [Fact]
    public void AnOpenLevelButtonStartsItsLevelAndALockedOneDoesNothing()
    {
        run.Do("play");
        // With the default unlock count, level 2 stays locked, and one second later the selection
        // screen is still shown.
        run.Do("level 2");
        run.Player.Wait(1.0f);
        Assert.StartsWith("screens: UI_LevelSelection |", run.Player.Status());

        run.Do("level 1");
        // The game is paused while the fade into the level runs, and the pause is lifted once the
        // fade has finished.
        Assert.True(run.Gm.PauseGame);
        run.Player.Wait(1.0f);
        Assert.StartsWith("screens: UI_InGame UI_Tutorial | label 00/09 |", run.Player.Status());
        // Button 1 maps to level index 0.
        Assert.Equal(0, run.Gm.Level);
        Assert.Equal(2.0f, run.Gm.carspawntimer, 3);
        Assert.Equal(5.0f, run.Gm.trainspawntimer, 3);
        Assert.False(run.Gm.PauseGame);
        Assert.False(run.Scene.Fader.Fader.enabled);
    }

    [Fact]
    public void CarsAndTrainsSpawnAndDriveToTheirCapsWithOneAnimal()
    {
        // One car is spawned as soon as play starts, on one of the scene's road x positions, and
        // one train starts near x = -240.
        run.StartLevel(1);
        Car car = Assert.Single(run.ActiveCars);
        Assert.Contains(car.transform.position.x, Scene.Roads);
        Train train = Assert.Single(run.Gm.Trains_Pool, t => t.gameObject.activeSelf);
        Assert.InRange(train.transform.position.x, -240.0f, -239.0f);
        // Closing every crossing keeps cars off the tracks, so no crash ends the level during the
        // 23 seconds of waiting.
        run.TapAllBarriers();

        run.Player.Wait(3.0f);
        // After three seconds the car should be at its top speed, within 5 percent either way.
        Assert.InRange(car.GetComponent<Rigidbody>().velocity.magnitude, car.MaxSpeed * 0.95f, car.MaxSpeed * 1.05f);
        GameObject animal = Assert.Single(car.Animals, a => a.activeSelf);
        Assert.Equal("Run", animal.GetComponent<Animator>().State);
        Assert.True(car.PS.isPlaying);
        Assert.Single(train.Animals, a => a.activeSelf);
        Assert.True(train.GetComponent<Rigidbody>().velocity.magnitude > 5.0f);

        run.Player.Wait(20.0f);
        // After 20 more seconds the active car count has reached the level-0 cap and stays there.
        Assert.Equal(run.Gm.MaxActiveCars[0], run.ActiveCars.Length);
    }

    [Fact]
    public void TappingABarrierClosesAndOpensItsCrossingWhileTheBellRings()
    {
        run.StartLevel(1);
        // Each tap closes its crossing and turns the bell to full volume.
        for (int i = 1; i <= 4; i++)
        {
            Assert.Contains(i + " closed (Close)", run.TapBarrier(i));
            Assert.Equal(1.0f, run.Gm.TrainCrossing.volume);
        }
        for (int i = 1; i <= 4; i++)
        {
            Assert.Contains(i + " open (Open)", run.TapBarrier(i));
            // The bell keeps ringing while any crossing is still closed, and it goes silent only
            // when the fourth one opens.
            Assert.Equal(i < 4 ? 1.0f : 0.0f, run.Gm.TrainCrossing.volume);
        }
    }

    [Fact]
    public void ACarHeldAtAClosedCrossingDrivesOnWhenItOpens()
    {
        run.StartLevel(1);
        run.TapAllBarriers();
        // CarStopTrigger holds the number of the crossing that stops the car, so it can be passed
        // straight to TapBarrier below.
        Assert.True(run.WaitUntil(() => run.ActiveCars.Any(c => c.CarStopTrigger > 0), 15));
        Car car = run.ActiveCars.First(c => c.CarStopTrigger > 0);
        float held = car.transform.position.z;
        run.Player.Wait(1.0f);
        // A held car does not move at all during a whole second; its animal is idle and its
        // particles are stopped.
        Assert.Equal(held, car.transform.position.z);
        Assert.Equal("Idle", car.Animals.Single(a => a.activeSelf).GetComponent<Animator>().State);
        Assert.False(car.PS.isPlaying);

        run.TapBarrier(car.CarStopTrigger);
        run.Player.Wait(1.0f);
        Assert.Equal(0, car.CarStopTrigger);
        Assert.True(car.transform.position.z > held + 1.0f);
    }

    [Fact]
    public void ACarAtTheFinishGoesBackToThePoolAndCounts()
    {
        run.StartLevel(1);
        run.TapAllBarriers();
        // Trains are cleared first so that the car can be let over without being hit.
        run.StopTrains();
        Car car = run.ActiveCars.First(c => c.CarStopTrigger > 0);
        run.TapBarrier(car.CarStopTrigger);
        Assert.True(run.WaitUntil(() => !car.gameObject.activeSelf, 10));
        // Other cars on that road may cross with it.
        Assert.InRange(run.Gm.CarsCrossed, 1, 8);
        // CarsCrossed is between 1 and 8 here, so the label is a single digit padded with one "0".
        Assert.Equal("0" + run.Gm.CarsCrossed + "/09", run.Gm.CarsLeft.text);
    }

    [Fact]
    public void ATrainAtItsFinishGoesBackToThePoolAndCountsAsCrossed()
    {
        run.StartLevel(1);
        run.TapAllBarriers();
        run.StopTrains();
        Assert.Equal(1, run.Gm.TrainsCrossed);
        Assert.Equal(0, run.Gm.ActiveTrains);
    }

    [Fact]
    public void ATrainShowsTheArrowForFiveSecondsOfPlayAfterItsLastEntry()
    {
        run.StartLevel(1);
        // No new train may enter level 0, so the one train already running is the only active one
        // below.
        run.Gm.MaxActiveTrains[0] = 0;
        run.TapAllBarriers();
        Assert.True(run.WaitUntil(() => run.Scene.Arrow.activeSelf, 30));
        run.Player.Wait(3.0f);
        // The train leaves the arrow's trigger and enters it again.
        Transform train = run.Gm.Trains_Pool.Single(t => t.gameObject.activeSelf).transform;
        train.position = new Vector3(-1000, 0, 0);
        // A single frame with the train far away makes it leave the arrow's trigger, so moving it
        // back gives a second entry.
        Engine.Frame(Player.FrameTime);
        train.position = new Vector3(-50, 0, 0);
        // 4.8 seconds is just under the five-second window after that second entry, and 5.2
        // seconds is just past it.
        run.Player.Wait(4.8f);
        Assert.True(run.Scene.Arrow.activeSelf);
        run.Player.Wait(0.4f);
        Assert.False(run.Scene.Arrow.activeSelf);
    }

    [Fact]
    public void ATrainHittingACarFailsTheLevel()
    {
        run.StartLevel(1);
        // No barrier is tapped, so a car and a train meet within two minutes.
        Assert.True(run.WaitUntil(() => run.Gm.UI_LevelFailed.activeSelf, 120));
        Assert.StartsWith("screens: UI_LevelFailed |", run.Player.Status());
        Assert.True(run.Gm.PauseGame);
        string log = run.Logged;
        // The crash sound has to be logged before the game-over sound.
        Assert.True(log.IndexOf("Sound: CrashSound") < log.IndexOf("Sound: GameOverSound"));
        Assert.Contains("Analytics: Gameplay / Level / GameOver Level: 0 / 1", log);
    }

    [Fact]
    public void ReachingTheTargetFinishesTheLevelAndUnlocksTheNext()
    {
        run.StartLevel(1);
        run.FinishLevel();
        Assert.StartsWith("screens: UI_LevelFinished | label 09/09 |", run.Player.Status());
        Assert.Contains("Sound: FinishSound", run.Logged);
        Assert.Contains("Analytics: Gameplay / Level / Finished Level: 0 / 1", run.Logged);
        Assert.Equal(2, PlayerPrefs.GetInt("LevelsUnlocked"));
        Assert.Equal(1, PlayerPrefs.GetInt("ShowAdvertisement"));
    }

    [Fact]
    public void NextLevelResetsTheLevelAndPlaysOn()
    {
        run.StartLevel(1);
        run.FinishLevel();
        // Level 1 aims for 12 cars, so the label reads 00/12 and the cars, trains and blocked
        // spawns are all cleared.
        string status = run.Do("next");
        Assert.StartsWith("screens: UI_InGame | label 00/12 |", status);
        Assert.Contains("| cars 0 (0 waiting) | trains 0", status);
        Assert.Equal(1, run.Gm.Level);
        Assert.Equal(0, run.Gm.TrainsCrossed);
        Assert.All(run.Gm.CarSpawns_Pool, s => Assert.False(s.Blocked));

        Assert.True(run.WaitUntil(() => run.ActiveCars.Length > 0 && run.Gm.ActiveTrains > 0, 5));
    }

    [Fact]
    public void ReplayPlaysTheSameLevelAgainAfterAFade()
    {
        run.StartLevel(1);
        Assert.True(run.WaitUntil(() => run.Gm.UI_LevelFailed.activeSelf, 120));
        run.Player.Wait(1.0f);
        run.Do("replay");
        Assert.True(run.Gm.PauseGame);
        run.Player.Wait(1.0f);
        // The pattern allows other screens, such as the tutorial, after UI_InGame.
        Assert.Matches("^screens: UI_InGame .*\\| label 00/09 \\|", run.Player.Status());
        Assert.Equal(0, run.Gm.Level);
        Assert.False(run.Gm.PauseGame);
        Assert.Equal(1, PlayerPrefs.GetInt("ShowAdvertisement"));
        Assert.Contains("Analytics: Gameplay / Level / Replay Level: 0 / 1", run.Logged);
    }

    [Fact]
    public void PauseStopsSpawningDrivingAndTapsUntilPressedAgain()
    {
        run.StartLevel(1);
        // Only one car has spawned in the first second of play.
        Car car = run.ActiveCars.Single();
        Assert.StartsWith("screens: UI_PauseMenu |", run.Do("pause"));
        float speed = car.GetComponent<Rigidbody>().velocity.magnitude;
        run.Player.Wait(3.0f);
        // A tap during the pause is ignored, so crossing 1 stays open and no second car spawns.
        run.TapBarrier(1);
        Assert.Single(run.ActiveCars);
        Assert.Equal(speed, car.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.False(run.Gm.CrossingClosed_1);

        Assert.StartsWith("screens: UI_InGame UI_Tutorial |", run.Do("pause"));
        Assert.False(run.Gm.PauseGame);
    }

    [Fact]
    public void MainMenuFromThePauseMenuResetsEverything()
    {
        run.StartLevel(1);
        run.TapBarrier(1);
        Assert.True(run.WaitUntil(() => run.Scene.Arrow.activeSelf, 30));
        run.Do("pause");
        string status = run.Do("menu");
        // Going back to the menu opens the crossings, empties the pools and hides the arrow.
        Assert.StartsWith("screens: UI_MainMenu | label 00/09 | crossings 1 open (Open) 2 open (Open)", status);
        Assert.EndsWith("| cars 0 (0 waiting) | trains 0", status);
        Assert.False(run.Scene.Arrow.activeSelf);
        Assert.True(run.Gm.PauseGame);
    }

    [Fact]
    public void TheTutorialHidesAfterAboutElevenSecondsOfPlay()
    {
        run.StartLevel(1);
        run.TapAllBarriers();
        // At ten seconds the tutorial is still shown, and by 11.5 seconds it has gone.
        run.Player.Wait(10.0f);
        Assert.True(run.Gm.UI_Tutorial.activeSelf);
        run.Player.Wait(1.5f);
        Assert.False(run.Gm.UI_Tutorial.activeSelf);
    }

    [Fact]
    public async Task ATokenIsRegisteredOnThePushServerAndTheGlobalTopicSubscribed()
    {
        // Binding to port 0 makes the system pick a free port, and the probe is stopped so
        // HttpListener can take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        // HOUSEADS_LINK and ADVERTISING_ID have to be set before the inner Run builds its scene.
        Environment.SetEnvironmentVariable("HOUSEADS_LINK", "http://127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("ADVERTISING_ID", "device-7");
        // The advertising id is asked for when the scene loads.
        using (Run pushed = new Run())
        {
            // The listener waits for the request before the token command is sent, so the request
            // cannot be missed.
            Task<HttpListenerContext> request = server.GetContextAsync();
            pushed.Do("token abc123");
            string query = "/androidpush.php?savedevicecode=abc123&bid=" + vg_interstitial.GBundleId + "&deviceid=device-7";
            HttpListenerContext context = await request.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(query, context.Request.Url.PathAndQuery);
            // Closing the response lets the WWW finish; it then logs the url followed by ": done".
            context.Response.Close();
            Assert.True(SpinWait.SpinUntil(() => pushed.Logged.Contains(query + ": done"), 10000));
            Assert.Contains("global", FirebaseMessaging.Topics);
        }
        Environment.SetEnvironmentVariable("ADVERTISING_ID", null);
        server.Stop();
    }
}
