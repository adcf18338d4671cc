/*
 * GameController's part that serves the players: spawn points and networked explosions.
 */
using System;
using UnityEngine;

public partial class GameController
{
	public void RequestSpawnPoint(PlayerInfo player, Action<Vector3, Quaternion> onSpawnPoint)
	{
		throw new NotImplementedException();
	}

	public void CreateNetworkedExplosion(GameObject prefab, Actor owner, Vector3 position, float damage, int weaponIndex)
	{
		throw new NotImplementedException();
	}
}
