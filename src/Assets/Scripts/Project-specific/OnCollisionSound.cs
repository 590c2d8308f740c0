/*
 * Plays a sound from clips through the shared short-effects player when a collision is fast
 * enough. The volume rises with impact speed, and impacts below the object are quieter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OnCollisionSound : MonoBehaviour
{
	public bool onlyOnSolid = false;
	private float nextSound = 0;

	public List<AudioClip> clips;
	public float volume = 1f;
	public float velocityThreshold = 3f;
	public float velocityMaxVolume = 50f;

	void OnCollisionEnter(Collision col)
	{
		// When onlyOnSolid is set, hits against anything with a Rigidbody stay silent.
		if(onlyOnSolid && col.rigidbody != null){
			return;
		}
		float vol = col.relativeVelocity.magnitude;
		if (vol > velocityThreshold) {
			if (Time.time < nextSound) {
				return;
			}

			// Allows at most one sound every 0.06 seconds.
			nextSound = Time.time + 0.06f;
			// With the defaults, a speed of 28 gives (28-3)/50 = 0.5, plus a random ±0.1.
			vol = ((vol - velocityThreshold) / velocityMaxVolume) + UnityEngine.Random.Range(-0.1f,0.1f);
			float bottomMargin = 0.2f;
			// A contact more than 0.2 below the pivot cuts the volume to a tenth.
			if(col.contacts[0].point.y < transform.position.y - bottomMargin){
				vol *= 0.1f;
			}
			AudioManager.Instance.shortEffects.Play(clips, s => {
				s.volume = vol * volume;
				s.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
			}
			);
		}
	}
}
