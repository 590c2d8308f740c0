/*
 * Keeps a particle emitter on the ground under the target. It plays and aligns to the surface
 * while a 1-unit downward ray hits, and pauses otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class SkidEmitter : MonoBehaviour {
	[SerializeField] private LayerMask raycastMask;
	[SerializeField] private Transform target;

	private ParticleSystem emitter;

	private void Awake() {
		emitter = GetComponent<ParticleSystem>();
	}

	// Update is called once per frame
	void Update () {

		RaycastHit hit;
		if (Physics.Raycast(new Ray(target.position, Vector3.down), out hit, 1f)) {
			if (!emitter.isEmitting) {
				emitter.Play();
			}
			transform.position = hit.point + hit.normal* 0.1f;
			// Using the hit normal as up tilts the emitter to follow the slope.
			transform.LookAt(transform.position + transform.forward, hit.normal);
		} else {
			if (emitter.isEmitting) {
				emitter.Pause();
			}
		}
	}
}
