/*
 * Plays the race scene through mouse, key and frame input, then checks its effects through scene
 * objects, private fields and text written to the console. The constructor captures console
 * output, resets time, input and platform flags, installs RaceScene.Build as scene 0, loads it and
 * runs one frame. Press, Move, Release and Shoot must run in that order to make one drag. Lines
 * and FramesUntil search the captured log by line prefix. Parallel runs are turned off because the
 * engine's time, input, scene and console state is global and shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the race scene and plays it as the host does: input and frames.
public class RaceTests : IDisposable {
	/// <summary>
	/// Kept so Dispose can put back the console that the constructor replaces.
	/// </summary>
	readonly TextWriter console = Console.Out;
	/// <summary>
	/// Every log line of the test gathers here. It is not cleared when a test reloads the scene, so
	/// counts cover all loads within one test.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	static Rigidbody Car => RaceScene.car;
	static AudioSource Music => AudioManager.Instance.GetComponent<AudioSource>();
	static string Digits => RaceScene.timer.pos0.text + RaceScene.timer.pos1.text + RaceScene.timer.pos2.text + RaceScene.timer.pos3.text;

	public RaceTests() {
		Console.SetOut(output);
		Input.SetMouseButton(0, false);
		Time.timeScale = 1;
		Time.fixedDeltaTime = 0.02f;
		Application.isMobilePlatform = false;
		// Each test rebuilds the scene, so the RaceScene statics point at fresh objects.
		SceneManager.scenes[0] = RaceScene.Build;
		SceneManager.LoadScene(0);
		Frames(1);
	}

	public void Dispose() { Console.SetOut(console); }

	static void Frames(int count) {
		for (int i = 0; i < count; i++) { Application.RunFrame(); }
	}

	static void Press(float x, float y) {
		Input.mousePosition = new Vector3(x, y, 0);
		Input.SetMouseButton(0, true);
		// Two frames after pressing let the game notice the press before the mouse moves.
		Frames(2);
	}

	static void Move(float x, float y, int frames) {
		Input.mousePosition = new Vector3(x, y, 0);
		Frames(frames);
	}

	static void Release(int wait) {
		Input.SetMouseButton(0, false);
		Frames(1 + wait);
	}

	static void Shoot(float x, float y, int wait) {
		// Every shot starts its drag at (400, 300). The end point sets the aim, for example (400,
		// 0) drags straight down.
		Press(400, 300);
		Move(x, y, 10);
		Release(wait);
	}

	/// <summary>
	/// The prefix test is case-sensitive, so "Start" and "sound start" count different lines.
	/// "Start" also matches any longer word that begins with it.
	/// </summary>
	string[] Lines(string start) => output.ToString().Split('\n').Where(l => l.StartsWith(start)).ToArray();

	void FramesUntil(string start) {
		// Stops after 600 frames without failing; the assertions that follow catch a missing line.
		for (int i = 0; i < 600 && Lines(start).Length == 0; i++) { Frames(1); }
	}

	/// <summary>
	/// Finds only non-public instance fields; a public field name gives a null FieldInfo.
	/// </summary>
	static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	static AudioClip Clip(float seconds) => AudioClip.Create("test", (int)(seconds * 44100), 1, 44100, false);

	[Fact]
	public void LoadingSetsUpTheManagersPoolsFlagsAndTimer() {
		Assert.True(FlagManager.Instance != null && AudioManager.Instance != null);
		Assert.Equal(2, FlagManager.Instance.UncheckedFlags());
		foreach (var (pool, count) in new[] { (AudioManager.Instance.shortEffects, 8), (AudioManager.Instance.voices, 2) }) {
			var sources = new List<AudioSource>();
			pool.ForAll(sources.Add);
			// Counts distinct sources parented to the pool: 8 for short effects and 2 for voices,
			// matching the counts in RaceScene.
			Assert.Equal(count, sources.Distinct().Count(s => s.transform.parent == pool.transform));
		}
		// The restart hint stays clear until the race starts.
		Assert.Equal(Color.clear, RaceScene.timer.restart.color);
	}

	[Fact]
	public void AimingSlowsTimeTintsTurnsTheCarAndStretchesTheHook() {
		Frames(30);
		Assert.Equal(RaceScene.timer.normalColor, RaceScene.timer.pos0.color);
		Press(400, 300);
		// The drag goes down and to the left from the press point, and the car is asserted to face
		// +x and +z, the opposite way. Time scale 0.2 is the scene's aimTimeScale.
		Move(200, 100, 30);
		Assert.Equal(0.2f, Time.timeScale);
		Assert.True(Camera.main.GetComponent<SepiaTone>().amount > 0.1f && Camera.main.fieldOfView < 60);
		Assert.True(Car.transform.forward.x > 0.5f && Car.transform.forward.z > 0.5f);
		Assert.True(RaceScene.hook.transform.localScale.z > 10);
		Assert.Equal(RaceScene.timer.slowColor, RaceScene.timer.pos0.color);
	}

	[Theory]
	[InlineData(false, false, 0, 1)]
	[InlineData(true, false, 0, -1)]
	[InlineData(false, true, 1, 1)]
	public void ReleasingShootsTheCarByTheDragAndTheHookRetracts(bool direct, bool mobile, int signX, int signZ) {
		RaceScene.carGame.useDirectMouseAim = direct;
		Application.isMobilePlatform = mobile;
		Press(600, 300);
		Move(400, 100, 10);
		Release(1);
		Assert.Equal((signX, signZ), (Math.Sign(Math.Round(Car.velocity.x)), Math.Sign(Car.velocity.z)));
		// The upper bound is just above the scene's maxVelocity of 30.
		Assert.InRange(Car.velocity.magnitude, 29, 30.001f);
		Assert.False(RaceScene.hook.didRetractPole);
		Frames(120);
		Assert.True(RaceScene.hook.didRetractPole);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void CrossingTheStartLineStartsTheRaceOnce() {
		Shoot(400, 0, 120);
		Assert.Single(Lines("Start"));
		Assert.Single(Lines("sound start"));
		Assert.True(RaceScene.carGame.IsStarted() && Music.isPlaying);
		Assert.Equal(Color.white, RaceScene.timer.restart.color);
		// Dragging up sends the car back behind the start line at z 10, where it crosses the line
		// again. Only one "Start" line may still appear.
		Shoot(400, 599, 300);
		Assert.True(Car.position.z < 10);
		Assert.Single(Lines("Start"));
		Assert.True(Camera.main.transform.position.z > Car.position.z + 8);
	}

	[Fact]
	public void PassingAFlagChecksItOnce() {
		var flag = Field<List<Flag>>(FlagManager.Instance, "flags").Single(f => f.index == 0);
		Shoot(400, 0, 0);
		FramesUntil("Flag 0");
		Assert.True(flag.IsChecked());
		Assert.False(Field<Transform>(flag, "leftFlag").gameObject.activeSelf || Field<Transform>(flag, "rightFlag").gameObject.activeSelf);
		Assert.Single(Lines("sound flag drop start"));
		// The drop-end sound must arrive after frame 17 and by frame 19.
		Frames(17);
		Assert.Empty(Lines("sound flag drop end"));
		Frames(2);
		Assert.Single(Lines("sound flag drop end"));
		Frames(300);
		// Driving back below z 30 recrosses flag 0 at z 35 without logging it again.
		Shoot(400, 599, 300);
		Assert.True(Car.position.z < 30);
		Assert.Single(Lines("Flag 0"));
		FlagManager.Instance.StartRace();
		// StartRace raises both flag halves that the check had hidden.
		Assert.True(Field<Transform>(flag, "leftFlag").gameObject.activeSelf && Field<Transform>(flag, "rightFlag").gameObject.activeSelf);
	}

	[Fact]
	public void TheCheckpointHoldsTheSplitForThreeSeconds() {
		Shoot(400, 50, 300);
		Shoot(400, 0, 0);
		FramesUntil("Checkpoint");
		var split = Digits;
		// The shown digits must hold for 170 frames and change by frame 190.
		Frames(170);
		Assert.Equal(split, Digits);
		Frames(20);
		Assert.NotEqual(split, Digits);
	}

	[Fact]
	public void TheFinishAddsASecondPerMissedFlagAndStopsTheClock() {
		Shoot(400, 50, 0);
		FramesUntil("Start");
		float start = Time.time;
		Frames(300);
		Shoot(400, 0, 300);
		Shoot(400, 0, 0);
		FramesUntil("Goal");
		// Substring(5) drops the "Goal " prefix. The expected total is the elapsed time plus one
		// second, so this path checks one of the two flags and misses the other.
		float goal = float.Parse(Lines("Goal")[0].Substring(5));
		Assert.Equal(Time.time - start + 1, goal, 0.02f);
		Assert.Single(Lines("sound finish"));
		var digits = Digits;
		Frames(300);
		Assert.Equal(digits, Digits);
		Shoot(400, 599, 300);
		Assert.True(Car.position.z < 150);
		Assert.Single(Lines("Goal"));
	}

	[Fact]
	public void TheTimerShowsSecondsAndHundredthsThen9999PastAMinute() {
		Shoot(400, 100, 0);
		for (int i = 0; i < 3700; i++) {
			Frames(1);
			double time = Field<float>(RaceScene.carGame, "time");
			// Below a minute the digits are hundredths in four places. For example, 12.345 s gives
			// 1234 and reads "1234"; at 60 s or more the display stays "9999".
			Assert.Equal(time < 60 ? ((int)(time * 100)).ToString("0000") : "9999", Digits);
		}
	}

	[Fact]
	public void EscapeReloadsTheSceneAndANewRaceCanStart() {
		var flagManager = FlagManager.Instance;
		var audioManager = AudioManager.Instance;
		Shoot(400, 0, 60);
		Input.PressKey(KeyCode.Escape);
		Frames(2);
		// Destroyed managers compare equal to null. The new car starts at z 0.
		Assert.True(flagManager == null && audioManager == null && Car.position.z == 0);
		Assert.True(FlagManager.Instance != null && AudioManager.Instance != null);
		Shoot(400, 0, 60);
		// The log keeps the first race's line, so two lines mean the second race started.
		Assert.Equal(2, Lines("Start").Length);
		Assert.True(Music.isPlaying);
	}

	[Fact]
	public void HittingTheWallPlaysOneHitSoundByItsSpeedAndNothingElseDoes() {
		Shoot(800, 300, 0);
		FramesUntil("sound hit");
		float speed = Car.velocity.magnitude;
		Frames(60);
		var hit = Assert.Single(Lines("sound hit"));
		// The fourth space-separated word is the hit volume. For example, a speed of 28 expects
		// (28 − 3) / 50 = 0.5, within 0.12.
		Assert.Equal((speed - 3) / 50, float.Parse(hit.Split(' ')[3], System.Globalization.CultureInfo.InvariantCulture), 0.12f);
		SceneManager.LoadScene(0);
		Frames(1);
		// A threshold of 100 is above the car's top speed of about 30, so this wall hit stays
		// silent. The next shot goes the other way past the windmill at x 15. The single hit line
		// is still the first one from the log.
		Car.GetComponent<OnCollisionSound>().velocityThreshold = 100;
		Shoot(800, 300, 60);
		SceneManager.LoadScene(0);
		Frames(1);
		Shoot(0, 300, 60);
		Assert.True(Car.position.x > 15);
		Assert.Single(Lines("sound hit"));
	}

	[Fact]
	public void TheSkidTrailEmitsOnTheGroundAndPausesPastItsEdge() {
		var skid = Car.GetComponentInChildren<ParticleSystem>();
		Frames(1);
		Assert.True(skid.isEmitting);
		Shoot(0, 300, 20);
		Assert.True(skid.isEmitting && Vector3.Angle(skid.transform.forward, Car.transform.forward) < 10);
		Frames(100);
		// The ground is 40 wide and centred on x 0, so x above 20 is past its edge.
		Assert.True(Car.position.x > 20);
		Assert.False(skid.isEmitting);
	}

	[Fact]
	public void TheWindmillSpinsUpToItsSpeedAndHoldsThere() {
		var windmill = RaceScene.windmill.GetComponent<Rigidbody>();
		Frames(90);
		for (int i = 0; i < 60; i++) {
			Frames(1);
			// The expected value 2 is the windmill's rotationSpeed.
			Assert.Equal(2, windmill.angularVelocity.magnitude, 0.05f);
		}
	}

	[Fact]
	public void MusicPitchAndCutoffDropWhileAimingAndComeBack() {
		var filter = AudioManager.Instance.GetComponent<AudioLowPassFilter>();
		Shoot(400, 50, 60);
		Assert.Equal((1f, 22000f), (Music.pitch, filter.cutoffFrequency));
		Press(400, 300);
		Move(400, 0, 20);
		Assert.Equal(0.6f, Music.pitch, 0.001f);
		// 0.6 and 6000 equal 1 − 0.5 × 0.8 and 22000 − 20000 × 0.8. These are the scene's pitch
		// amount and cutoff range, scaled by how far time scale 0.2 sits below 1.
		Assert.Equal(6000, filter.cutoffFrequency, 1f);
		Release(30);
		Assert.Equal((1f, 22000f), (Music.pitch, filter.cutoffFrequency));
	}

	[Fact]
	public void TheCarTurnsUprightAndItsDragFollowsItsSideways() {
		// Tips the car 60° about z; after 18 frames it must be within 20° of upright.
		Car.rotation = Quaternion.AngleAxis(60, Vector3.forward);
		Frames(18);
		Assert.True(Vector3.Angle(Car.transform.up, Vector3.up) < 20);
		Car.rotation = Quaternion.identity;
		Car.angularVelocity = Vector3.zero;
		Shoot(400, 0, 30);
		// A straight run keeps drag inside the lower part of the drag curve. A sideways drag
		// reaches its top key of 4.
		Assert.InRange(Car.drag, 0.5f, 1);
		Press(400, 300);
		Move(0, 300, 10);
		Assert.Equal(4, Car.drag);
	}

	[Fact]
	public void ThePoolsTakeSourcesInTurnSkipBusyOnesAvoidRepeatsAndGlitch() {
		var voices = AudioManager.Instance.voices;
		var effects = AudioManager.Instance.shortEffects;
		var first = voices.Play(Clip(10), s => { });
		voices.Play(Clip(10), s => { });
		// The voice pool has two sources, so the third play wraps round to the first.
		Assert.Same(first, voices.Play(Clip(10), s => { }));
		RaceScene.Set(voices, "audioSourcePrefab", null);
		// Clearing the prefab must not stop the pool from playing on the sources it already has.
		Assert.NotNull(voices.Play(Clip(1), s => { }));
		var sources = new List<AudioSource> { effects.Play(Clip(10), s => { }) };
		for (int i = 0; i < 8; i++) {
			sources.Add(effects.Play(Clip(0.001f), s => { }));
			Frames(1);
		}
		Assert.Equal(8, sources.Distinct().Count());
		// The first short effect plays a 10 s clip, so a pool that skips busy sources never hands
		// it out again. The eight plays then spread over distinct sources.
		Assert.DoesNotContain(sources[0], sources.Skip(1));
		var clips = new List<AudioClip> { Clip(1), Clip(1) };
		AudioClip last = null;
		for (int i = 0; i < 20; i++) {
			var clip = voices.Play(clips, s => { }, false).clip;
			Assert.NotSame(last, clip);
			last = clip;
		}
		bool jumped = false;
		for (int i = 0; i < 20 && !jumped; i++) {
			var src = effects.PlayGlitch(new List<AudioClip> { Clip(1) }, s => { });
			// A glitch shows as playback time going backward while the clip still plays. The test
			// tries up to 20 glitch plays to see one.
			for (float time = 0; src.isPlaying && !jumped; time = src.time) {
				Frames(1);
				jumped = src.isPlaying && src.time < time;
			}
		}
		Assert.True(jumped);
	}

	[Fact]
	public void WithStraightOffTheRopeLiesAlongTheGround() {
		Press(400, 300);
		Move(400, 100, 20);
		RaceScene.Set(RaceScene.hook, "straight", false);
		Frames(1);
		var line = Field<LineRenderer>(RaceScene.hook, "lineRenderer");
		for (int i = 0; i < line.numPositions; i++) {
			// With straight off, all eight rope points lie at height 2 and step forward in z.
			Assert.Equal(2, line.GetPosition(i).y, 0.001f);
			Assert.True(i == 0 || line.GetPosition(i).z > line.GetPosition(i - 1).z);
		}
	}
}
