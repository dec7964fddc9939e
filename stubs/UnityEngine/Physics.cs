// Stand-in for the Unity engine's layers, colliders and raycasts: LayerMask over a fixed table of
// layer names, box and capsule colliders as data, and Physics.Raycast against the box colliders
// of active objects, as oriented boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Unity's built-in layers put Water at 4 and UI at 5; in this table they come out as 3 and
        /// 4.
        /// </summary>
        static readonly string[] s_layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "Water", "UI", "effect", "character", "piece", "terrain",
            "item", "static_solid", "piece_nonsolid", "vehicle", "Default_small",
        };

        /// <summary>-1 for an unknown name.</summary>
        public static int NameToLayer(string name) => Array.IndexOf(s_layers, name);

        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
    }

    /// <summary>
    /// Carries only point and collider; Unity's RaycastHit also gives distance, normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        internal static readonly List<BoxCollider> s_boxes = new List<BoxCollider>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>The nearest box the ray enters within maxDistance. A ray that starts inside a box
        /// does not hit it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            float best = maxDistance;
            foreach (var b in s_boxes)
            {
                if ((layerMask & (1 << b.gameObject.layer)) == 0 || !b.gameObject.activeInHierarchy) continue;
                var t = b.transform;
                var o = t.InverseTransformPoint(origin) - b.center;
                var d = t.InverseTransformVector(dir);
                float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                    float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float h = (axis == 0 ? b.size.x : axis == 1 ? b.size.y : b.size.z) * 0.5f;
                    if (Math.Abs(da) < 1e-9f) { miss = oa < -h || oa > h; continue; }
                    float t1 = (-h - oa) / da, t2 = (h - oa) / da;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    tin = Math.Max(tin, t1);
                    tout = Math.Min(tout, t2);
                    miss = tin > tout;
                }
                if (miss || tin < 0f || tin > best) continue;
                best = tin;
                hit = new RaycastHit { point = origin + dir * tin, collider = b };
            }
            return hit.collider != null;
        }
    }
}
