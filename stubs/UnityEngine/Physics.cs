// Stand-in for the Unity engine: ray casts against the sphere, capsule, box and mesh colliders of active objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>Distance along the ray to this collider, or a negative value for a miss.</summary>
        internal abstract float Intersect(Ray ray);

        protected float MaxScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal static float RaySphere(Ray ray, Vector3 center, float radius)
        {
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - radius * radius;
            float disc = b * b - c;
            if (disc < 0 || c < 0) return -1;
            return -b - (float)Math.Sqrt(disc);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override float Intersect(Ray ray) { return RaySphere(ray, transform.TransformPoint(center), radius * MaxScale); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        /// <summary>The axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction = 1;

        internal override float Intersect(Ray ray)
        {
            Vector3 axis = Vector3.zero;
            axis[direction] = 1;
            Vector3 s = transform.lossyScale;
            float along = Math.Abs(s[direction]);
            float across = Math.Max(Math.Abs(s[(direction + 1) % 3]), Math.Abs(s[(direction + 2) % 3]));
            float r = radius * across;
            float half = Math.Max(height * along / 2 - r, 0);
            Vector3 c = transform.TransformPoint(center);
            Vector3 d = transform.TransformDirection(axis).normalized;
            Vector3 a = c - d * half, b = c + d * half;
            // Closest approach between the ray and the segment a-b.
            Vector3 u = ray.direction, v = b - a, w = ray.origin - a;
            float uv = Vector3.Dot(u, v), vv = Vector3.Dot(v, v), uw = Vector3.Dot(u, w), vw = Vector3.Dot(v, w);
            float denom = vv - uv * uv;
            float sSeg = vv < 1e-8f ? 0 : Mathf.Clamp01(denom < 1e-8f ? 0 : (vw - uv * uw) / denom);
            Vector3 p = a + v * sSeg;
            float best = -1;
            for (int i = 0; i < 3; i++)
            {
                float t = RaySphere(ray, p, r);
                if (t >= 0 && (best < 0 || t < best)) best = t;
                p = i == 0 ? a : b;
            }
            return best;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override float Intersect(Ray ray)
        {
            if (sharedMesh == null) return -1;
            Vector3[] v = sharedMesh.vertices.Select(p => transform.TransformPoint(p)).ToArray();
            int[] tri = sharedMesh.triangles;
            float best = -1;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                float t = RayTriangle(ray, v[tri[i]], v[tri[i + 1]], v[tri[i + 2]]);
                if (t >= 0 && (best < 0 || t < best)) best = t;
            }
            return best;
        }

        static float RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            // Only a ray parallel to the triangle's plane is rejected, so triangles are hit from
            // either side, unlike Unity, whose mesh ray casts ignore back faces by default.
            if (Math.Abs(det) < 1e-8f) return -1;
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1) return -1;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(ray.direction, q) / det;
            if (w < 0 || u + w > 1) return -1;
            return Vector3.Dot(e2, q) / det;
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return RaycastAll(new Ray(origin, direction)); }

        /// <summary>Every enabled collider of an active object along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in EngineLoop.LiveObjects())
            {
                // No layer mask is applied, unlike Unity, whose default mask skips objects on the
                // Ignore Raycast layer.
                if (!go.activeInHierarchy) continue;
                foreach (Collider col in go.GetComponents<Collider>())
                {
                    if (!col.enabled) continue;
                    float t = col.Intersect(ray);
                    if (t >= 0 && t <= maxDistance) hits.Add(new RaycastHit { collider = col, distance = t, point = ray.GetPoint(t) });
                }
            }
            // Hits are sorted nearest first here, unlike Unity, whose RaycastAll returns hits in
            // no guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider2D : Component { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    /// <summary>No 2D colliders exist in the game's scenes, so 2D casts find nothing.</summary>
    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
    }
}
