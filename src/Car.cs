/*
 * Drives one pooled car. Each unpaused frame it pushes the body forward up to a speed cap and
 * plays run or idle animation and a particle effect by its speed. It holds itself at a crossing's
 * stop line while GameManager reports that crossing closed. Trigger tags set or clear
 * CarStopTrigger, the finish trigger returns the car to the pool and counts it, and hitting a
 * train starts GameManager's game-over coroutine. GameManager calls EnableCar to place a car at a
 * spawn point and DisableCar to take it back.
 */
using UnityEngine;

public class Car : MonoBehaviour
{
    private GameManager GM;
    private Rigidbody RB;
    /// <summary>
    /// 0 while driving; 1 to 4 names the crossing whose closed flag is holding the car kinematic,
    /// checked each frame in Update until it opens.
    /// </summary>
    public int CarStopTrigger;
    public GameObject[] Animals;
    public Animator Ani;
    public ParticleSystem PS;

    public float MaxSpeed = 10.0f;
    public float Acceleration = 2.0f;

    private void Awake()
    {
        // Ani starts as this object's own Animator; EnableCar later replaces it with the Animator
        // of the animal it shows.
        Ani = GetComponent<Animator>();
        RB = GetComponent<Rigidbody>();
        GM = FindObjectOfType<GameManager>();

        for (int i = 0; i < Animals.Length; i++)
        {
            Animals[i].SetActive(false);
        }
    }

    private void Update()
    {
        if (GM.PauseGame)
            return;

        //Animator
        if (Ani != null)
        {
            if (RB.velocity.magnitude > 0.1f)
            {
                // Run is fired only from an idle state, so the trigger is not set again every
                // frame while the car is already moving.
                if (Ani.GetCurrentAnimatorStateInfo(0).IsName("Idle") || Ani.GetCurrentAnimatorStateInfo(0).IsName("Idle2"))
                    Ani.SetTrigger("Run");

                if (!PS.isPlaying)
                    PS.Play();
            }
            else
            {
                // Likewise Idle is fired only from a moving state once speed is 0.1 or less.
                if (Ani.GetCurrentAnimatorStateInfo(0).IsName("Walk") ||
                    Ani.GetCurrentAnimatorStateInfo(0).IsName("Run") ||
                    Ani.GetCurrentAnimatorStateInfo(0).IsName("Fly"))
                    Ani.SetTrigger("Idle");

                if (PS.isPlaying)
                    PS.Stop();
            }
        }

        //MOVING
        if (RB.velocity.magnitude <= MaxSpeed)
            RB.AddRelativeForce(Vector3.forward * Acceleration * Time.deltaTime, ForceMode.Impulse);


        //SET CAR BACK GO IF CLOSED
        if(CarStopTrigger > 0)
        {
            // A kinematic body ignores the forward force, so the car stays put until the matching
            // crossing flag turns false; clearing isKinematic and resetting CarStopTrigger to 0
            // lets it drive on.
            if(CarStopTrigger == 1)
                if(!GM.CrossingClosed_1)
                {
                    RB.isKinematic = false;
                    CarStopTrigger = 0;
                }
            if (CarStopTrigger == 2)
                if (!GM.CrossingClosed_2)
                {
                    RB.isKinematic = false;
                    CarStopTrigger = 0;
                }
            if (CarStopTrigger == 3)
                if (!GM.CrossingClosed_3)
                {
                    RB.isKinematic = false;
                    CarStopTrigger = 0;
                }
            if (CarStopTrigger == 4)
                if (!GM.CrossingClosed_4)
                {
                    RB.isKinematic = false;
                    CarStopTrigger = 0;
                }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        //HOLD THE CAR BACK AT THE BORDER IF THE CROSSING IS CLOSED
        if (other.CompareTag("CarStopTrigger_TrainCrossing_1"))
        {
            // Only a car arriving while the crossing is closed is held; one entering while it is
            // open drives through.
            if(GM.CrossingClosed_1)
            {
                CarStopTrigger = 1;
                RB.isKinematic = true;
            }
        }
        if (other.CompareTag("CarStopTrigger_TrainCrossing_2"))
        {
            if (GM.CrossingClosed_2)
            {
                CarStopTrigger = 2;
                RB.isKinematic = true;
            }
        }
        if (other.CompareTag("CarStopTrigger_TrainCrossing_3"))
        {
            if (GM.CrossingClosed_3)
            {
                CarStopTrigger = 3;
                RB.isKinematic = true;
            }
        }
        if (other.CompareTag("CarStopTrigger_TrainCrossing_4"))
        {
            if (GM.CrossingClosed_4)
            {
                CarStopTrigger = 4;
                RB.isKinematic = true;
            }
        }

        if(other.CompareTag("CarFinishTrigger"))
        {
            // DisableCar lowers ActiveCars; the raised CarsCrossed is what GameManager.Update
            // compares with the level's target.
            DisableCar();
            GM.CarsCrossed++;
            GM.CarsLeft.text = GM.SetCarsLeftText();
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.transform.CompareTag("Train"))
        {
            GM.SM.CrashSound();

            // EnableCar locks Y and Z rotation; clearing all constraints lets the struck car
            // tumble freely.
            RB.constraints = RigidbodyConstraints.None;
            // No game over while play is stopped: on a result screen, while one fades in (a second
            // crash would start a second GameOver that waits on the next fade) or when paused.
            if (!GM.PauseGame)
            {
                GM.StartCoroutine(GM.GameOver());
            }
        }
    }

    public void DisableCar()
    {
        // Awake has not run for a pooled car that was never active, so RB and GM may still be
        // unset and are looked up here.
        if (RB == null)
            RB = GetComponent<Rigidbody>();

        if (GM == null)
            GM = FindObjectOfType<GameManager>();

        RB.isKinematic = true;
        gameObject.SetActive(false);
        GM.ActiveCars--;
    }

    public void EnableCar(Transform Pos)
    {
        if (RB == null)
            RB = GetComponent<Rigidbody>();

        if (GM == null)
            GM = FindObjectOfType<GameManager>();

        RB.isKinematic = false;
        gameObject.SetActive(true);
        transform.position = Pos.position;
        transform.eulerAngles = Pos.eulerAngles;
        // Restores the rotation locks a train collision clears, so a reused car starts with them
        // again.
        RB.constraints = RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;

        for (int i = 0; i < Animals.Length; i++)
        {
            Animals[i].SetActive(false);
        }

        // Range with ints excludes the upper bound, so the index runs 0 to Animals.Length - 1; the
        // chosen animal becomes the only visible one and its Animator drives Update's animation.
        int Random = UnityEngine.Random.Range(0, Animals.Length);

        Animals[Random].SetActive(true);
        Ani = Animals[Random].GetComponent<Animator>();
    }
}
