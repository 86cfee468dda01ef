// Stand-in for UnityEngine's physics (the engine cannot be had here): each Collider is a sphere
// at its object (radius, centre offset); Raycast gives the nearest collider that the ray enters,
// OverlapSphere every collider that the sphere touches. Inactive objects do not collide.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Collider base, which has no center or radius, every collider here is a
    /// sphere.
    /// </summary>
    public class Collider : Component
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.position + center;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
            => Raycast(origin, direction, out hitInfo, maxDistance, ~0, QueryTriggerInteraction.UseGlobal);

        /// <summary>
        /// Here layerMask and queryTriggerInteraction are ignored, unlike Unity, which skips
        /// colliders on layers outside the mask.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
                                   int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (Collider c in Colliders())
            {
                Vector3 offset = origin - c.WorldCenter;
                float b = Vector3.Dot(offset, d), outside = offset.sqrMagnitude - c.radius * c.radius;
                float discriminant = b * b - outside;
                if (outside < 0f || discriminant < 0f) continue;
                float t = -b - Mathf.Sqrt(discriminant);
                if (t < 0f || t > maxDistance) continue;
                maxDistance = t;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * t, collider = c, distance = t };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
            => Colliders().Where(c => (c.WorldCenter - position).magnitude <= c.radius + radius).ToArray();

        private static IEnumerable<Collider> Colliders()
            => EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider>()).ToList();
    }
}
