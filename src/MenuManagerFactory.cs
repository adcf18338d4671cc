/*
 * Keeps one MenuManager for each local player, made from a prefab, and lasts across levels (with
 * the game starter inside the first manager). A copy that a reloaded scene brings finds the first
 * one in place and removes itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuManagerFactory : SingletonBehaviour<MenuManagerFactory>
{
	[SerializeField]
	private MenuManager _menuManagerPrefab;

	private List<MenuManager> _menuManagers = new List<MenuManager>();

	public int Count { get { return _menuManagers.Count; } }

	public override void Awake()
	{
		base.Awake();
		if (instance != this)
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		RegenerateMenuManagers(-1);
	}

	// Every level has a manager for each local player.
	void OnLevelWasLoaded(int level)
	{
		if (instance == this)
		{
			RegenerateMenuManagers(-1);
		}
	}

	// Makes or removes managers until there is one for each of count players; -1: the session's
	// local players. The first managers stay as they are.
	public void RegenerateMenuManagers(int count)
	{
		if (count < 0)
		{
			count = GameSession.hasInstance ? Mathf.Max(1, GameSession.instance.numLocalPlayers) : 1;
		}
		while (_menuManagers.Count > count)
		{
			Destroy(_menuManagers[_menuManagers.Count - 1].gameObject);
			_menuManagers.RemoveAt(_menuManagers.Count - 1);
		}
		while (_menuManagers.Count < count)
		{
			MenuManager manager = (MenuManager)Instantiate(_menuManagerPrefab);
			manager.name = _menuManagerPrefab.name + " " + _menuManagers.Count;
			manager.transform.parent = transform;
			manager.playerIndex = _menuManagers.Count;
			_menuManagers.Add(manager);
		}
	}

	public MenuManager GetMenuManager(int index = 0)
	{
		return _menuManagers[index];
	}

	public void ForEachMenuManager(Action<MenuManager> action)
	{
		foreach (MenuManager manager in _menuManagers.ToArray())
		{
			action(manager);
		}
	}
}
