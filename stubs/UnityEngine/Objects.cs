// Stand-in for the Unity engine: objects, components, behaviours, coroutines and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		/// <summary>
		/// Takes effect at once, removing the object or component immediately; Unity defers Destroy
		/// to the end of the frame.
		/// </summary>
		public static void Destroy(Object obj) {
			if (obj is GameObject g) {
				foreach (var child in g.transform.Children.ToList()) { Destroy(child.gameObject); }
				Loop.objects.Remove(g);
				g.components.ForEach(c => c.destroyed = true);
			} else {
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
			obj.destroyed = true;
		}

		/// <summary>
		/// Only the given component is shallow-copied onto a new object that holds just a
		/// transform; Unity clones the whole GameObject with every component and child.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object {
			var c = (Component)(Object)original;
			var copy = (Component)c.MemberwiseClone();
			return (T)(Object)new GameObject(c.gameObject.name + "(Clone)").Add(copy);
		}

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => this == o as Object;
		public override int GetHashCode() => base.GetHashCode();
	}

	public class GameObject : Object {
		public Transform transform;
		public int layer;
		public bool activeSelf = true;
		internal List<Component> components = new List<Component>();

		public GameObject(string name = "New Game Object") {
			this.name = name;
			transform = Add(new Transform());
			Loop.objects.Add(this);
		}

		public void SetActive(bool value) { activeSelf = value; }
		public T AddComponent<T>() where T : Component, new() => Add(new T());
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

		internal T Add<T>(T c) where T : Component {
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) { Loop.behaviours.Add(b); }
			return c;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInChildren<T>() {
			var c = GetComponent<T>();
			return c != null ? c : transform.Children.Select(t => t.GetComponentInChildren<T>()).FirstOrDefault(x => x != null);
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { routine = routine, owner = this };
			if (c.Step()) { Loop.coroutines.Add(c); }
			return c;
		}
	}

	public class Coroutine {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal int frame;
		internal float resumeAt;

		internal bool Step() {
			if (!routine.MoveNext()) { return false; }
			frame = Loop.frame;
			resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
			return true;
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component {
		Vector3 localPosition;
		Quaternion localRotation = Quaternion.identity;
		Transform parentTransform;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Transform parent {
			get { return parentTransform; }
			set {
				var pos = position;
				var rot = rotation;
				parentTransform = value;
				position = pos;
				rotation = rot;
			}
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
		}

		internal IEnumerable<Transform> Children => Loop.objects.Select(o => o.transform).Where(t => ReferenceEquals(t.parentTransform, this));
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {
	}

	/// <summary>
	/// AddComponent in this stub does not add the required component, as Unity does.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RequireComponent : Attribute {
		internal Type requiredComponent;

		public RequireComponent(Type requiredComponent) { this.requiredComponent = requiredComponent; }
	}

	public struct LayerMask {
		/// <summary>
		/// Only "Default" maps to 0 and every other name gives -1; Unity returns the index of each
		/// defined layer.
		/// </summary>
		public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : -1;
	}
}
