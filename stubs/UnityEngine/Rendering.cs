// Stand-in for the Unity engine: the camera's screen rays and the renderers' state; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60;

		public static Camera main => Loop.All<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeSelf);

		public Ray ScreenPointToRay(Vector3 pos) {
			float h = MathF.Tan(fieldOfView * MathF.PI / 360);
			// Assumes a fixed 800 by 600 screen; Unity uses the real screen size.
			var local = new Vector3((pos.x / 400 - 1) * h * 800 / 600, (pos.y / 300 - 1) * h, 1);
			return new Ray(transform.position, transform.rotation * local);
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
	}

	public class LineRenderer : Renderer {
		Vector3[] positions = new Vector3[0];

		public int numPositions { get => positions.Length; set => Array.Resize(ref positions, value); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public Vector3 GetPosition(int index) => positions[index];
	}

	public class TextMesh : Component {
		public string text;
		public Color color = Color.white;
	}

	public class ParticleSystem : Component {
		public bool isEmitting { get; private set; }
		public readonly CollisionModule collision = new CollisionModule();

		public void Play() { isEmitting = true; }
		public void Pause() { isEmitting = false; }

		public class CollisionModule {
			readonly Transform[] planes = new Transform[6];

			public void SetPlane(int index, Transform transform) { planes[index] = transform; }
		}
	}
}
