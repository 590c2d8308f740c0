/*
 * Smoothly moves this object toward the target plus 0.8 seconds of its velocity. Once the race
 * starts, a forward offset grows to 12 units.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
	[SerializeField]
	private StartLine startline;
	[SerializeField]
	private Rigidbody target;
	private Vector3 vel;
	private bool isStarted = false;
	private Vector3 offset = Vector3.zero;

	// Use this for initialization
	void Start () {
		FlagManager.Instance.OnStartRace += ()=>{
			isStarted = true;
		};
	}

	public void Reset(){
		offset = Vector3.zero;
	}

	// Update is called once per frame
	void LateUpdate () {
		if (isStarted) {
			// Grows at 10 units per unscaled second, so it takes about 1.2 s and ignores time
			// scale.
			offset = Vector3.MoveTowards(offset, Vector3.forward * 12f,Time.unscaledDeltaTime * 10f);
		}

		transform.position = Vector3.SmoothDamp(transform.position, target.position + target.velocity * 0.8f + offset, ref vel, 0.5f);
	}
}
