/*
 * Moves one pooled train forward under a speed cap chosen at random each time GameManager enables
 * it, and returns it to the pool at the finish trigger. DisableTrain and EnableTrain keep
 * GameManager.ActiveTrains in step with the pool.
 */
using UnityEngine;

public class Train : MonoBehaviour
{
    private GameManager GM;
    private Rigidbody RB;

    public GameObject[] Animals;

    public float MaxSpeed = 10.0f;
    public float Acceleration = 2.0f;
    /// <summary>
    /// Cap that Update holds speed around; EnableTrain replaces it with a random value on each
    /// spawn.
    /// </summary>
    private float ActualMaxSpeed = 1.0f;

    private void Awake()
    {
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

        // Force is applied only while at or under the cap, so speed settles around it. As an
        // impulse over this frame's time, it speeds the train up alike at any frame rate.
        if (RB.velocity.magnitude <= ActualMaxSpeed)
            RB.AddRelativeForce(Vector3.forward * Acceleration * Time.deltaTime, ForceMode.Impulse);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("TrainFinishTrigger"))
        {
            DisableTrain();
        }
    }

    public void DisableTrain()
    {
        // Awake has not run for a train that was never active, so the references may still be
        // unset.
        if (RB == null)
            RB = GetComponent<Rigidbody>();

        if (GM == null)
            GM = FindObjectOfType<GameManager>();

        RB.isKinematic = true;
        gameObject.SetActive(false);
        GM.ActiveTrains--;
    }

    public void EnableTrain(Transform Pos)
    {
        if (RB == null)
            RB = GetComponent<Rigidbody>();

        if (GM == null)
            GM = FindObjectOfType<GameManager>();

        RB.isKinematic = false;
        gameObject.SetActive(true);
        transform.position = Pos.position;
        transform.eulerAngles = Pos.eulerAngles;

        // Picks a cap from two thirds to one and a half times MaxSpeed; with 10 that is about 6.67
        // to 15.
        ActualMaxSpeed = UnityEngine.Random.Range(MaxSpeed - (MaxSpeed / 3.0f), MaxSpeed + (MaxSpeed / 2.0f));

        for (int i = 0; i < Animals.Length; i++)
        {
            Animals[i].SetActive(false);
        }

        // After all animals are hidden, exactly one chosen at random is shown.
        Animals[UnityEngine.Random.Range(0, Animals.Length)].SetActive(true);
    }
}
