/*
 * Keeps the difficulty chosen for a new game, shows it by swapping a face material and pressing
 * one button, then starts a single-player or co-op game in the slot last chosen on
 * SelectSlotController, based on the menus in the navigation history.
 */
using UnityEngine;

public class SelectDifficultyController : MonoBehaviour
{
	[SerializeField]
	GameStarter _gameStarter;
	
	[SerializeField]
	Sprite difficultySprite;
	
	[SerializeField]
	Material[] difficultyFaces;
	
	[SerializeField]
	MultiplayMenuController _multiplayerMenuController;
	
	[SerializeField]
	Menu _selectDifficultyMenu;
	
	[SerializeField]
	SelectSlotController _slotController;
	
	[SerializeField]
	MenuElement[] _difficultyButtons;
	
	public GameSession.Difficulty selectedDifficulty { get; private set; }
	
	void Start() {
		// Medium is the default each time this starts, so the face and buttons are consistent
		// before any choice.
		SelectDifficulty(GameSession.Difficulty.Medium);
	}
	
	void StartGame() {
		// Nightmare asks for confirmation only when this menu was reached from the slot menu; OK
		// runs StartNewGame.
		if (_selectDifficultyMenu.VerifyMenuLinkInHistory(_slotController.selectSlotMenu)) {
			if (selectedDifficulty == GameSession.Difficulty.Nightmare) {
				_selectDifficultyMenu.menuManager.dialogController.ShowDialog("UI_ARE_YOU_SURE_NIGHTMARE", DialogController.DialogType.OkBack, StartNewGame, null);
			}
			else {
				StartNewGame();
			}
		}
		else {
			StartNewGame();
		}
	}
	
	void StartNewGame() {
		if (_selectDifficultyMenu.VerifyMenuLinkInHistory(_slotController._splitScreenMenu)) {
			_gameStarter.StartNewCoopGame(_slotController.selectedSlot, selectedDifficulty);
		}
		else {
			_gameStarter.StartNewSinglePlayerGame(_slotController.selectedSlot, selectedDifficulty);
		}
	}
	
	void SelectDifficulty(GameSession.Difficulty difficulty) {
		selectedDifficulty = difficulty;
		// The enum's integer value indexes both arrays, so faces and buttons must follow the
		// enum's order.
		difficultySprite.renderer.material = difficultyFaces[(int)difficulty];
		// Fixed at four, so _difficultyButtons needs four entries; exactly one is drawn pressed.
		for (int i = 0; i < 4; ++i) {
			if (i == (int)difficulty) _difficultyButtons[i].RenderButtonDown();
			else _difficultyButtons[i].RenderButtonUp();
		}
	}
	
	void SelectDifficulty0() {
		SelectDifficulty(GameSession.Difficulty.Easy);
	}
	
	void SelectDifficulty1() {
		SelectDifficulty(GameSession.Difficulty.Medium);
	}
	
	void SelectDifficulty2() {
		SelectDifficulty(GameSession.Difficulty.Hard);
	}
	
	void SelectDifficulty3() {
		SelectDifficulty(GameSession.Difficulty.Nightmare);
	}
}
