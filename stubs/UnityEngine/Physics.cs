// Stand-in for the Unity engine's physics queries and camera: box colliders, Physics.Raycast, Camera.ScreenPointToRay.
using System;
using System.Linq;

namespace UnityEngine;

public class Collider : Component
{
    public bool isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 center, size = new Vector3(1, 1, 1);

    // The ray in the box's own space: the same t gives the same point in both spaces.
    internal bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hit)
    {
        hit = default;
        Quaternion inverse = Quaternion.Inverse(transform.rotation);
        Vector3 scale = transform.lossyScale;
        Vector3 o = Transform.Divide(inverse * (origin - transform.position), scale) - center, d = Transform.Divide(inverse * direction, scale);
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        int axis = 0;
        for (int i = 0; i < 3; i++)
        {
            float half = size[i] / 2;
            if (d[i] == 0)
            {
                if (Math.Abs(o[i]) > half) return false;
                continue;
            }
            float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
            if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); axis = i; }
            far = Math.Min(far, Math.Max(t1, t2));
        }
        if (near > far || near < 0) return false; // a miss, or a box that holds the origin
        var normal = new Vector3(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0) * -Math.Sign(d[axis]);
        hit = new RaycastHit { point = origin + direction * near, normal = (transform.rotation * Transform.Divide(normal, scale)).normalized, distance = near, collider = this };
        return true;
    }

    // World bounds, as Unity's Collider.bounds.
    internal (Vector3 min, Vector3 max) Bounds()
    {
        var corners = Enumerable.Range(0, 8).Select(i => transform.position + transform.rotation * Vector3.Scale(transform.lossyScale,
            center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)))).ToList();
        return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
                new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
    }
    internal bool Overlaps(BoxCollider other)
    {
        var (a, b) = (Bounds(), other.Bounds());
        return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
    }
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Transform transform => collider.transform;
}

public static class Physics
{
    public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);

    // The nearest active collider, triggers included; a collider that holds the origin is not hit.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
    {
        hitInfo = default;
        foreach (var box in Engine.Live<BoxCollider>())
            if (box.Cast(origin, direction.normalized, out var hit) && hit.distance <= maxDistance && (hitInfo.collider is null || hit.distance < hitInfo.distance))
                hitInfo = hit;
        return hitInfo.collider is not null;
    }
}

public class Camera : Component
{
    public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

    // A 640x480 screen seen with a 60 degree vertical field of view.
    public Ray ScreenPointToRay(Vector3 pos)
    {
        float k = MathF.Tan(30 * Mathf.Deg2Rad) / 240;
        return new Ray(transform.position, transform.rotation * new Vector3((pos.x - 320) * k, (pos.y - 240) * k, 1));
    }
}
