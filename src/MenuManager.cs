/*
 * The menus of one local player: which menu is current and open, bringing menus in and out (with
 * the heading above them), the history of menus shown, the dialog, loading and buy-now screens, the
 * selector, a blur behind open menus and a black fade over the player's camera. The back button
 * (GameSession.BackButton for player 0, Circle on the player's pad) goes back from the current menu.
 * A menu over a level turns the level's music down while it is open. In a deathmatch the pause
 * button brings in the score menu with this player's score table instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	public enum MenuChangeOption
	{
		None,
		DoNotRecordHistory,
		DoNotFadeOutBlur,
		DoNotFadeInBlur
	}

	public static bool logMenuTransitionsForDebug;

	[SerializeField]
	private GameObject _selector;
	[SerializeField]
	private MenuHeading _heading;
	[SerializeField]
	private DialogController _dialogController;
	// Shown when this player's manager starts or a level loads while the title screen is up.
	[SerializeField]
	private Menu _titleMenu;
	[SerializeField]
	private Menu _pauseMenu;
	[SerializeField]
	private Menu _scoreMenu;
	[SerializeField]
	private Menu _loadingScreen;
	[SerializeField]
	private Menu _buyNowScreen;
	[SerializeField]
	private GameObject _blur;
	[SerializeField]
	private SpriteRoot _blackFade;

	private List<Menu> _history = new List<Menu>();

	public Action menuDismissedTempAction;

	public GameObject selector { get { return _selector; } }
	public int playerIndex { get; set; }
	public bool isOpen { get; private set; }
	public Menu currentMenu { get; private set; }
	public Menu beingBroughtInMenu { get; private set; }
	public DialogController dialogController { get { return _dialogController; } }
	// In the front end, the menu to go back to is the title's own.
	public Menu pauseMenu { get { return TitleMenu.hasInstance ? _titleMenu : _pauseMenu; } }
	public Menu scoreMenu { get { return _scoreMenu; } }
	public GameStarter gameStarter { get { return GetComponentInChildren<GameStarter>(); } }
	public MultiplayMenuController multiplayerMenuController { get { return GetComponentInChildren<MultiplayMenuController>(); } }

	void Awake()
	{
		foreach (Menu menu in GetComponentsInChildren<Menu>(true))
		{
			menu.Init(this);
		}
		// The kit's pointer reaches the menus' controls (the layout sliders) through this camera.
		UIManager.instance.AddCamera(camera, LayerPresets.UIMask);
	}

	// While the title screen is up, player 0's manager shows its title menu, one frame after it
	// starts or the level loads, once every menu has dismissed itself in its Start.
	IEnumerator Start()
	{
		yield return null;
		ShowTitleMenu();
	}

	// A level load forgets the menus shown before it and closes them, unless it is the title's or
	// another load follows it (as one follows the transition scene).
	IEnumerator OnLevelWasLoaded(int level)
	{
		ClearHistory(null);
		if (isOpen && !TitleMenu.hasInstance && !Application.isLoadingLevel)
		{
			Hide();
		}
		return Start();
	}

	private void ShowTitleMenu()
	{
		if (TitleMenu.hasInstance && playerIndex == 0 && _titleMenu != null && currentMenu != _titleMenu)
		{
			ClearHistory(null);
			Show(_titleMenu, MenuChangeOption.DoNotRecordHistory);
		}
	}

	private static bool Has(MenuChangeOption[] options, MenuChangeOption option)
	{
		return Array.IndexOf(options, option) >= 0;
	}

	public void Show(Menu menu, params MenuChangeOption[] options)
	{
		BringInMenu(menu, null, options);
	}

	// Shows menu; onShown runs when it is in.
	private void BringInMenu(Menu menu, Action onShown, MenuChangeOption[] options)
	{
		if (menu == null)
		{
			Hide(options);
			return;
		}
		if (logMenuTransitionsForDebug)
		{
			DebugUtils.Log("MenuManager::Show ", menu.name);
		}
		if (currentMenu != null && currentMenu != menu && !Has(options, MenuChangeOption.DoNotRecordHistory))
		{
			_history.Add(currentMenu);
		}
		else if (_history.Count > 0 && _history[_history.Count - 1] == menu)
		{
			_history.RemoveAt(_history.Count - 1);
		}

		Menu previous = isOpen ? currentMenu : null;
		if (!isOpen && GameController.hasInstance && MusicManager.hasInstance)
		{
			MusicManager.instance.FadeMusicIntoMenu();
		}
		isOpen = true;
		currentMenu = menu;
		beingBroughtInMenu = menu;
		menu.Init(this);
		if (_blur != null && !Has(options, MenuChangeOption.DoNotFadeInBlur))
		{
			_blur.SetActive(true);
		}

		Action bringIn = delegate
		{
			if (currentMenu != menu)
			{
				return;
			}
			if (_heading != null)
			{
				_heading.Init(this);
				_heading.BringIn(null);
			}
			menu.BringIn(onShown);
			BroadcastMessage("OnProxyMenuShown", menu, SendMessageOptions.DontRequireReceiver);
		};
		if (previous != null && previous != menu)
		{
			previous.Dismiss(delegate
			{
				BroadcastMessage("OnProxyMenuHidden", previous, SendMessageOptions.DontRequireReceiver);
				bringIn();
			});
		}
		else
		{
			bringIn();
		}
	}

	public void Hide(params MenuChangeOption[] options)
	{
		Menu hidden = isOpen ? currentMenu : null;
		if (hidden != null && !hidden.dontFadeOutMusic && GameController.hasInstance && MusicManager.hasInstance)
		{
			MusicManager.instance.FadeMusicOutOfMenu();
		}
		isOpen = false;
		currentMenu = null;
		beingBroughtInMenu = null;
		if (_blur != null && !Has(options, MenuChangeOption.DoNotFadeOutBlur))
		{
			_blur.SetActive(false);
		}
		if (_heading != null && _heading.isVisible)
		{
			_heading.Dismiss();
		}

		Action dismissed = delegate
		{
			if (hidden != null)
			{
				BroadcastMessage("OnProxyMenuHidden", hidden, SendMessageOptions.DontRequireReceiver);
			}
			Action action = menuDismissedTempAction;
			menuDismissedTempAction = null;
			if (action != null)
			{
				action();
			}
		};
		if (hidden != null)
		{
			hidden.Dismiss(dismissed);
		}
		else
		{
			dismissed();
		}
	}

	// Forgets the menus shown after menu; null forgets them all.
	public void ClearHistory(Menu menu)
	{
		int keep = menu == null ? 0 : _history.LastIndexOf(menu) + 1;
		_history.RemoveRange(keep, _history.Count - keep);
	}

	// The back button: the score menu closes; else the current menu's own way back, else the last
	// menu in the history, else the pause menu closes. After the scripts' Update, so the press that
	// closes the pause or score menu does not bring it in again.
	void LateUpdate()
	{
		if (!isOpen || currentMenu == null || currentMenu.isTransitioning)
		{
			return;
		}
		if ((playerIndex == 0 && Input.GetKeyDown(GameSession.BackButton)) || Gamepad.GetButtonDown(Gamepad.Button.Circle, playerIndex))
		{
			if (currentMenu == _scoreMenu)
			{
				Hide();
			}
			else if (currentMenu.linkedFromMenu != null)
			{
				currentMenu.PerformBackAction();
			}
			else if (_history.Count > 0)
			{
				Show(_history[_history.Count - 1], MenuChangeOption.DoNotRecordHistory);
			}
			else if (currentMenu == _pauseMenu)
			{
				Hide();
			}
		}
	}

	// The pause button: in a deathmatch the scores, which play goes on beneath, else the pause menu.
	public void ShowPauseMenu()
	{
		if (GameSession.instance.gameMode == GameSession.GameMode.Deathmatch)
		{
			ShowScores();
		}
		else
		{
			Show(_pauseMenu);
		}
	}

	// The score menu, with this player's score table shown once it is in.
	public void ShowScores()
	{
		ScoreTable table = _scoreMenu.GetComponentsInChildren<ScoreTable>(true)[0];
		table.playerIndex = playerIndex;
		BringInMenu(_scoreMenu, table.Show, new MenuChangeOption[0]);
	}

	// Brings in the loading screen; onShown runs once, when it is in.
	public void ShowLoadingScreen(Action onShown, bool fadeInBlur)
	{
		BringInMenu(_loadingScreen, onShown, new MenuChangeOption[] { MenuChangeOption.DoNotRecordHistory, fadeInBlur ? MenuChangeOption.None : MenuChangeOption.DoNotFadeInBlur });
	}

	// The offer of the full game. No store is registered here, so the screen says the purchase is
	// unavailable and the game stays locked.
	public void ShowBuyNowScreen()
	{
		if (_buyNowScreen != null)
		{
			_buyNowScreen.SetLinkedFromMenu(currentMenu);
			Show(_buyNowScreen);
		}
	}

	// Fades the player's view to black over t seconds.
	public void FadeInBlack(float t)
	{
		Fade(1f, t);
	}

	// Fades the black away over t seconds.
	public void FadeOutBlack(float t)
	{
		Fade(0f, t);
	}

	private void Fade(float alpha, float t)
	{
		if (_blackFade != null)
		{
			StopCoroutine("FadeRoutine");
			StartCoroutine("FadeRoutine", new Vector2(alpha, t));
		}
	}

	private IEnumerator FadeRoutine(Vector2 target)
	{
		float from = _blackFade.Color.a;
		for (float time = 0f; time < target.y; time += Time.deltaTime)
		{
			Color c = _blackFade.Color;
			c.a = Mathf.Lerp(from, target.x, time / target.y);
			_blackFade.Color = c;
			yield return null;
		}
		Color end = _blackFade.Color;
		end.a = target.x;
		_blackFade.Color = end;
	}
}
