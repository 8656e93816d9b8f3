// Stand-in for Unity's value types, static services and the phone: vectors, time, random numbers,
// input taps, PlayerPrefs kept in memory, the advertising id, WWW (a real HTTP GET), animators,
// particles and audio as kept state, UI text and images, and the native plugin bridge, which logs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float this[int index] => index == 0 ? x : index == 1 ? y : z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public static class Random
    {
        private static System.Random Source = new System.Random();

        public static void InitState(int seed) => Source = new System.Random(seed);

        // The maximum is excluded.
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? Source.Next(minInclusive, maxExclusive) : minInclusive;

        // Both ends are included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)(Source.Next() / (double)(int.MaxValue - 1)) * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void DrawLine(Vector3 start, Vector3 end) => Console.WriteLine("DrawLine " + start + " -> " + end);
    }

    public static class Input
    {
        private static bool Pending, Down;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButtonDown(int button) => button == 0 && Down;

        /// <summary>
        /// Stand-in only: the host gives a tap at a screen point; it counts in the next frame.
        /// </summary>
        public static void Tap(float x, float y)
        {
            mousePosition = new Vector3(x, y, 0);
            Pending = true;
        }

        internal static void BeginFrame()
        {
            Down = Pending;
            Pending = false;
        }

        internal static void EndFrame() => Down = false;
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Ints[key] = value;
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        // The phone's id comes from ADVERTISING_ID; without it, tracking is off.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            string id = Environment.GetEnvironmentVariable("ADVERTISING_ID");
            if (string.IsNullOrEmpty(id))
                delegateMethod("", false, "no advertising id on this device");
            else
                delegateMethod(id, true, "");
            return true;
        }
    }

    /// <summary>
    /// A real HTTP GET that logs its result when the answer or the failure comes; a failure lands
    /// in error and never throws. Yielded by a coroutine, it holds it until then.
    /// </summary>
    public class WWW : IEnumerator, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly Task Request;
        public readonly string url;
        public string text, error;

        public WWW(string url)
        {
            this.url = url;
            Request = Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage answer = await Client.GetAsync(url))
                    {
                        text = await answer.Content.ReadAsStringAsync();
                        if (!answer.IsSuccessStatusCode)
                            error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                Debug.Log("WWW " + url + ": " + (error ?? "done"));
            });
        }

        public bool isDone => Request.IsCompleted;
        public object Current => null;

        public bool MoveNext() => !isDone;

        public void Reset()
        {
        }

        // Nothing is held: the answer is released as soon as it is read.
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Stands in for the phone's native plugin: a static call is logged with its class and arguments.
    /// </summary>
    public class AndroidJavaClass
    {
        private readonly string ClassName;

        public AndroidJavaClass(string className) => ClassName = className;

        public void CallStatic(string methodName, params object[] args) => Debug.Log("Native " + ClassName + "." + methodName + "(" + string.Join(", ", args) + ")");
    }

    public struct AnimatorStateInfo
    {
        private readonly string State;

        internal AnimatorStateInfo(string state) => State = state;

        public bool IsName(string name) => State == name;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();

        // Stand-in only: the state of the last trigger, "Idle" at first.
        public string State { get; private set; } = "Idle";

        public void SetTrigger(string name) => State = name;
        public void SetBool(string name, bool value) => Bools[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(State);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1.0f;

        // Logged, so a run shows which sound played.
        public void Play() => Debug.Log("Sound: " + name);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Color color;
    }
}

// Empty but for a type, so that the scripts' using lines compile.
namespace UnityEngine.SocialPlatforms.GameCenter
{
    internal static class Namespace
    {
    }
}

namespace DG.Tweening
{
    internal static class Namespace
    {
    }
}
