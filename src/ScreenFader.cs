/*
 * Fades an Image in and out by stepping its alpha once per frame, and keeps a stored counter that
 * loads an ad every third call. StartFadeIn and StartFadeOut enable this component so Update runs;
 * Update disables it when the fade completes and raises FadingInDone or FadingOutDone, which
 * GameManager's coroutines poll.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    public float FadeSpeed = 0.1f;
    public Image Fader;
    public bool FadingIn;
    public bool FadingOut;
    public bool StartWithFadeOut = true;
    public bool StartFadedIn;
    public bool FadingInDone;
    public bool FadingOutDone;
    public bool ShowAds = true;

    Color FC;

    private void Start()
    {
        // Update stays off until a fade is requested; with StartWithFadeOut the scene opens at
        // 0.99 alpha and fades out at once.
        enabled = false;
        FC = Fader.color;
        FC.a = 0.0f;

        if (StartWithFadeOut)
        {
            FC.a = 0.99f;
            Fader.color = FC;
            StartFadeOut();
        }
        if (StartFadedIn)
        {
            FC.a = 0.99f;
            Fader.color = FC;
        }
        
        Fader.color = FC;
    }

    public void StartFadeIn()
    {
        FadingIn = true;
        FadingOut = false;
        FadingInDone = false;
        FadingOutDone = false;
        Fader.enabled = true;
        enabled = true;
    }

    public void StartFadeOut()
    {
        FadingIn = false;
        FadingOut = true;
        FadingInDone = false;
        FadingOutDone = false;
        Fader.enabled = true;
        enabled = true;
    }

    public void SetAlphaZero()
    {
        FC = Fader.color;
        FC.a = 0.0f;
        Fader.color = FC;

        FadingOutDone = true;
        FadingIn = false;
        FadingOut = false;
        Fader.enabled = false;
        enabled = false;
    }

    private void Update()
    {
        FC = Fader.color;

        // Steps are per frame, not per second: at FadeSpeed 0.1 a fade-in adds 0.05 and takes 20
        // frames from 0, a fade-out subtracts 0.2 and takes 5.
        if (FadingIn)
            FC.a += FadeSpeed / 2.0f;

        if (FadingOut)
            FC.a -= FadeSpeed * 2;

        Fader.color = FC;

        if (FC.a <= 0.0f && FadingOut)
        {
            FadingOutDone = true;
            FadingIn = false;
            FadingOut = false;
            Fader.enabled = false;
            enabled = false;
        }
        // The image stays enabled after a fade-in so the screen remains covered until
        // StartFadeOut.
        if (FC.a >= 1.0f && FadingIn)
        {
            FadingInDone = true;
            FadingIn = false;
            FadingOut = false;
            enabled = false;
        }
    }

    public void ShowAdvertisement()
    {
        // A missing key reads as 0, so calls count 1, 2, 3; the third resets the stored count to 0
        // and loads an ad.
        PlayerPrefs.SetInt("ShowAdvertisement", (PlayerPrefs.GetInt("ShowAdvertisement") + 1));

        if (PlayerPrefs.GetInt("ShowAdvertisement") >= 3)
        {
            PlayerPrefs.SetInt("ShowAdvertisement", 0);

            AdsHandler.Instance.LoadAd();
            if (GoogleAnalyticsV4.instance != null)
                GoogleAnalyticsV4.instance.LogEvent("Ads", "Interstitial", "Called", 1);
        }
    }
}
