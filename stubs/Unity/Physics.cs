// Stand-in for UnityEngine's physics queries (the engine and its physics are not rebuilt here): box
// colliders with their world bounds, and Physics.Raycast against them as oriented boxes.
namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore }

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;

    /// <summary>Where a ray enters this collider (world distance and normal); a ray that starts inside does not hit it, as in Unity.</summary>
    internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
    {
        distance = 0f;
        normal = Vector3.zero;
        return false;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;

    /// <summary>The world box around the eight transformed corners.</summary>
    public Bounds bounds
    {
        get
        {
            var t = transform;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
    {
        distance = 0f;
        normal = Vector3.zero;
        var t = transform;
        // In the box's own space (scale included) one world metre along the ray is the step d,
        // so the slab parameter is the world distance.
        Vector3 o = t.InverseTransformPoint(ray.origin) - center;
        Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - center - o;
        float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
        int axis = -1;
        for (int i = 0; i < 3; i++)
        {
            float h = Mathf.Abs(size[i]) * 0.5f;
            if (Mathf.Abs(d[i]) < 1e-9f)
            {
                if (o[i] < -h || o[i] > h) return false;
                continue;
            }
            float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > tMin) { tMin = t1; axis = i; }
            if (t2 < tMax) tMax = t2;
            if (tMin > tMax) return false;
        }
        if (axis < 0 || tMin < 0f) return false;
        distance = tMin;
        // The face's normal goes back to the world through the inverse scale, then the rotation.
        Vector3 n = Vector3.zero;
        n[axis] = -Mathf.Sign(d[axis]) / t.lossyScale[axis];
        normal = t.TransformDirection(n).normalized;
        return true;
    }
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~(1 << 2);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    /// <summary>The nearest collider the ray enters within maxDistance, among enabled colliders on active objects of the
    /// current world's scene whose layer is in the mask; triggers count unless Ignore is asked.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
        int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        hitInfo = default;
        bool found = false;
        foreach (var go in World.Current.objects)
        {
            if ((layerMask & (1 << go.layer)) == 0 || !go.InScene || !go.activeInHierarchy) continue;
            foreach (var c in go.components)
            {
                if (!(c is Collider col) || col.destroyed || !col.enabled) continue;
                if (col.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (!col.Intersect(ray, out float d, out Vector3 n) || d > maxDistance || found && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = col };
                found = true;
            }
        }
        return found;
    }
}
