/*
 * Keeps one shared instance that holds the sound-effect and voice source pools and the music
 * source, and starts the music when the race begins.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
	public static AudioManager Instance;

	public AudioSources shortEffects;
	public AudioSources voices;
	[SerializeField] AudioSource music;

	public void Awake() {
		// A second copy destroys its own object, so the first copy created stays the Instance.
		if (Instance != null) { 
			Debug.Log("Destroying new audiomanager");
			Destroy(gameObject); 
			return; 
		}
		transform.parent = null;
		Debug.Log("Setting don't destroy on load");
		Instance = this;

		// FlagManager.Instance must already be set when this Awake runs, or this line throws.
		FlagManager.Instance.OnStartRace += () => {
			music.Play();
			Debug.Log("aslgkhsdg");
		};
	}
}
