/*
 * Runs the level loop that cars and trains depend on. It holds the pause flag and four crossing
 * flags they read, and counts the active and crossed vehicles they report back. In Update it turns
 * clicks on a crossing into toggles, spawns cars and trains from fixed pools at level-dependent
 * intervals, and finishes the level once enough cars cross. Level indexes the per-level arrays
 * MaxActiveCars, MaxActiveTrains and CarsCrossedForLevelUp. Starting, replaying, failing and
 * finishing a level run as coroutines that pause play, wait for a ScreenFader fade-in, swap UI
 * panels and fade back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so level buttons can reach this manager through GameManager.Instance.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// Zero-based index into the per-level arrays; level buttons pass their shown number minus one.
    /// </summary>
    public int Level = 1;
    public GameObject UI_LevelFinished;
    public GameObject UI_LevelFailed;
    public GameObject UI_PauseMenu;
    public GameObject UI_MainMenu;
    public GameObject UI_InGame;
    public GameObject UI_Tutorial;
    public GameObject UI_LevelSelection;

    public AudioSource TrainCrossing;

    public Animator TrainCrossingObject_1;
    public Animator TrainCrossingObject_2;
    public Animator TrainCrossingObject_3;
    public Animator TrainCrossingObject_4;

    public Car[] Cars_Pool;
    public CarSpawn[] CarSpawns_Pool;
    public CarSpawn[] TrainSpawns_Pool;
    public Train[] Trains_Pool;

    public bool PauseGame;
    public bool CrossingClosed_1;
    public bool CrossingClosed_2;
    public bool CrossingClosed_3;
    public bool CrossingClosed_4;

    public Text CarsLeft;
    public int[] MaxActiveTrains;
    public int[] MaxActiveCars;

    public int TrainsCrossed;
    public int CarsCrossed;

    public int ActiveTrains;
    public int ActiveCars;

    public int[] CarsCrossedForLevelUp;

    /// <summary>
    /// Starts at 10 seconds, above any interval StartgameIE computes, so the first unpaused frame
    /// of the first game spawns a car and a train at once.
    /// </summary>
    private float CarSpawnTimer = 10.0f;
    private float TrainSpawnTimer = 10.0f;

    private float GameTimer;
    /// <summary>
    /// 1 or more while the tutorial panel is counting down; 0 once it is hidden.
    /// </summary>
    private float TutorialTimer;

    /// <summary>
    /// Index of the next pool entry to hand out, advanced round-robin by SpawnCar and SpawnTrain.
    /// </summary>
    private int CarInPool;
    private int TrainInPool;

    public LayerMask Mask;

    public SoundManager SM;

    /// <summary>
    /// Seconds between spawn attempts, derived from Level in StartgameIE and LevelFinished.
    /// </summary>
    public float carspawntimer;
    public float trainspawntimer;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        CloseAllMenus_UI();
        UI_MainMenu.SetActive(true);
        // Play stays paused behind the main menu, so Update does nothing until a level starts.
        PauseGame = true;

        TrainCrossing.volume = 0.0f;

        for (int i = 0; i < Cars_Pool.Length; i++)
        {
            Cars_Pool[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < Trains_Pool.Length; i++)
        {
            Trains_Pool[i].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (PauseGame)
            return;

        //GET MOUSE INPUT
        if(Input.GetMouseButtonDown(0))
        {
            Ray raypos = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // Only colliders on the Mask layers within 500 units are hit; the tag picks which
            // crossing to toggle.
            if(Physics.Raycast(raypos, out hit, 500.0f, Mask))
            {
                Debug.DrawLine(raypos.origin, hit.point);
                if (hit.transform.CompareTag("TrainCrossing_1"))
                    OpenCloseCrossing(1);
                if (hit.transform.CompareTag("TrainCrossing_2"))
                    OpenCloseCrossing(2);
                if (hit.transform.CompareTag("TrainCrossing_3"))
                    OpenCloseCrossing(3);
                if (hit.transform.CompareTag("TrainCrossing_4"))
                    OpenCloseCrossing(4);
            }
        }

        //SPAWN CARS AND TRAINS IN INVERVALS
        CarSpawnTimer += Time.deltaTime;
        TrainSpawnTimer += Time.deltaTime;
        GameTimer += Time.deltaTime;

        if (CarSpawnTimer > carspawntimer)
        {
            CarSpawnTimer = 0.0f;
            SpawnCar();
        }
        if (TrainSpawnTimer > trainspawntimer)
        {
            TrainSpawnTimer = 0.0f;
            SpawnTrain();
        }

        // LevelFinished sets PauseGame before its first yield, so the next frame's early return
        // keeps this from starting it twice.
        if (CarsCrossed == CarsCrossedForLevelUp[Level])
        {
            StartCoroutine(LevelFinished());
        }

        // StartgameIE sets the timer to 1, which starts this count; it passes 12 after about 11
        // seconds of unpaused play, then the tutorial hides and the timer returns to 0 to stop
        // counting.
        if(TutorialTimer >= 1.0f)
        {
            TutorialTimer += Time.deltaTime;
            if (TutorialTimer > 12.0f)
            {
                TutorialTimer = 0.0f;
                UI_Tutorial.SetActive(false);
            }
        }

        // The crossing warning sound is audible while any crossing is closed and muted otherwise.
        if (CrossingClosed_1 || CrossingClosed_2 || CrossingClosed_3 || CrossingClosed_4)
            TrainCrossing.volume = 1.0f;
        else
            TrainCrossing.volume = 0.0f;
    }

    /// <summary>
    /// UI_Tutorial is not among these panels, so the tutorial shown in StartgameIE survives the
    /// menu switch there.
    /// </summary>
    void CloseAllMenus_UI()
    {
        UI_LevelFinished.SetActive(false);
        UI_LevelFailed.SetActive(false);
        UI_PauseMenu.SetActive(false);
        UI_MainMenu.SetActive(false);
        UI_InGame.SetActive(false);
        UI_LevelSelection.SetActive(false);
    }

     /// <summary>
     /// Returns the level to its starting state: pools emptied, scene spawn points, crossed checks
     /// and arrows reset, counters zeroed and each crossing opened in both its flag and its
     /// animator.
     /// </summary>
     void ResetGameObjects()
    {
        for (int i = 0; i < Cars_Pool.Length; i++)
        {
            Cars_Pool[i].DisableCar();
        }

        for (int i = 0; i < Trains_Pool.Length; i++)
        {
            Trains_Pool[i].DisableTrain();
        }

        CarSpawn[] Spawn = FindObjectsOfType<CarSpawn>();
        TrainsCrossedCheck[] Check =  FindObjectsOfType<TrainsCrossedCheck>();
        ActivateTrainArrow[] Arrows = FindObjectsOfType<ActivateTrainArrow>();
        for (int i = 0; i < Spawn.Length; i++)
        {
            Spawn[i].Reset();
        }

        for (int i = 0; i < Check.Length; i++)
        {
            Check[i].Reset();
        }

        for (int i = 0; i < Arrows.Length; i++)
        {
            Arrows[i].Reset();
        }

        // Zeroed after the DisableCar and DisableTrain calls, which decrement once per pool entry
        // even for ones already inactive.
        ActiveCars = 0;
        ActiveTrains = 0;

        TrainsCrossed = 0;
        CarsCrossed = 0;

        CrossingClosed_1 = false;
        if(TrainCrossingObject_1 != null)
        {
            TrainCrossingObject_1.SetTrigger("Open");
            TrainCrossingObject_1.SetBool("IsClosed", false);
        }
            
        CrossingClosed_2 = false;
        if (TrainCrossingObject_2 != null)
        {
            TrainCrossingObject_2.SetTrigger("Open");
            TrainCrossingObject_2.SetBool("IsClosed", false);
        }

        CrossingClosed_3 = false;
        if (TrainCrossingObject_3 != null)
        {
            TrainCrossingObject_3.SetTrigger("Open");
            TrainCrossingObject_3.SetBool("IsClosed", false);
        }

        CrossingClosed_4 = false;
        if (TrainCrossingObject_4 != null)
        {
            TrainCrossingObject_4.SetTrigger("Open");
            TrainCrossingObject_4.SetBool("IsClosed", false);
        }

        CarsLeft.text = SetCarsLeftText();
    }

    /// <summary>
    /// Plays the Level that LevelFinished already advanced, at the spawn intervals it recomputed.
    /// </summary>
    public void NextLevel()
    {
        PauseGame = false;

        ResetGameObjects();


        CloseAllMenus_UI();
        UI_InGame.SetActive(true);
    }

    /// <summary>
    /// Flips the crossing flag and fires the animator trigger matching its new state; an ID outside
    /// 1 to 4 only logs.
    /// </summary>
    public void OpenCloseCrossing(int ID)
    {
        Debug.Log("OpenClose ID: " + ID);
        if(ID == 1)
        {
            CrossingClosed_1 = !CrossingClosed_1;

            if(!CrossingClosed_1)
                TrainCrossingObject_1.SetTrigger("Open");
            if (CrossingClosed_1)
                TrainCrossingObject_1.SetTrigger("Close");
        }
        if (ID == 2)
        {
            CrossingClosed_2 = !CrossingClosed_2;
            if (!CrossingClosed_2)
                TrainCrossingObject_2.SetTrigger("Open");
            if (CrossingClosed_2)
                TrainCrossingObject_2.SetTrigger("Close");
        }
        if (ID == 3)
        {
            CrossingClosed_3 = !CrossingClosed_3;
            if (!CrossingClosed_3)
                TrainCrossingObject_3.SetTrigger("Open");
            if (CrossingClosed_3)
                TrainCrossingObject_3.SetTrigger("Close");
        }
        if (ID == 4)
        {
            CrossingClosed_4 = !CrossingClosed_4;
            if (!CrossingClosed_4)
                TrainCrossingObject_4.SetTrigger("Open");
            if (CrossingClosed_4)
                TrainCrossingObject_4.SetTrigger("Close");
        }
    }

    void SpawnCar()
    {
        // MaxActiveCars[Level] caps how many cars are on the road at once.
        if (ActiveCars >= MaxActiveCars[Level])
            return;

        bool IsBlocked = false;
        // A random spawn point gets one re-roll if blocked, then the first unblocked point in
        // array order is used; when every point is blocked nothing spawns this interval.
        int Random = UnityEngine.Random.Range(0, CarSpawns_Pool.Length);

        if (CarSpawns_Pool[Random].Blocked)
            Random = UnityEngine.Random.Range(0, CarSpawns_Pool.Length);

        //IF SPAWN IS STILL BLOCKED ACTIVATE NEXT SPAWN POINT
        if(CarSpawns_Pool[Random].Blocked)
        {
            IsBlocked = true;

            for (int i = 0; i < CarSpawns_Pool.Length; i++)
            {
                if (!CarSpawns_Pool[i].Blocked)
                {
                    Random = i;
                    IsBlocked = false;
                    break;
                }
            }
        }

        //IF ALL SPAWNS ARE BLOCKED STOP SPAWNING CARS UNLIL THE NEXT INTERVAL
        if (IsBlocked)
            return;

        //CHECK IF CAR IS STILL ACTIVE; IF SO START SPAWNING CARS AGAIN NEXT INTERVAL START
        if (Cars_Pool[CarInPool].gameObject.activeSelf)
            return;

        // Counted only once a car is enabled, so a blocked or busy interval keeps its slot free.
        ActiveCars++;
        Cars_Pool[CarInPool].EnableCar(CarSpawns_Pool[Random].transform);
        // Entries are handed out in order, whichever was freed; with five cars, CarInPool 4 spawns
        // the last car, becomes 5 and wraps to 0.
        CarInPool++;

        if (CarInPool >= Cars_Pool.Length)
            CarInPool = 0;
    }

    void SpawnTrain()
    {
        // Same selection and round-robin as SpawnCar, applied to trains and their spawn points.
        if (ActiveTrains >= MaxActiveTrains[Level])
            return;

        bool IsBlocked = false;
        int Random = UnityEngine.Random.Range(0, TrainSpawns_Pool.Length);

        if (TrainSpawns_Pool[Random].Blocked)
            Random = UnityEngine.Random.Range(0, TrainSpawns_Pool.Length);

        //IF SPAWN IS STILL BLOCKED ACTIVATE NEXT SPAWN POINT IN LIST
        if (TrainSpawns_Pool[Random].Blocked)
        {
            IsBlocked = true;

            for (int i = 0; i < TrainSpawns_Pool.Length; i++)
            {
                if (!TrainSpawns_Pool[i].Blocked)
                {
                    Random = i;
                    IsBlocked = false;
                    break;
                }
            }
        }

        //IF ALL SPAWNS ARE BLOCKED STOP SPAWNING TRAINS UNLIL THE NEXT INTERVAL
        if (IsBlocked)
            return;

        //CHECK IF TRAIN IS STILL ACTIVE; IF SO START SPAWNING TRAIN AGAIN NEXT INTERVAL START
        if (Trains_Pool[TrainInPool].gameObject.activeSelf)
            return;

        ActiveTrains++;
        Trains_Pool[TrainInPool].EnableTrain(TrainSpawns_Pool[Random].transform);
        TrainInPool++;

        if (TrainInPool >= Trains_Pool.Length)
            TrainInPool = 0;
    }

    public void SHowLevelSelection()
    {
        PauseGame = true;

        CloseAllMenus_UI();
        UI_LevelSelection.SetActive(true);
    }

    public void BackToMainMenu()
    {
        // Pauses, shows the main menu and clears every car, train and crossing state of the
        // abandoned level.
        PauseGame = true;

        CloseAllMenus_UI();
        UI_MainMenu.SetActive(true);

        ResetGameObjects();
    }

    public void PauseTheGame()
    {
        // Ignored while a result panel is up, so pausing cannot replace the level-failed or
        // level-finished screen.
        if (UI_LevelFailed.activeSelf || UI_LevelFinished.activeSelf)
            return;

        PauseGame = !PauseGame;

        CloseAllMenus_UI();
        if (PauseGame)
            UI_PauseMenu.SetActive(true);
        if (!PauseGame)
            UI_InGame.SetActive(true);
    }

    public void StartGame(int SetLevel)
    {
        StartCoroutine(StartgameIE(SetLevel));
    }

    public IEnumerator StartgameIE(int SetLevel)
    {
        // Play freezes before the fade so nothing moves while the screen darkens.
        PauseGame = true;

        ScreenFader Sf = FindObjectOfType<ScreenFader>();

        Sf.StartFadeIn();
        // StartFadeIn clears FadingInDone, so this loop waits, one frame per pass, for the new
        // fade to complete.
        while (!Sf.FadingInDone)
            yield return null;

        Level = SetLevel;
        // Intervals shrink as Level grows: level 0 gives 3 - 1 = 2 s for cars and 6 - 1 = 5 s for
        // trains; level 10 gives about 1.84 s and 4.21 s.
        carspawntimer = 3.0f - Mathf.Pow(1.015f, Level);
        trainspawntimer = 6.0f - Mathf.Pow(1.06f, Level);

        UI_Tutorial.SetActive(true);
        TutorialTimer = 1.0f;

        CarsLeft.text = SetCarsLeftText();

        CloseAllMenus_UI();
        UI_InGame.SetActive(true);
        // Unpaused before the fade-out, so play resumes while the screen clears.
        PauseGame = false;

        Sf.StartFadeOut();
    }

    public void ReplayLevel()
    {
        StartCoroutine(ReplayIE());
    }

    public IEnumerator ReplayIE()
    {
        PauseGame = true;

        ScreenFader Sf = FindObjectOfType<ScreenFader>();

        Sf.StartFadeIn();
        while (!Sf.FadingInDone)
            yield return null;

        // Counts this replay toward the every-third-call ad in ScreenFader.
        Sf.ShowAdvertisement();

        PauseGame = false;

        ResetGameObjects();

        CloseAllMenus_UI();
        UI_InGame.SetActive(true);

        if (GoogleAnalyticsV4.instance != null)
            GoogleAnalyticsV4.instance.LogEvent("Gameplay", "Level", "Replay Level: " + Level, 1);

        Sf.StartFadeOut();
    }

    public IEnumerator GameOver()
    {
        SM.GameOverSound();

        // Started by Car through StartCoroutine; pausing at once stops spawning and vehicle
        // movement during the fade.
        PauseGame = true;

        ScreenFader Sf = FindObjectOfType<ScreenFader>();

        Sf.StartFadeIn();
        while (!Sf.FadingInDone)
            yield return null;


        CloseAllMenus_UI();
        UI_LevelFailed.SetActive(true);

        if (GoogleAnalyticsV4.instance != null)
            GoogleAnalyticsV4.instance.LogEvent("Gameplay", "Level", "GameOver Level: " + Level, 1);

        Sf.StartFadeOut();
    }

    public IEnumerator LevelFinished()
    {
        SM.FinishSound();

        PauseGame = true;

        if (GoogleAnalyticsV4.instance != null)
            GoogleAnalyticsV4.instance.LogEvent("Gameplay", "Level", "Finished Level: " + Level, 1);

        // Advances, then clamps to the last index of CarsCrossedForLevelUp; with ten entries,
        // finishing level 9 gives 10, clamped back to 9.
        Level++;
        if (Level >= CarsCrossedForLevelUp.Length)
            Level = CarsCrossedForLevelUp.Length - 1;

        // LevelsUnlocked counts unlocked levels, so zero-based Level n needs n + 1; the stored
        // count is only raised here, never lowered.
        if ((Level+1) >= PlayerPrefs.GetInt("LevelsUnlocked", 1))
            PlayerPrefs.SetInt("LevelsUnlocked", (Level+1));

        // Recomputed for the new Level so NextLevel plays at its spawn rate.
        carspawntimer = 3.0f - Mathf.Pow(1.015f, Level);
        trainspawntimer = 6.0f - Mathf.Pow(1.06f, Level);

        ScreenFader Sf = FindObjectOfType<ScreenFader>();

        Sf.StartFadeIn();
        while (!Sf.FadingInDone)
            yield return null;

        Sf.ShowAdvertisement();

        CloseAllMenus_UI();
        UI_LevelFinished.SetActive(true);
        Sf.StartFadeOut();
    }

    /// <summary>
    /// Zero-pads both numbers below 10; 7 crossed of a 25-car target gives "07/25".
    /// </summary>
    public string SetCarsLeftText()
    {
        string TempText = string.Empty;
        if (CarsCrossed < 10)
            TempText = TempText + "0" + CarsCrossed;
        if (CarsCrossed >= 10)
            TempText += CarsCrossed;


        TempText += "/";

        if (CarsCrossedForLevelUp[Level] < 10)
            TempText = TempText + "0" + CarsCrossedForLevelUp[Level];
        if (CarsCrossedForLevelUp[Level] >= 10)
            TempText += CarsCrossedForLevelUp[Level];

        return TempText;
    }
}
