/*
 * Builds the race scene in code by creating each object, adding its components and filling their
 * inspector values, including private fields through reflection. Build is the entry point, and its
 * order matters: the audio, car, hook and timer must exist before CarGame is wired to them, and
 * carGame must exist before the start, checkpoint and finish lines copy it. Box, Add, Clip and
 * Clips are small factories that every builder shares. The static fields keep the pieces that
 * other code reads after loading, and each Build replaces them.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

// The race scene as the Unity editor would hold it: the objects, their scripts and their inspector values.
public static class RaceScene {
	/// <summary>
	/// The latest built car body, reassigned on every Build; the camera rig, the skid emitter and
	/// the hook are placed from its position.
	/// </summary>
	public static Rigidbody car;
	public static CarGame carGame;
	public static Timer timer;
	public static Hook hook;
	public static Windmill windmill;

	/// <summary>
	/// Ground, walls and the windmill are solid boxes; the lines and flags are trigger boxes. Along
	/// z, the start line is at 10, the flags at 35 and 60, the checkpoint at 90 and the finish at
	/// 150.
	/// </summary>
	public static void Build() {
		var ground = Box("Ground", new Vector3(0, -0.5f, 100), new Vector3(40, 1, 260), false);
		new GameObject("FlagManager").AddComponent<FlagManager>().ground = ground.transform;
		BuildAudio();
		BuildCar();
		BuildTimer();
		// Created after BuildAudio, BuildCar and BuildTimer but before the first Line call,
		// because Line stores this instance in each line's carGame field.
		carGame = new GameObject("CarGame").AddComponent<CarGame>();
		carGame.sfxStartClip = Clips("start");
		carGame.instantForceKickMagnitude = 2;
		// Of the three lines, only the finish line gets a sound clip (two seconds long); the start
		// and checkpoint lines pass null.
		var startLine = Line("Start line", 10, "Start", null);
		Flag(0, 0, 35);
		Flag(1, 12, 60);
		Line("Checkpoint", 90, "Checkpoint", null);
		Line("Finish line", 150, "Finish", Clip("finish", 2));
		Box("Tyre wall", new Vector3(-14, 1, 100), new Vector3(1, 4, 200), false);
		Box("Wall", new Vector3(-15, 1, 100), new Vector3(2, 4, 200), false);
		var windmillBox = Box("Windmill", new Vector3(15, 1, 0), new Vector3(2, 4, 2), false);
		windmillBox.AddComponent<Rigidbody>();
		windmill = windmillBox.AddComponent<Windmill>();
		windmill.rotationSpeed = 2;
		var rig = Add<SmoothFollow>("Camera rig", car.position, null);
		Set(rig, "startline", startLine, "target", car);
		// The camera sits 80 units above the car as a child of the rig. It looks straight down,
		// with screen-up along +z.
		var camera = Add<Camera>("Camera", car.position + Vector3.up * 80, rig.transform);
		camera.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
		// The hook field gets a bare aim-arrow transform, while hook2 gets the Hook component
		// built in BuildCar.
		Set(carGame, "timer", timer, "golfcar", car, "maxVelocity", 30f, "hook", new GameObject("Aim arrow").transform, "hook2", hook,
			"aimTimeScale", 0.2f, "normalTimeScale", 1f, "sepiaCameraEffect", camera.gameObject.AddComponent<SepiaTone>());
	}

	static void BuildAudio() {
		var audio = new GameObject("AudioManager");
		var music = audio.AddComponent<AudioSource>();
		music.clip = Clip("music", 120);
		// The music source, the pitch control, the low-pass filter and its control share this one
		// object, so they act on the same source. The cutoff control moves between 22000 at normal
		// speed and a slow-down amount of 20000.
		audio.AddComponent<AudioPitchToTimeScale>().amount = 0.5f;
		audio.AddComponent<AudioLowPassFilter>();
		var lowPass = audio.AddComponent<AudioLowPassToTimeScale>();
		lowPass.normalAmount = 22000;
		lowPass.slowDownAmount = 20000;
		var manager = audio.AddComponent<AudioManager>();
		manager.shortEffects = Pool("Short effects", 8, true, audio.transform);
		manager.voices = Pool("Voices", 2, false, audio.transform);
		Set(manager, "music", music);
	}

	/// <summary>
	/// Pools with skipIfPlaying true are built for short effects and false for voices. Each pool
	/// gets its own unparented prefab source at the origin.
	/// </summary>
	static AudioSources Pool(string name, int count, bool skipIfPlaying, Transform parent) {
		var pool = Add<AudioSources>(name, Vector3.zero, parent);
		Set(pool, "count", count, "skipIfPlaying", skipIfPlaying, "audioSourcePrefab", Add<AudioSource>(name + " prefab", Vector3.zero, null));
		return pool;
	}

	static void BuildCar() {
		car = Add<Rigidbody>("Golf cart", new Vector3(0, 0.5f, 0), null);
		// The drag curve runs from 0.5 at key 0.5 to 4 at key 1.
		Set(car.gameObject.AddComponent<Car>(), "dragCurve", new AnimationCurve(new Keyframe(0.5f, 0.5f), new Keyframe(1, 4)), "adjustTiltAngle", 20f, "adjustForce", 200f);
		var sound = car.gameObject.AddComponent<OnCollisionSound>();
		sound.onlyOnSolid = true;
		sound.clips = Clips("hit");
		var skid = Add<ParticleSystem>("Skid", car.position, car.transform).gameObject.AddComponent<SkidEmitter>();
		Set(skid, "target", car.transform);
		hook = Add<Hook>("Hook", car.position, null);
		hook.gameObject.AddComponent<Renderer>();
		var line = Add<LineRenderer>("Rope line", car.position, null);
		line.numPositions = 8;
		Set(hook, "sfxDown", Clips("hook down"), "sfxThrow", Clips("hook throw"), "lineRenderer", line,
			"grapplingAnchor", Add<Renderer>("Grappling anchor", car.position, null).transform, "mouseCursor", new GameObject("Mouse cursor").transform,
			"grapplingParticles", Add<ParticleSystem>("Grappling particles", car.position, null));
	}

	static void BuildTimer() {
		timer = new GameObject("Timer").AddComponent<Timer>();
		timer.pos0 = Add<TextMesh>("Digit 0", Vector3.zero, timer.transform);
		timer.pos1 = Add<TextMesh>("Digit 1", Vector3.zero, timer.transform);
		timer.pos2 = Add<TextMesh>("Digit 2", Vector3.zero, timer.transform);
		timer.pos3 = Add<TextMesh>("Digit 3", Vector3.zero, timer.transform);
		timer.posMid = Add<TextMesh>("Colon", Vector3.zero, timer.transform);
		timer.restart = Add<TextMesh>("Restart", Vector3.zero, timer.transform);
		timer.SetText("0000");
		timer.posMid.text = ":";
		timer.restart.text = "Escape: restart";
	}

	static StartLine Line(string name, float z, string kind, AudioClip clip) {
		// Lines are 40 wide and 2 deep, so they span the whole 40-wide ground.
		var line = Box(name, new Vector3(0, 1, z), new Vector3(40, 4, 2), true).AddComponent<StartLine>();
		line.sfxClip = clip;
		// The kind string names a bool field on StartLine, such as "Start", "Finish" or
		// "Checkpoint", and that field is set to true. The confetti particle system is a child of
		// the line.
		Set(line, kind, true, "carGame", carGame, "particles", new List<ParticleSystem> { Add<ParticleSystem>(name + " confetti", line.transform.position, line.transform) });
		return line;
	}

	static void Flag(int index, float x, float z) {
		var flag = Box("Flag " + index, new Vector3(x, 1, z), new Vector3(8, 4, 2), true).AddComponent<Flag>();
		flag.index = index;
		Set(flag, "sfxDropStart", Clips("flag drop start"), "sfxDropEnd", Clips("flag drop end"),
			"leftFlag", new GameObject("Left flag").transform, "rightFlag", new GameObject("Right flag").transform,
			"leftFX", Add<ParticleSystem>("Left flag effect", flag.transform.position, flag.transform).transform,
			"rightFX", Add<ParticleSystem>("Right flag effect", flag.transform.position, flag.transform).transform);
	}

	/// <summary>
	/// Returns the GameObject so callers can add more components. With trigger false the collider
	/// blocks the car; with true it only reports overlaps.
	/// </summary>
	static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger) {
		var box = Add<Collider>(name, position, null);
		box.transform.localScale = size;
		box.isTrigger = trigger;
		return box.gameObject;
	}

	/// <summary>
	/// The position is set before parenting. Unity keeps the world position when the parent
	/// changes, so the given position is in world space.
	/// </summary>
	static T Add<T>(string name, Vector3 position, Transform parent) where T : Component, new() {
		var go = new GameObject(name);
		go.transform.position = position;
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// AudioClip.Create takes a sample count, so the length in seconds is multiplied by the 44100
	/// Hz rate. For example, 0.5 s gives 22050 samples of mono, non-streamed audio.
	/// </summary>
	static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	static List<AudioClip> Clips(string name) => new List<AudioClip> { Clip(name, 0.5f) };

	// Sets inspector values, private [SerializeField] fields included: pairs of field name and value.
	public static void Set(object target, params object[] fieldsAndValues) {
		// The arguments must alternate between a field name and a value. An odd count runs past
		// the end of the array, and a name with no matching instance field makes GetField return
		// null, so SetValue then throws.
		for (int i = 0; i < fieldsAndValues.Length; i += 2) {
			target.GetType().GetField((string)fieldsAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fieldsAndValues[i + 1]);
		}
	}
}
