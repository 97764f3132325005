// Stand-in of the engine's 2D physics (plain, headless): geometric queries, kinematic bodies moved by their velocity, dynamic
// bodies in welded groups with gravity, resting on level colliders and wheel motors, trigger/collision messages; no rotation of
// groups, no collisions between bodies, no solver beyond this.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public enum RigidbodyType2D { Dynamic, Kinematic, Static }
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public float angularVelocity;
		public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
		public float gravityScale = 1f;
		public float mass = 1f;

		public Vector2 position {
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
			// Force mode changes velocity at once by force / mass * fixedDeltaTime; Unity keeps
			// the force and applies it during the next simulation step, so velocity read right
			// after the call differs.
			velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}

		// Velocity of a world point moving with the body (angular velocity in degrees per second).
		public Vector2 GetPointVelocity(Vector2 point) {
			// The lever arm here is measured from the transform position, whereas Unity measures
			// it from the body's world centre of mass, so results differ when the centre of mass
			// is offset.
			Vector2 r = point - (Vector2)transform.position;
			float w = angularVelocity * Mathf.Deg2Rad;
			return velocity + new Vector2(-w * r.y, w * r.x);
		}
	}

	public abstract class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

		public Bounds bounds {
			get {
				Shape s = GetShape();
				return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), s.Extents() * 2f);
			}
		}

		// The world shape: an oriented box (half size h) grown by radius r (a circle is a box of size zero).
		internal abstract Shape GetShape();

		internal Shape MakeShape(Vector2 halfSize, float radius) {
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Quaternion rot = t.rotation;
			Vector2 ux = ((Vector2)(rot * Vector3.right)).normalized, uy = ((Vector2)(rot * Vector3.up)).normalized;
			Vector2 c = (Vector2)t.position + offset.x * scale.x * ux + offset.y * scale.y * uy;
			return new Shape {
				c = c, ux = ux, uy = uy,
				h = new Vector2(halfSize.x * Math.Abs(scale.x), halfSize.y * Math.Abs(scale.y)),
				r = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y))
			};
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;
		internal override Shape GetShape() => MakeShape(size * 0.5f, 0f);
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal override Shape GetShape() => MakeShape(Vector2.zero, radius);
	}

	internal struct Shape {
		public Vector2 c, ux, uy, h;
		public float r;

		public Vector2 Local(Vector2 p) { Vector2 d = p - c; return new Vector2(Vector2.Dot(d, ux), Vector2.Dot(d, uy)); }
		public Vector2 World(Vector2 v) => v.x * ux + v.y * uy;

		public Vector2 Extents() => new Vector2(
			Math.Abs(ux.x) * h.x + Math.Abs(uy.x) * h.y + r,
			Math.Abs(ux.y) * h.x + Math.Abs(uy.y) * h.y + r);

		// Distance from p to the surface (negative inside).
		public float Distance(Vector2 p) {
			Vector2 l = Local(p);
			Vector2 q = new Vector2(Math.Abs(l.x) - h.x, Math.Abs(l.y) - h.y);
			float outside = Vector2.Max(q, Vector2.zero).magnitude;
			return outside + Math.Min(Math.Max(q.x, q.y), 0f) - r;
		}

		public bool Overlaps(Shape o) {
			if (h == Vector2.zero)
				return o.Distance(c) < r;
			if (o.h == Vector2.zero)
				return Distance(o.c) < o.r;
			// two boxes: separating axis test
			Vector2[] axes = { ux, uy, o.ux, o.uy };
			foreach (Vector2 a in axes) {
				float ra = Project(a), rb = o.Project(a);
				if (Math.Abs(Vector2.Dot(o.c - c, a)) >= ra + rb)
					return false;
			}
			return true;
		}

		private float Project(Vector2 a) => Math.Abs(Vector2.Dot(ux, a)) * h.x + Math.Abs(Vector2.Dot(uy, a)) * h.y + r;

		// Sweeps a circle of radius q from o along unit direction d (zero: no sweep) up to maxT.
		// Starting inside gives t = 0 with the normal against the direction.
		public bool Cast(Vector2 o, Vector2 d, float q, float maxT, out float t, out Vector2 normal) {
			t = 0f;
			normal = -d;
			if (Distance(o) <= q)
				return true;
			if (d == Vector2.zero || maxT <= 0f)
				return false;
			Vector2 lo = Local(o), ld = new Vector2(Vector2.Dot(d, ux), Vector2.Dot(d, uy));
			float R = r + q;
			float best = float.PositiveInfinity;
			Vector2 n = Vector2.zero;
			RayBox(lo, ld, new Vector2(h.x + R, h.y), ref best, ref n);
			RayBox(lo, ld, new Vector2(h.x, h.y + R), ref best, ref n);
			if (R > 0f) {
				RayCircle(lo, ld, new Vector2(h.x, h.y), R, ref best, ref n);
				RayCircle(lo, ld, new Vector2(-h.x, h.y), R, ref best, ref n);
				RayCircle(lo, ld, new Vector2(h.x, -h.y), R, ref best, ref n);
				RayCircle(lo, ld, new Vector2(-h.x, -h.y), R, ref best, ref n);
			}
			if (best > maxT)
				return false;
			t = best;
			normal = World(n);
			return true;
		}

		private static void RayBox(Vector2 o, Vector2 d, Vector2 e, ref float best, ref Vector2 n) {
			float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
			Vector2 nIn = Vector2.zero;
			for (int i = 0; i < 2; i++) {
				float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, ei = i == 0 ? e.x : e.y;
				if (Math.Abs(di) < 1e-9f) {
					if (Math.Abs(oi) > ei) return;
					continue;
				}
				float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tIn) {
					tIn = t1;
					nIn = i == 0 ? new Vector2(-Math.Sign(di), 0f) : new Vector2(0f, -Math.Sign(di));
				}
				tOut = Math.Min(tOut, t2);
			}
			if (tIn <= tOut && tIn >= 0f && tIn < best) { best = tIn; n = nIn; }
		}

		private static void RayCircle(Vector2 o, Vector2 d, Vector2 center, float radius, ref float best, ref Vector2 n) {
			Vector2 f = o - center;
			float b = Vector2.Dot(f, d), cc = f.sqrMagnitude - radius * radius, disc = b * b - cc;
			if (disc < 0f) return;
			float t = -b - (float)Math.Sqrt(disc);
			if (t >= 0f && t < best) { best = t; n = (o + d * t - center).normalized; }
		}
	}

	public struct RaycastHit2D {
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public struct ContactFilter2D {
		public bool useTriggers;
		public bool useLayerMask;
		public LayerMask layerMask;
	}

	public class Collision2D {
		public Collider2D collider { get; internal set; }
		public GameObject gameObject => collider.gameObject;
	}

	public class Joint2D : Behaviour {
		public Rigidbody2D connectedBody;
		public Vector2 anchor;
		public Vector2 connectedAnchor;
	}

	public class FixedJoint2D : Joint2D { }

	public class WheelJoint2D : Joint2D {
		public JointMotor2D motor = new JointMotor2D { maxMotorTorque = 10000f };
		public JointSuspension2D suspension = new JointSuspension2D { dampingRatio = 0.7f, frequency = 2f, angle = 90f };
		public bool useMotor;
	}

	[Serializable]
	public struct JointMotor2D {
		public float motorSpeed;
		public float maxMotorTorque;
	}

	[Serializable]
	public struct JointSuspension2D {
		public float dampingRatio;
		public float frequency;
		public float angle;
	}

	public static class Physics2D {
		/// <summary>
		/// -1 includes every layer, whereas Unity's constant leaves out the Ignore Raycast layer,
		/// so colliders on that layer are hit here by queries that use the default mask.
		/// </summary>
		public const int DefaultRaycastLayers = -1;

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit2D[] hits = Cast(origin, 0f, direction, distance, layerMask);
			return hits.Length > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Cast(origin, 0f, direction, distance, layerMask);

		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) =>
			Cast(start, 0f, end - start, (end - start).magnitude, layerMask);

		public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Cast(origin, radius, direction, distance, layerMask);

		// Fills results with the colliders overlapping the collider that pass the filter; returns how many.
		public static int OverlapCollider(Collider2D collider, ContactFilter2D filter, Collider2D[] results) {
			Shape s = collider.GetShape();
			int count = 0;
			foreach (Collider2D other in Live()) {
				if (count >= results.Length) break;
				if (other == collider || (other.isTrigger && !filter.useTriggers)) continue;
				if (filter.useLayerMask && (filter.layerMask.value & (1 << other.gameObject.layer)) == 0) continue;
				if (s.Overlaps(other.GetShape()))
					results[count++] = other;
			}
			return count;
		}

		private static IEnumerable<Collider2D> Live() {
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
				if (c.enabled)
					yield return c;
		}

		private static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask) {
			Vector2 d = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Live()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t;
				Vector2 n;
				if (!c.GetShape().Cast(origin, d, radius, distance, out t, out n)) continue;
				hits.Add(new RaycastHit2D {
					collider = c, distance = t, normal = n,
					point = t == 0f ? origin : origin + d * t - n * radius
				});
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		// Overlapping pairs of the last step (order-free), true for trigger pairs.
		private static Dictionary<(Collider2D, Collider2D), bool> s_contacts = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());

		internal static void ResetState() { s_contacts.Clear(); }

		internal static void StepPhysics() {
			float dt = Time.fixedDeltaTime;
			MoveGroups(dt);
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) {
				if (body.bodyType == RigidbodyType2D.Static) continue;
				Transform t = body.transform;
				if (body.velocity != Vector2.zero && body.bodyType == RigidbodyType2D.Kinematic)
					t.position += (Vector3)(body.velocity * dt);
				if (body.angularVelocity != 0f)
					t.rotation = Quaternion.AngleAxis(body.angularVelocity * dt, Vector3.forward) * t.rotation;
			}

			List<Collider2D> colliders = new List<Collider2D>(Live());
			int n = colliders.Count;
			Shape[] shapes = new Shape[n];
			Vector2[] ext = new Vector2[n];
			Rigidbody2D[] bodies = new Rigidbody2D[n];
			for (int i = 0; i < n; i++) {
				shapes[i] = colliders[i].GetShape();
				ext[i] = shapes[i].Extents();
				bodies[i] = colliders[i].attachedRigidbody;
			}

			Dictionary<(Collider2D, Collider2D), bool> now = new Dictionary<(Collider2D, Collider2D), bool>(new PairComparer());
			List<(Collider2D, Collider2D, string)> messages = new List<(Collider2D, Collider2D, string)>();
			for (int i = 0; i < n; i++) {
				for (int j = i + 1; j < n; j++) {
					Rigidbody2D bi = bodies[i], bj = bodies[j];
					if ((bi == null && bj == null) || (bi != null && bi == bj)) continue;
					if (Math.Abs(shapes[i].c.x - shapes[j].c.x) >= ext[i].x + ext[j].x ||
						Math.Abs(shapes[i].c.y - shapes[j].c.y) >= ext[i].y + ext[j].y) continue;
					bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
					if (!trigger && !IsDynamic(bi) && !IsDynamic(bj)) continue;
					if (!shapes[i].Overlaps(shapes[j])) continue;
					var key = (colliders[i], colliders[j]);
					bool was = s_contacts.ContainsKey(key);
					now[key] = trigger;
					if (trigger)
						messages.Add((colliders[i], colliders[j], was ? "OnTriggerStay2D" : "OnTriggerEnter2D"));
					else if (!was)
						messages.Add((colliders[i], colliders[j], "OnCollisionEnter2D"));
				}
			}
			// Only trigger pairs get an exit message; solid contacts give OnCollisionEnter2D once
			// and never OnCollisionStay2D or OnCollisionExit2D, both of which Unity sends.
			foreach (var pair in s_contacts)
				if (pair.Value && !now.ContainsKey(pair.Key))
					messages.Add((pair.Key.Item1, pair.Key.Item2, "OnTriggerExit2D"));
			s_contacts = now;

			foreach (var m in messages) {
				Send(m.Item1, m.Item2, m.Item3);
				Send(m.Item2, m.Item1, m.Item3);
			}
		}

		/// <summary>
		/// Gravity is fixed at Unity's default of -9.81 along y, whereas Unity reads
		/// Physics2D.gravity, which can be changed.
		/// </summary>
		private const float Gravity = -9.81f, GroundFriction = 10f;

		// Dynamic bodies joined by enabled joints move as one group with one shared velocity: gravity, then a stop
		// against solid level colliders (no body or a static one) along y, then x; on the ground the sideways speed
		// dies away, or the group's motor wheels drive it. Motor wheels turn at their motor speed.
		private static void MoveGroups(float dt) {
			Dictionary<Rigidbody2D, Rigidbody2D> root = new Dictionary<Rigidbody2D, Rigidbody2D>();
			foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
				if (body.bodyType == RigidbodyType2D.Dynamic)
					root[body] = body;
			Func<Rigidbody2D, Rigidbody2D> find = null;
			find = b => root[b] == b ? b : (root[b] = find(root[b]));
			foreach (Joint2D joint in Object.FindObjectsOfType<Joint2D>()) {
				Rigidbody2D a = joint.GetComponent<Rigidbody2D>(), b = joint.connectedBody;
				// Any enabled joint, wheel and fixed alike, welds the two bodies into one group,
				// and its anchors are ignored; in Unity a wheel joint lets its body spin and move
				// on a spring suspension.
				if (joint.enabled && a != null && b != null && root.ContainsKey(a) && root.ContainsKey(b))
					root[find(a)] = find(b);
			}
			List<Collider2D> solids = new List<Collider2D>(), own = new List<Collider2D>();
			foreach (Collider2D c in Live()) {
				Rigidbody2D body = c.attachedRigidbody;
				if (c.isTrigger) continue;
				if (body == null || body.bodyType == RigidbodyType2D.Static) solids.Add(c);
				else if (root.ContainsKey(body)) own.Add(c);
			}

			foreach (IGrouping<Rigidbody2D, Rigidbody2D> group in root.Keys.ToList().GroupBy(find)) {
				float mass = group.Sum(b => b.mass);
				Vector2 v = group.Aggregate(Vector2.zero, (sum, b) => sum + b.velocity * b.mass) / mass;
				v.y += Gravity * dt * group.Sum(b => b.gravityScale * b.mass) / mass;
				List<Collider2D> colliders = own.FindAll(c => find(c.attachedRigidbody) == group.Key);
				bool grounded = false;
				if (Move(group, colliders, solids, new Vector2(0f, v.y * dt))) {
					grounded = v.y < 0f;
					v.y = 0f;
				}
				float drive = 0f;
				int wheels = 0;
				foreach (Rigidbody2D body in group) {
					WheelJoint2D wheel = body.GetComponent<WheelJoint2D>();
					CircleCollider2D circle = body.GetComponent<CircleCollider2D>();
					if (wheel == null || circle == null || !wheel.enabled || !wheel.useMotor) continue;
					// The motor sets the wheel's spin directly and drives the group whatever its
					// mass, ignoring maxMotorTorque and the suspension, whereas Unity's motor
					// applies at most maxMotorTorque.
					body.angularVelocity = -wheel.motor.motorSpeed;
					if (wheel.motor.motorSpeed == 0f) continue;
					drive += wheel.motor.motorSpeed * Mathf.Deg2Rad * circle.GetShape().r;
					wheels++;
				}
				if (grounded)
					v.x = wheels > 0 ? drive / wheels : Mathf.MoveTowards(v.x, 0f, GroundFriction * dt);
				if (Move(group, colliders, solids, new Vector2(v.x * dt, 0f)))
					v.x = 0f;
				foreach (Rigidbody2D body in group)
					body.velocity = v;
			}
		}

		// Moves the group by d, or as far as it goes before its colliders overlap a solid they did not overlap already; true when stopped.
		private static bool Move(IEnumerable<Rigidbody2D> group, List<Collider2D> colliders, List<Collider2D> solids, Vector2 d) {
			if (d == Vector2.zero) return false;
			List<(Shape, Shape)> pairs = new List<(Shape, Shape)>();
			foreach (Collider2D c in colliders) {
				Shape shape = c.GetShape();
				foreach (Collider2D solid in solids) {
					Shape other = solid.GetShape();
					if (!shape.Overlaps(other))
						pairs.Add((shape, other));
				}
			}
			Func<float, bool> free = f => pairs.TrueForAll(p => { Shape s = p.Item1; s.c += d * f; return !s.Overlaps(p.Item2); });
			float done = 1f;
			if (!free(1f)) {
				float lo = 0f, hi = 1f;
				for (int i = 0; i < 12; i++) {
					float mid = (lo + hi) * 0.5f;
					if (free(mid)) lo = mid; else hi = mid;
				}
				done = lo;
			}
			foreach (Rigidbody2D body in group)
				body.transform.position += (Vector3)(d * done);
			return done < 1f;
		}

		private static bool IsDynamic(Rigidbody2D body) => body != null && body.bodyType == RigidbodyType2D.Dynamic;

		// Sends to the collider's object and to its body's object when that is another (parent) object.
		// A destroyed collider gets no more messages.
		private static void Send(Collider2D self, Collider2D other, string message) {
			if (self == null || other == null) return;
			object arg = message == "OnCollisionEnter2D" ? new Collision2D { collider = other } : (object)other;
			Rigidbody2D body = self.attachedRigidbody;
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (body != null && self != null && body.gameObject != self.gameObject)
				body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		private class PairComparer : IEqualityComparer<(Collider2D, Collider2D)> {
			public bool Equals((Collider2D, Collider2D) a, (Collider2D, Collider2D) b) =>
				(ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2)) ||
				(ReferenceEquals(a.Item1, b.Item2) && ReferenceEquals(a.Item2, b.Item1));
			public int GetHashCode((Collider2D, Collider2D) p) => RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
		}
	}
}
