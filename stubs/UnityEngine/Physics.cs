// Stand-in for the Unity engine: colliders and 2D point queries against the live colliders (no physics simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		/// <summary>The world-space box around the collider's shape.</summary>
		public Bounds bounds { get { return Physics2D.WorldBox(transform, LocalCenter, LocalSize); } }
		internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
		internal virtual Vector3 LocalSize { get { return Vector3.one; } }
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 LocalCenter { get { return center; } }
		internal override Vector3 LocalSize { get { return size; } }
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		/// <summary>World box of the shape; flat in z, at the transform's depth.</summary>
		public Bounds bounds { get { return Physics2D.WorldBox(transform, offset, LocalSize); } }
		internal virtual Vector2 LocalSize { get { return Vector2.zero; } }
		/// <summary>Whether the point lies in the shape (tested in the collider's own space, so rotation and scale count);
		/// a disabled collider or an inactive object overlaps nothing.</summary>
		public bool OverlapPoint(Vector2 point)
		{
			if (!enabled || !gameObject.activeInHierarchy) return false;
			var p = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
			return Inside(new Vector2(p.x - offset.x, p.y - offset.y));
		}
		internal virtual bool Inside(Vector2 local) { return false; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Vector2 LocalSize { get { return size; } }
		internal override bool Inside(Vector2 p) { return Math.Abs(p.x) <= Math.Abs(size.x) * 0.5f && Math.Abs(p.y) <= Math.Abs(size.y) * 0.5f; }
	}

	public static class Physics2D
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>The live enabled collider that holds the point; of several, the one with the lowest z, as Unity picks.</summary>
		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			Collider2D best = null;
			foreach (Collider2D c in Object.FindObjectsOfType(typeof(Collider2D)))
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.OverlapPoint(point)) continue;
				if (best == null || c.transform.position.z < best.transform.position.z) best = c;
			}
			return best;
		}

		/// <summary>The axis-aligned world box around a local box under a transform.</summary>
		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
			for (int i = 0; i < 8; i++)
			{
				var corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
				var w = t.TransformPoint(corner);
				min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
				max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public struct LayerMask
	{
		static readonly Dictionary<string, int> builtIn = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};
		/// <summary>Unity's built-in layers; the project's own layer table is not in the repository, so other names give -1,
		/// as Unity does for a name it has no layer for.</summary>
		public static int NameToLayer(string layerName) { return layerName != null && builtIn.TryGetValue(layerName, out var i) ? i : -1; }
	}
}
