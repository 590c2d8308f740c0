/*
 * Lowers the attached source's pitch as time slows, and only while the source is playing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioPitchToTimeScale : MonoBehaviour {
  public float amount;

  private AudioSource audioSrc;
  private float basePitch;
  private bool didSetBasePitch;

  private void Awake () {
    audioSrc = GetComponent<AudioSource>();
  }

  private void Update () {
    if (audioSrc.isPlaying) {
      if (!didSetBasePitch) {
		didSetBasePitch = true;
		basePitch = audioSrc.pitch;
      }
      // Pitch falls linearly with lost time scale: amount 0.5 at timeScale 0.2 gives 1 - 0.8*0.5 =
      // 0.6, and at timeScale 1 the pitch is 1.
      audioSrc.pitch = 1f - ((1f - Time.timeScale) * amount);
    } else {
      didSetBasePitch = false;
    }
  }
}
