/*
 * A trigger zone that, when any collider enters, acts as start, checkpoint and/or finish according
 * to its flags, reports this to carGame, and then plays its particles, which Awake pauses until
 * then.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartLine : MonoBehaviour {
	public AudioClip sfxClip;
	[SerializeField] List<ParticleSystem> particles;
	[SerializeField] CarGame carGame;
	[SerializeField] private bool Checkpoint;
	[SerializeField] private bool Start;
	[SerializeField] private bool Finish;

	private void Awake(){
		for (int i = 0; i < particles.Count; i++) {
			particles[i].Pause();
		}
	}

	void OnTriggerEnter(){
		// Skipped once the race has started, so entering the start zone again does not restart it.
		if(Start && !carGame.IsStarted() ){
			FlagManager.Instance.StartRace();
			carGame.TriggerStart();
		}

		if(Checkpoint){
			carGame.TriggerCheckpoint();
		}

		if (Finish) {
			carGame.TriggerFinish();
			AudioManager.Instance.shortEffects.Play(sfxClip, s => {
				s.volume = 0.1f;
			}
			);
		}

		for (int i = 0; i < particles.Count; i++) {
			particles[i].Play();
		}
	}
}
