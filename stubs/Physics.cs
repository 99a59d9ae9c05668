// Stand-in for Unity (not Unity): colliders, raycasts and trigger contacts, with no rigidbodies.
// Boxes are axis-aligned, a CharacterController is an upright box, and the floor is y = 0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        // The nearest enabled collider, triggers included, on a layer in the mask; a ray that
        // starts inside a collider does not hit it.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 d = Vector3.Normalize(direction);
            foreach (Collider c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                float t = c.Entry(origin, d);
                if (t >= 0f && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = t };
            }
            return hitInfo.collider != null;
        }

        static IEnumerable<Collider> Colliders() => Host.LiveComponents<Collider>().Where(c => c.enabled);

        // A trigger that overlaps a CharacterController sends OnTriggerStay to both objects.
        internal static void Triggers()
        {
            // Unity also sends OnTriggerEnter and OnTriggerExit, but this stub sends only
            // OnTriggerStay, once on each call while the overlap lasts.
            List<Collider> colliders = Colliders().ToList();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
                foreach (CharacterController body in colliders.OfType<CharacterController>())
                    if (trigger.enabled && trigger.gameObject != body.gameObject && trigger.Overlaps(body))
                    {
                        Message(trigger.gameObject, body);
                        Message(body.gameObject, trigger);
                    }
        }

        static void Message(GameObject target, Collider other)
        {
            // Only enabled behaviours get the message here, whereas Unity also sends trigger
            // messages to disabled MonoBehaviours.
            foreach (Behaviour b in target.components.OfType<Behaviour>().Where(b => b.enabled).ToList())
                Host.Send(b, "OnTriggerStay", other);
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 center;
        protected virtual Vector3 Size() => new Vector3();

        public Bounds bounds => new Bounds(transform.position + center, Size());

        /// <summary>
        /// Clamps to the bounding box for every shape, so for a SphereCollider it can give a box
        /// corner outside the sphere, where Unity gives a point on the sphere.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return new Vector3(Math.Clamp(position.x, b.min.x, b.max.x), Math.Clamp(position.y, b.min.y, b.max.y), Math.Clamp(position.z, b.min.z, b.max.z));
        }

        internal bool Overlaps(Collider other)
        {
            if (this is SphereCollider sphere)
            {
                Vector3 c = transform.position + center;
                return Vector3.Distance(other.ClosestPoint(c), c) <= sphere.radius;
            }
            Bounds a = bounds, o = other.bounds;
            return a.min.x <= o.max.x && o.min.x <= a.max.x && a.min.y <= o.max.y && o.min.y <= a.max.y && a.min.z <= o.max.z && o.min.z <= a.max.z;
        }

        // Distance along the unit direction d to where the ray enters, or -1.
        internal virtual float Entry(Vector3 o, Vector3 d)
        {
            Bounds b = bounds;
            float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i]) return -1f;
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i], t2 = (hi[i] - origin[i]) / dir[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0f ? near : -1f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);
        protected override Vector3 Size() => size;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        protected override Vector3 Size() => new Vector3(2f, 2f, 2f) * radius;

        internal override float Entry(Vector3 o, Vector3 d)
        {
            Vector3 m = o - (transform.position + center);
            float b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f || b > 0f || b * b < c) return -1f;
            return -b - MathF.Sqrt(b * b - c);
        }
    }

    /// <summary>
    /// Unity's CollisionFlags are bit flags with None = 0, Sides = 1, Above = 2 and Below = 4; here
    /// there is no Sides and the values are 0, 1 and 2.
    /// </summary>
    public enum CollisionFlags { None, Above, Below }

    public class CharacterController : Collider
    {
        public float height = 2f, radius = 0.5f, slopeLimit = 45f;
        float fallSpeed;

        protected override Vector3 Size() => new Vector3(2f * radius, height, 2f * radius);
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        // Stops on the floor; there is no other ground to stand on.
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            float below = -bounds.min.y;
            isGrounded = below >= 0f;
            if (isGrounded) transform.position += Vector3.up * below;
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            return collisionFlags;
        }

        // Moves at speed along x and z; gravity adds to the fall until grounded.
        public bool SimpleMove(Vector3 speed)
        {
            fallSpeed -= 9.81f * Time.deltaTime;
            Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
            if (isGrounded) fallSpeed = 0f;
            return isGrounded;
        }
    }
}
