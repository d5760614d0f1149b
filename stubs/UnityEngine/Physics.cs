// Stand-in for UnityEngine physics types: Physics (flat ground at y = 0, rigid bodies, wheel contact, triggers), Rigidbody, Collider, BoxCollider, WheelCollider and friends.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's physics, bodies here collide only with flat ground at y = 0 and never with
	/// each other or with boxes. No collision messages are sent, and of the trigger messages only
	/// OnTriggerEnter is sent. ForceMode lacks Impulse and VelocityChange, every non-kinematic body
	/// falls under a fixed gravity of 9.81, there is no linear drag, and Physics offers no
	/// raycasts.
	/// </summary>
	public enum ForceMode { Force = 0, Acceleration = 5 }

	public static class Physics
	{
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		internal static readonly List<Collider> colliders = new List<Collider>();
		static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
		const float groundTolerance = 0.05f, maxAngularVelocity = 7f;
		static HashSet<long> touching = new HashSet<long>();
		internal static void Register(Component c)
		{
			if (c is Rigidbody) bodies.Add((Rigidbody)c);
			else if (c is Collider) colliders.Add((Collider)c);
		}
		internal static void Unregister(Component c)
		{
			if (c is Rigidbody) bodies.Remove((Rigidbody)c);
			else if (c is Collider) colliders.Remove((Collider)c);
		}
		internal static void Clear() { bodies.Clear(); colliders.Clear(); touching.Clear(); }
		static bool Live(Component c) { return Object.Alive(c) && c.go.live; }

		// One fixed step (called by Engine.Frame after FixedUpdate): move the bodies, ground the wheels, send trigger entries.
		internal static void Step(float dt)
		{
			List<Collider> active = new List<Collider>();
			List<Rigidbody> owners = new List<Rigidbody>();
			Dictionary<Rigidbody, List<Collider>> parts = new Dictionary<Rigidbody, List<Collider>>();
			foreach (Collider c in colliders.ToArray())
			{
				if (!Live(c) || !c.enabled) { if (c is WheelCollider) { ((WheelCollider)c).grounded = false; ((WheelCollider)c).hit = new WheelHit(); } continue; }
				Rigidbody rb = c.attachedRigidbody;
				active.Add(c);
				owners.Add(rb);
				if (rb == null) continue;
				List<Collider> l;
				if (!parts.TryGetValue(rb, out l)) parts[rb] = l = new List<Collider>();
				if (!c.isTrigger) l.Add(c);
			}
			foreach (Rigidbody b in bodies.ToArray())
			{
				if (!Live(b)) continue;
				List<Collider> l;
				if (!parts.TryGetValue(b, out l)) l = new List<Collider>();
				if (!b.isKinematic) Move(b, l, dt);
				b.force = b.torque = Vector3.zero;
				int n = 0;
				foreach (Collider c in l) if (c is WheelCollider && Touches((WheelCollider)c)) n++;
				// A wheel's hit force is the body's weight split evenly among its touching wheels:
				// with mass 1000 and four wheels down, each gets about 2452. Unity instead derives
				// this force from suspension compression and the suspensionSpring setting.
				foreach (Collider c in l) if (c is WheelCollider) Contact((WheelCollider)c, n > 0 ? b.mass * gravity.magnitude / n : 0f);
			}
			for (int i = 0; i < active.Count; i++) if (active[i] is WheelCollider && owners[i] == null) Contact((WheelCollider)active[i], 0f);
			Triggers(active, owners);
		}

		static void Move(Rigidbody b, List<Collider> parts, float dt)
		{
			Transform t = b.transform;
			Vector3 inertia = Inertia(b, parts);
			b.velocity += (b.force / b.mass + gravity) * dt;
			if (b.freezeRotation) b.angularVelocity = Vector3.zero;
			else b.angularVelocity += InverseInertia(t.rotation, inertia, b.torque) * dt;
			// The angular speed cap is a fixed 7 rad/s for every body, whereas Unity lets each
			// Rigidbody set its own maxAngularVelocity.
			b.angularVelocity = Vector3.ClampMagnitude(b.angularVelocity * Mathf.Clamp01(1f - b.angularDrag * dt), maxAngularVelocity);
			Quaternion settle = Quaternion.identity;
			if (Lowest(t, parts) <= 1e-3f)
			{
				// Standing on the ground: it carries the weight and stops pitch and roll (a car less than 60 degrees
				// off level settles back onto all its wheels); the tyres hold sideways.
				if (b.velocity.y < 0) b.velocity = new Vector3(b.velocity.x, 0, b.velocity.z);
				b.angularVelocity = new Vector3(0, b.angularVelocity.y, 0);
				Vector3 up = t.up;
				if (up.y > 0.5f && up.y < 0.99999f && HasWheels(parts))
					settle = Quaternion.AngleAxis(Mathf.Min(Vector3.Angle(up, Vector3.up), 90f * dt), Vector3.Cross(up, Vector3.up));
				Grip(b, parts, inertia, dt);
			}
			Vector3 w = b.angularVelocity, com = b.worldCenterOfMass;
			Quaternion dq = settle * (w.sqrMagnitude > 1e-12f ? Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) : Quaternion.identity);
			Quaternion q = dq * t.rotation;
			float m = Mathf.Sqrt(Quaternion.Dot(q, q));
			t.rotation = new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
			t.position = com + dq * (t.position - com) + b.velocity * dt;
			float low = Lowest(t, parts);
			if (low < 0)
			{
				t.position += Vector3.up * -low;
				if (b.velocity.y < 0) b.velocity = new Vector3(b.velocity.x, 0, b.velocity.z);
			}
		}

		static bool HasWheels(List<Collider> parts) { foreach (Collider c in parts) if (c is WheelCollider) return true; return false; }
		// Height of the body's lowest point: its wheels (as spheres) if it has any, else its solid boxes, else its origin.
		static float Lowest(Transform t, List<Collider> parts)
		{
			float wheels = float.MaxValue, boxes = float.MaxValue;
			foreach (Collider c in parts)
			{
				if (c is WheelCollider) wheels = Mathf.Min(wheels, c.transform.position.y - ((WheelCollider)c).radius);
				else boxes = Mathf.Min(boxes, c.bounds.min.y);
			}
			return wheels < float.MaxValue ? wheels : boxes < float.MaxValue ? boxes : t.position.y;
		}

		// Principal moments of a solid box around the body's colliders and wheels (body axes).
		static Vector3 Inertia(Rigidbody b, List<Collider> parts)
		{
			Transform t = b.transform;
			Bounds box = new Bounds(Vector3.zero, Vector3.zero);
			foreach (Collider c in parts)
			{
				if (c is BoxCollider) for (int i = 0; i < 8; i++) box.Encapsulate(t.InverseTransformPoint(c.transform.TransformPoint(((BoxCollider)c).Corner(i))));
				else if (c is WheelCollider)
				{
					Vector3 p = t.InverseTransformPoint(c.transform.position), r = Vector3.one * ((WheelCollider)c).radius;
					box.Encapsulate(p + r);
					box.Encapsulate(p - r);
				}
			}
			Vector3 s = Vector3.Max(box.size, Vector3.one * 0.1f);
			return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (b.mass / 12f);
		}
		static Vector3 InverseInertia(Quaternion rot, Vector3 inertia, Vector3 v)
		{
			Vector3 l = Quaternion.Inverse(rot) * v;
			return rot * new Vector3(l.x / inertia.x, l.y / inertia.y, l.z / inertia.z);
		}

		// Sideways tyre grip: impulses at the grounded wheels against their sideways slip, each at most
		// sidewaysFriction.stiffness times the wheel's share of the weight. Rolling along the wheel is free.
		static void Grip(Rigidbody b, List<Collider> parts, Vector3 inertia, float dt)
		{
			List<WheelCollider> ground = new List<WheelCollider>();
			foreach (Collider c in parts) if (c is WheelCollider && Touches((WheelCollider)c)) ground.Add((WheelCollider)c);
			if (ground.Count == 0) return;
			float[] sum = new float[ground.Count];
			float load = b.mass * gravity.magnitude / ground.Count;
			Quaternion rot = b.transform.rotation;
			Vector3 com = b.worldCenterOfMass;
			for (int iter = 0; iter < 4; iter++)
				for (int i = 0; i < ground.Count; i++)
				{
					WheelCollider w = ground[i];
					Vector3 r = w.transform.position - com, s = w.transform.right;
					r.y = 0;
					s.y = 0;
					if (s.sqrMagnitude < 1e-6f) continue;
					s.Normalize();
					float k = 1f / b.mass;
					if (!b.freezeRotation) k += Vector3.Dot(s, Vector3.Cross(InverseInertia(rot, inertia, Vector3.Cross(r, s)), r));
					float slip = Vector3.Dot(b.velocity + Vector3.Cross(b.angularVelocity, r), s);
					// Of the friction curves only sidewaysFriction.stiffness is used, as a factor
					// on the weight share. The extremum and asymptote values and the forward
					// friction play no part in this step, unlike Unity's slip curves.
					float max = w.sidewaysFriction.stiffness * load * dt, old = sum[i];
					sum[i] = Mathf.Clamp(old - slip / k, -max, max);
					float j = sum[i] - old;
					b.velocity += s * (j / b.mass);
					if (!b.freezeRotation) b.angularVelocity += InverseInertia(rot, inertia, Vector3.Cross(r, s * j));
				}
		}

		// A wheel touches when its lowest reach (centre less radius and suspension travel, along its own down) is at the ground.
		static bool Touches(WheelCollider w)
		{
			Vector3 up = w.transform.up;
			return up.y > 0 && (w.transform.position - up * (w.radius + w.suspensionDistance)).y <= groundTolerance;
		}
		static void Contact(WheelCollider w, float force)
		{
			w.grounded = Touches(w);
			Vector3 p = w.transform.position;
			w.hit = w.grounded ? new WheelHit { point = new Vector3(p.x, 0, p.z), normal = Vector3.up, force = force } : new WheelHit();
		}

		// OnTriggerEnter once per entry of a solid collider into a trigger's box (at least one side with a rigidbody),
		// sent to both objects (and to the rigidbody's object when the collider sits on a child), with the other collider.
		static void Triggers(List<Collider> active, List<Rigidbody> owners)
		{
			HashSet<long> now = new HashSet<long>();
			List<int> enters = new List<int>();
			for (int i = 0; i < active.Count; i++)
			{
				if (!active[i].isTrigger || active[i] is WheelCollider) continue;
				Bounds tb = active[i].bounds;
				for (int j = 0; j < active.Count; j++)
				{
					Collider o = active[j];
					if (o.isTrigger || o is WheelCollider || owners[i] == owners[j] || !tb.Intersects(o.bounds)) continue;
					long key = ((long)active[i].id << 32) | (uint)o.id;
					now.Add(key);
					if (!touching.Contains(key)) { enters.Add(i); enters.Add(j); }
				}
			}
			touching = now;
			for (int e = 0; e < enters.Count; e += 2)
			{
				int i = enters[e], j = enters[e + 1];
				if (!Live(active[i]) || !Live(active[j])) continue;
				Send(active[i], owners[i], active[j]);
				Send(active[j], owners[j], active[i]);
			}
		}
		static void Send(Collider c, Rigidbody rb, Collider other)
		{
			c.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != c.gameObject) rb.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class Rigidbody : Component
	{
		public float mass = 1f, angularDrag = 0.05f;
		public Vector3 velocity, angularVelocity, centerOfMass;
		public bool isKinematic, freezeRotation;
		[System.NonSerialized] internal Vector3 force, torque;
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) { if (!isKinematic) force += mode == ForceMode.Acceleration ? f * mass : f; }
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }
		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) { if (!isKinematic && !freezeRotation) torque += mode == ForceMode.Acceleration ? t * mass : t; }
		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(t), mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }
		public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass); }
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Rigidbody attachedRigidbody { get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; } }
		/// <summary>
		/// Any collider other than a box has zero-size bounds at its position here, so it enters a
		/// trigger only when that point lies inside the trigger's box. In Unity every collider
		/// shape has real extents.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++) b.Encapsulate(transform.TransformPoint(Corner(i)));
				return b;
			}
		}
		internal Vector3 Corner(int i) { return center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)); }
	}

	public struct JointSpring { public float spring; }
	public struct WheelFrictionCurve { public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness; }
	public struct WheelHit { public Vector3 point, normal; public float force; }

	/// <summary>
	/// Unlike Unity's WheelCollider, this one has no motorTorque, brakeTorque, steerAngle or rpm.
	/// Its wheels neither drive nor brake, and grip follows only the direction of the wheel
	/// transform's right axis.
	/// </summary>
	public class WheelCollider : Collider
	{
		public float radius = 0.5f, suspensionDistance = 0.1f;
		public JointSpring suspensionSpring = new JointSpring { spring = 5500f };
		public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 1f, extremumValue = 20000f, asymptoteSlip = 2f, asymptoteValue = 10000f, stiffness = 1f };
		[System.NonSerialized] internal bool grounded;
		[System.NonSerialized] internal WheelHit hit;
		public bool isGrounded { get { return grounded; } }
		public bool GetGroundHit(out WheelHit h) { h = hit; return grounded; }
	}

	public struct ContactPoint { public Vector3 point; }

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
