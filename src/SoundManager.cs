using UnityEngine;

/// <summary>
/// One sound for each game event.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public AudioSource Crash;
    public AudioSource GameOver;
    public AudioSource Finish;

    public void CrashSound()
    {
        Crash.Play();
    }

    public void GameOverSound()
    {
        GameOver.Play();
    }

    public void FinishSound()
    {
        Finish.Play();
    }
}
