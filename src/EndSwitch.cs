/*
 * A switch that a player presses by walking into its trigger or by damaging it. On the first press
 * it plays an explosion, disables objects, strips illumination textures and plays sounds, then
 * half a second later raises the level alarm through LevelManager. _pressed keeps further presses
 * from restarting that sequence. The restart handler clears the flag, stops the routine and brings
 * back the disabled objects and the effect.
 */
using UnityEngine;

public class EndSwitch : DamageReceiver {
	
	[SerializeField] private GameObject[] _objectsToDisable;
	[SerializeField] private MeshRenderer[] _renderersToRemoveIllum;
	[SerializeField] private ParticleSystem _explosionEffect;
	[SerializeField] private AudioClip _powerDownSound;
	[SerializeField] private AudioClip _powerLoopSound;
	[SerializeField] private AudioClip _explosionSound;
	[SerializeField] private MultiAudioSource _audioSource;

    private bool _pressed = false;

    public bool isPressed { get { return _pressed; } }
	
	void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == LayerPresets.Player) {
			Press();
		}
	}
	
	public void Press() {
        if (!_pressed) {
            // The routine is started by its string name so that OnRestartLevel can stop it by the
            // same name.
            StartCoroutine("PressRoutine");
            _pressed = true;
		}
    }

    System.Collections.IEnumerator PressRoutine() {
        if (_explosionEffect != null) {
            _explosionEffect.Play();
        }
        foreach (GameObject objectToDisable in _objectsToDisable) {
            objectToDisable.SetActive(false);
        }
        foreach (MeshRenderer renderer in _renderersToRemoveIllum) {
            // renderer.material affects this renderer's own material instance, not the shared
            // asset.
            renderer.material.SetTexture("_Illum", null);
        }

        // Stopping the source first cuts off any looping sound before the two one-shots play
        // together.
        _audioSource.Stop();
        _audioSource.PlayOneShot(_explosionSound, 1);
        _audioSource.PlayOneShot(_powerDownSound, 1);
        // If the level restarts during this wait, the routine is stopped and the alarm is never
        // raised.
        yield return new WaitForSeconds(0.5f);

        LevelManager.instance.TriggerAlarm();
    }

    public override void InflictDamage(DamageInfo damageInfo) {
        if (damageInfo.attackingActor is Player) {
            Press();
        }
    }

    void OnRestartLevel() {
        // It only acts when the switch has been pressed, so restarts of an untouched switch do
        // nothing.
        if (_pressed) {
            _pressed = false;
            StopCoroutine("PressRoutine");
            foreach (GameObject objectToDisable in _objectsToDisable) {
                objectToDisable.SetActive(true);
            }
            if (_explosionEffect != null) {
                _explosionEffect.Stop();
                _explosionEffect.Clear();
            }
        }
    }
}
