/*
 * A gate of two flag markers that the race counts once. On start it registers with the FlagManager
 * and points its particle effects' collision at the manager's ground. When any collider enters its
 * trigger, it asks the manager to check it. If the manager accepts, the markers hide, two drop
 * sounds play 0.3 s apart and both particle effects burst. StartRace shows the markers and clears
 * the check again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flag : MonoBehaviour {

    [SerializeField] List<AudioClip> sfxDropStart;
    [SerializeField] List<AudioClip> sfxDropEnd;
	[SerializeField] FlagManager flagManager;

	[SerializeField] Transform leftFlag;
	[SerializeField] Transform rightFlag;
	[SerializeField] Transform leftFX;
	[SerializeField] Transform rightFX;

    public int index;
	bool isChecked;

    void Start() {
		if (flagManager == null) { flagManager = FlagManager.Instance; }
		flagManager.RegisterFlag(this);

		rightFX.GetComponent<ParticleSystem>().collision.SetPlane(0, flagManager.ground);
		leftFX.GetComponent<ParticleSystem>().collision.SetPlane(0, flagManager.ground);
    }

	public bool IsChecked() { return isChecked; }

	public void StartRace() {
		isChecked = false;
		leftFlag.gameObject.SetActive(true);
		rightFlag.gameObject.SetActive(true);
	}

    IEnumerator DelayedDropSound() {
        yield return new WaitForSeconds(0.3f);
        AudioManager.Instance.shortEffects.Play(sfxDropEnd, (s) => {
            s.volume = UnityEngine.Random.Range(0.5f, 0.8f);
            s.pitch = UnityEngine.Random.Range(0.7f, 1.1f);
        });
    }

	void OnTriggerEnter(Collider other) {
		// Once checked, further entries are ignored until StartRace. A refused check leaves the
		// flag unchecked, so a later entry can try again.
		if (isChecked) { return; }
		isChecked = flagManager.CheckFlag(this);
		if (isChecked) {
			leftFlag.gameObject.SetActive(false);
			rightFlag.gameObject.SetActive(false);
		    Debug.Log("Flag " + index);
            AudioManager.Instance.shortEffects.Play(sfxDropStart, (s) => {
                s.volume = UnityEngine.Random.Range(0.15f, 0.25f);
                s.pitch = UnityEngine.Random.Range(0.7f, 1.1f);
            });
            StartCoroutine(DelayedDropSound());

			leftFX.GetComponent<ParticleSystem>().Play();
			rightFX.GetComponent<ParticleSystem>().Play();
		}
	}
}
