/*
 * Drives a hook-and-fling car control through a one-frame state machine, and keeps a race timer.
 * Update steps whichever iterator currentState holds once per frame. Each state switches by
 * assigning a new iterator: Waiting leads to Aiming on press, Aiming to Playing on release, and
 * Playing back to Aiming on a later press. While aiming, time slows and the camera turns sepia. On
 * release the car gets an impulse toward the hook target plus a pull that fades. The trigger
 * methods start, pause and finish the timer shown on the Timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public class CarGame : MonoBehaviour {
	public List<AudioClip> sfxStartClip;
	[SerializeField] Timer timer;
	[SerializeField] Rigidbody golfcar;
	[SerializeField] float hookScaleDist = 4f;
	[SerializeField] float maxHookDistance = 20f;
	[SerializeField] float maxVelocity = 200f;

	FlagManager flagManager;

	float roundTimeTimeoutDuration = 3f;

	/// <summary>
	/// The plane through these three points is the ground plane y = 0, and mouse rays are projected
	/// onto it.
	/// </summary>
	Plane hitPlaneForCar = new Plane(Vector3.zero, Vector3.right, Vector3.forward);

	float nextSlowTime;

	public bool useDirectMouseAim = false;

	public float instantForceKickMagnitude = 40f;
	public float slowForcekAddMagnitude = 5f;

	[SerializeField] Transform hook;
	[SerializeField] Hook hook2;
	[SerializeField] float aimTimeScale;
	[SerializeField] float normalTimeScale;
	[SerializeField] SepiaTone sepiaCameraEffect;

	float roundTimeTimeout;

	IEnumerator currentState;

	Vector3 dragStartPosWorld;
	Vector3 boost = new Vector3();
	float fixedTimeStep;

	float time;
	bool timerStarted;

	bool isReadyToShootHook;
	Vector2 dragStartMousePosScreen;

	/// <summary>
	/// Stores the unscaled physics step so MoveTimeScale can scale it, then arms the first state;
	/// nothing runs the iterator until Update.
	/// </summary>
	void Start() {
		flagManager = FlagManager.Instance;

		fixedTimeStep = Time.fixedDeltaTime;

		currentState = Waiting();
	}

	IEnumerator Waiting() {
		hook2.targetPos = golfcar.position;
		hook2.sourcePos = golfcar.position;
		hook2.RetractPole();

		while(true) {
			MoveTimeScale(1f);
			if (Input.GetMouseButtonDown(0)) {
				currentState = Aiming();
			}
			yield return null;
		}
	}

	/// <summary>
	/// target 0 means aiming and 1 means normal play. Time scale, sepia amount (0.3 down to 0) and
	/// field of view (39 up to 40.25) move toward their goals using unscaled time, so the blend
	/// runs at real speed even while slowed. fixedDeltaTime follows timeScale so physics keeps the
	/// same number of steps per real second.
	/// </summary>
	void MoveTimeScale(float target) {
		float aimTimeTarget = Mathf.Lerp(aimTimeScale, normalTimeScale, target);

		float timeChangeSpeed = 5f;
		if (target > Time.timeScale) {
			timeChangeSpeed *= 2;
		}
		Time.timeScale = Mathf.MoveTowards(Time.timeScale, aimTimeTarget, Time.unscaledDeltaTime * timeChangeSpeed);
		Time.fixedDeltaTime = fixedTimeStep * Time.timeScale;
		sepiaCameraEffect.amount = Mathf.MoveTowards(sepiaCameraEffect.amount, 0.3f-target*0.3f, Time.unscaledDeltaTime*2);
		// when hook, make it more animatedly fov
		Camera.main.fieldOfView = Mathf.MoveTowards( Camera.main.fieldOfView, 39+target*1.25f, Time.unscaledDeltaTime*5f );

		timer.SetSlow(target);
	}

	/// <summary>
	/// On mobile, this re-projects the screen point where the drag began. On desktop it uses the
	/// car's position at the drag-start height, so the drag is measured from the car.
	/// </summary>
	Vector3 GetAimStartPosition()
	{

		// If mobile platform input - Get Mouse Downpos at that time
		if(Application.isMobilePlatform)
		{
			var ray = Camera.main.ScreenPointToRay(dragStartMousePosScreen);

			float hitDist;
			if (hitPlaneForCar.Raycast(ray, out hitDist)) {
				dragStartPosWorld = ray.GetPoint(hitDist);
			} else {
				Debug.LogWarning("Mouse pos not suitable for starting aiming");
			} 	

			return dragStartPosWorld;
		}

		var pos = golfcar.position;
		pos.y = dragStartPosWorld.y;
		return pos;

	}

	IEnumerator Aiming() {
		hook2.StartAiming();
		dragStartMousePosScreen = Input.mousePosition;
		var startMouseRay = Camera.main.ScreenPointToRay(dragStartMousePosScreen);

		float dist;
		if (hitPlaneForCar.Raycast(startMouseRay, out dist)) {
			dragStartPosWorld = startMouseRay.GetPoint(dist);
		} else {
			Debug.LogWarning("Mouse pos not suitable for starting aiming");
		}

		var currentMousePos = dragStartPosWorld;
		// This is only raised here when the pole is retracted, and once true it stays true until
		// Playing clears it.
		if (!isReadyToShootHook) { isReadyToShootHook = hook2.IsRetracted(); }

		while(true) {
			var currentMouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (hitPlaneForCar.Raycast(currentMouseRay, out dist)) {
				currentMousePos = currentMouseRay.GetPoint(dist);
			}

			// Aim works like a slingshot by default: dragging away from the car aims the opposite
			// way, while useDirectMouseAim aims toward the mouse. The length is capped, so a 30
			// unit drag with maxHookDistance 20 gives 20.
			Vector3 hookBoost = GetAimStartPosition() - currentMousePos;

			if (useDirectMouseAim) {
				hookBoost = currentMousePos - GetAimStartPosition();
			}

			if (hookBoost.magnitude > maxHookDistance) {
				hookBoost = hookBoost.normalized*maxHookDistance;
			}

			// Show hook
			hook.transform.position = golfcar.transform.position;
			hook.LookAt(currentMousePos, Vector3.up);
			hook.localScale = new Vector3(1, 1, hookBoost.magnitude*hookScaleDist);

			hook2.sourcePos = golfcar.transform.position;
			hook2.targetPos = golfcar.position + hookBoost;

			float rotationSpeed = 900;
			golfcar.MoveRotation(Quaternion.RotateTowards(golfcar.rotation, Quaternion.LookRotation(hookBoost, Vector3.up), rotationSpeed*Time.unscaledDeltaTime));
			// Cleared each frame so physics does not spin the car away from the aim rotation.
			golfcar.angularVelocity = Vector3.zero;

			MoveTimeScale(0f);

			if (Input.GetMouseButtonUp(0)) {
				currentState = Playing(hookBoost);
				hook2.StopAiming();
			}
			yield return null;
		}
	}

	IEnumerator Playing(Vector3 boost) {
		nextSlowTime = Time.time + 0.3f;
		isReadyToShootHook = false;

		var originalBoost = boost;
		// velocityAdd keeps the aim length for the fading pull, and boost is then reduced to a
		// flat direction.
		var velocityAdd = boost.magnitude;

		bool useOldForce = false;

		boost.Normalize();
		float useSpeed = 15;
		
		boost.y = 0;

		golfcar.velocity *= 0.35f;

		// Old
		if (useOldForce) {
			golfcar.AddForce(boost*velocityAdd*hookScaleDist*4, ForceMode.Impulse);
		} else {
			// The kick never uses less than length 10. With the default magnitude of 40, an aim of
			// 6 gives 10 × 40 = 400 and an aim of 20 gives 800.
			float useMag = Mathf.Max(10f, velocityAdd);
			golfcar.AddForce(boost*useMag*instantForceKickMagnitude, ForceMode.Impulse);
		}
		// New
		float rotateTime = Time.time + 0.3f;

		var addForceTime = Time.time + 1.0f;
		bool isAddingForce = true;
		while(true) {
			MoveTimeScale(1f);

			// The extra pull lasts one second of game time and stops once the hook is ready again.
			if (Time.time < addForceTime && !useOldForce && !isReadyToShootHook) {
				golfcar.AddForce(boost*velocityAdd*slowForcekAddMagnitude*Time.deltaTime, ForceMode.Acceleration);
			}

			if (Time.time < rotateTime && Vector3.Angle(golfcar.transform.forward, originalBoost) > 5f) {
				golfcar.MoveRotation(Quaternion.RotateTowards(golfcar.rotation, Quaternion.LookRotation(boost, Vector3.up), 1000*Time.unscaledDeltaTime));
				golfcar.angularVelocity -= golfcar.angularVelocity.normalized * Time.deltaTime;
			}

			if (golfcar.velocity.magnitude > maxVelocity) {
				golfcar.velocity = golfcar.velocity.normalized*maxVelocity;
			}

			// From the second frame on, boost is the vector from the car to the hook target at
			// height 1. The pull and the turn therefore aim at that point, and the pull grows with
			// its distance.
			var t = hook2.targetPos;
			t.y = 1f;
			boost = t - golfcar.position;

			if (isAddingForce) {
				// MoveRetract is called only when the car's forward points within 90 degrees of
				// directly away from the target.
				if (Vector3.Angle(golfcar.transform.forward, -boost) < 90 && hook2.MoveRetract()) {
					isAddingForce = false;
					isReadyToShootHook = true;
					nextSlowTime = Time.time;
				}
				if (Vector3.Distance(golfcar.position, hook2.targetPos) < 3) {
					isReadyToShootHook = true;
					hook2.RetractPole();
					nextSlowTime = Time.time;
				}

				// The pull shrinks by 15 per second while force is being added; for example, 20
				// drops to 5 after one second.
				velocityAdd -= Time.deltaTime*useSpeed;
			}

			hook2.sourcePos = golfcar.transform.position;

			// Re-aiming is blocked for 0.3 s after launch unless the hook becomes ready sooner,
			// which sets nextSlowTime to now.
			if (Input.GetMouseButton(0) && Time.time > nextSlowTime) {
				currentState = Aiming();
			}

			yield return true;
		}
	}

	public bool IsStarted() { return timerStarted; }

	public void TriggerStart() {
		timer.ShowRestart();
		AudioManager.Instance.shortEffects.Play(sfxStartClip, (s) => {
			s.pitch = 0.5f;
			s.volume = 0.5f;
		});
		timerStarted = true;
		Debug.Log("Start");
	}

	public void TriggerCheckpoint() {
		// Freezes the timer display for three seconds of race time, because Update only redraws
		// while this countdown is below zero.
		roundTimeTimeout = roundTimeTimeoutDuration;
		Debug.Log("Checkpoint " + time);
	}

	/// <summary>
	/// Ignored unless the timer is running; adds the value returned by UncheckedFlags to the final
	/// time.
	/// </summary>
	public void TriggerFinish() {
		if (!timerStarted) { return; }
		timerStarted = false;
		time += flagManager.UncheckedFlags();
		Debug.Log("Goal " + time);
	}

	void FixMouse() {
	}

	void LateUpdate() {
		FixMouse();
	}

	void Update()
	{
		FixMouse();

		if(currentState != null) {
			currentState.MoveNext();
		}

		if (timerStarted) {
			time += Time.deltaTime;
			if (roundTimeTimeout >= 0) { roundTimeTimeout -= Time.deltaTime; }
		}
		var timespan = TimeSpan.FromSeconds(time);
		// The countdown starts at 0, so nothing is drawn before the start. Once it is below zero
		// the display shows seconds and the first two millisecond digits: 12.345 s becomes
		// "12345", then "1234". A minute or more shows 9999.
		if (roundTimeTimeout < 0) {
			if (timespan.Minutes > 0) { timer.SetText("9999"); }
			else { timer.SetText(string.Format("{0:00}{1:000}", timespan.Seconds, timespan.Milliseconds).Substring(0,4)); }
		}

		// Escape restarts the run by reloading the current scene.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
	}
}
