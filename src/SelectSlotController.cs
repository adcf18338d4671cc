/*
 * Shows the save slots and acts on a choice: it loads an existing save, or sends the player to the
 * difficulty menu for a new game, overwriting only after confirmation. Whether the co-op or
 * single-player saves are used, and whether the choice is a load, is read from the menu history
 * rather than from stored flags. The slot index kept here is what the difficulty menu later starts
 * the game in.
 */
using UnityEngine;
using System;

public class SelectSlotController : MonoBehaviour
{
	[SerializeField]
	GameStarter _gameStarter;
	
	[SerializeField]
	Menu _selectSlotMenu;
	
	[SerializeField]
	Menu difficultyMenu;
	
	[SerializeField]
	MenuElement _loadButton;
	
	[SerializeField]
	MenuElement _splitScreenLoadButton;
	
	public Menu _splitScreenMenu;
	
	/// <summary>
	/// -1 until a slot is chosen; set before any dialog so the difficulty menu reads it.
	/// </summary>
	private int _selectedSlot = -1;
	
	[SerializeField]
    AutoSpriteBase[] slotEmptyHeadSprites;
    
    [SerializeField]
    HUDFace[] slotHeadSprites;
	
	[SerializeField]
	SpriteText[] slotTexts;
	
	public Menu selectSlotMenu { get { return _selectSlotMenu; } }
	
	public bool newGameSelected { get; set; }
	
	public int selectedSlot { get { return _selectedSlot; } }
    
	void Start() {
		RefreshSaveSlots();
	}

	SaveGame GetSaveGame(int slot)
    {
		// The same index refers to different saves depending on whether the split-screen menu is
		// in the history.
		if (selectSlotMenu.VerifyMenuLinkInHistory(_splitScreenMenu)) {
			return SaveGameManager.instance.GetMultiplayerSaveGame(slot);
		}
		else {
			return SaveGameManager.instance.GetSingleplayerSaveGame(slot);
		}
	}

	void SelectSlot(int i) {
		_selectedSlot = i;
		bool isCoop    = selectSlotMenu.VerifyMenuLinkInHistory(_splitScreenMenu);
		// Any load button in the history makes this a load; choosing an empty slot then does
		// nothing.
		if (selectSlotMenu.VerifyButtonPressInHistory(_loadButton) || selectSlotMenu.VerifyButtonPressInHistory(_splitScreenLoadButton)) {
	        if (GetSaveGame(_selectedSlot) != null) {
				if (isCoop) {
					DebugUtils.Log("Load button pressed!");
					_gameStarter.LoadCoopGame(_selectedSlot);
				}
				else {
		            // Only locked single-player loads are checked: a save whose level is
		            // full-version-only shows the buy screen instead of loading.
		            if(!GameSession.isGameUnlocked)
		            {
		                SaveGame saveGame = SaveGameManager.instance.GetSingleplayerSaveGame(_selectedSlot);            
		                if(saveGame != null){
		                    LevelMetadata.LevelDetails levelDetails = LevelMetadata.instance.GetCurrentLevel(saveGame.currentLevel);
		                    if(levelDetails != null && levelDetails.fullversionLevel){
		                        difficultyMenu.menuManager.ShowBuyNowScreen();
		                        return;
		                    }
		                }
		            }
					DebugUtils.Log("Load button pressed!");
					_gameStarter.LoadSinglePlayerGame(_selectedSlot);
				}
			}
		}
		else {
			DebugUtils.Log("New game button pressed!");
			// An empty slot goes straight to difficulty selection; a filled one only after the
			// overwrite dialog is accepted.
			if (GetSaveGame(_selectedSlot) == null) {
				difficultyMenu.SetLinkedFromMenu(selectSlotMenu);
				difficultyMenu.menuManager.Show(difficultyMenu);
			}
			else {
				difficultyMenu.menuManager.dialogController.ShowDialog("UI_OVERWRITE", DialogController.DialogType.OkBack, delegate {
						difficultyMenu.SetLinkedFromMenu(selectSlotMenu);
						difficultyMenu.menuManager.Show(difficultyMenu);
					}, null);
			}
		}
	}
	
	void Slot0Selected() {
		SelectSlot(0);
	}
	
	void Slot1Selected() {
		SelectSlot(1);
	}
	
	void Slot2Selected() {
		SelectSlot(2);
	}
	
	void OnMenuShown() {
		DebugUtils.Log("SelectSlotConroller::OnMenuShown");
		RefreshSaveSlots();
	}

	public void RefreshSaveSlots() {
		// Bounded by slotHeadSprites, so slotTexts and slotEmptyHeadSprites need at least as many
		// entries.
		for (int i = 0; i < slotHeadSprites.Length; ++i) {

			SaveGame	saveGame = GetSaveGame(i);
			
			if (saveGame == null) {
		        slotTexts[i].Text = Language.Get("UI_EMPTY_SLOT");
		        slotEmptyHeadSprites[i].renderer.enabled = true;
		        slotHeadSprites[i].renderer.enabled = false;
			}
			else {
				int episode;
				int level;
				LevelMetadata.instance.GetLevelIndex(saveGame.currentLevel, out episode, out level);
				
				string difficulty = string.Empty;
				switch (saveGame.difficulty) {
				case GameSession.Difficulty.Easy: difficulty = "UI_DIFFICULTY_EASY_DESC"; break;
				case GameSession.Difficulty.Medium: difficulty = "UI_DIFFICULTY_NORM_DESC"; break;
				case GameSession.Difficulty.Hard: difficulty = "UI_DIFFICULTY_HARD_DESC"; break;
				case GameSession.Difficulty.Nightmare: difficulty = "UI_DIFFICULTY_NIGHTMARE_DESC"; break;
				}
				
				// Episode is shown one-based and level reduced by one, e.g. slot 0, episode index
				// 1, level index 3 gives NUM 1, EPISODE 2, LEVEL 2.
				slotTexts[i].Text = Language.Get("UI_SLOT")
					.Replace("[br]", "\n")
					.Replace("<NUM>", (i+1).ToString())
					.Replace("<DIFFICULTY>", Language.Get(difficulty))
					.Replace("<EPISODE>", (episode + 1).ToString())
					.Replace("<LEVEL>", (level - 1).ToString());
				slotEmptyHeadSprites[i].renderer.enabled = false;
				slotHeadSprites[i].renderer.enabled = true;
				// The head shows the first player's health, even for co-op saves.
				slotHeadSprites[i].UpdateHealth(saveGame.players[0].playerHealth);
			}
		}
	}
}
