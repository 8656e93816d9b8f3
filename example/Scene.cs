/*
 * Builds one level's object graph from a seed. Engine.Reset clears the previous run and Random is
 * seeded. Every GameObject is then made under an inactive root named Level, and the GameManager's
 * screens, pools, triggers and sounds are filled in. Activating the root, the last step, is what
 * wakes the behaviours, so Awake and OnEnable find every field already set. Make places a named
 * object at a ground point and Box gives it a collider; the returned Scene keeps what Player
 * needs.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level's objects as a scene file would hold them: a railway along x (z = 0) crossing four
/// roads that run along z. Built under an inactive root with the public fields set, then the root
/// is activated once, as Unity loads a scene.
/// </summary>
public class Scene
{
    // Where the roads cross the track; a screen point lies over the same ground point.
    public static readonly float[] Roads = { -30.0f, -10.0f, 10.0f, 30.0f };
    /// <summary>
    /// The train body box is this long and the train spawn box is 2 longer, so a train parked on
    /// the spawn lies wholly inside it.
    /// </summary>
    private const float TrainLength = 70.0f;

    public GameManager Manager;
    public ScreenFader Fader;
    public Game_LevelButton[] Buttons = new Game_LevelButton[3];
    public Animator[] Barriers = new Animator[4];
    public GameObject Arrow;

    public static Scene Build(int seed)
    {
        Engine.Reset();
        Random.InitState(seed);

        Scene scene = new Scene();
        Transform root = Make("Level", null, 0, 0).transform;
        // While the root is inactive, the behaviours added below get no messages; the
        // SetActive(true) at the end sends them.
        root.gameObject.SetActive(false);

        GameObject view = Make("Main Camera", root, 0, 0);
        // Camera.main looks up this tag; at height 50 over the origin, a tap at screen (x, y)
        // becomes a downward ray from (x, 50, y).
        view.tag = "MainCamera";
        view.transform.position = new Vector3(0, 50, 0);
        view.AddComponent<Camera>();

        GameManager gm = Make("GameManager", root, 0, 0).AddComponent<GameManager>();
        scene.Manager = gm;
        Transform ui = Make("Canvas", root, 0, 0).transform;
        gm.UI_MainMenu = Make("UI_MainMenu", ui, 0, 0);
        gm.UI_LevelSelection = Make("UI_LevelSelection", ui, 0, 0);
        gm.UI_InGame = Make("UI_InGame", ui, 0, 0);
        // The tutorial is part of the in-game screen and goes when it goes.
        gm.UI_Tutorial = Make("UI_Tutorial", gm.UI_InGame.transform, 0, 0);
        gm.UI_PauseMenu = Make("UI_PauseMenu", ui, 0, 0);
        gm.UI_LevelFinished = Make("UI_LevelFinished", ui, 0, 0);
        gm.UI_LevelFailed = Make("UI_LevelFailed", ui, 0, 0);
        // Only the level selection screen and the tutorial start hidden; every other screen starts
        // active.
        gm.UI_LevelSelection.SetActive(false);
        gm.UI_Tutorial.SetActive(false);
        gm.CarsLeft = Make("CarsLeft", gm.UI_InGame.transform, 0, 0).AddComponent<Text>();
        for (int i = 0; i < scene.Buttons.Length; i++)
        {
            GameObject button = Make("Level" + (i + 1), gm.UI_LevelSelection.transform, 0, 0);
            Make("LevelLock", button.transform, 0, 0);
            scene.Buttons[i] = button.AddComponent<Game_LevelButton>();
            scene.Buttons[i].lvlnum = Make("Number", button.transform, 0, 0).AddComponent<Text>();
        }

        GameObject fader = Make("Fader", ui, 0, 0);
        Image cover = fader.AddComponent<Image>();
        cover.color = new Color(0, 0, 0, 1);
        scene.Fader = fader.AddComponent<ScreenFader>();
        scene.Fader.Fader = cover;

        // Long trains come from far off, so the first cars cross before the first train; later
        // levels have a higher target.
        gm.MaxActiveCars = new int[] { 6, 6, 6 };
        gm.MaxActiveTrains = new int[] { 2, 2, 2 };
        gm.CarsCrossedForLevelUp = new int[] { 9, 12, 16 };
        // Selects layer 8 only, and the barriers are the only objects put on it, so a raycast with
        // this mask can hit nothing else.
        gm.Mask = 1 << 8;
        gm.TrainCrossing = Make("CrossingBell", root, 0, 0).AddComponent<AudioSource>();
        gm.SM = Make("Sounds", root, 0, 0).AddComponent<SoundManager>();
        gm.SM.Crash = Make("CrashSound", gm.SM.transform, 0, 0).AddComponent<AudioSource>();
        gm.SM.GameOver = Make("GameOverSound", gm.SM.transform, 0, 0).AddComponent<AudioSource>();
        gm.SM.Finish = Make("FinishSound", gm.SM.transform, 0, 0).AddComponent<AudioSource>();

        // Each road: a spawn point, a stop line clear of the track, a barrier beside the road and
        // a finish past the track.
        gm.CarSpawns_Pool = new CarSpawn[4];
        for (int i = 0; i < 4; i++)
        {
            float x = Roads[i];
            string crossing = "TrainCrossing_" + (i + 1);
            // The barrier sits 3 to the right of its road and 5 short of the track at z = 0; road
            // 1 puts it at (-27, -5).
            GameObject barrier = Make(crossing, root, x + 3, -5);
            barrier.tag = crossing;
            barrier.layer = 8;
            Box(barrier, 2, 2, false);
            scene.Barriers[i] = barrier.AddComponent<Animator>();
            // The stop line box spans z -12.5 to -11.5, clear of the track; its tag is
            // CarStopTrigger_ followed by the barrier's tag.
            Box(Make("StopLine_" + (i + 1), root, x, -12), 4, 1, true).gameObject.tag = "CarStopTrigger_" + crossing;
            Box(Make("CarFinish_" + (i + 1), root, x, 15), 4, 2, true).gameObject.tag = "CarFinishTrigger";
            // The 3 by 5 trigger at z = -50 reports through CarSpawn.Blocked whether something
            // still sits on the spawn.
            GameObject spawn = Make("CarSpawn_" + (i + 1), root, x, -50);
            Box(spawn, 3, 5, true);
            gm.CarSpawns_Pool[i] = spawn.AddComponent<CarSpawn>();
        }
        gm.TrainCrossingObject_1 = scene.Barriers[0];
        gm.TrainCrossingObject_2 = scene.Barriers[1];
        gm.TrainCrossingObject_3 = scene.Barriers[2];
        gm.TrainCrossingObject_4 = scene.Barriers[3];

        GameObject trainSpawn = Make("TrainSpawn", root, -240, 0);
        // Yaw 90 turns a forward push into motion along +x: AddRelativeForce maps (0, 0, f) to (f,
        // 0, 0). The box stays axis-aligned, because colliders ignore rotation.
        trainSpawn.transform.eulerAngles = new Vector3(0, 90, 0);
        Box(trainSpawn, TrainLength + 2, 6, true);
        gm.TrainSpawns_Pool = new CarSpawn[] { trainSpawn.AddComponent<CarSpawn>() };
        Box(Make("TrainFinish", root, 130, 0), 2, 6, true).gameObject.tag = "TrainFinishTrigger";
        // The check box spans x 44 to 46; a 70-long train leaves it once its centre reaches x = 81
        // (rear at 81 - 35 = 46), and only then counts as crossed.
        Box(Make("TrainsCrossedCheck", root, 45, 0), 2, 6, true).gameObject.AddComponent<TrainsCrossedCheck>();
        GameObject warning = Make("TrainArrow", root, -44, 0);
        Box(warning, 2, 6, true);
        scene.Arrow = Make("Arrow", warning.transform, -44, 0);
        warning.AddComponent<ActivateTrainArrow>().Arrow = scene.Arrow;

        gm.Cars_Pool = new Car[6];
        for (int i = 0; i < gm.Cars_Pool.Length; i++)
        {
            // Cars are parked at z = -100, so their boxes (z -101.5 to -98.5) touch no spawn box
            // at the start.
            GameObject body = Make("Car_" + (i + 1), root, 0, -100);
            body.AddComponent<Rigidbody>();
            Box(body, 2, 3, false);
            Car car = body.AddComponent<Car>();
            car.Animals = new GameObject[] { Make("Dog", body.transform, 0, 0), Make("Cat", body.transform, 0, 0) };
            car.Animals[0].AddComponent<Animator>();
            car.Animals[1].AddComponent<Animator>();
            car.PS = Make("Dust", body.transform, 0, 0).AddComponent<ParticleSystem>();
            car.MaxSpeed = 5.0f;
            car.Acceleration = 5.0f;
            gm.Cars_Pool[i] = car;
        }

        gm.Trains_Pool = new Train[2];
        for (int i = 0; i < gm.Trains_Pool.Length; i++)
        {
            GameObject body = Make("Train_" + (i + 1), root, 0, 100);
            body.tag = "Train";
            body.AddComponent<Rigidbody>();
            Box(body, TrainLength, 4, false);
            Train train = body.AddComponent<Train>();
            train.Animals = new GameObject[] { Make("Cow", body.transform, 0, 0), Make("Pig", body.transform, 0, 0) };
            train.Acceleration = 8.0f;
            gm.Trains_Pool[i] = train;
        }

        GameObject services = Make("Services", root, 0, 0);
        services.AddComponent<AdsHandler>();
        services.AddComponent<GoogleAnalyticsV4>();
        services.AddComponent<FCMBridge>();

        // The one activation: Awake, then OnEnable, for every behaviour under the root; Start
        // follows on the first Engine.Frame.
        root.gameObject.SetActive(true);
        return scene;
    }

    private static GameObject Make(string name, Transform parent, float x, float z)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent);
        made.transform.position = new Vector3(x, 0, z);
        return made;
    }

    private static BoxCollider Box(GameObject owner, float sizeX, float sizeZ, bool trigger)
    {
        BoxCollider box = owner.AddComponent<BoxCollider>();
        // Every box is 2 high around y = 0, so boxes always overlap in height and contact depends
        // on x and z alone.
        box.size = new Vector3(sizeX, 2, sizeZ);
        box.isTrigger = trigger;
        return box;
    }
}
