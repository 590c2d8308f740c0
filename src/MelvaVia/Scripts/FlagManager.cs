/*
 * Tracks the flags registered for a race and counts how many remain unchecked. StartRace raises
 * OnStartRace before resetting every flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlagManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake with no duplicate check, so the last FlagManager to wake becomes the Instance.
	/// </summary>
	public static FlagManager Instance;
	public Transform ground;

	/// <summary>
	/// Stays null until the first RegisterFlag, so StartRace, UncheckedFlags and RaceFinished throw
	/// if no flag has registered.
	/// </summary>
	List<Flag> flags;
	int lastIndex = -1;

	public event Action OnStartRace;

	void Awake() {
		Instance = this;
	}

	public void StartRace() {
		// Listeners, such as AudioManager's music start, run before the flags are reset.
		if (OnStartRace != null) { OnStartRace(); }
		lastIndex = -1;
		foreach(var flag in flags) {
			flag.StartRace();
		}
	}

	public void RegisterFlag(Flag flag) {
		if (flags == null) { flags = new List<Flag>(); }
		flags.Add(flag);
	}

	public bool CheckFlag(Flag flag) {
		return true;
	}

	public int UncheckedFlags() {
		int count = 0;
		foreach(var flag in flags) {
			if (!flag.IsChecked()) { count++; }
		}
		return count;
	}

	public bool RaceFinished() {
		return lastIndex == flags.Count-1;
	}

	void Update() {
		
	}
}
