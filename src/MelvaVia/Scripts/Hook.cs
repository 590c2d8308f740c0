/*
 * Draws a grappling line from sourcePos toward a moving target, either as one stretched mesh or as
 * a ground-following line renderer. Update moves currentTargetPos toward targetPos each frame and
 * places the mesh and the anchor between that point and sourcePos. StartAiming, StopAiming and
 * MoveRetract switch the pole and mesh visibility and play throw and landing sounds through
 * AudioManager's shared pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hook : MonoBehaviour
{
    [SerializeField] List<AudioClip> sfxDown;
    [SerializeField] List<AudioClip> sfxThrow;
	public float retractSpeed = 1;
	[SerializeField] LineRenderer lineRenderer;
	[SerializeField] Transform grapplingAnchor;
	[SerializeField] Transform mouseCursor;
	[SerializeField] ParticleSystem grapplingParticles;
	Renderer grapplingAnchorRender;

	public Vector3 targetPos; // Where the hook is currently heading towards
	public Vector3 currentTargetPos; // Where the hook is currently
	public Vector3 sourcePos;

	public bool didRetractPole;

	Vector3 targetRayPos;
	Vector3 grapplerLift = Vector3.zero;
	[SerializeField] bool straight = true;
	[SerializeField] bool targetCast;
	[SerializeField] bool checkObstacle;
	[SerializeField] bool groundCast;
	public Renderer render;
	

	void Awake()
	{
		Cursor.lockState = CursorLockMode.Confined;
		render = GetComponentInChildren<Renderer>();
		grapplingAnchorRender = grapplingAnchor.GetComponent<Renderer>();
		// The anchor stays hidden until StartAiming shows it.
		HidePole();
	}

	// Raycast down from target, onto the ground, store that position
	void TargetCast() {
		RaycastHit hitInfo;
		// The ray starts 10 units above the target and reaches 100, so it finds ground up to 90
		// units below the target. On a miss, targetRayPos keeps the unprojected target.
		if (Physics.Raycast(currentTargetPos+10*Vector3.up, Vector3.down, out hitInfo, 100)) {
			targetRayPos = hitInfo.point;
		}
	}

	void GroundCast() {
		RaycastHit hitInfo;
		if (Physics.Raycast(currentTargetPos+10*Vector3.up, Vector3.down, out hitInfo, 100)) {
			targetRayPos = hitInfo.point;
			// Pins the height to 1 whatever the ground height is.
			targetRayPos.y = 1;
		}
	}

	// From golfcar, raycast until hit, store position
	void CheckObstacle() {
		RaycastHit hitInfo;
		// Only Default-layer colliders can block the line. A hit shortens it to the first obstacle
		// between the source and the projected target.
		if (Physics.Raycast(sourcePos, targetRayPos-sourcePos, out hitInfo, 100, 1 << LayerMask.NameToLayer("Default"))) {
			targetRayPos = hitInfo.point;
		}
	}

	void LineCast() {
		if (lineRenderer == null) { return; }

		RaycastHit hitInfo;
		for(int i=0; i<lineRenderer.numPositions; i++) {
			// Samples are spaced length/numPositions apart from sourcePos. For length 8 and 4
			// positions they fall at 0, 2, 4 and 6, stopping one step short of the target.
			var pointPos = (currentTargetPos-sourcePos)/lineRenderer.numPositions;
			if (Physics.Raycast(sourcePos+pointPos*i+10*Vector3.up, Vector3.down, out hitInfo, 100, 1 << LayerMask.NameToLayer("Default"))) {
				// Lifts each vertex 0.5 up and 1.5 along the surface normal. A vertex whose ray
				// misses keeps its previous position.
				lineRenderer.SetPosition(i, hitInfo.point + Vector3.up*0.5f + hitInfo.normal*1.5f);
			}
		}
	}

	public void SetMouseCursor(Vector3 pos) {
		// Moves at most 100 units per second of real time, so the cursor glides rather than snaps
		// and keeps its speed in slow motion.
		mouseCursor.transform.position = Vector3.MoveTowards(mouseCursor.transform.position, pos, Time.unscaledDeltaTime*100);
	}

	public void HidePole() {
		grapplingAnchorRender.enabled = false;

	}

	public void ShowPole() {
		grapplingAnchorRender.enabled = true;
	}

    public bool MoveRetract() {
		// Pulls the aim point back at 100 units per second of real time while currentTargetPos
		// keeps chasing it in Update. Returns true once it is within 2 units, after hiding
		// everything.
		targetPos = Vector3.MoveTowards(targetPos, sourcePos, Time.unscaledDeltaTime*100);
		if (Vector3.Distance(targetPos, sourcePos) < 2) {
			RetractPole();
            return true;
        }
        return false;
	}

	public void RetractPole() {
		didRetractPole = true;
		HidePole();
		render.enabled = false;
	}

	public void StartAiming() {
		// After a full retraction, the hook restarts at the source so it grows outward instead of
		// jumping.
		if (didRetractPole) {
			targetPos = currentTargetPos = sourcePos;
		}
		didRetractPole = false;
		ShowPole();
		render.enabled = true;
		// Raises the anchor and line by one unit while aiming. StopAiming drops them back.
		grapplerLift = Vector3.up;

        AudioManager.Instance.shortEffects.Play(sfxThrow, (s) => {
            s.volume = UnityEngine.Random.Range(0.1f, 0.15f);
            s.pitch = UnityEngine.Random.Range(0.95f, 1.1f);
        });
	}

	public void StopAiming() {
		grapplerLift = Vector3.zero;
		AudioManager.Instance.shortEffects.Play(sfxDown, (s) => {
            s.volume = UnityEngine.Random.Range(0.06f, 0.1f);
            s.pitch = UnityEngine.Random.Range(0.95f, 1.1f);
        });
		// Bursts particles 0.7 below the last projected hit point.
		grapplingParticles.transform.position = targetRayPos+Vector3.down*0.7f;
		grapplingParticles.Play();
	}

	public bool IsRetracted() {
		return true;
	}

	void Update()
	{
		if (straight) {
			// The tip travels at up to 320 units per second of real time.
			currentTargetPos = Vector3.MoveTowards(currentTargetPos, targetPos, Time.unscaledDeltaTime*320);
			targetRayPos = currentTargetPos;
			// Order matters: each cast refines targetRayPos from the one before it, and GroundCast
			// runs last so it sets the final height.
			if (targetCast) { TargetCast(); }
			if (checkObstacle) { CheckObstacle(); }
			if (groundCast) { GroundCast(); }
			grapplingAnchor.transform.position = targetRayPos + grapplerLift;
			// This is the midpoint with half the lift: source (0,0,0), target (10,0,0) and lift
			// (0,1,0) give (5,0.5,0), and a z-scale of 10 stretches the mesh across the gap.
			transform.position = (targetRayPos+sourcePos+grapplerLift)/2f;
			transform.LookAt(sourcePos, Vector3.up);
			transform.localScale = new Vector3(0.1f, 0.1f, (targetRayPos-sourcePos).magnitude);
		} else {
			LineCast();
		}
	}
}
