/*
 * Keeps a fixed pool of 2D audio sources as children and hands them out in turn, so several short
 * sounds can overlap without cutting each other off. Awake builds the pool. The Play overloads
 * pick a clip and the next source, reset that source to defaults, and let the caller's modifier
 * adjust it before playback. The glitch coroutine then jumps the returned source backwards a few
 * times while its clip plays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSources : MonoBehaviour {
	[SerializeField] bool warnWhenClipping;
	[SerializeField] int count = 1;
	[SerializeField] AudioSource audioSourcePrefab;
	[SerializeField] bool skipIfPlaying;

	AudioSource[] audioSources;
	int index;
	AudioClip lastNonRepeatClip;

	/// <summary>
	/// Creates count sources, cloned from the prefab when one is set or bare otherwise, and parents
	/// them here. Play and ForAll index this array, so they must run after Awake.
	/// </summary>
	public void Awake() {
		audioSources = new AudioSource[count];
		for(int i=0; i<audioSources.Length; i++) {
			AudioSource source;
			GameObject child;
			if (audioSourcePrefab != null) {
				source = Instantiate(audioSourcePrefab);
				source.spatialBlend = 0f;
				source.pitch = 1f;
				child = source.gameObject;
			} else {
				child = new GameObject();
				source = child.AddComponent<AudioSource>();
				source.spatialBlend = 0f;
				source.pitch = 1f;
			}
			child.name = "Audio Source #"+i+" from "+gameObject.name;
			child.transform.parent = transform;

			audioSources[i] = source;
		}
	}

	public void ForAll(System.Action<AudioSource> modifier) {
		for(int i=0; i<audioSources.Length; i++) {
			modifier(audioSources[i]);
		}
	}

	public AudioSource Play(List<AudioClip> clips, System.Action<AudioSource> modifier, bool canRepeat = true) {
		if (clips.Count == 0) { return null; }
		int ind = Random.Range(0, clips.Count);
		AudioClip clip = clips[ind];
		// With canRepeat false, this tries up to four following clips while the pick equals the
		// last non-repeat clip; i = 0 gives the same clip again. With clips A, B, C, last = B and
		// B drawn, i = 1 moves to C. A list with one clip still repeats.
		if (!canRepeat) {
			for(int i=0; i<5; i++) {
				if (clip == lastNonRepeatClip) {
					clip = clips[(ind + i)%clips.Count];
				}
			}
			lastNonRepeatClip = clip;
		}
		return Play(clip, modifier);
	}

	public AudioSource Play(AudioClip clip, System.Action<AudioSource> modifier, bool canRepeat = true) {
		if (clip == null) { return null; }
		AudioSource src = audioSources[index];
		if (src.isPlaying && warnWhenClipping) {
		}

		// Sources are reused, so every setting a previous modifier may have changed is reset here.
		// This caller's modifier runs last and can override any of it.
		src.clip = clip;
		src.pitch = 1f;
		src.spatialBlend = 0f; // no surround
		src.panStereo = 0f; // middle
		src.time = 0;
		src.volume = 0.95f;
		if (audioSourcePrefab != null) {
			src.outputAudioMixerGroup = audioSourcePrefab.outputAudioMixerGroup;
			src.priority = audioSourcePrefab.priority;
		}
		modifier(src);
		src.Play();
		// Moves past busy sources, at most count steps. If all are busy, the index wraps back to
		// where it began; for example, count 4 from index 2 goes 3, 0, 1, 2.
		if (skipIfPlaying) {
			int count = this.count;
			while (audioSources[index].isPlaying && count > 0) {
				index = (index+1)%audioSources.Length;
				count--;
			}
			if (count <= 0 && warnWhenClipping) {
			}
		} else {
			index = (index+1)%audioSources.Length;
		}

		return src;
	}

	public AudioSource PlayGlitch(List<AudioClip> clip, System.Action<AudioSource> modifier) {
		var source = Play(clip, modifier, false);
		StartCoroutine(GlitchAudio(source));
		return source;
	}

	/// <summary>
	/// Waits frame by frame until playback passes glitchPct of the clip, then jumps back
	/// glitchLength of the clip, 0 to 6 times. A 2 s clip with 0.3 and 0.05 jumps from 0.6 s back
	/// to 0.5 s. It stops early if the source stops or Play gives it another clip.
	/// </summary>
	public IEnumerator GlitchAudio(AudioSource src) {
		var c = src.clip;
		int repeats = Random.Range(0, 7);
		float glitchPct = Random.Range(0.2f, 0.4f);
		float glitchLength = Random.Range(0.03f, 0.1f);
		while (src.clip == c && src.isPlaying && repeats > 0) {
			if (src.time/src.clip.length > glitchPct) {
				src.time = Mathf.Max(0.001f, src.time - glitchLength*src.clip.length);
				if (Random.Range(0f, 1f) > 0.7f) {
					src.pitch *= Random.Range(1.05f, 1.1f);
				}
				repeats--;
			}
			yield return null;
		}

		// About one run in five adds a second phase of 2 or 3 jumps later in the clip, past 60 to
		// 90 percent of it.
		if (Random.Range(0f, 1f) > 0.8f) {
			repeats = Random.Range(2, 4);
			glitchPct = Random.Range(0.6f, 0.9f);
			while (src.clip == c && src.isPlaying && repeats > 0) {
				if (src.time/src.clip.length > glitchPct) {
					src.time -= glitchLength*src.clip.length;
					src.time = Mathf.Max(0.05f, src.time);
					if (Random.Range(0f, 1f) > 0.7f) {
						src.pitch *= Random.Range(1.05f, 1.1f);
					}
					repeats--;
				}
				yield return null;
			}
		}
	}
}
