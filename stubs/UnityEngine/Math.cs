// Stand-in for the Unity engine: vectors, rotations, colours, rays, planes, curves and random numbers.
using System;
using System.Globalization;
using Numerics = System.Numerics;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public static implicit operator Vector2(Vector3 v) => new Vector2 { x = v.x, y = v.y };
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 right => new Vector3(1, 0, 0);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public float magnitude => MathF.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		public void Normalize() { this = normalized; }
		internal float this[int i] => i == 0 ? x : i == 1 ? y : z;

		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

		public static float Angle(Vector3 from, Vector3 to) {
			float d = from.magnitude * to.magnitude;
			return d < 1e-10f ? 0 : MathF.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * 180 / MathF.PI;
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			var d = target - current;
			return d.magnitude <= maxDistanceDelta ? target : current + d.normalized * maxDistanceDelta;
		}

		/// <summary>
		/// Unlike Unity's SmoothDamp, this takes no maxSpeed, does not keep smoothTime away from
		/// zero and has no check that stops it overshooting the target.
		/// </summary>
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) {
			float omega = 2 / smoothTime, x = omega * Time.deltaTime;
			float decay = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
			var change = current - target;
			var temp = (currentVelocity + omega * change) * Time.deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * decay;
			return target + (change + temp) * decay;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		internal Numerics.Vector3 N => new Numerics.Vector3(x, y, z);
	}

	public struct Quaternion {
		readonly Numerics.Quaternion q;

		Quaternion(Numerics.Quaternion q) { this.q = q; }

		public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			var r = Numerics.Vector3.Transform(v.N, q.q);
			return new Vector3(r.X, r.Y, r.Z);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion(Numerics.Quaternion.CreateFromAxisAngle(axis.normalized.N, angle * MathF.PI / 180));
		/// <summary>
		/// Internal here, while Unity's Quaternion.Inverse is public.
		/// </summary>
		internal static Quaternion Inverse(Quaternion q) => new Quaternion(Numerics.Quaternion.Inverse(q.q));

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			if (forward.magnitude < 1e-5f) { return identity; }
			var f = forward.normalized;
			var r = Vector3.Cross(upwards, f).normalized;
			if (r.magnitude == 0) { r = Vector3.right; }
			var u = Vector3.Cross(f, r);
			return new Quaternion(Numerics.Quaternion.CreateFromRotationMatrix(new Numerics.Matrix4x4(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1)));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = MathF.Acos(MathF.Min(MathF.Abs(Numerics.Quaternion.Dot(from.q, to.q)), 1)) * 360 / MathF.PI;
			return angle == 0 ? to : new Quaternion(Numerics.Quaternion.Slerp(from.q, to.q, MathF.Min(1, maxDegreesDelta / angle)));
		}
	}

	public static class Mathf {
		public static float MoveTowards(float current, float target, float maxDelta) => MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Clamp01(float value) => Math.Clamp(value, 0, 1);
		public static float Max(float a, float b) => MathF.Max(a, b);
	}

	public static class Random {
		static readonly System.Random random = new System.Random();

		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned; Unity's float Range includes
		/// max.
		/// </summary>
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public struct Color {
		public float r, g, b, a;

		/// <summary>
		/// Unity's Color constructor is public; here only the engine stubs can call it.
		/// </summary>
		internal Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color white => new Color(1, 1, 1, 1);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color clear => new Color(0, 0, 0, 0);

		public static Color Lerp(Color a, Color b, float t) {
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	public struct Ray {
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct Plane {
		Vector3 normal;
		float distance;

		public Plane(Vector3 a, Vector3 b, Vector3 c) {
			normal = Vector3.Cross(b - a, c - a).normalized;
			distance = -Vector3.Dot(normal, a);
		}

		public bool Raycast(Ray ray, out float enter) {
			float d = Vector3.Dot(ray.direction, normal);
			enter = d == 0 ? 0 : -(Vector3.Dot(ray.origin, normal) + distance) / d;
			return enter > 0;
		}
	}

	public struct Keyframe {
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	public class AnimationCurve {
		Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>
		/// Interpolates linearly between neighbouring keys and holds the end values outside them;
		/// Unity evaluates tangent-based curves, so values between keys differ.
		/// </summary>
		public float Evaluate(float time) {
			int i = 0;
			while (i < keys.Length && keys[i].time < time) { i++; }
			if (i == 0 || i == keys.Length) { return keys[Math.Min(i, keys.Length - 1)].value; }
			var a = keys[i - 1];
			return Mathf.Lerp(a.value, keys[i].value, (time - a.time) / (keys[i].time - a.time));
		}
	}
}
