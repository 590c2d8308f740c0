/*
 * Registers RaceScene.Build as scene 0 and loads it, then reads standard input line by line: each
 * command sets mouse or key input and runs one or more frames, and each accepted command prints
 * the frame count, time, time scale, car position and speed, and the four timer texts.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part: loads the race scene, then plays it frame by frame on commands read from standard input.
class Program {
	static int frame;

	static void Main() {
		SceneManager.scenes[0] = RaceScene.Build;
		// No frame is running yet, so LoadScene builds the scene at once instead of waiting for
		// the end of a frame.
		SceneManager.LoadScene(0);
		string line;
		while ((line = Console.ReadLine()) != null) {
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # are skipped with no frame and no output.
			if (words.Length == 0 || words[0].StartsWith("#")) { continue; }
			if (!Run(words)) {
				Console.Error.WriteLine("cannot read: " + line);
				continue;
			}
			var t = RaceScene.timer;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0} time {1:0.00} scale {2:0.00} car {3} speed {4:0.0} timer {5}{6}{7}{8}",
				frame, Time.time, Time.timeScale, RaceScene.car.position, RaceScene.car.velocity.magnitude, t.pos0.text, t.pos1.text, t.pos2.text, t.pos3.text));
		}
	}

	static bool Run(string[] words) {
		int frames = 1;
		float x = 0, y = 0;
		// point is true only for exactly three words whose last two parse as invariant-culture
		// floats, as in "down 400 300".
		bool point = words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
		if (words[0] == "down" || words[0] == "move" || words[0] == "up") {
			if (!point) { return false; }
			Input.mousePosition = new Vector3(x, y, 0);
			// "move" keeps the button's held state, while "up" releases button 0, which raises an
			// up edge only if it was held.
			if (words[0] != "move") { Input.SetMouseButton(0, words[0] == "down"); }
		} else if (words[0] == "wait") {
			// "wait 0" is accepted: it runs no frame but still prints the state.
			if (words.Length != 2 || !int.TryParse(words[1], out frames) || frames < 0) { return false; }
		} else if (words[0] == "escape" && words.Length == 1) {
			Input.PressKey(KeyCode.Escape);
		} else {
			return false;
		}
		// Commands other than wait run exactly one frame.
		for (int i = 0; i < frames; i++) {
			Application.RunFrame();
			frame++;
		}
		return true;
	}
}
