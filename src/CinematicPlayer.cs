/*
 * Sets up a character for cinematics: at start it tints its mesh with player one's or player two's
 * default colours, exposes its Animation, and shows one weapon object at a time.
 */
using UnityEngine;

public class CinematicPlayer : MonoBehaviour 
{
	[SerializeField]
	Animation _playerAnim;
	
	[SerializeField]
	GameObject[] _weapons;

	[SerializeField]
	Renderer _characterMesh;

	[SerializeField]
	int _playerIndex = 0;

	public Animation anim
	{
		get { return _playerAnim; }
	}

	void Start()
	{
		// Reading Renderer.material gives this renderer its own material instance, so the colours
		// are applied without touching the shared asset.
		Material playerMaterial = _characterMesh.material;
		if(_playerIndex == 0)
		{
			Player.SetPlayerMaterial(playerMaterial, ScriptableObjectSingleton<LevelMetadata>.instance.defaultPlayer1Colours);
		}
		else
		{
			Player.SetPlayerMaterial(playerMaterial, ScriptableObjectSingleton<LevelMetadata>.instance.defaultPlayer2Colours);
		}
		_characterMesh.material = playerMaterial;
	}

	public void SetWeapon(int index)
	{
		// An out-of-range index returns early, so the weapon currently shown stays visible.
		if(index < 0 || index >= _weapons.Length) return;

		for(int i = 0; i < _weapons.Length; i++)
		{
			if(i == index) _weapons[i].SetActive(true);
			else _weapons[i].SetActive(false);
		}
	}
}
