/*
 * Draws an immediate-mode debug menu for picking a quality level, setting the local player count,
 * loading built-in or downloaded scenes, and quitting. Update moves a selection index with the
 * d-pad or arrow keys. OnGUI counts buttons as it draws them and wraps that index into range, and
 * Button highlights the selected button and fires it on the confirm key. The loading coroutines
 * set shared flags and a progress value, and while a scene loads OnGUI draws a progress bar in
 * place of the menu. A static list keeps the names of downloaded scenes across menu instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class DebugMenu : MonoBehaviour
{
    [SerializeField] private string[] _sceneNames; //Scenes from the local file
    private string[] _networkScenes; //Scenes from the network
    /// <summary>
    /// Static, so the names survive when a new scene creates a new menu; those scenes are then
    /// offered as already-loaded entries rather than downloaded again.
    /// </summary>
    private static List<string> _loadedNetworkScenes; //Keep track of which scenes we have loaded from the network

    [SerializeField] private string _getPath = "http://scenes.example/Projects/get.php?level=";
    [SerializeField] private string _listPath = "http://scenes.example/Projects/list.php";

    /// <summary>
    /// True while a list request is running; OnGUI hides the refresh button during that time.
    /// </summary>
    private bool _loadingList;
    /// <summary>
    /// While set, OnGUI draws only the label and progress bar and returns before the menu.
    /// </summary>
    private bool _loadingScene;
    private float _loadingProgress;

    private string _loadingText = string.Empty;
    /// <summary>
    /// Zero-based position of the selected button. Update can push it to -1 or past the last
    /// button, and the end of OnGUI wraps it back into range.
    /// </summary>
    private int _currentButtonIndex;

    void Start()
    {
        // Created only once, so downloaded scene names kept from an earlier menu are not lost.
        if (_loadedNetworkScenes == null)
        {
            _loadedNetworkScenes = new List<string>();
        }

        StartCoroutine(GetNetworkScenes());
    }

    /// <summary>
    /// Increments the shared counter so each call gets the next position; the button at position
    /// index-1 is the selected one. The selected button returns true on Cross or Return without a
    /// click, and is drawn with arrow markers. Any button still returns true when clicked.
    /// </summary>
    private bool Button(string message, float buttonWidth, float buttonHeight, ref int index)
    {
        index++;

        if (_currentButtonIndex == index-1)
        {
			if (Gamepad.GetButtonDown(Gamepad.Button.Cross) || Input.GetKeyDown(KeyCode.Return))
                return true;
            else
				return GUILayout.Button("> " + message + " <", GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(buttonHeight));
        }
        else
        {
            return GUILayout.Button(message, GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(buttonHeight));
        }
    }

    void OnGUI()
    {

        int currentButtonIndex = 0;

        // Sizes scale with screen width from a 1024-pixel base, e.g. a 2048-wide screen gives 600
        // by 90.
        float buttonWidth = 300f * Screen.width / 1024f; //Change this for mobile
        float buttonHeight = 45f * Screen.width / 1024f;

        if (_loadingScene)
        {
            //Loading
            GUI.Label(new Rect(Screen.width * 0.45f, Screen.height * 0.4f, 500f, 50f), _loadingText);

            Rect loadingBarRect = new Rect(Screen.width * 0.25f, Screen.height * 0.45f, Screen.width * 0.5f, Screen.height * 0.1f);
            GUI.Box(loadingBarRect, Mathf.RoundToInt(_loadingProgress * 100f) + "%");

            // The second box is shrunk to the progress fraction and drawn over the full-width one,
            // e.g. 0.5 covers half the bar.
            loadingBarRect.width *= _loadingProgress;
            GUI.Box(loadingBarRect, string.Empty);

            return;
        }

        GUILayout.BeginArea(new Rect(Screen.width * 0.25f, 0, Screen.width * 0.5f, Screen.height));

        //Quality buttons
        GUILayout.Label("-- Quality --");
        GUILayout.BeginHorizontal();

        if (Button("Low", Screen.width / 6, buttonHeight, ref currentButtonIndex))
            QualitySettings.SetQualityLevel(1, true);

        if (Button("Medium", Screen.width / 6, buttonHeight, ref currentButtonIndex))
            QualitySettings.SetQualityLevel(2, true);

        if (Button("High", Screen.width / 6, buttonHeight, ref currentButtonIndex))
            QualitySettings.SetQualityLevel(3, true);

        GUILayout.EndHorizontal();

        //Local scenes
        GUILayout.Label("-- Local scenes --");

        if (_sceneNames != null)
        {
            foreach (string scene in _sceneNames)
            {
                
                if (Button(scene, buttonWidth, buttonHeight, ref currentButtonIndex))
                    StartCoroutine(LoadLocalScene(scene));
            }
        }

        GUILayout.BeginHorizontal();

        // The count is clamped to 1..4, and the game mode is set to Versus whenever more than one
        // local player is chosen.
        if (Button("-", buttonHeight, buttonHeight, ref currentButtonIndex))
        {
            GameSession.instance.numLocalPlayers = Mathf.Max(1, GameSession.instance.numLocalPlayers - 1);
        }

        GUILayout.Label("Players: " + GameSession.instance.numLocalPlayers);

        if (Button("+", buttonHeight, buttonHeight, ref currentButtonIndex))
        {
            GameSession.instance.numLocalPlayers = Mathf.Min(4, GameSession.instance.numLocalPlayers + 1);
        }

        GameSession.instance.gameMode = (GameSession.instance.numLocalPlayers > 1) ? GameSession.GameMode.Versus : GameSession.GameMode.SinglePlayer;

        GUILayout.EndHorizontal();

        //Network Scenes
        GUILayout.Label(string.Empty);
        GUILayout.Label("-- Network Scenes --");

		// Downloaded scenes are already in memory, so they load by name through LoadLocalScene
		// without another download.
		if (_loadedNetworkScenes.Count > 0) {
			foreach (string networkScene in _loadedNetworkScenes) {
				if (Button (networkScene, buttonWidth, buttonHeight, ref currentButtonIndex)) {
					StartCoroutine (LoadLocalScene (networkScene)); //Load from memory
				}
			}
		}

        if (_networkScenes != null)
        {
            foreach (string scene in _networkScenes)
            {
                // Scenes already downloaded are listed above, so they are skipped here to avoid
                // showing them twice.
                if(!_loadedNetworkScenes.Contains(scene))
                    if (Button(scene, buttonWidth, buttonHeight, ref currentButtonIndex))
                        StartCoroutine(LoadNetworkScene(scene));
            }
        }

        if (_loadingList)
        {
            GUILayout.Label("Loading network scenes...");
        }
        else
        {
            if (Button("Refresh network scenes", buttonWidth, buttonHeight, ref currentButtonIndex))
                StartCoroutine(GetNetworkScenes());
        }

        GUILayout.Label(string.Empty);
        GUILayout.Label(string.Empty);

        //Quit
        if (Button("Quit", buttonWidth, buttonHeight, ref currentButtonIndex))
            Application.Quit();


        GUILayout.EndArea();

        // Wraps the selection using the number of buttons just drawn: with 10 buttons the counter
        // ends at 10, so -1 becomes 9 and 10 becomes 0.
        if (_currentButtonIndex < 0)
            _currentButtonIndex = Mathf.Max(0, currentButtonIndex - 1);

        if (_currentButtonIndex >= currentButtonIndex)
            _currentButtonIndex = 0;
    }

    void Update()
    {
		if (Gamepad.GetButtonDown(Gamepad.Button.DPadUp) || Input.GetKeyDown(KeyCode.UpArrow))
	        _currentButtonIndex--;
		if (Gamepad.GetButtonDown(Gamepad.Button.DPadDown) || Input.GetKeyDown(KeyCode.DownArrow))
	        _currentButtonIndex++;
    }

    /// <summary>
    /// Copies the load progress into the shared field each frame so OnGUI can draw it, then clears
    /// the flag once the load finishes.
    /// </summary>
    private IEnumerator LoadLocalScene(string sceneName)
    {
        AsyncOperation loadOperation = Application.LoadLevelAsync(sceneName);
        _loadingScene = true;

        _loadingText = "Preparing scene...";

        while (!loadOperation.isDone)
        {
            _loadingProgress = loadOperation.progress;

            yield return null;
        }

        _loadingScene = false;
    }

    private IEnumerator LoadNetworkScene(string scene)
    {
        _loadingScene = true;

        _loadingText = "Downloading scene...";
        _loadingProgress = 0;

        // Clears the download cache before every download.
        Caching.CleanCache();

        WWW sceneRequest = new WWW(_getPath + scene + ".unity");

        while (!sceneRequest.isDone)
        {
            _loadingProgress = sceneRequest.progress;

            yield return null;
        }

        // On a failed download the error is logged and the flag is cleared, so the menu is shown
        // again.
        if(sceneRequest.error != null)
        {
            Debug.Log(sceneRequest.error);
            _loadingScene = false;
            yield break;
        }

        // The downloaded bytes are turned into an asset bundle, and the scene is loaded by name
        // only when a bundle results; otherwise the coroutine just clears the flag.
        AssetBundleCreateRequest bundleRequest = AssetBundle.CreateFromMemory(sceneRequest.bytes);

        _loadingText = "Loading bundle...";

        while (!bundleRequest.isDone)
        {
            _loadingProgress = bundleRequest.progress;

            yield return null;
        }

        AssetBundle bundle = bundleRequest.assetBundle;

        if (bundle != null)
        {
            AsyncOperation loadOperation = Application.LoadLevelAsync(scene);
            // Recorded so the menu later lists this scene as loaded and skips downloading it
            // again.
            _loadedNetworkScenes.Add(scene);

            _loadingText = "Preparing scene...";

            while (!loadOperation.isDone)
            {
                _loadingProgress = loadOperation.progress;

                yield return null;
            }
        }

        _loadingScene = false;
    }

    /// <summary>
    /// Fetches a list of scene names separated by semicolons, drops empty entries and strips
    /// ".unity", e.g. "a.unity;b.unity;" gives "a" and "b". On error the previous list is kept.
    /// </summary>
    private IEnumerator GetNetworkScenes()
    {
        _loadingList = true;
        WWW listRequest = new WWW(_listPath);

        yield return listRequest;


        if (listRequest.error == null)
        {
            _networkScenes = listRequest.text.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < _networkScenes.Length; i++)
            {
                _networkScenes[i] = _networkScenes[i].Replace(".unity", string.Empty);
            }
        }

        _loadingList = false;
    }
}
