/*
 * Keeps single-player and co-op saves in two cached arrays, plus a global record holding the
 * player name. Each mode has its own selected slot, which is -1 until chosen. currentSave picks
 * one by the GameSession mode and returns only a save that passes IsSaveValid. Saving builds a
 * fresh SaveGame, caches it and writes it through Framework.SaveSystem at the index from
 * GetSaveSlotIndex.
 */
using UnityEngine;

public class SaveGameManager : SingletonBehaviour<SaveGameManager>
{
	private const int internalSaveSlot = 60;

	private const int globalSaveSlot = 59;

	[SerializeField]
	private int _numSaveSlots = 3;

	private SaveGame[] _saveSlots;

	private SaveGame[] _multiplayerSaveSlots;

	/// <summary>
	/// Only element 0 is read from and written to storage; elements 1 to 3 start empty.
	/// </summary>
	public GlobalSaveData[] globalSaveData = new GlobalSaveData[4];

	private int _currentSingleplayerSlot = -1;

	private int _currentMultiplayerSlot = -1;

	public SaveGame currentSave
	{
		get
		{
			if (GameSession.hasInstance && GameSession.instance.gameMode == GameSession.GameMode.Coop)
			{
				return currentMultiplayerSave;
			}
			return currentSingleplayerSave;
		}
	}

	public SaveGame currentSingleplayerSave => GetSingleplayerSaveGame(_currentSingleplayerSlot);

	public SaveGame currentMultiplayerSave => GetMultiplayerSaveGame(_currentMultiplayerSlot);

	public string PlayerName
	{
		get
		{
			// Needs LoadGlobal to have filled element 0; an empty name falls back to "Player".
			if (globalSaveData[0].playerName != string.Empty)
			{
				return globalSaveData[0].playerName;
			}
			return "Player";
		}
		set
		{
			// Always true, so the name is always stored, but it reaches storage only through
			// SaveGlobalData.
			if (UsingEditableName)
			{
				globalSaveData[0].playerName = value;
			}
		}
	}

	public bool UsingEditableName
	{
		get
		{
			return true;
		}
	}

	// Loads in Awake, so the saved settings are there for QualityController's Start.
	public override void Awake()
	{
		base.Awake();
		LoadSlots();
		LoadGlobal();
	}

	private void Start()
	{
		_currentSingleplayerSlot = PlayerPrefs.GetInt("CURRENT_SAVE_SLOT", -1);
		// If the remembered slot is unusable, selects the first valid single-player slot, or slot
		// 0 when none is valid, and stores that choice in PlayerPrefs.
		if (currentSave == null)
		{
			int firstValidSlot = 0;
			for (int i = 0; i < _numSaveSlots; i++)
			{
				if (GetSingleplayerSaveGame(i) != null)
				{
					firstValidSlot = i;
					break;
				}
			}
			SelectSlot(false, firstValidSlot);
		}
	}

	public void LoadSlots()
	{
		_saveSlots = new SaveGame[_numSaveSlots];
		_multiplayerSaveSlots = new SaveGame[_numSaveSlots];
		for (int i = 0; i < _numSaveSlots; i++)
		{
			if (Framework.SaveSystem.SaveSlotUsed(GetSaveSlotIndex(false, i)))
			{
				_saveSlots[i] = Framework.SaveSystem.LoadGameData<SaveGame>(GetSaveSlotIndex(false, i));
			}
			else
			{
				_saveSlots[i] = null;
			}
			if (_saveSlots[i] != null)
			{
				DebugUtils.Log("Single player save slot " + i + " valid? " + IsSaveValid(_saveSlots[i], 1));
			}
			else
			{
				DebugUtils.Log("Single player save slot " + i + " is empty");
			}
			if (Framework.SaveSystem.SaveSlotUsed(GetSaveSlotIndex(true, i)))
			{
				_multiplayerSaveSlots[i] = Framework.SaveSystem.LoadGameData<SaveGame>(GetSaveSlotIndex(true, i));
			}
			else
			{
				_multiplayerSaveSlots[i] = null;
			}
		}
	}

	public void LoadGlobal()
	{
		if (Framework.SaveSystem.SaveSlotUsed(globalSaveSlot))
		{
			globalSaveData[0] = Framework.SaveSystem.LoadGameData<GlobalSaveData>(globalSaveSlot);
		}
		else
		{
			globalSaveData[0] = new GlobalSaveData();
		}
		globalSaveData[1] = new GlobalSaveData();
		globalSaveData[2] = new GlobalSaveData();
		globalSaveData[3] = new GlobalSaveData();
	}

	/// <summary>
	/// Requires a level name and numRequiredPlayers non-null players, each with health in (0, 100]
	/// and at least four inventory entries; health 0 fails, 100 passes.
	/// </summary>
	private bool IsSaveValid(SaveGame saveGame, int numRequiredPlayers)
	{
		if (saveGame == null)
		{
			return false;
		}
		if (saveGame.currentLevel == null || saveGame.currentLevel == string.Empty)
		{
			return false;
		}
		if (saveGame.players == null || saveGame.players.Length < numRequiredPlayers)
		{
			return false;
		}
		for (int i = 0; i < numRequiredPlayers; i++)
		{
			if (saveGame.players[i] == null)
			{
				return false;
			}
			if (saveGame.players[i].playerHealth <= 0f || saveGame.players[i].playerHealth > 100f)
			{
				return false;
			}
			if (saveGame.players[i].inventoryDetails == null || saveGame.players[i].inventoryDetails.Length < 4)
			{
				return false;
			}
		}
		return true;
	}

	public SaveGame GetSingleplayerSaveGame(int slotIndex)
	{
		// Indexes out of range, including -1, and invalid saves both return null.
		if (slotIndex >= 0 && slotIndex < _numSaveSlots && IsSaveValid(_saveSlots[slotIndex], 1))
		{
			return _saveSlots[slotIndex];
		}
		return null;
	}

	public SaveGame GetMultiplayerSaveGame(int slotIndex)
	{
		if (slotIndex >= 0 && slotIndex < _numSaveSlots && IsSaveValid(_multiplayerSaveSlots[slotIndex], 2))
		{
			return _multiplayerSaveSlots[slotIndex];
		}
		return null;
	}

	public void SelectSlot(bool isCoop, int slotIndex)
	{
		// Out-of-range indexes leave the previous selection unchanged; only the single-player
		// choice is kept across runs.
		if (slotIndex >= 0 && slotIndex < _numSaveSlots)
		{
			if (isCoop)
			{
				_currentMultiplayerSlot = slotIndex;
			}
			else
			{
				_currentSingleplayerSlot = slotIndex;
				PlayerPrefs.SetInt("CURRENT_SAVE_SLOT", _currentSingleplayerSlot);
			}
		}
	}

	public void Clear(bool isCoop, int slotIndex)
	{
		if (isCoop)
		{
			_multiplayerSaveSlots[slotIndex] = null;
		}
		else
		{
			_saveSlots[slotIndex] = null;
		}
		Framework.SaveSystem.ClearGameData(GetSaveSlotIndex(isCoop, slotIndex));
	}

	/// <summary>
	/// Single-player slots start at storage index 60 and co-op slots follow them. With three slots,
	/// single-player 0–2 map to 60–62 and co-op 0–2 map to 63–65.
	/// </summary>
	private int GetSaveSlotIndex(bool isCoop, int slotIndex)
	{
		if (slotIndex >= 0 && slotIndex < _numSaveSlots)
		{
			int coopOffset = isCoop ? _numSaveSlots : 0;
			return internalSaveSlot + coopOffset + slotIndex;
		}
		return -1;
	}

	public void SaveCurrentSlot()
	{
		int slotIndex = GameSession.instance.gameMode == GameSession.GameMode.Coop ? _currentMultiplayerSlot : _currentSingleplayerSlot;
		Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(GameSession.instance.gameMode == GameSession.GameMode.Coop, slotIndex), currentSave);
	}

	public void SaveGlobalData()
	{
		Framework.SaveSystem.SaveGameData(globalSaveSlot, globalSaveData[0]);
	}

	public void Save(LevelMetadata.LevelDetails level)
	{
		if (level == null)
		{
			DebugUtils.LogError("Level or player not valid, cannot save");
			return;
		}
		int slotIndex = GameSession.instance.gameMode == GameSession.GameMode.Coop ? _currentMultiplayerSlot : _currentSingleplayerSlot;
		if (slotIndex >= 0 && slotIndex < _numSaveSlots)
		{
			SaveGame saveGame = new SaveGame();
			saveGame.difficulty = GameSession.instance.difficulty;
			saveGame.currentLevel = level.sceneName;
			// There are always two entries, but only the first numLocalPlayers are filled;
			// single-player validation checks only the first.
			saveGame.players = new SaveGame.PlayerSave[2];
			for (int i = 0; i < GameSession.instance.numLocalPlayers; i++)
			{
				saveGame.players[i] = new SaveGame.PlayerSave();
				Player localPlayer = PlayerManager.instance.GetLocalPlayer(i);
				// If no local player exists, the PlayerSave keeps a null inventory and zero
				// health, so IsSaveValid later rejects it.
				if (localPlayer != null)
				{
					localPlayer.PopulateSaveData(saveGame.players[i]);
				}
			}
			if (GameSession.instance.gameMode == GameSession.GameMode.Coop)
			{
				// Updates the cache as well as storage, so currentSave returns the new save
				// without a reload.
				_multiplayerSaveSlots[_currentMultiplayerSlot] = saveGame;
				Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(true, _currentMultiplayerSlot), saveGame);
			}
			else
			{
				_saveSlots[_currentSingleplayerSlot] = saveGame;
				Framework.SaveSystem.SaveGameData(GetSaveSlotIndex(false, _currentSingleplayerSlot), saveGame);
			}
		}
		else
		{
			DebugUtils.LogError("No save slot was selected");
		}
	}

	/// <summary>
	/// True once a slot is chosen, even if that slot holds no valid save.
	/// </summary>
	public bool IsSaveSlotSelected(bool isCoop)
	{
		if (isCoop)
		{
			return _currentMultiplayerSlot != -1;
		}
		return _currentSingleplayerSlot != -1;
	}
}
