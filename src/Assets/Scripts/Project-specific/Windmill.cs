/*
 * Spins the Rigidbody about the world z axis, holding its spin near rotationSpeed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
 public class Windmill : MonoBehaviour {
	public float rotationSpeed;

	Rigidbody rigid;
	private float nextCarPush = 0;
	// Use this for initialization
	void Awake () {
		rigid = GetComponent<Rigidbody>();
	}

	void FixedUpdate() {
		// Angular speed counts all axes; once it reaches rotationSpeed, the torque reverses to
		// slow the spin back down.
		if(rigid.angularVelocity.magnitude < rotationSpeed){
			rigid.AddTorque(Vector3.forward * rotationSpeed,ForceMode.Acceleration);
		} else {
			rigid.AddTorque(-Vector3.forward * rotationSpeed,ForceMode.Acceleration);
		}
	}
}
