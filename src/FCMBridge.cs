/*
 * Bridges Firebase Cloud Messaging to a game server and to a native Android class. Awake looks up
 * the advertising ID, stores this component as the static instance, loads the Java class and hooks
 * the token and message events. Each new token is sent to the server in a coroutine and then
 * subscribed to the listed topics. Each message sets a static flag that callers poll with
 * CheckNotificationReceivedFlag.
 */
using System;
using Firebase.Messaging;
using UnityEngine;

public class FCMBridge : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static event handlers use it to start coroutines and reach javaClass, so
    /// Awake must run before any event fires.
    /// </summary>
    private static FCMBridge instance;

    private static readonly string[] TOPICS = new string[] { "global" };
    private static bool isNotificationReceived = false;

    private AndroidJavaClass javaClass;

    /// <summary>
    /// Stays null until the advertising ID callback stores a value, so a server request sent before
    /// that carries an empty deviceid.
    /// </summary>
    private string UniqueIdentifier;
    private void Awake()
    {
        Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
        {

            Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
            // Kept when tracking is enabled or an ID came back, even if the other test fails.
            if (trackingEnabled || !string.IsNullOrEmpty(advertisingId)) 
            {
                this.UniqueIdentifier = advertisingId;
               
            }
        });
        Debug.Log("FCMBridge: Awaken");
       
        instance = this;
        javaClass = new AndroidJavaClass("com.dalderio.fcmclient.FCMManager");
        Register();
        // Keeps the component across scene loads so the handlers' instance stays valid.
        DontDestroyOnLoad(this);
    }

    private System.Collections.IEnumerator RegisterOnServer(string registrationId)
    {
        Debug.Log("FCMBridge: Register On Server: " + registrationId);

     
        using (WWW www = new WWW(vg_interstitial.houseadslink + "/androidpush.php?savedevicecode=" + registrationId + "&bid=" + vg_interstitial.GBundleId + "&deviceid=" + this.UniqueIdentifier))
        {
            // Waits until the request finishes; the response is never read.
            yield return www;
        }

    }
    private void Register()
    {
        Debug.Log("FCMBridge: Registering Firebase callbacks !!!");
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    private void OnDestroy()
    {
        FirebaseMessaging.MessageReceived -= OnMessageReceived;
        FirebaseMessaging.TokenReceived -= OnTokenReceived;
    }

    /// <summary>
    /// Read-and-clear: after two messages, two calls return true, then false.
    /// </summary>
    public static bool CheckNotificationReceivedFlag()
    {
        bool isnotification = isNotificationReceived;
        if (isNotificationReceived) { isNotificationReceived = false; }
        return isnotification;
        
    }

    private static void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received FCM Token " + token.Token);
        instance.StartCoroutine(instance.RegisterOnServer(token.Token));

        // Subscribe to notifications.
        foreach (var topic in TOPICS)
        {
            FirebaseMessaging.Subscribe(topic);
        }
    }

    private static void OnMessageReceived(object sender, MessageReceivedEventArgs messageReceivedEvent)
    {
        Debug.Log("FCMBridge: Message callback received !!");
        var message = messageReceivedEvent.Message;
        if (message != null)
        {
            var notification = messageReceivedEvent.Message.Notification;
            if (notification != null)
            {
                var title = notification.Title;
                var body = notification.Body;

                // The native notification needs both title and body, but the flag below is set for
                // any non-null message.
                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(body))
                {
                    instance.javaClass.CallStatic("sendNotification", title, body);
                }
            }
            isNotificationReceived = true;
        }
    }
}
