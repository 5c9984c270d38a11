// Stand-in for Unity's Collider2D, BoxCollider2D and Physics2D (axis-aligned boxes from position, lossyScale, size and offset, for touch picking; not the real Unity code).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal virtual bool ContainsPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override bool ContainsPoint(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector3 p = transform.position;
            float cx = p.x + offset.x * s.x, cy = p.y + offset.y * s.y;
            float hx = System.Math.Abs(size.x * s.x) / 2f, hy = System.Math.Abs(size.y * s.y) / 2f;
            return point.x >= cx - hx && point.x <= cx + hx && point.y >= cy - hy && point.y <= cy + hy;
        }
    }

    public static class Physics2D
    {
        // The active, enabled colliders under the point, nearest (lowest z) first; returns how many were written.
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
        {
            List<Collider2D> hits = Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.isActiveAndEnabled && c.ContainsPoint(point))
                .OrderBy(c => c.transform.position.z).ToList();
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }
}
