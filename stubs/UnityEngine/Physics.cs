// Stand-in for the Unity engine: box colliders, collisions, ray casts and cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Intersects(Bounds o)
        {
            Vector3 a0 = min, a1 = max, b0 = o.min, b1 = o.max;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                // The box is scaled and moved but never rotated, so a turned object keeps an
                // axis-aligned box of its unrotated size; Unity's bounds enclose the rotated
                // collider.
                var s = transform.lossyScale;
                var abs = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, abs));
            }
        }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get { return dir; } }
        public Vector3 GetPoint(float distance) { return origin + dir * distance; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        internal static void Clear() { touching.Clear(); }

        static List<BoxCollider> ActiveColliders()
        {
            var list = new List<BoxCollider>();
            foreach (var g in Scene.objects)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is BoxCollider b && b.enabled && !b.destroyed) list.Add(b);
            return list;
        }

        /// <summary>
        /// Any overlap of enabled boxes on two different objects, touching faces included, sends
        /// OnCollisionEnter to both once when the pair starts overlapping. Unlike Unity, no
        /// Rigidbody is needed and no OnCollisionStay or OnCollisionExit message is ever sent.
        /// </summary>
        internal static void CheckCollisions()
        {
            var colliders = ActiveColliders();
            var bounds = colliders.Select(c => c.bounds).ToList();
            var now = new HashSet<(int, int)>();
            var entered = new List<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    if (ReferenceEquals(colliders[i].go, colliders[j].go) || !bounds[i].Intersects(bounds[j])) continue;
                    var key = (Math.Min(colliders[i].instanceId, colliders[j].instanceId), Math.Max(colliders[i].instanceId, colliders[j].instanceId));
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add((colliders[i], colliders[j]));
                }
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (!a.go.destroyed && a.go.activeInHierarchy) Messages.SendToObject(a.go, "OnCollisionEnter", new Collision(b));
                if (!b.go.destroyed && b.go.activeInHierarchy) Messages.SendToObject(b.go, "OnCollisionEnter", new Collision(a));
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (var c in ActiveColliders())
            {
                if (!Slab(ray, c.bounds, out float t) || t > maxDistance || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }

        static bool Slab(Ray ray, Bounds b, out float hit)
        {
            // Because tmin starts at 0, a ray that starts inside a box hits it at distance 0,
            // whereas Unity's raycasts do not detect colliders that contain the ray origin.
            double tmin = 0, tmax = double.PositiveInfinity;
            Vector3 min = b.min, max = b.max, o = ray.origin, d = ray.direction;
            hit = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                double t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            hit = (float)tmin;
            return true;
        }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Nothing = 4 }

    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;
        Rect? customPixelRect;

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public Rect pixelRect
        {
            get { return customPixelRect ?? new Rect(0, 0, Screen.width, Screen.height); }
            set { customPixelRect = value; }
        }

        float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                // The half-height is fixed at 5 here. That matches Unity's default
                // orthographicSize, but Unity lets that size be changed.
                if (orthographic) return Matrix4x4.Ortho(-5f * aspect, 5f * aspect, -5f, 5f, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { customProjection = value; }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }
        Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // Points of the view frustum (in camera space) behind a viewport point, at the near and the far plane.
        void ViewRay(float vx, float vy, out Vector3 near, out Vector3 far)
        {
            var inverse = projectionMatrix.inverse;
            float nx = 2f * vx - 1f, ny = 2f * vy - 1f;
            near = inverse.MultiplyPoint(new Vector3(nx, ny, -1f));
            far = inverse.MultiplyPoint(new Vector3(nx, ny, 1f));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var r = pixelRect;
            ViewRay((position.x - r.x) / r.width, (position.y - r.y) / r.height, out var near, out var far);
            var toWorld = cameraToWorldMatrix;
            var origin = toWorld.MultiplyPoint(near);
            return new Ray(origin, toWorld.MultiplyPoint(far) - origin);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            ViewRay(position.x, position.y, out var near, out var far);
            float dz = far.z - near.z;
            float t = Math.Abs(dz) < 1e-9f ? 0f : (-position.z - near.z) / dz;
            return cameraToWorldMatrix.MultiplyPoint(near + (far - near) * t);
        }
    }
}
