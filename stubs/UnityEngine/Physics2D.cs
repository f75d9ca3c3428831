// Stand-in for the game engine's 2D physics (rigid bodies, collider shapes, joints, queries) and the 3D
// collider base and the scene's 3D ray query, written for this project so the game's scripts run under plain .NET. Each fixed step moves the dynamic bodies under
// gravity, drag and forces, pulls jointed bodies toward their anchors, pushes overlapping solid shapes
// apart, and sends the trigger and collision messages of the pairs that touch. Bodies are points with a
// rotation: contacts change velocities, not spins.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public enum ForceMode2D { Force, Impulse }

	[Flags]
	public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

	public class Rigidbody2D : Component {
		[SerializeField] float m_Mass = 1f, m_LinearDrag, m_AngularDrag = 0.05f, m_GravityScale = 1f;
		[SerializeField] bool m_IsKinematic;
		[SerializeField] RigidbodyConstraints2D m_Constraints;
		internal Vector2 m_Velocity, m_Force;
		internal float m_AngularVelocity, m_Torque, m_Angle;
		internal Vector2? m_MovePosition;
		internal float? m_MoveRotation;

		public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }
		public float drag { get { return m_LinearDrag; } set { m_LinearDrag = value; } }
		public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
		public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
		// A body taken out of physics control keeps its velocity and spin, and moves by them.
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		// Degrees per second.
		public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

		public Vector2 position {
			get { return transform.position; }
			set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
		}

		// Degrees about z, not wrapped (the transform's angle, unless it is the same turned by whole turns).
		public float rotation {
			get {
				float z = transform.eulerAngles.z;
				if (Mathf.Abs(Mathf.DeltaAngle(m_Angle, z)) > 0.001f) m_Angle = z;
				return m_Angle;
			}
			set {
				m_Angle = value;
				Vector3 e = transform.eulerAngles;
				transform.eulerAngles = new Vector3(e.x, e.y, value);
			}
		}

		// Moves the body there during the next physics step.
		public void MovePosition(Vector2 position) { m_MovePosition = position; }
		public void MoveRotation(float angle) { m_MoveRotation = angle; }

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
			if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
			else m_Force += force;
		}

		public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) {
			AddForce(Quaternion.Euler(0f, 0f, rotation) * relativeForce, mode);
		}

		public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
			AddForce(force, mode);
			Vector2 r = position - this.position;
			float torque = (r.x * force.y - r.y * force.x) * Mathf.Rad2Deg / inertia;
			if (mode == ForceMode2D.Impulse) m_AngularVelocity += torque;
			else m_Torque += torque;
		}

		// The moment of inertia of the body's shapes' bounds about its position (a unit box without shapes).
		public float inertia {
			get {
				Vector2 size = Vector2.one;
				Collider2D[] shapes = Physics2D.BodyColliders(this).ToArray();
				if (shapes.Length > 0) {
					Bounds b = shapes[0].bounds;
					foreach (Collider2D c in shapes) b.Encapsulate(c.bounds);
					size = b.size;
				}
				return Mathf.Max(m_Mass * (size.x * size.x + size.y * size.y) / 12f, 0.0001f);
			}
		}

		internal bool IsDynamic { get { return !m_IsKinematic; } }
		internal float InverseMass { get { return m_IsKinematic ? 0f : 1f / m_Mass; } }
	}

	// What the physics step knows of a collider: circles and convex polygons (a segment is a 2-point polygon).
	internal sealed class Shape2D {
		public Vector2 Center;
		public float Radius;
		public Vector2[] Points; // null for a circle; counter-clockwise

		public bool Contains(Vector2 p) {
			if (Points == null) return (p - Center).sqrMagnitude <= Radius * Radius;
			if (Points.Length < 3) return false;
			for (int i = 0; i < Points.Length; i++) {
				Vector2 a = Points[i], b = Points[(i + 1) % Points.Length];
				if ((b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x) < 0f) return false;
			}
			return true;
		}

		public Vector2 Min { get { return Points == null ? Center - Vector2.one * Radius : new Vector2(Points.Min(p => p.x), Points.Min(p => p.y)); } }
		public Vector2 Max { get { return Points == null ? Center + Vector2.one * Radius : new Vector2(Points.Max(p => p.x), Points.Max(p => p.y)); } }

		// Counter-clockwise points around their convex hull.
		public static Shape2D Polygon(IEnumerable<Vector2> points) {
			Vector2[] p = points.Distinct().OrderBy(v => v.x).ThenBy(v => v.y).ToArray();
			if (p.Length < 3) return new Shape2D { Points = p };
			var hull = new List<Vector2>();
			for (int pass = 0; pass < 2; pass++) {
				int start = hull.Count;
				foreach (Vector2 v in pass == 0 ? p : p.Reverse()) {
					while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], v) <= 0f) hull.RemoveAt(hull.Count - 1);
					hull.Add(v);
				}
				hull.RemoveAt(hull.Count - 1);
			}
			return new Shape2D { Points = hull.ToArray() };
		}

		static float Cross(Vector2 o, Vector2 a, Vector2 b) { return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x); }
	}

	public class Collider2D : Behaviour {
		[SerializeField] bool m_IsTrigger;
		[SerializeField] Vector2 m_Offset;

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		// The world shapes, from local points through the transform.
		internal virtual IEnumerable<Shape2D> Shapes() { yield break; }

		internal Vector2 World(Vector2 local) { return transform.TransformPoint(local + m_Offset); }
		internal float WorldScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }

		public Bounds bounds {
			get {
				Shape2D[] shapes = Shapes().ToArray();
				float z = transform.position.z;
				if (shapes.Length == 0) return new Bounds(transform.position, Vector3.zero);
				var b = new Bounds();
				b.SetMinMax(new Vector3(shapes.Min(s => s.Min.x), shapes.Min(s => s.Min.y), z), new Vector3(shapes.Max(s => s.Max.x), shapes.Max(s => s.Max.y), z));
				return b;
			}
		}

		public bool OverlapPoint(Vector2 point) { return Shapes().Any(s => s.Contains(point)); }
	}

	public class BoxCollider2D : Collider2D {
		[SerializeField] Vector2 m_Size = Vector2.one;
		public Vector2 size { get { return m_Size; } set { m_Size = value; } }
		internal override IEnumerable<Shape2D> Shapes() {
			Vector2 h = m_Size / 2f;
			yield return Shape2D.Polygon(new[] { World(-h), World(new Vector2(h.x, -h.y)), World(h), World(new Vector2(-h.x, h.y)) });
		}
	}

	public class CircleCollider2D : Collider2D {
		[SerializeField] float m_Radius = 0.5f;
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		internal override IEnumerable<Shape2D> Shapes() {
			yield return new Shape2D { Center = World(Vector2.zero), Radius = m_Radius * WorldScale };
		}
	}

	// One outline, taken as its convex hull for contacts and as drawn for points.
	public class PolygonCollider2D : Collider2D {
		[SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0f, 0.5f) };
		public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = (Vector2[])value.Clone(); } }
		internal override IEnumerable<Shape2D> Shapes() { yield return Shape2D.Polygon(m_Points.Select(World)); }
	}

	// A chain of segments; it has no inside, so no point overlaps it.
	public class EdgeCollider2D : Collider2D {
		[SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
		public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = (Vector2[])value.Clone(); } }
		internal override IEnumerable<Shape2D> Shapes() {
			for (int i = 0; i + 1 < m_Points.Length; i++) yield return Shape2D.Polygon(new[] { World(m_Points[i]), World(m_Points[i + 1]) });
		}
	}

	// A 3D collider: a box (a unit cube at the object, through its transform) that rays can be cast at. No
	// 3D physics step runs: nothing in the game adds a 3D collider, so no 3D trigger message is ever sent.
	public class Collider : Component {
		public Bounds bounds { get { return Renderer.TransformBounds(new Bounds(Vector3.zero, Vector3.one), transform.localToWorldMatrix); } }

		// Where the ray enters the box within maxDistance (slab test).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			Bounds b = bounds;
			float near = 0f, far = maxDistance;
			for (int i = 0; i < 3; i++) {
				float o = ray.origin[i], d = ray.direction[i], min = b.min[i], max = b.max[i];
				if (Mathf.Abs(d) < 1e-9f) { if (o < min || o > max) return false; continue; }
				float t1 = (min - o) / d, t2 = (max - o) / d;
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
				if (near > far) return false;
			}
			hitInfo = new RaycastHit { collider = this, distance = near, point = ray.GetPoint(near) };
			return true;
		}
	}

	public struct RaycastHit {
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	// The scene's 3D ray query: the nearest collider on an active object that the ray enters within maxDistance.
	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			foreach (Collider c in Physics2D.Live<Collider>())
				if (c.Raycast(ray, out RaycastHit hit, maxDistance) && (!hitInfo.collider || hit.distance < hitInfo.distance)) hitInfo = hit;
			return hitInfo.collider;
		}
	}

	public class Collision2D {
		public Collider2D collider { get; internal set; }
		public Rigidbody2D rigidbody { get { return collider ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return collider ? collider.gameObject : null; } }
		public Transform transform { get { return collider ? collider.transform : null; } }
		public Vector2 relativeVelocity { get; internal set; }
	}

	public struct RaycastHit2D {
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public float fraction { get; internal set; }
		public Collider2D collider { get; internal set; }
		public static implicit operator bool(RaycastHit2D hit) { return hit.collider; }
	}

	// A joint holds its body's anchor (local) to the connected body's anchor (local to that body, or a world
	// point without one).
	public class Joint2D : Behaviour {
		[SerializeField] Rigidbody2D m_ConnectedBody;
		public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
		// Changes the bodies' velocities; rigid joints are solved several times a step, springs once (first).
		internal virtual void Solve(Rigidbody2D body, float dt, bool first) { }
	}

	public class AnchoredJoint2D : Joint2D {
		[SerializeField] Vector2 m_Anchor, m_ConnectedAnchor;
		public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
		public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }

		internal Vector2 WorldAnchor { get { return transform.TransformPoint(m_Anchor); } }
		internal Vector2 WorldConnectedAnchor { get { return connectedBody ? (Vector2)connectedBody.transform.TransformPoint(m_ConnectedAnchor) : m_ConnectedAnchor; } }

		// Gives the two bodies velocities along the line between the anchors that close the gap to distance
		// within a step (the share of each by its inverse mass); with only a stretch, it never pushes.
		internal void Hold(Rigidbody2D body, float distance, bool stretchOnly, float dt) {
			Rigidbody2D other = connectedBody;
			float wa = body.InverseMass, wb = other ? other.InverseMass : 0f;
			if (wa + wb == 0f) return;
			Vector2 d = WorldConnectedAnchor - WorldAnchor;
			float length = d.magnitude;
			if (stretchOnly && length <= distance) return;
			Vector2 n = length > 1e-6f ? d / length : Vector2.up;
			float error = length - distance;
			float relative = Vector2.Dot((other ? other.m_Velocity : Vector2.zero) - body.m_Velocity, n);
			float impulse = (relative + error / dt) / (wa + wb);
			body.m_Velocity += n * impulse * wa;
			if (other) other.m_Velocity -= n * impulse * wb;
		}
	}

	public class DistanceJoint2D : AnchoredJoint2D {
		[SerializeField] float m_Distance = 1f;
		[SerializeField] bool m_MaxDistanceOnly;
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public bool maxDistanceOnly { get { return m_MaxDistanceOnly; } set { m_MaxDistanceOnly = value; } }
		internal override void Solve(Rigidbody2D body, float dt, bool first) { Hold(body, m_Distance, m_MaxDistanceOnly, dt); }
	}

	// A damped spring of a natural frequency (Hz) toward distance; frequency 0 is a rigid rod.
	public class SpringJoint2D : AnchoredJoint2D {
		[SerializeField] float m_Distance = 1f, m_Frequency = 10f, m_DampingRatio;
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }
		public float dampingRatio { get { return m_DampingRatio; } set { m_DampingRatio = value; } }

		internal override void Solve(Rigidbody2D body, float dt, bool first) {
			if (m_Frequency <= 0f) { Hold(body, m_Distance, false, dt); return; }
			if (!first) return;
			Rigidbody2D other = connectedBody;
			float wa = body.InverseMass, wb = other ? other.InverseMass : 0f;
			if (wa + wb == 0f) return;
			Vector2 d = WorldConnectedAnchor - WorldAnchor;
			float length = d.magnitude;
			Vector2 n = length > 1e-6f ? d / length : Vector2.zero;
			float m = 1f / (wa + wb), omega = 2f * Mathf.PI * m_Frequency;
			float relative = Vector2.Dot((other ? other.m_Velocity : Vector2.zero) - body.m_Velocity, n);
			// Semi-implicit, so a stiff spring stays stable at the fixed step.
			float k = m * omega * omega, c = 2f * m * m_DampingRatio * omega;
			float impulse = dt * (k * (length - m_Distance + dt * relative) + c * relative) / (1f + dt * (c + dt * k) / m);
			body.m_Velocity += n * impulse * wa;
			if (other) other.m_Velocity -= n * impulse * wb;
		}
	}

	// Lets the body move only along a line at angle degrees (in the connected body's frame) through the
	// connected anchor.
	public class SliderJoint2D : AnchoredJoint2D {
		[SerializeField] float m_Angle;
		public float angle { get { return m_Angle; } set { m_Angle = value; } }

		internal override void Solve(Rigidbody2D body, float dt, bool first) {
			Rigidbody2D other = connectedBody;
			float wa = body.InverseMass, wb = other ? other.InverseMass : 0f;
			if (wa + wb == 0f) return;
			float frame = other ? other.rotation : 0f;
			Vector2 axis = Quaternion.Euler(0f, 0f, frame + m_Angle) * Vector2.right;
			var n = new Vector2(-axis.y, axis.x);
			float error = Vector2.Dot(WorldConnectedAnchor - WorldAnchor, n);
			float relative = Vector2.Dot((other ? other.m_Velocity : Vector2.zero) - body.m_Velocity, n);
			float impulse = (relative + error / dt) / (wa + wb);
			body.m_Velocity += n * impulse * wa;
			if (other) other.m_Velocity -= n * impulse * wb;
		}
	}

	public static class Physics2D {
		const float Slop = 0.005f, Friction = 0.4f;

		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

		static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();
		// The touching pairs of the last step, (this collider, other collider), with whether it was a trigger contact.
		static Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
			var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
			if (ignore) s_IgnoredLayers.Add(key); else s_IgnoredLayers.Remove(key);
		}
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) {
			return s_IgnoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
		}

		internal static void Reset() { s_Contacts.Clear(); s_IgnoredLayers.Clear(); gravity = new Vector2(0f, -9.81f); }

		internal static IEnumerable<T> Live<T>() where T : Component {
			foreach (GameObject go in Player.LiveObjects())
				if (go.activeInHierarchy)
					foreach (T c in go.GetComponents<T>())
						if (!(c is Behaviour b) || b.enabled) yield return c;
		}

		internal static IEnumerable<Collider2D> BodyColliders(Rigidbody2D body) {
			return body.GetComponentsInChildren<Collider2D>().Where(c => c.enabled && c.attachedRigidbody == body);
		}

		// One fixed step: forces, joints, moves, contacts, then the messages.
		internal static void Simulate(float dt) {
			Rigidbody2D[] bodies = Live<Rigidbody2D>().ToArray();
			foreach (Rigidbody2D b in bodies) {
				if (!b.IsDynamic) continue;
				b.m_Velocity += (gravity * b.gravityScale + b.m_Force / b.mass) * dt;
				b.m_Velocity *= 1f / (1f + dt * b.drag);
				b.m_AngularVelocity += b.m_Torque * dt;
				b.m_AngularVelocity *= 1f / (1f + dt * b.angularDrag);
			}
			foreach (Rigidbody2D b in bodies) { b.m_Force = Vector2.zero; b.m_Torque = 0f; }
			Joint2D[] joints = Live<Joint2D>().Where(j => j.GetComponent<Rigidbody2D>() && (!j.connectedBody || j.connectedBody.gameObject.activeInHierarchy)).ToArray();
			for (int pass = 0; pass < 4; pass++)
				foreach (Joint2D j in joints) j.Solve(j.GetComponent<Rigidbody2D>(), dt, pass == 0);
			foreach (Rigidbody2D b in bodies) Move(b, dt);

			Collider2D[] colliders = Live<Collider2D>().ToArray();
			var contacts = new Dictionary<(Collider2D, Collider2D), bool>();
			var collisions = new Dictionary<(Collider2D, Collider2D), Vector2>();
			for (int i = 0; i < colliders.Length; i++)
				for (int k = i + 1; k < colliders.Length; k++) {
					Collider2D a = colliders[i], c = colliders[k];
					Rigidbody2D ra = a.attachedRigidbody, rc = c.attachedRigidbody;
					if (ra == rc || GetIgnoreLayerCollision(a.gameObject.layer, c.gameObject.layer)) continue;
					bool trigger = a.isTrigger || c.isTrigger;
					// Triggers need a body on one side; solid contacts a dynamic body.
					if (trigger ? !ra && !rc : !(ra && ra.IsDynamic) && !(rc && rc.IsDynamic)) continue;
					if (!Touch(a, c, out Vector2 normal, out float depth)) continue;
					contacts[(a, c)] = contacts[(c, a)] = trigger;
					if (trigger) continue;
					Vector2 va = ra ? ra.m_Velocity : Vector2.zero, vc = rc ? rc.m_Velocity : Vector2.zero;
					collisions[(a, c)] = va - vc;
					collisions[(c, a)] = vc - va;
					Resolve(ra, rc, normal, depth);
				}

			Dictionary<(Collider2D, Collider2D), bool> last = s_Contacts;
			s_Contacts = contacts;
			foreach (var pair in contacts) {
				string phase = last.ContainsKey(pair.Key) ? "Stay" : "Enter";
				if (pair.Value) Send(pair.Key.Item1, "OnTrigger" + phase + "2D", pair.Key.Item2);
				else Send(pair.Key.Item1, "OnCollision" + phase + "2D", new Collision2D { collider = pair.Key.Item2, relativeVelocity = collisions[pair.Key] });
			}
			foreach (var pair in last) {
				if (contacts.ContainsKey(pair.Key) || !pair.Key.Item1 || !pair.Key.Item2 || !pair.Key.Item1.gameObject.activeInHierarchy) continue;
				if (pair.Value) Send(pair.Key.Item1, "OnTriggerExit2D", pair.Key.Item2);
				else Send(pair.Key.Item1, "OnCollisionExit2D", new Collision2D { collider = pair.Key.Item2 });
			}
		}

		static void Move(Rigidbody2D b, float dt) {
			Vector2 position = b.position;
			float angle = b.rotation;
			Vector2 next = position + b.m_Velocity * dt;
			float nextAngle = angle + b.m_AngularVelocity * dt;
			if (b.m_MovePosition.HasValue) {
				next = b.m_MovePosition.Value;
				if (!b.IsDynamic) b.m_Velocity = (next - position) / dt;
				b.m_MovePosition = null;
			}
			if (b.m_MoveRotation.HasValue) { nextAngle = b.m_MoveRotation.Value; b.m_MoveRotation = null; }
			if ((b.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) { next.x = position.x; b.m_Velocity.x = 0f; }
			if ((b.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) { next.y = position.y; b.m_Velocity.y = 0f; }
			if ((b.constraints & RigidbodyConstraints2D.FreezeRotation) != 0) { nextAngle = angle; b.m_AngularVelocity = 0f; }
			if (next != position) b.position = next;
			if (nextAngle != angle) b.rotation = nextAngle;
		}

		// Pushes the two bodies apart along the normal (from a to c) and stops them closing, each by its inverse mass.
		static void Resolve(Rigidbody2D ra, Rigidbody2D rc, Vector2 normal, float depth) {
			float wa = ra ? ra.InverseMass : 0f, wc = rc ? rc.InverseMass : 0f;
			if (wa + wc == 0f) return;
			float push = Mathf.Max(depth - Slop, 0f) / (wa + wc);
			if (wa > 0f) ra.position -= normal * push * wa;
			if (wc > 0f) rc.position += normal * push * wc;
			Vector2 relative = (rc ? rc.m_Velocity : Vector2.zero) - (ra ? ra.m_Velocity : Vector2.zero);
			float closing = Vector2.Dot(relative, normal);
			if (closing >= 0f) return;
			float j = -closing / (wa + wc);
			Vector2 tangent = relative - normal * closing;
			Vector2 impulse = normal * j - Vector2.ClampMagnitude(tangent / (wa + wc), Friction * j);
			if (wa > 0f) ra.m_Velocity -= impulse * wa;
			if (wc > 0f) rc.m_Velocity += impulse * wc;
		}

		// Sends a message to the collider's object and, if elsewhere, to its body's.
		static void Send(Collider2D self, string message, object arg) {
			Rigidbody2D body = self.attachedRigidbody;
			foreach (GameObject go in body && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject })
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if (mb.m_Awoken && mb) Player.SendMessage(mb, message, arg);
		}

		// Whether two colliders' shapes overlap; normal points from a to c, depth is the overlap along it.
		internal static bool Touch(Collider2D a, Collider2D c, out Vector2 normal, out float depth) {
			normal = Vector2.zero;
			depth = 0f;
			bool any = false;
			foreach (Shape2D sa in a.Shapes())
				foreach (Shape2D sc in c.Shapes())
					if (Overlap(sa, sc, out Vector2 n, out float d) && d >= depth) { any = true; normal = n; depth = d; }
			return any;
		}

		static bool Overlap(Shape2D a, Shape2D c, out Vector2 normal, out float depth) {
			if (a.Points == null && c.Points == null) {
				Vector2 d = c.Center - a.Center;
				float dist = d.magnitude;
				normal = dist > 1e-6f ? d / dist : Vector2.up;
				depth = a.Radius + c.Radius - dist;
				return depth > 0f;
			}
			if (a.Points == null) {
				bool hit = CirclePolygon(a, c, out normal, out depth);
				normal = -normal;
				return hit;
			}
			if (c.Points == null) return CirclePolygon(c, a, out normal, out depth);
			return Separating(a, c, out normal, out depth);
		}

		// Normal from the polygon toward the circle.
		static bool CirclePolygon(Shape2D circle, Shape2D poly, out Vector2 normal, out float depth) {
			Vector2 closest = Closest(poly.Points, circle.Center);
			Vector2 d = circle.Center - closest;
			float dist = d.magnitude;
			if (poly.Contains(circle.Center)) {
				normal = dist > 1e-6f ? -d / dist : Vector2.up;
				depth = circle.Radius + dist;
				return true;
			}
			normal = dist > 1e-6f ? d / dist : Vector2.up;
			depth = circle.Radius - dist;
			return depth > 0f;
		}

		static Vector2 Closest(Vector2[] points, Vector2 p) {
			Vector2 best = points[0];
			int n = points.Length == 2 ? 1 : points.Length;
			for (int i = 0; i < n; i++) {
				Vector2 s = points[i], e = points[(i + 1) % points.Length], se = e - s;
				float t = se.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - s, se) / se.sqrMagnitude) : 0f;
				Vector2 q = s + se * t;
				if ((q - p).sqrMagnitude < (best - p).sqrMagnitude) best = q;
			}
			return best;
		}

		// Separating axes of two convex polygons (segments included); normal from a to c.
		static bool Separating(Shape2D a, Shape2D c, out Vector2 normal, out float depth) {
			normal = Vector2.zero;
			depth = float.MaxValue;
			foreach (Vector2 axis in Axes(a.Points).Concat(Axes(c.Points))) {
				Project(a.Points, axis, out float amin, out float amax);
				Project(c.Points, axis, out float cmin, out float cmax);
				float overlap = Mathf.Min(amax, cmax) - Mathf.Max(amin, cmin);
				if (overlap <= 0f) return false;
				if (overlap < depth) {
					depth = overlap;
					normal = amin + amax <= cmin + cmax ? axis : -axis;
				}
			}
			return true;
		}

		static IEnumerable<Vector2> Axes(Vector2[] points) {
			int n = points.Length == 2 ? 1 : points.Length;
			for (int i = 0; i < n; i++) {
				Vector2 e = points[(i + 1) % points.Length] - points[i];
				if (e.sqrMagnitude > 0f) yield return new Vector2(-e.y, e.x).normalized;
				if (points.Length == 2) yield return e.normalized;
			}
		}

		static void Project(Vector2[] points, Vector2 axis, out float min, out float max) {
			min = float.MaxValue;
			max = float.MinValue;
			foreach (Vector2 p in points) {
				float d = Vector2.Dot(p, axis);
				min = Mathf.Min(min, d);
				max = Mathf.Max(max, d);
			}
		}

		static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

		// The colliders on the layers of the mask whose shapes overlap the box between two corners.
		public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = -1) {
			var min = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
			var max = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
			Shape2D box = Shape2D.Polygon(new[] { min, new Vector2(max.x, min.y), max, new Vector2(min.x, max.y) });
			return Live<Collider2D>().Where(c => InMask(c, layerMask) && c.Shapes().Any(s => Overlap(box, s, out _, out _) || s.Contains(min))).ToArray();
		}

		// The first collider on the layers of the mask that the segment from start to end meets; one that holds
		// start is met there.
		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = -1) {
			var best = new RaycastHit2D { fraction = float.MaxValue };
			foreach (Collider2D c in Live<Collider2D>().Where(c => InMask(c, layerMask)).ToArray())
				foreach (Shape2D s in c.Shapes())
					if (Cast(s, start, end, out float t, out Vector2 n) && t < best.fraction)
						best = new RaycastHit2D { collider = c, fraction = t, point = Vector2.Lerp(start, end, t), normal = n, distance = t * (end - start).magnitude };
			return best.collider ? best : new RaycastHit2D();
		}

		static bool Cast(Shape2D s, Vector2 start, Vector2 end, out float t, out Vector2 normal) {
			t = 0f;
			normal = Vector2.zero;
			if (s.Contains(start)) return true;
			Vector2 d = end - start;
			if (s.Points == null) {
				Vector2 f = start - s.Center;
				float a = Vector2.Dot(d, d), b = 2f * Vector2.Dot(f, d), c = Vector2.Dot(f, f) - s.Radius * s.Radius;
				float disc = b * b - 4f * a * c;
				if (a == 0f || disc < 0f) return false;
				t = (-b - Mathf.Sqrt(disc)) / (2f * a);
				normal = (start + d * t - s.Center).normalized;
				return t >= 0f && t <= 1f;
			}
			bool hit = false;
			t = float.MaxValue;
			int n = s.Points.Length == 2 ? 1 : s.Points.Length;
			for (int i = 0; i < n; i++) {
				Vector2 p = s.Points[i], e = s.Points[(i + 1) % s.Points.Length] - p;
				float den = d.x * e.y - d.y * e.x;
				if (Mathf.Abs(den) < 1e-9f) continue;
				Vector2 w = p - start;
				float u = (w.x * e.y - w.y * e.x) / den, v = (w.x * d.y - w.y * d.x) / den;
				if (u < 0f || u > 1f || v < 0f || v > 1f || u >= t) continue;
				t = u;
				normal = new Vector2(e.y, -e.x).normalized;
				if (Vector2.Dot(normal, d) > 0f) normal = -normal;
				hit = true;
			}
			return hit;
		}
	}
}
