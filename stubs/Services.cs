// Stand-ins for the ad network and Google Analytics, behaviours that the scene holds and that log
// each call, and for vg_interstitial, which names the push server and the game's bundle id.
using System;
using UnityEngine;

public class AdsHandler : MonoBehaviour
{
    public static AdsHandler Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void LoadAd()
    {
        Debug.Log("Ads: interstitial asked for");
    }
}

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    private void Awake()
    {
        instance = this;
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("Analytics: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }
}

public static class vg_interstitial
{
    // The push server is not rebuilt: HOUSEADS_LINK points at one, by default on this machine.
    public static string houseadslink => Environment.GetEnvironmentVariable("HOUSEADS_LINK") ?? "http://127.0.0.1:8080";

    public static string GBundleId => Environment.GetEnvironmentVariable("BUNDLE_ID") ?? "com.example.crossing";
}
