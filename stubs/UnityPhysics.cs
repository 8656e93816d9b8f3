// Stand-in for Unity's physics and camera: a Rigidbody moves by its velocity (mass 1, no drag),
// a BoxCollider is an axis-aligned box round its transform (rotation ignored) whose overlaps send
// trigger and collision messages, and Raycast finds the nearest box on the masked layers under a
// top-down camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeRotationY = 32,
        FreezeRotationZ = 64
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        // Kept only: the stand-in has no rotation.
        public RigidbodyConstraints constraints;
        private bool Kinematic;

        public bool isKinematic
        {
            get { return Kinematic; }
            set
            {
                Kinematic = value;
                if (value)
                    velocity = Vector3.zero;
            }
        }

        // The force is turned by the body's heading; an impulse changes the velocity at once (mass 1).
        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            double yaw = transform.eulerAngles.y * Math.PI / 180.0;
            float sin = (float)Math.Sin(yaw);
            float cos = (float)Math.Cos(yaw);
            velocity += new Vector3(force.x * cos + force.z * sin, force.y, force.z * cos - force.x * sin);
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal Vector3 Min => transform.position + center - size / 2;
        internal Vector3 Max => transform.position + center + size / 2;
    }

    public class Collision
    {
        public readonly Transform transform;

        internal Collision(Transform other) => transform = other;
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // Top-down and orthographic: screen (x, y) lies over the ground point (x, y) from the camera.
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position + new Vector3(position.x, 0, position.y), new Vector3(0, -1, 0));
    }

    public static class Physics
    {
        internal static readonly HashSet<(BoxCollider, BoxCollider)> Pairs = new HashSet<(BoxCollider, BoxCollider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0 || !Meets(ray, box, out float distance) || distance > maxDistance)
                    continue;
                maxDistance = distance;
                hitInfo = new RaycastHit { transform = box.transform, point = ray.origin + ray.direction * distance };
                found = true;
            }
            return found;
        }

        // Slab test: the distance along the ray at which it enters the box.
        private static bool Meets(Ray ray, BoxCollider box, out float distance)
        {
            float near = 0.0f;
            float far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis];
                float d = ray.direction[axis];
                if (Math.Abs(d) < 1e-6f)
                {
                    if (o < box.Min[axis] || o > box.Max[axis])
                        far = -1.0f;
                    continue;
                }
                float t1 = (box.Min[axis] - o) / d;
                float t2 = (box.Max[axis] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray that starts inside a box hits it here at distance 0, whereas Unity's Raycast
            // skips colliders that contain the origin.
            distance = near;
            return near <= far;
        }

        internal static void Step(float deltaTime)
        {
            // Bodies move only by their velocity: there is no gravity, unlike Unity's default, and
            // no push-back, so solid boxes pass through each other.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (!body.isKinematic)
                    body.transform.position += body.velocity * deltaTime;
            }

            BoxCollider[] boxes = Object.FindObjectsOfType<BoxCollider>();
            for (int i = 0; i < boxes.Length; i++)
            {
                for (int j = i + 1; j < boxes.Length; j++)
                {
                    BoxCollider a = boxes[i];
                    BoxCollider b = boxes[j];
                    // A message may have deactivated either side; its contacts are gone already.
                    if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy)
                        continue;
                    // Unity sends collision messages only when at least one side is a
                    // non-kinematic Rigidbody; this stub also sends them between two kinematic
                    // bodies, or between a kinematic body and a static box.
                    if (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null)
                        continue;
                    bool touching = Overlaps(a, b);
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (touching && Pairs.Add((a, b)))
                    {
                        Message(a, trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)b : new Collision(b.transform));
                        Message(b, trigger ? "OnTriggerEnter" : "OnCollisionEnter", trigger ? (object)a : new Collision(a.transform));
                    }
                    // Unity also sends OnCollisionExit and the Stay messages; this stub sends only
                    // OnTriggerExit on separation.
                    if (!touching && Pairs.Remove((a, b)) && trigger)
                    {
                        Message(a, "OnTriggerExit", b);
                        Message(b, "OnTriggerExit", a);
                    }
                }
            }
        }

        private static bool Overlaps(BoxCollider a, BoxCollider b)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                if (a.Min[axis] >= b.Max[axis] || b.Min[axis] >= a.Max[axis])
                    return false;
            }
            return true;
        }

        private static void Message(Collider target, string message, object other)
        {
            foreach (MonoBehaviour behaviour in target.gameObject.Components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.gameObject.activeInHierarchy)
                    Engine.Send(behaviour, message, other);
            }
        }
    }
}
