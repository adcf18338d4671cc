/*
 * Switches the siren on once, showing its effect objects and playing both animations and its
 * MultiAudioSource; repeat calls to Activate do nothing until OnRestartLevel resets it.
 */
using UnityEngine;

public class AlarmSiren : MonoBehaviour {

	public bool isActivated { get; private set; }

	[SerializeField] private GameObject[] _effectObjects;
	[SerializeField] private Animation _popoutAnimation;

	// Use this for initialization
	void Start () {
		isActivated = false;
		foreach (GameObject effect in _effectObjects) {
			effect.SetActive(false);
		}
	}

	public void Activate() {
		if (!isActivated) {
			isActivated = true;

			foreach (GameObject effect in _effectObjects) {
				effect.SetActive(true);
			}

			animation.Play();
			_popoutAnimation.Play ();

			GetComponent<MultiAudioSource>().Play();
		}
	}

	void OnRestartLevel() {
		isActivated = false;

		foreach (GameObject effect in _effectObjects) {
			effect.SetActive(false);
		}
		animation.Play();
		// Play, then Sample, then Stop poses the object at the first frame of its animation
		// without leaving it running, so the siren looks unactivated again.
		animation.Sample();
		animation.Stop();

		_popoutAnimation.Play();
		_popoutAnimation.Sample();
		_popoutAnimation.Stop();

		GetComponent<MultiAudioSource>().Stop ();
	}
}
