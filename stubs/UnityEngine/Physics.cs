// Stand-in for the Unity engine's physics and camera: box colliders, raycasts with layer masks,
// collisions as overlaps, and a top-down orthographic camera.
using System;

namespace UnityEngine
{
    /// <summary>A box: the object's position plus and minus half its scale.</summary>
    public class Collider : Component
    {
        internal static bool Overlap(Transform a, Transform b) =>
            Math.Abs(a.position.x - b.position.x) * 2 < Math.Abs(a.localScale.x) + Math.Abs(b.localScale.x)
            && Math.Abs(a.position.y - b.position.y) * 2 < Math.Abs(a.localScale.y) + Math.Abs(b.localScale.y)
            && Math.Abs(a.position.z - b.position.z) * 2 < Math.Abs(a.localScale.z) + Math.Abs(b.localScale.z);

        /// <summary>Where the ray enters the box, or null when it misses or starts inside it.</summary>
        internal float? Enter(Ray ray)
        {
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] centre = { transform.position.x, transform.position.y, transform.position.z };
            float[] half = { Math.Abs(transform.localScale.x) / 2, Math.Abs(transform.localScale.y) / 2, Math.Abs(transform.localScale.z) / 2 };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float min = centre[i] - half[i], max = centre[i] + half[i];
                if (Math.Abs(direction[i]) < 1e-6f)
                {
                    if (origin[i] < min || origin[i] > max)
                        return null;
                    continue;
                }
                float t1 = (min - origin[i]) / direction[i], t2 = (max - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near > 0 && near <= far ? near : null;
        }
    }

    /// <summary>Marks an object as a body for collisions; it holds no motion.</summary>
    public class Rigidbody : Component { }

    public class Collision
    {
        public Transform transform { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            float length = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            this.direction = direction / length;
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Layer 2 ("Ignore Raycast") is left out by default.</summary>
        const int DefaultMask = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultMask);

        /// <summary>The nearest live collider along the ray, of a layer in the mask, that does not hold the ray's origin.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Object o in Engine.Find(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                float? distance = c.Enter(ray);
                if (distance == null || distance > maxDistance || (found && distance >= hitInfo.distance))
                    continue;
                hitInfo = new RaycastHit { transform = c.transform, distance = distance.Value };
                found = true;
            }
            return found;
        }
    }

    /// <summary>Looks straight down from its position, screen x along world x and screen y along
    /// world z, orthographicSize world units to half the screen height.</summary>
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The camera on the object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.Find(typeof(Camera)))
                    if (((Camera)o).tag == "MainCamera")
                        return (Camera)o;
                return null;
            }
        }

        public static Camera mainCamera => main;

        float PixelsPerUnit => Screen.height / 2f / orthographicSize;

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(
            Screen.width / 2f + (position.x - transform.position.x) * PixelsPerUnit,
            Screen.height / 2f + (position.z - transform.position.z) * PixelsPerUnit,
            transform.position.y - position.y);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(
            new Vector3(
                transform.position.x + (position.x - Screen.width / 2f) / PixelsPerUnit,
                transform.position.y,
                transform.position.z + (position.y - Screen.height / 2f) / PixelsPerUnit),
            -Vector3.up);
    }
}
