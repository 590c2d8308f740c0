// Stand-in for the Unity engine: rigid bodies, box colliders, triggers, collisions and raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public float drag;
		Vector3 force, torque;
		internal List<Collider> inside = new List<Collider>();

		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

		/// <summary>
		/// With no mass kept, Force acts like Acceleration and Impulse like VelocityChange; Unity
		/// divides Force and Impulse by mass.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode) {
			if (mode <= ForceMode.Acceleration) { this.force += force; } else { velocity += force; }
		}

		public void AddTorque(Vector3 torque, ForceMode mode) {
			if (mode <= ForceMode.Acceleration) { this.torque += torque; } else { angularVelocity += torque; }
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) {
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - this.position, force), mode);
		}

		public void MoveRotation(Quaternion rot) { rotation = rot; }

		/// <summary>
		/// No gravity is applied; Unity adds gravity to bodies by default.
		/// </summary>
		internal void Step(float dt) {
			velocity += force * dt;
			angularVelocity += torque * dt;
			force = torque = Vector3.zero;
			velocity *= Mathf.Max(0, 1 - drag * dt);
			position += velocity * dt;
			rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * 180 / MathF.PI, angularVelocity) * rotation;
		}
	}

	public class Collider : Component {
		public bool isTrigger;

		/// <summary>
		/// Boxes span localScale around the position and ignore rotation; Unity's box colliders
		/// turn with their transform.
		/// </summary>
		internal Vector3 min => transform.position - transform.localScale / 2;
		internal Vector3 max => transform.position + transform.localScale / 2;

		internal Vector3 Nearest(Vector3 p) => new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z));
		internal bool Contains(Vector3 p) => Nearest(p).Equals(p);
	}

	public struct ContactPoint {
		public Vector3 point;
	}

	public class Collision {
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit {
		public Vector3 point, normal;
	}

	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) {
			hitInfo = new RaycastHit();
			var d = direction.normalized;
			bool hit = false;
			foreach (var c in Loop.All<Collider>()) {
				if (c.isTrigger || (layerMask & 1 << c.gameObject.layer) == 0 || c.Contains(origin)) { continue; }
				float near = 0, far = maxDistance;
				int axis = -1;
				for (int i = 0; i < 3; i++) {
					float t1 = (c.min[i] - origin[i]) / d[i], t2 = (c.max[i] - origin[i]) / d[i];
					if (d[i] == 0) { far = origin[i] < c.min[i] || origin[i] > c.max[i] ? -1 : far; continue; }
					if (MathF.Min(t1, t2) > near) { near = MathF.Min(t1, t2); axis = i; }
					far = MathF.Min(far, MathF.Max(t1, t2));
				}
				if (axis < 0 || near > far) { continue; }
				float s = -MathF.Sign(d[axis]);
				hitInfo = new RaycastHit { point = origin + d * near, normal = axis == 0 ? Vector3.right * s : axis == 1 ? Vector3.up * s : Vector3.forward * s };
				maxDistance = near;
				hit = true;
			}
			return hit;
		}

		/// <summary>
		/// Contacts only raise messages when a body's position enters a box; bodies are never
		/// pushed apart, unlike Unity's collision response.
		/// </summary>
		internal static void Step() {
			var bodies = Loop.All<Rigidbody>();
			bodies.ForEach(b => b.Step(Time.fixedDeltaTime));
			foreach (var b in bodies) {
				foreach (var c in Loop.All<Collider>()) {
					if (c.gameObject == b.gameObject || !c.Contains(b.position)) {
						b.inside.Remove(c);
					} else if (!b.inside.Contains(c)) {
						b.inside.Add(c);
						Enter(b, c);
					}
				}
			}
		}

		static void Enter(Rigidbody b, Collider c) {
			if (c.isTrigger) {
				Loop.SendTo(c.gameObject, "OnTriggerEnter", b.GetComponent<Collider>());
				Loop.SendTo(b.gameObject, "OnTriggerEnter", c);
				return;
			}
			var other = c.GetComponent<Rigidbody>();
			var relative = b.velocity - (other == null ? Vector3.zero : other.velocity);
			var contacts = new[] { new ContactPoint { point = c.Nearest(b.position) } };
			Loop.SendTo(c.gameObject, "OnCollisionEnter", new Collision { rigidbody = b, relativeVelocity = relative, contacts = contacts });
			Loop.SendTo(b.gameObject, "OnCollisionEnter", new Collision { rigidbody = other, relativeVelocity = relative, contacts = contacts });
		}
	}
}
