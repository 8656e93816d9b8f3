/*
 * Shows the Arrow object whenever any collider enters this trigger and hides it once more than
 * five seconds pass; Update counts time only while activated.
 */
using DG.Tweening;
using UnityEngine;

public class ActivateTrainArrow : MonoBehaviour
{
    public GameObject Arrow;

    bool Activated;
    private float Tim;

    void Start ()
    {
        Arrow.SetActive(false);
    }

    private void Update()
    {
        if (Activated)
        {
            Tim += Time.deltaTime;
            
            if (Tim > 5)
            {
                Reset();
            }
        }
    }

    void ActivateArrow()
    {
        Activated = true;
        Tim = 0;
        Arrow.SetActive(true);
    }

    void OnTriggerEnter(Collider other)
    {
        // A second entry while shown restarts the five-second count.
        ActivateArrow();
    }

    public void Reset()
    {
        Tim = 0;
        Activated = false;
        Arrow.SetActive(false);
    }
}
