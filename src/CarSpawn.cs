using UnityEngine;

/// <summary>
/// Spawn point for cars and trains. Its trigger is the area that a new car or train needs free.
/// </summary>
public class CarSpawn : MonoBehaviour
{
    public bool Blocked;

    private void OnTriggerEnter(Collider other)
    {
        Blocked = true;
    }

    private void OnTriggerExit(Collider other)
    {
        Blocked = false;
    }

    public void Reset()
    {
        // A car or train deactivated by a level reset sends no exit.
        Blocked = false;
    }
}
