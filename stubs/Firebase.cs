// Stand-in for Firebase Cloud Messaging: the events the game subscribes to, topic subscriptions
// (kept and logged), and calls for the host to deliver a token or a message as the service would.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class FirebaseMessage
    {
        public FirebaseNotification Notification { get; set; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; set; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public static readonly List<string> Topics = new List<string>();

        public static void Subscribe(string topic)
        {
            Topics.Add(topic);
            Debug.Log("Firebase: subscribed to " + topic);
        }

        /// <summary>
        /// Stand-in only: the service hands the app its registration token.
        /// </summary>
        public static void DeliverToken(string token)
        {
            TokenReceived?.Invoke(null, new TokenReceivedEventArgs { Token = token });
        }

        /// <summary>
        /// Stand-in only: a push message arrives.
        /// </summary>
        public static void DeliverMessage(FirebaseMessage message)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs { Message = message });
        }
    }
}
