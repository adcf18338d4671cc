/*
 * Plays a list of cutscene shots in order and then loads either the title screen or a named scene.
 * Start registers the sound library and the UI camera, destroys the object tagged LevelCommon and
 * stops music. It then waits a frame, hides the menus and begins the first shot. A shot ends when
 * its timer reaches its time, or, if it waits for continue, when a waiting dialog finishes; the
 * next shot's prefab is preloaded one second in. Skipping, or running past the last shot, leads to
 * the single finish path, which shows loading screens before the scene change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CutsceneController : SingletonBehaviour<CutsceneController> {
	[Serializable]
	public class CutsceneShot {
		public string name = string.Empty;

		[HideInInspector]
		public Cutscene cutscene;
		public float time;

		public bool waitForContinue;

		public void Load() {
			if (cutscene == null) {
				Cutscene prefab = Resources.Load("Cutscenes/" + name, typeof(Cutscene)) as Cutscene;
				cutscene = UnityEngine.Object.Instantiate(prefab) as Cutscene;
				cutscene.gameObject.SetActive(false);
			}
		}

		public void Play() {
			if (cutscene != null) {
				cutscene.gameObject.SetActive(true);
			}
		}

		public void Destroy() {
			if (cutscene != null) {
				UnityEngine.Object.Destroy(cutscene.gameObject);
				cutscene = null;
			}
		}
	}

	[SerializeField]
	public CutsceneShot[] _cutsceneShots;

	[SerializeField]
	private NSDialogSystem _dialogSystem;

	[SerializeField]
	private Camera _camera;

	private Camera _coopCamera;

	[SerializeField]
	private UIButton _skipButton;

	[SerializeField]
	private SoundLibrary _cutsceneSoundLibrary;

	[SerializeField]
	private bool _followingSceneIsTitle;

	[SerializeField]
	private string _followingSceneName = string.Empty;

	private CutsceneShot _currentShot;

	/// <summary>
	/// Starts at -1 so the first NextShot call moves to index 0.
	/// </summary>
	private int _currentShotIndex = -1;

	private float _currentTimer;

	private bool _running;

	private Dictionary<string, int> _soundLoops = new Dictionary<string, int>();

	private IEnumerator Start() {
		if (_cutsceneSoundLibrary != null) {
			SoundController.instance.AddLibraries(_cutsceneSoundLibrary);
		}
		UIManager.instance.AddCamera(_camera, LayerPresets.UIMask);
		GameObject levelCommon = GameObject.FindGameObjectWithTag("LevelCommon");
		if (levelCommon != null) {
			UnityEngine.Object.Destroy(levelCommon);
		}
		if (MusicManager.hasInstance) {
			MusicManager.instance.StopMusic();
		}
		yield return 0;
		if (MenuManagerFactory.hasInstance) {
			MenuManagerFactory.instance.ForEachMenuManager(delegate(MenuManager manager) {
				manager.Hide();
			});
		}
		// _running only becomes true after the first shot starts, so Update and Continue do
		// nothing before then.
		NextShot();
		_running = true;
	}

	private void LoadCutscene(int index) {
	}

	/// <summary>
	/// Past the last index it finishes instead and leaves the last shot's instance alive; with 3
	/// shots, the call that raises the index to 3 calls FinishedCutscene.
	/// </summary>
	private void NextShot() {
		_currentShotIndex++;
		if (_currentShotIndex >= _cutsceneShots.Length) {
			FinishedCutscene();
			return;
		}
		if (_currentShot != null) {
			_currentShot.Destroy();
		}
		_currentShot = _cutsceneShots[_currentShotIndex];
		_currentShot.Load();
		_currentShot.Play();
		_currentTimer = 0f;
		StartCoroutine(LoadFollowingShot());
	}

	private IEnumerator LoadFollowingShot() {
		yield return new WaitForSeconds(1f);
		if (_currentShotIndex + 1 < _cutsceneShots.Length) {
			_cutsceneShots[_currentShotIndex + 1].Load();
		}
	}

	private void FinishedCutscene() {
		// The _running check makes the finish steps run once, even if a skip and the natural end
		// both arrive.
		if (_running) {
			if (_skipButton != null) {
				_skipButton.gameObject.SetActive(false);
			}
			_running = false;
			UIManager.instance.RemoveCamera(0);
			Debug.Log("finished cutscene");
			SoundManager.instance.StopAllSounds(stopLoops: true);
			StartCoroutine(LoadScene());
		}
	}

	private IEnumerator LoadScene() {
		yield return 0;
		// Each menu manager's callback adds one, and the loop waits until every manager has
		// reported.
		int finishedShowing = 0;
		if (MenuManagerFactory.hasInstance) {
			MenuManagerFactory.instance.ForEachMenuManager(delegate(MenuManager manager) {
				manager.ShowLoadingScreen(delegate {
					finishedShowing++;
				}, true);
			});
			while (finishedShowing < MenuManagerFactory.instance.Count) {
				yield return null;
			}
		}
		SoundController.instance.RemoveLibrary(_cutsceneSoundLibrary);
		if (_followingSceneIsTitle) {
			SoundManager.instance.StopAllSounds(stopLoops: true);
			MenuManagerFactory.instance.GetMenuManager().gameStarter.LoadTitleScreen(shouldCheckForLostSaveProgress: false);
		} else {
			// Only this branch destroys the current shot before the async scene load.
			_currentShot.Destroy();
			_currentShot = null;
			yield return Application.LoadLevelAsync(_followingSceneName);
		}
	}

	public void ShowDialog(string text, NSDialogSystem.Character ch = NSDialogSystem.Character.Agent, bool wait = true) {
		text = Language.Get(text);
		StartCoroutine(DialogSequence(text, ch, wait));
	}

	private IEnumerator DialogSequence(string text, NSDialogSystem.Character ch = NSDialogSystem.Character.Agent, bool wait = true) {
		yield return _dialogSystem.SayOneOff(text, ch, false, wait);
		if (wait) {
			Continue();
		}
	}

	public void SkipCutscene() {
		StartCoroutine(SkipSequence());
	}

	private IEnumerator SkipSequence() {
		SoundManager.instance.StopAllSounds(stopLoops: true);
		yield return new WaitForSeconds(0.25f);
		FinishedCutscene();
	}

	private void Continue() {
		// Only shots marked waitForContinue are advanced here; timed shots ignore dialog
		// completion.
		if (_running && _currentShot.waitForContinue) {
			NextShot();
		}
	}

	private void Update() {
		if (_currentShot != null && _running) {
			if (Gamepad.IsGamepadAvailable() && Gamepad.GetButtonDown(Gamepad.Button.Circle)) {
				SkipCutscene();
			}
			if (!_currentShot.waitForContinue) {
				_currentTimer += Time.deltaTime;
				// A shot with time 2.5 advances on the first frame where the summed delta time
				// reaches 2.5.
				if (_currentTimer >= _currentShot.time) {
					NextShot();
				}
			}
		}
	}

	public void StartSoundLoop(string loopName) {
		// Keeps the handle returned by the start event so the stop event can target it; starting
		// the same name twice overwrites the earlier handle.
		_soundLoops[loopName] = SoundController.FireEvent(loopName + "_Start");
	}

	public void StopSoundLoop(string loopName) {
		// Names with no stored handle are ignored.
		if (_soundLoops.ContainsKey(loopName)) {
			SoundController.FireEvent(loopName + "_Stop", _soundLoops[loopName]);
			_soundLoops.Remove(loopName);
		}
	}
}
