// Stand-in for the Unity 4 engine (headless): colliders as world axis-aligned boxes (a hit reports the face normal of a rotated box), character controller, rigidbodies, triggers, raycasts.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class Collider : Component {
		bool isEnabled = true;

		internal Collider() {
		}

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isTrigger { internal get; set; }

		// Takes part in physics: alive, enabled, on an object active in the hierarchy, with a shape.
		internal bool Participates {
			get {
				return !destroyed && isEnabled && gameObject != null && !gameObject.destroyed && gameObject.IsActiveInHierarchy && HasShape;
			}
		}

		internal virtual bool HasShape { get { return false; } }
		internal virtual Physics.Bounds WorldBounds() { return new Physics.Bounds(transform.position, Vector3.zero); }

		// The Rigidbody on this object or the nearest ancestor (not GetComponent: that would fill placeholders).
		internal Rigidbody attachedRigidbody {
			get {
				for (var t = transform; t != null; t = t.parent) {
					var rb = Physics.Find<Rigidbody>(t.gameObject);
					if (rb != null) {
						return rb;
					}
				}
				return null;
			}
		}
	}

	public class BoxCollider : Collider {
		internal BoxCollider() {
		}

		public Vector3 center { internal get; set; }
		public Vector3 size { internal get; set; } = Vector3.one;

		internal override bool HasShape { get { return true; } }

		// World box around the (possibly rotated and scaled) local box.
		internal override Physics.Bounds WorldBounds() {
			Vector3 pos, scale;
			Quaternion r;
			Physics.WorldPose(transform, out pos, out r, out scale);
			Vector3 h = Vector3.Scale(scale, size * 0.5f);
			Vector3 c = pos + r * Vector3.Scale(scale, center);
			if (r.x == 0f && r.y == 0f && r.z == 0f) {
				return new Physics.Bounds(c, new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)));
			}
			// A rotated box collides as the axis-aligned box that encloses its corners, so it
			// reaches further out than in Unity. For example, a unit box turned 45° about y gives
			// ax = (0.354, 0, -0.354) and az = (0.354, 0, 0.354). That makes an x extent of 0.707
			// instead of 0.5.
			Vector3 ax = r * new Vector3(h.x, 0f, 0f);
			Vector3 ay = r * new Vector3(0f, h.y, 0f);
			Vector3 az = r * new Vector3(0f, 0f, h.z);
			var e = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Physics.Bounds(c, e);
		}
	}

	public sealed class CharacterController : Collider {
		/// <summary>
		/// This is fixed at 0.08, Unity's default, whereas in Unity skinWidth is a settable
		/// property.
		/// </summary>
		internal const float skinWidth = 0.08f;
		internal CollisionFlags collisionFlags;

		internal CharacterController() {
		}

		public Vector3 center { internal get; set; }
		public float radius { internal get; set; } = 0.5f;
		public float height { internal get; set; } = 2f;
		public float stepOffset { internal get; set; } = 0.3f;
		public bool isGrounded { get; private set; }

		internal override bool HasShape { get { return true; } }

		// An upright box 2r x height x 2r (at least 2r high, like the capsule), whatever the rotation.
		internal override Physics.Bounds WorldBounds() {
			Vector3 pos, s;
			Quaternion rot;
			Physics.WorldPose(transform, out pos, out rot, out s);
			float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
			float h = Math.Max(height * Math.Abs(s.y), 2f * r);
			return new Physics.Bounds(pos + rot * Vector3.Scale(s, center), new Vector3(r, h * 0.5f, r));
		}

		public CollisionFlags Move(Vector3 motion) {
			if (!Participates) {
				return CollisionFlags.None;
			}
			var all = Physics.Colliders();
			var self = new List<Physics.Entry>();
			var obstacles = new List<Physics.Entry>();
			foreach (var e in all) {
				if (e.collider == this) {
					self.Add(e);
				} else if (!e.collider.isTrigger && e.collider.gameObject != gameObject) {
					obstacles.Add(e);
				}
			}
			var hits = new List<Physics.Contact>();
			var flags = CollisionFlags.None;
			Vector3 offset = Vector3.zero;
			bool wasGrounded = isGrounded;
			// The motion is applied one axis at a time, y then x then z, and each axis is clamped
			// by its own sweep. Unity instead sweeps a capsule along the whole motion and slides
			// along what it meets. So here a diagonal move into a wall keeps its other axes
			// unchanged.
			for (int i = 0; i < 3; i++) {
				int axis = Physics.AxisOrder[i];
				float d = Physics.Get(motion, axis);
				if (d == 0f) {
					continue;
				}
				var axisHits = new List<Physics.Contact>();
				float allowed = Physics.SweepAxis(self, offset, obstacles, axis, d, skinWidth, axisHits);
				if (axisHits.Count > 0 && axis != 1 && (wasGrounded || (flags & CollisionFlags.Below) != 0) && TryStep(self[0].box, offset, obstacles, axis, d, axisHits, ref offset)) {
					continue;
				}
				offset = Physics.Add(offset, axis, allowed);
				if (axisHits.Count > 0) {
					flags |= axis != 1 ? CollisionFlags.Sides : d < 0f ? CollisionFlags.Below : CollisionFlags.Above;
					hits.AddRange(axisHits);
				}
			}
			transform.position = transform.position + offset;
			collisionFlags = flags;
			isGrounded = (flags & CollisionFlags.Below) != 0;
			foreach (var h in hits) {
				var hit = new ControllerColliderHit(this, h.other, h.point, h.normal, motion);
				gameObject.SendEngineMessage("OnControllerColliderHit", hit);
			}
			if (Participates) {
				for (int i = 0; i < all.Count; i++) {
					if (all[i].collider == this) {
						var e = all[i];
						e.box = WorldBounds();
						all[i] = e;
					}
				}
				Physics.UpdateTriggers(all, this);
			}
			return flags;
		}

		// Climbs onto what stopped a grounded horizontal move when its top is within stepOffset of the ground and there is room above.
		bool TryStep(Physics.Bounds box, Vector3 offset, List<Physics.Entry> obstacles, int axis, float d, List<Physics.Contact> axisHits, ref Vector3 result) {
			if (stepOffset <= 0f) {
				return false;
			}
			box = box.Shift(offset);
			float feet = box.min.y - skinWidth;
			float top = float.MinValue;
			foreach (var h in axisHits) {
				top = Math.Max(top, h.otherBox.max.y);
			}
			if (top - feet > stepOffset || top + skinWidth <= box.min.y) {
				return false;
			}
			Vector3 move = Physics.Add(new Vector3(0f, top + skinWidth - box.min.y, 0f), axis, d);
			var raised = box.Shift(move);
			foreach (var o in obstacles) {
				if (raised.Overlaps(o.box, Physics.Eps)) {
					return false;
				}
			}
			result = offset + move;
			return true;
		}
	}

	public sealed class Rigidbody : Component {
		bool kinematic;
		internal bool useGravity = true;
		internal Vector3 velocity;

		internal Rigidbody() {
		}

		public bool isKinematic {
			internal get { return kinematic; }
			set {
				kinematic = value;
				if (value) {
					velocity = Vector3.zero;
				}
			}
		}

		internal bool Participates { get { return !destroyed && gameObject != null && !gameObject.destroyed && gameObject.IsActiveInHierarchy; } }
	}

	public struct ContactPoint {
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal Collider m_This;
		internal Collider m_Other;

		public Vector3 point { get { return m_Point; } }
		internal Vector3 normal { get { return m_Normal; } }
		public Collider thisCollider { get { return m_This; } }
		public Collider otherCollider { get { return m_Other; } }
	}

	public class Collision {
		readonly GameObject m_GameObject;
		readonly ContactPoint[] m_Contacts;

		internal Collision(GameObject gameObject, ContactPoint[] contacts) {
			m_GameObject = gameObject;
			m_Contacts = contacts;
		}

		public GameObject gameObject { get { return m_GameObject; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class ControllerColliderHit {
		internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 motion) {
			this.controller = controller;
			this.collider = collider;
			this.point = point;
			this.normal = normal;
			moveDirection = motion.normalized;
			moveLength = motion.magnitude;
		}

		internal CharacterController controller { get; private set; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Vector3 point { get; private set; }
		public Vector3 normal { get; private set; }
		internal Vector3 moveDirection { get; private set; }
		internal float moveLength { get; private set; }
	}

	public struct RaycastHit {
		internal Vector3 point;
		internal Vector3 normal;
		internal float distance;
		internal Collider collider;

		public Transform transform {
			get {
				if (collider == null) {
					return null;
				}
				var rb = collider.attachedRigidbody;
				return rb != null ? rb.transform : collider.transform;
			}
		}
	}

	public class Physics {
		static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
		internal const float Eps = 1e-4f;     // faces closer than this do not overlap (neighbours sharing a face)
		const float Reach = 1e-3f;           // a stopped mover touches what limits it within this
		internal static readonly int[] AxisOrder = { 1, 0, 2 };   // y, then x, then z

		static Vector3 s_Gravity = DefaultGravity;
		static readonly HashSet<Pair> s_Triggers = new HashSet<Pair>();
		static HashSet<Pair> s_Contacts = new HashSet<Pair>();

		Physics() {
		}

		public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

		internal static void Reset() {
			s_Gravity = DefaultGravity;
			s_Triggers.Clear();
			s_Contacts.Clear();
		}

		internal struct Bounds {
			internal Vector3 min;
			internal Vector3 max;

			internal Bounds(Vector3 center, Vector3 extents) {
				min = center - extents;
				max = center + extents;
			}

			internal Vector3 center { get { return (min + max) * 0.5f; } }

			internal Bounds Shift(Vector3 d) {
				var b = this;
				b.min = min + d;
				b.max = max + d;
				return b;
			}

			internal bool Overlaps(Bounds o, float eps) {
				return min.x < o.max.x - eps && max.x > o.min.x + eps && min.y < o.max.y - eps && max.y > o.min.y + eps
					&& min.z < o.max.z - eps && max.z > o.min.z + eps;
			}

			internal bool OverlapsExcept(Bounds o, int axis, float eps) {
				for (int a = 0; a < 3; a++) {
					if (a != axis && !(Get(min, a) < Get(o.max, a) - eps && Get(max, a) > Get(o.min, a) + eps)) {
						return false;
					}
				}
				return true;
			}
		}

		internal struct Entry {
			internal Collider collider;
			internal Rigidbody rigidbody;
			internal Bounds box;

			internal bool Dynamic { get { return rigidbody != null || collider is CharacterController; } }
		}

		internal struct Contact {
			internal Collider self;
			internal Collider other;
			internal Bounds otherBox;
			internal Vector3 point;
			internal Vector3 normal;
		}

		// Unordered pair of colliders, compared by reference.
		internal struct Pair : IEquatable<Pair> {
			internal readonly Collider a;
			internal readonly Collider b;

			internal Pair(Collider a, Collider b) {
				this.a = a;
				this.b = b;
			}

			public bool Equals(Pair o) {
				return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
			}

			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
		}

		internal static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		internal static Vector3 Add(Vector3 v, int axis, float d) {
			if (axis == 0) {
				v.x += d;
			} else if (axis == 1) {
				v.y += d;
			} else {
				v.z += d;
			}
			return v;
		}

		// position, rotation and lossyScale in one walk up the hierarchy (as Transform composes them; TransformPoint(p) == pos + rot * Scale(scale, p)).
		internal static void WorldPose(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scale) {
			var parent = t.parent;
			if (parent == null) {
				pos = t.localPosition;
				rot = t.localRotation;
				scale = t.localScale;
				return;
			}
			WorldPose(parent, out pos, out rot, out scale);
			pos = pos + rot * Vector3.Scale(scale, t.localPosition);
			rot = rot * t.localRotation;
			scale = Vector3.Scale(scale, t.localScale);
		}

		internal static T Find<T>(GameObject go) where T : Component {
			foreach (var c in go.components) {
				if (c is T && !c.destroyed) {
					return (T)c;
				}
			}
			return null;
		}

		// Every collider taking part now, with its world box.
		internal static List<Entry> Colliders() {
			var list = new List<Entry>();
			foreach (var c in Object.AllComponents()) {
				var col = c as Collider;
				if (!ReferenceEquals(col, null) && col.Participates) {
					list.Add(new Entry { collider = col, rigidbody = col.attachedRigidbody, box = col.WorldBounds() });
				}
			}
			return list;
		}

		// How far the boxes of a body (shifted by offset) may move by d along axis before they come within skin of an obstacle.
		// An obstacle counts when the body's centre is still on the near side of its face (deeper ones are ignored, shallower
		// ones are pushed out). The obstacles it ends up touching go to hits.
		internal static float SweepAxis(List<Entry> body, Vector3 offset, List<Entry> obstacles, int axis, float d, float skin, List<Contact> hits) {
			float allowed = d;
			var candidates = new List<Contact>();
			var limits = new List<float>();
			foreach (var be in body) {
				var box = be.box.Shift(offset);
				float centre = Get(box.center, axis);
				foreach (var ob in obstacles) {
					if (!box.OverlapsExcept(ob.box, axis, Eps)) {
						continue;
					}
					float limit;
					if (d < 0f) {
						if (centre < Get(ob.box.max, axis)) {
							continue;
						}
						limit = Get(ob.box.max, axis) + skin - Get(box.min, axis);
						if (limit <= d) {
							continue;
						}
						allowed = Math.Max(allowed, limit);
					} else {
						if (centre > Get(ob.box.min, axis)) {
							continue;
						}
						limit = Get(ob.box.min, axis) - skin - Get(box.max, axis);
						if (limit >= d) {
							continue;
						}
						allowed = Math.Min(allowed, limit);
					}
					candidates.Add(new Contact { self = be.collider, other = ob.collider, otherBox = ob.box });
					limits.Add(limit);
				}
			}
			for (int i = 0; i < candidates.Count; i++) {
				if (Math.Abs(limits[i] - allowed) > Reach) {
					continue;
				}
				var c = candidates[i];
				var box = FindBox(body, c.self).Shift(Add(offset, axis, allowed));
				Vector3 point = Vector3.zero, normal = Vector3.zero;
				for (int a = 0; a < 3; a++) {
					float p;
					if (a == axis) {
						p = d < 0f ? Get(c.otherBox.max, a) : Get(c.otherBox.min, a);
						normal = Add(normal, a, d < 0f ? 1f : -1f);
					} else {
						p = (Math.Max(Get(box.min, a), Get(c.otherBox.min, a)) + Math.Min(Get(box.max, a), Get(c.otherBox.max, a))) * 0.5f;
					}
					point = Add(point, a, p);
				}
				c.point = point;
				c.normal = FaceNormal(c.other, normal);
				hits.Add(c);
			}
			return allowed;
		}

		// The normal of the face of a (possibly rotated) box that the mover met along the axis normal
		static Vector3 FaceNormal(Collider other, Vector3 normal) {
			Quaternion r = other.transform.rotation;
			if (!(other is BoxCollider) || (r.x == 0f && r.y == 0f && r.z == 0f)) {
				return normal;
			}
			Vector3 face = normal;
			float best = -2f;
			for (int a = 0; a < 6; a++) {
				Vector3 n = r * Add(Vector3.zero, a % 3, a < 3 ? 1f : -1f);
				float d = Vector3.Dot(n, normal);
				if (d > best) {
					best = d;
					face = n;
				}
			}
			return face;
		}

		static Bounds FindBox(List<Entry> body, Collider c) {
			foreach (var e in body) {
				if (e.collider == c) {
					return e.box;
				}
			}
			return default(Bounds);
		}

		// One fixed step (core calls it after FixedUpdate): rigidbodies fall and stop, then trigger enter/stay/exit.
		internal static void Simulate(float dt) {
			var all = Colliders();
			var bodies = new List<Rigidbody>();
			foreach (var c in Object.AllComponents()) {
				var rb = c as Rigidbody;
				if (!ReferenceEquals(rb, null) && rb.Participates && !rb.isKinematic) {
					bodies.Add(rb);
				}
			}
			var contacts = new List<Contact>();
			var owners = new List<Rigidbody>();
			foreach (var rb in bodies) {
				if (!rb.Participates || rb.isKinematic) {
					continue;
				}
				if (rb.useGravity) {
					rb.velocity = rb.velocity + s_Gravity * dt;
				}
				var body = new List<Entry>();
				var obstacles = new List<Entry>();
				foreach (var e in all) {
					if (e.rigidbody == rb) {
						if (!e.collider.isTrigger) {
							body.Add(e);
						}
					} else if (!e.collider.isTrigger) {
						obstacles.Add(e);
					}
				}
				Vector3 offset = Vector3.zero;
				foreach (int axis in AxisOrder) {
					float d = Get(rb.velocity, axis) * dt;
					if (d == 0f) {
						continue;
					}
					var hits = new List<Contact>();
					float allowed = SweepAxis(body, offset, obstacles, axis, d, 0f, hits);
					offset = Add(offset, axis, allowed);
					if (hits.Count > 0) {
						// A contact only zeroes the body's velocity along that axis. There is no
						// bounce, friction, drag, mass or rotation, all of which Unity's
						// simulation applies.
						rb.velocity = Add(rb.velocity, axis, -Get(rb.velocity, axis));
						foreach (var h in hits) {
							contacts.Add(h);
							owners.Add(rb);
						}
					}
				}
				if (offset.x != 0f || offset.y != 0f || offset.z != 0f) {
					rb.transform.position = rb.transform.position + offset;
					for (int i = 0; i < all.Count; i++) {
						if (all[i].rigidbody == rb) {
							var e = all[i];
							e.box = e.box.Shift(offset);
							all[i] = e;
						}
					}
				}
			}
			DispatchCollisions(contacts, owners);
			UpdateTriggers(all, null);
		}

		/// <summary>
		/// Only OnCollisionEnter is sent. Unlike Unity, nothing raises OnCollisionStay or
		/// OnCollisionExit, and s_Contacts serves only to tell new pairs apart from those already
		/// touching in the previous step.
		/// </summary>
		static void DispatchCollisions(List<Contact> contacts, List<Rigidbody> owners) {
			var now = new HashSet<Pair>();
			var fresh = new List<int>();
			for (int i = 0; i < contacts.Count; i++) {
				var key = new Pair(contacts[i].self, contacts[i].other);
				if (now.Add(key) && !s_Contacts.Contains(key)) {
					fresh.Add(i);
				}
			}
			s_Contacts = now;
			// One OnCollisionEnter per (body, other object), with all its new contacts.
			var done = new bool[contacts.Count];
			foreach (int i in fresh) {
				if (done[i]) {
					continue;
				}
				var rb = owners[i];
				var otherGo = contacts[i].other.gameObject;
				var mine = new List<ContactPoint>();
				var theirs = new List<ContactPoint>();
				var receivers = new List<GameObject> { rb.gameObject };
				foreach (int j in fresh) {
					var c = contacts[j];
					if (done[j] || owners[j] != rb || c.other.gameObject != otherGo) {
						continue;
					}
					done[j] = true;
					mine.Add(new ContactPoint { m_Point = c.point, m_Normal = c.normal, m_This = c.self, m_Other = c.other });
					theirs.Add(new ContactPoint { m_Point = c.point, m_Normal = -c.normal, m_This = c.other, m_Other = c.self });
					if (!receivers.Contains(c.self.gameObject)) {
						receivers.Add(c.self.gameObject);
					}
				}
				var other = contacts[i].other;
				var otherRb = other.attachedRigidbody;
				var forBody = new Collision(otherRb != null ? otherRb.gameObject : otherGo, mine.ToArray());
				var forOther = new Collision(rb.gameObject, theirs.ToArray());
				foreach (var go in receivers) {
					go.SendEngineMessage("OnCollisionEnter", forBody);
				}
				foreach (var go in Receivers(other, otherRb)) {
					go.SendEngineMessage("OnCollisionEnter", forOther);
				}
			}
		}

		static List<GameObject> Receivers(Collider c, Rigidbody rb) {
			var list = new List<GameObject> { c.gameObject };
			if (rb != null && rb.gameObject != c.gameObject) {
				list.Add(rb.gameObject);
			}
			return list;
		}

		// Overlaps of a trigger with a collider of a CharacterController or Rigidbody (either side may be the trigger).
		// only == null: a full step (enter, stay, exit); else (after a CharacterController.Move) the enters of only.
		internal static void UpdateTriggers(List<Entry> all, Collider only) {
			var current = new List<Pair>();
			var seen = new HashSet<Pair>();
			for (int i = 0; i < all.Count; i++) {
				var e = all[i];
				if (!e.Dynamic || (!ReferenceEquals(only, null) && !ReferenceEquals(e.collider, only))) {
					continue;
				}
				for (int j = 0; j < all.Count; j++) {
					var o = all[j];
					if (i == j || !(e.collider.isTrigger || o.collider.isTrigger) || e.collider.gameObject == o.collider.gameObject
						|| (e.rigidbody != null && e.rigidbody == o.rigidbody) || !e.box.Overlaps(o.box, 0f)) {
						continue;
					}
					var key = new Pair(e.collider, o.collider);
					if (seen.Add(key)) {
						current.Add(key);
					}
				}
			}
			var enters = new List<Pair>();
			var stays = new List<Pair>();
			foreach (var key in current) {
				if (s_Triggers.Add(key)) {
					enters.Add(key);
				} else if (ReferenceEquals(only, null)) {
					stays.Add(key);
				}
			}
			var exits = new List<Pair>();
			if (ReferenceEquals(only, null)) {
				foreach (var key in new List<Pair>(s_Triggers)) {
					if (!seen.Contains(key)) {
						s_Triggers.Remove(key);
						if (key.a.Participates && key.b.Participates) {
							exits.Add(key);
						}
					}
				}
			}
			SendTriggers(enters, "OnTriggerEnter", true);
			SendTriggers(stays, "OnTriggerStay", true);
			SendTriggers(exits, "OnTriggerExit", false);
		}

		static void SendTriggers(List<Pair> pairs, string message, bool needLive) {
			foreach (var key in pairs) {
				if (needLive && !(key.a.Participates && key.b.Participates)) {
					continue;
				}
				foreach (var go in Receivers(key.a, key.a.attachedRigidbody)) {
					go.SendEngineMessage(message, key.b);
				}
				foreach (var go in Receivers(key.b, key.b.attachedRigidbody)) {
					go.SendEngineMessage(message, key.a);
				}
			}
		}

		// Nearest hit of the ray within distance on any active enabled collider (triggers too); rays starting inside a box miss it.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = default(RaycastHit);
			Vector3 o = ray.origin, dir = ray.direction;
			if (dir.sqrMagnitude == 0f) {
				return false;
			}
			bool found = false;
			float best = distance;
			foreach (var e in Colliders()) {
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int hitAxis = -1;
				float hitSign = 0f;
				bool miss = false;
				for (int a = 0; a < 3 && !miss; a++) {
					float oa = Get(o, a), da = Get(dir, a), lo = Get(e.box.min, a), hi = Get(e.box.max, a);
					if (Math.Abs(da) < 1e-12f) {
						miss = oa < lo || oa > hi;
						continue;
					}
					float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
					float sign = -1f;
					if (t1 > t2) {
						float tmp = t1;
						t1 = t2;
						t2 = tmp;
						sign = 1f;
					}
					if (t1 > tmin) {
						tmin = t1;
						hitAxis = a;
						hitSign = sign;
					}
					tmax = Math.Min(tmax, t2);
					miss = tmin > tmax;
				}
				if (miss || hitAxis < 0 || tmin < 0f || tmin > best) {
					continue;
				}
				found = true;
				best = tmin;
				hitInfo.collider = e.collider;
				hitInfo.distance = tmin;
				hitInfo.point = o + dir * tmin;
				// The normal is that of the world axis-aligned box. So for a rotated box this
				// gives an axis direction where Unity would report the box's true face normal.
				hitInfo.normal = Add(Vector3.zero, hitAxis, hitSign);
			}
			return found;
		}
	}
}
