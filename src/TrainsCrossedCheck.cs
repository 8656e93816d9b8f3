using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trigger on the track past the crossings: a train that leaves it has crossed.
/// </summary>
public class TrainsCrossedCheck : MonoBehaviour
{
    private readonly List<Collider> Trains = new List<Collider>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Train"))
            Trains.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (Trains.Remove(other))
            GameManager.Instance.TrainsCrossed++;
    }

    public void Reset()
    {
        // A train deactivated by a level reset sends no exit.
        Trains.Clear();
    }
}
