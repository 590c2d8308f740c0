/*
 * Drives a rigidbody vehicle whose drag rises when it moves sideways rather than along its nose,
 * and which is pushed back upright when it tilts too far. Both effects run in the physics step.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class  Car : MonoBehaviour {
    public Rigidbody rigid;
    public bool isApplyingBaseForward = true;
    [SerializeField] float baseForwardSpeed;
    [SerializeField] AnimationCurve dragCurve;
    [SerializeField] float adjustTiltAngle;
    [SerializeField] float adjustForce;

    void Awake() {
        rigid = GetComponent<Rigidbody>();
        // Uses the curve's value at zero until the first physics step measures the motion.
        rigid.drag = dragCurve.Evaluate(0f);
    }

    void FixedUpdate() {
        UpdateDragFixed();
        UpdateTiltFixed();
    }

    void Update() {
        UpdateBaseSpeed();
    }

    void UpdateBaseSpeed() {
    }

    void UpdateTiltFixed() {
        // Angle between local up and world up, from 0 to 180 degrees.
        float angle = Vector3.Angle(transform.up, Vector3.up);
        // Past the limit, an upward push 3 units above the centre and a downward push 3 units
        // below it form a couple that turns local up back toward world up. Unscaled time keeps its
        // strength the same in slow motion.
        if (angle > adjustTiltAngle) {
            // Add force at bottom
            rigid.AddForceAtPosition(Vector3.up * adjustForce * Time.unscaledDeltaTime, transform.position + transform.up*3, ForceMode.Acceleration);
            rigid.AddForceAtPosition(Vector3.down * adjustForce * Time.unscaledDeltaTime, transform.position - transform.up*3, ForceMode.Acceleration);
        }
    }

    void UpdateDragFixed() {
		var vel = rigid.velocity;
		// Each factor is 1 when the axis points along the velocity and 0 when it points against
		// it.
		var fwdAngle = Mathf.Clamp01(1f - Vector3.Angle(transform.forward, vel)/180f);
		var rightAngle = Mathf.Clamp01(1f - Vector3.Angle(transform.right, vel)/180f);
		var leftAngle = Mathf.Clamp01(1f - Vector3.Angle(-transform.right, vel)/180f);
		float sideAngle = Mathf.Max(rightAngle, leftAngle);
		// Moving straight ahead gives fwd 1 and both sides 0.5, so inverse is 0.5. Moving purely
		// sideways gives side 1 and fwd 0.5, so 1 + 0.15 clamps to 1.
		float inverse = Mathf.Clamp01(sideAngle + (1-fwdAngle)*0.3f);
        rigid.drag = dragCurve.Evaluate(dragCurve.Evaluate(inverse));
    }
}
