/*
 * Drives the attached low-pass filter's cutoff from the game's time scale, so the cutoff drops as
 * time slows.
 */
using UnityEngine;

[RequireComponent(typeof(AudioLowPassFilter))]
public class AudioLowPassToTimeScale : MonoBehaviour {
  public float normalAmount;
  public float slowDownAmount;

  private AudioLowPassFilter filter;

  void Awake() {
    filter = GetComponent<AudioLowPassFilter>();
  }

  void Update() {
    // Example: normalAmount 22000, slowDownAmount 20000 and timeScale 0.5 give 22000 - 20000*0.5 =
    // 12000.
    filter.cutoffFrequency = normalAmount - slowDownAmount * (1f - Time.timeScale);
  }
}
