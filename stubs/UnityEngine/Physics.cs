// Stand-in for the Unity 4 engine (namespace UnityEngine): math, cameras, physics (boxes, rays, rigidbodies, trigger and collision messages). Nothing is rendered; output is printed.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public void Set(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Set(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public static float Angle(Vector3 a, Vector3 b) => (float)(Math.Acos(Mathf.Clamp(Dot(a.normalized, b.normalized), -1, 1)) * 180 / Math.PI);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);
		static Quaternion Axis(float deg, float ax, float ay, float az)
		{
			double h = deg * Math.PI / 360; float s = (float)Math.Sin(h);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
		}
		// Unity's order: z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
		public Vector3 eulerAngles
		{
			get
			{
				double sx = Mathf.Clamp(-2 * (y * z - w * x), -1, 1);
				return new Vector3(Deg(Math.Asin(sx)), Deg(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Deg(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
			}
		}
		static float Deg(double r) { float d = (float)(r * 180 / Math.PI) % 360; return d < 0 ? d + 360 : d; }
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2;
			return v + t * q.w + Vector3.Cross(u, t);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Abs(float f) => Math.Abs(f);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
	}

	public static class Random
	{
		static System.Random rng = new System.Random();
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
		/// <summary>
		/// Gives values from min up to but never reaching max, while Unity's float Range can also
		/// return max.
		/// </summary>
		public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
	}

	public struct Bounds
	{
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float d) => origin + direction * d;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform => collider ? collider.transform : null;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	// Orthographic only: a perspective camera is not rebuilt. Looks along its transform's forward (+z unrotated);
	// screen (0,0) is bottom-left, (Screen.width, Screen.height) top-right.
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5, nearClipPlane = 0.3f, depth;
		public float aspect => (float)Screen.width / Screen.height;

		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras) if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera mainCamera => main;
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> l = new List<Camera>();
				foreach (GameObject go in Host.Objects())
					if (go.activeInHierarchy) foreach (Camera c in go.GetComponents<Camera>()) if (c.enabled) l.Add(c);
				l.Sort((a, b) => a.depth.CompareTo(b.depth));
				return l.ToArray();
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + transform.rotation * new Vector3(
			(p.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect, (p.y / Screen.height - 0.5f) * 2 * orthographicSize, p.z);
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			return new Vector3((l.x / (2 * orthographicSize * aspect) + 0.5f) * Screen.width, (l.y / (2 * orthographicSize) + 0.5f) * Screen.height, l.z);
		}
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r) return r; }
				return null;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds => Physics.Box(transform, center, size);
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		public int direction = 1;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = new Vector3(radius, radius, radius) * 2;
				float h = Math.Max(height, radius * 2);
				if (direction == 0) s.x = h; else if (direction == 1) s.y = h; else s.z = h;
				return Physics.Box(transform, center, s);
			}
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1, drag;
		public bool isKinematic, useGravity = true;
		internal Vector3 force;
		/// <summary>
		/// Forces only add up here and are applied, then cleared, in Simulate; Unity's AddForce
		/// also takes a ForceMode, which this stub lacks.
		/// </summary>
		public void AddForce(Vector3 f) { force += f; }
	}

	public struct ContactPoint
	{
		public Vector3 point, normal;
		public Collider thisCollider, otherCollider;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
	}

	public static class Physics
	{
		// Unity's default. The game's 2D scenes use pixel units, so gravity hardly shows; a level can switch it off per body.
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static Dictionary<(Collider, Collider), bool> pairs = new Dictionary<(Collider, Collider), bool>();

		// World AABB of a local box (center, size) put through the transform: the 8 corners.
		internal static Bounds Box(Transform t, Vector3 c, Vector3 s)
		{
			Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = t.TransformPoint(c + Vector3.Scale(s * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
				mn = Vector3.Min(mn, p);
				mx = Vector3.Max(mx, p);
			}
			Bounds b = new Bounds();
			b.SetMinMax(mn, mx);
			return b;
		}

		static List<Collider> Live()
		{
			List<Collider> l = new List<Collider>();
			foreach (GameObject go in Host.Objects())
				if (go.activeInHierarchy) foreach (Collider c in go.GetComponents<Collider>()) if (c.enabled) l.Add(c);
			return l;
		}

		// Slab test against each collider's world box, nearest hit; a ray starting inside a box hits it at distance 0.
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float best = float.MaxValue;
			foreach (Collider c in Live())
			{
				// Each collider is tested only by its axis-aligned world box, so a ray can hit the
				// empty corners around a capsule or rotated box, which Unity's exact shapes would
				// miss.
				Bounds b = c.bounds;
				float t0 = 0, t1 = float.MaxValue;
				for (int a = 0; a < 3 && t0 <= t1; a++)
				{
					float o = ray.origin[a], d = ray.direction[a], lo = b.min[a], hi = b.max[a];
					if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) t0 = float.MaxValue; continue; }
					float u = (lo - o) / d, v = (hi - o) / d;
					t0 = Math.Max(t0, Math.Min(u, v));
					t1 = Math.Min(t1, Math.Max(u, v));
				}
				if (t0 <= t1 && t0 < best) { best = t0; hit.collider = c; hit.distance = t0; hit.point = ray.GetPoint(t0); }
			}
			return hit.collider != null;
		}

		// Called by Host.Frame: move the rigidbodies, then send trigger and collision messages for overlapping world boxes.
		internal static void Simulate(float dt)
		{
			foreach (GameObject go in Host.Objects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Rigidbody r in go.GetComponents<Rigidbody>())
				{
					if (!r.isKinematic)
					{
						// Only velocity and position change; bodies never rotate, unlike Unity
						// rigidbodies, which also turn under contacts and torque.
						r.velocity += (r.force / r.mass + (r.useGravity ? gravity : Vector3.zero)) * dt;
						r.velocity *= 1 / (1 + r.drag * dt);
						r.transform.position += r.velocity * dt;
					}
					r.force = Vector3.zero;
				}
			}

			List<Collider> cs = Live();
			var now = new Dictionary<(Collider, Collider), bool>();
			var send = new List<Action>();
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
				{
					Collider a = cs[i], b = cs[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra == rb) continue; // no body, or one body for both
					bool trig = a.isTrigger || b.isTrigger;
					// Unity: a collision needs a non-kinematic body on one side, a trigger any body.
					if (!trig && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
					Bounds ba = a.bounds, bb = b.bounds;
					Vector3 lo = Vector3.Max(ba.min, bb.min), hi = Vector3.Min(ba.max, bb.max);
					// Overlapping boxes only produce messages: bodies pass through each other and
					// keep their velocities, whereas Unity's solver pushes colliding non-trigger
					// bodies apart.
					if (lo.x > hi.x || lo.y > hi.y || lo.z > hi.z) continue;
					var key = pairs.ContainsKey((b, a)) ? (b, a) : (a, b);
					bool stay = pairs.Remove(key, out bool was);
					if (stay) trig = was;
					now[key] = trig;
					if (trig) { if (!stay) send.Add(() => { Message(a, "OnTriggerEnter", b); Message(b, "OnTriggerEnter", a); }); continue; }
					// Normal along the axis of least penetration in the game's 2D plane (x or y), from the other box toward this one.
					bool alongX = hi.x - lo.x < hi.y - lo.y;
					float sn = (alongX ? ba.center.x < bb.center.x : ba.center.y < bb.center.y) ? -1 : 1;
					Vector3 n = alongX ? new Vector3(sn, 0, 0) : new Vector3(0, sn, 0), nb = alongX ? new Vector3(-sn, 0, 0) : new Vector3(0, -sn, 0);
					Vector3 p = (lo + hi) * 0.5f;
					string m = stay ? "OnCollisionStay" : "OnCollisionEnter";
					send.Add(() => { Message(a, m, Hit(a, b, p, n)); Message(b, m, Hit(b, a, p, nb)); });
				}
			HashSet<Collider> live = new HashSet<Collider>(cs);
			foreach (var e in pairs)
			{
				// As in Unity 4, no exit message when a collider was disabled, deactivated or destroyed.
				Collider a = e.Key.Item1, b = e.Key.Item2;
				if (!live.Contains(a) || !live.Contains(b)) continue;
				if (e.Value) send.Add(() => { Message(a, "OnTriggerExit", b); Message(b, "OnTriggerExit", a); });
				else send.Add(() => { Message(a, "OnCollisionExit", Hit(a, b, null)); Message(b, "OnCollisionExit", Hit(b, a, null)); });
			}
			pairs = now;
			foreach (Action s in send) s();
		}

		static Collision Hit(Collider me, Collider other, Vector3 p, Vector3 n) =>
			Hit(me, other, new[] { new ContactPoint { point = p, normal = n, thisCollider = me, otherCollider = other } });
		static Collision Hit(Collider me, Collider other, ContactPoint[] cp) =>
			new Collision { collider = other, rigidbody = other.attachedRigidbody, contacts = cp ?? new ContactPoint[0] };

		// To the collider's object and, when the Rigidbody sits on an ancestor, to the Rigidbody's object too.
		static void Message(Collider c, string name, object arg)
		{
			if (!c) return;
			c.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = c.attachedRigidbody;
			if (r && r.gameObject != c.gameObject) r.gameObject.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
