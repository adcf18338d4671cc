using UnityEngine;

/// <summary>
/// Integrates non-2dgametoolkit audio source with Sound Manager
/// </summary>
public class ExternalSoundSource : MonoBehaviour
{
	 /// <summary>
	 /// Registers this object's audio source with SoundManager on Start and deregisters it on
	 /// destroy, skipping that step when no manager instance exists.
	 /// </summary>
	 void Start () 
	 {
		 SoundManager.instance.RegisterExternalSource( this.audio );
	 }
	 
	 public virtual void OnDestroy()
	 {
		 if(SoundManager.hasInstance)
		 {
			 SoundManager.instance.DeregisterExternalSource( this.audio );
		 }
	 }
}
