// Stand-in for Unity's physics (UnityEngine): rigid bodies moved by their velocity, gravity down to the ground
// at y = 0, capsule colliders measured from height, radius and scale, and the ignored-collision pairs.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// angularVelocity is never applied here, and the only collision is a floor at y = 0 for
        /// bodies with gravity. Unity turns bodies by angularVelocity and collides them with scene
        /// colliders.
        /// </summary>
        internal void Step(float dt)
        {
            if (useGravity) linearVelocity.y -= 9.81f * dt;
            Vector3 p = transform.position + linearVelocity * dt;
            if (useGravity && p.y < 0f)
            {
                p.y = 0f;
                linearVelocity.y = 0f;
            }
            transform.position = p;
        }
    }

    public abstract class Collider : Component
    {
        public abstract Bounds bounds { get; }
    }

    /// <summary>An upright capsule; center is its middle in the object's own space.</summary>
    public class CapsuleCollider : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds
                {
                    center = transform.position + transform.rotation * new Vector3(center.x * s.x, center.y * s.y, center.z * s.z),
                    extents = new Vector3(radius * s.x, height * 0.5f * s.y, radius * s.z),
                };
            }
        }
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));
    }
}
