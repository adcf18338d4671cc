/*
 * Starts the first level from the level select menu behind the menu manager's loading screen, and
 * ignores further selections until that load has begun.
 */
using UnityEngine;

public class LevelSelectController : MonoBehaviour {
    [SerializeField]
    Menu _levelSelectMenu;

    /// <summary>
    /// Set before the loading screen is shown and cleared only inside its callback, once the async
    /// load has started.
    /// </summary>
    bool isLoading = false;

    void LoadRoutine(string levelName)
    {
        isLoading = true;
       _levelSelectMenu.menuManager.ShowLoadingScreen(delegate()
       {
            Application.LoadLevelAsync(levelName);
            isLoading = false;
        }, true);
    }

	void OnLevelSelected () {
        if (!isLoading)
        {
            SingletonBehaviour<SaveGameManager>.instance.SelectSlot(false, 0);
            LoadRoutine("Level1");
        }
	}
}
