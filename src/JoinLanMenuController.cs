/*
 * Drives a LAN join menu. When the menu is shown, it switches multiplayer to the UNET backend and,
 * one frame later, starts a coroutine that polls the backend's host list for about five seconds of
 * real time. That coroutine adds one button to the scroll list for each new host IP. On builds
 * other than Ouya, Start also adds a join-by-IP entry whose text field is rewritten by
 * ValidateIpAddress on each edit. After each change to the list, the menu elements under the list
 * find and register with their container again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JoinLanMenuController : MonoBehaviour 
{
	[SerializeField] private MenuManager 	_menuManager;
	[SerializeField] private UIScrollList 	_gameScrollList;
	[SerializeField] private GameObject		_buttonPrefab;
	[SerializeField] private GameObject	 	_joinByIpPrefab;
	[SerializeField] private MenuListLayout	_loadingIcon;
	[SerializeField] private MenuElement	_refreshElement;

	private UITextField _uiTextField;
	private bool refreshing;

	// Use this for initialization
	void Start ()
	{
		// The prefab stays inactive and is switched on only while CreateButton clones it.
		_buttonPrefab.SetActive( false );

		if (!GameSession.isOuyaBuild)
		{
			IUIListObject item = _gameScrollList.CreateItem( _joinByIpPrefab );

			UIButton button = item.gameObject.GetComponentInChildren<UIButton>();
			// The entry's button invokes its method on this controller.
			button.scriptWithMethodToInvoke = this;

			// The new entry must register with its container before menu navigation can reach it.
			ReregisterListItems();

			_uiTextField = item.gameObject.GetComponentInChildren<UITextField>();
			_uiTextField.AddValidationDelegate( ValidateIpAddress );
			_uiTextField.Text = "0.0.0.0";
		}
	}
	
	void OnMenuShown()
	{
		// Switch to UNET, because it has automatic LAN discovery
		// Unity is finicky about the LAN network backend. The master server won't work correctly at the same time as the LAN connectivity check

		UnityMultiplayerBackend unetBackend = FindObjectOfType( typeof(UnityMultiplayerBackend ) ) as UnityMultiplayerBackend;
		// Hands the session's connectivity setting to the backend before making it the active one.
		unetBackend.UseMatchmakerFor( SingletonBehaviour<GameSession>.instance.connectivity );

		Multiplayer.SwitchBackend( unetBackend );

		_loadingIcon.elementEnabled = false;
		_buttonPrefab.SetActive( false );
		_gameScrollList.ScrollToItem( 0, 0 );

		ReregisterListItems();

		// The refresh starts on the next frame rather than during this call.
		CoroutineUtils.OnNextFrameCoroutine( () =>
		{
			RefreshList();
		} );
	}

	private void ReregisterListItems()
	{
		MenuElementBase[] elementBases = _gameScrollList.GetComponentsInChildren<MenuElementBase>();
		foreach( MenuElementBase elementBase in elementBases )
		{
			elementBase.RefindMenuContainer();
		}
	}

	/// <summary>
	/// Removes items from the front until one is left. When Start has added the join-by-IP entry,
	/// that last item is the entry, because host buttons are always inserted in front of it.
	/// </summary>
	void ClearList()
	{
		while( _gameScrollList.Count > 1 )
		{
			_gameScrollList.RemoveItem( 0, true );
		}
	}

	IUIListObject CreateButton( string ip, string comment, int position )
	{
		_buttonPrefab.SetActive( true );
		// The IP becomes the item's main text. The loop below puts the player count on every other
		// label.
		IUIListObject item = _gameScrollList.CreateItem( _buttonPrefab, position, ip );

		SpriteText[] labels = item.gameObject.GetComponentsInChildren<SpriteText>();
		for (int i = 0; i < labels.Length; i++)
		{
			if (labels[i] != item.TextObj)
			{
				labels[i].Text = comment;
			}
		}

		// Switching the prefab off right after cloning keeps the template itself inactive while
		// the clone stays active.
		_buttonPrefab.SetActive( false );

		return item;
	}

	EZInputDelegate CreateButtonInputDelegate( HostData hostData )
	{
		return ( ref POINTER_INFO ptr ) =>
		{
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			{
                // Taps on a full host do nothing.
                if (hostData.connectedPlayers < hostData.playerLimit)
                {
                    _menuManager.multiplayerMenuController.JoinGame(hostData, SingletonBehaviour<GameSession>.instance.connectivity);
                }
            }
		};
	}

	IEnumerator RefreshRoutine()
	{
		UnityMultiplayerBackend backend = Multiplayer.backend as UnityMultiplayerBackend;
		if (backend == null)
		{
			yield break;
		}

		// RefreshList checks this flag, so only one routine runs at a time.
		refreshing = true;

		// The host list is requested before the old buttons are cleared. The results are collected
		// later through PollHostList.
		backend.RequestHostList();
		ClearList();

		_loadingIcon.elementEnabled = true;
		_loadingIcon.DismissImmediate();
		_loadingIcon.BringIn();

		yield return null;

		_refreshElement.RenderButtonDown();

		float realTimePassed = 0;

		Dictionary<string, IUIListObject> createdButtons = new Dictionary<string, IUIListObject>();

		// The elapsed time is counted in real time, so a paused or scaled game clock does not
		// stretch the wait.
		while (realTimePassed < 5.0f) // safeguard. this retrieval usually takes 3 seconds
		{
			HostData[] hostData = backend.PollHostList();
			foreach ( HostData host in hostData )
			{
				// Buttons are keyed by the host's first IP, so a host seen again on a later poll
				// is skipped.
				string ipAddress = host.ip[0];

				if (!createdButtons.ContainsKey( ipAddress ))
				{
                    string comment = Language.Get("UI_MULTIPLAYER_PLAYERS_DISPLAY");
                    comment = comment.Replace("<NUM>", host.connectedPlayers.ToString()).Replace("<MAX>", host.playerLimit.ToString());

                    // Using the count as the position puts buttons in arrival order, in front of
                    // the join-by-IP entry.
                    IUIListObject newButton = CreateButton( ipAddress, comment, createdButtons.Count );
					newButton.AddInputDelegate( CreateButtonInputDelegate( host ) );
					createdButtons.Add( ipAddress, newButton );

					ReregisterListItems();
				}
			}

            // Only the time spent across the yield is added. Time spent polling and building
            // buttons in this frame is not counted.
            float lastTime = Time.realtimeSinceStartup; // in case the server is really slow, it's possible frames stutter and this could be inaccurate
			
			yield return null;

            realTimePassed += Time.realtimeSinceStartup - lastTime;
		}

		ReregisterListItems();

		refreshing = false;

		_refreshElement.RenderButtonUp();

		_loadingIcon.Dismiss();
	}

	void RefreshList()
	{
		if (refreshing)
			return;

		StartCoroutine( RefreshRoutine() );
	}

	void JoinByIP()
	{
		_menuManager.multiplayerMenuController.JoinGame( _uiTextField.Text );
	}

	private string ValidateIpAddress( UITextField field, string text, ref int insertionPoint )
	{
		if (text == string.Empty)
		{
			return string.Empty;
		}

		string[] fields = text.Split( '.' );
		string dotPad = text[text.Length - 1] == '.' ? "." : string.Empty;

		int[] octets = new int[4] {-1, -1, -1, -1};

		for (int i = 0; i < fields.Length; i++)
		{
			if (i >= 4 || fields[i] == string.Empty)
			{
				break;
			}

			string number = string.Empty;
			foreach (char c in fields[i])
			{
				if ('0' <= c && c <= '9')
				{
					number += c;
				}
			}

			if (number == string.Empty)
			{
				break;
			}

			octets[i] = int.Parse( number );

			while (octets[i] > 255)
			{
				octets[i] = octets[i] / 10;
			}
		}

		string ipAddress = string.Empty;

		for (int i = 0; i < 4; i++)
		{
			if (octets[i] == -1)
			{
				break;
			}

			if (i > 0)
			{
				ipAddress += '.';
			}

			ipAddress += octets[i];
		}

		if (octets[3] != -1)
		{
			dotPad = string.Empty;
		}

		return ipAddress + dotPad;
	}

	void OnDisable()
	{
		// Unity stops a behaviour's coroutines when its object is deactivated. Without this reset,
		// the flag would stay set and block every later refresh.
		refreshing = false;
	}
}
