/*
 * Manages the main camera and one split-screen camera and HUD per local player, plus a slowly
 * turning transition view on the main camera. CreatePlayerCameras clones the main camera and HUD
 * prefab for each player and gives each a viewport from GetCameraBounds through
 * ApplyCameraSplitScreen. SetPlayerCamera then attaches a clone to a player's camera transform and
 * hides the main camera, while ShowTransitionCamera brings the main camera back at a spawn-point
 * view. Start allocates the camera and HUD lists, so it must run before CreatePlayerCameras. In
 * Deathmatch outside the Playing state, Update moves the main camera on a timer and rotates it
 * every frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Framework;

public class CameraController : SingletonBehaviour<CameraController>
{
  #region Inspector

  [SerializeField]
  Camera _mainCamera;
  [SerializeField]
  Transform _startingCameraTransform;
  [SerializeField]
  HUD _HUDprefab;
  [SerializeField]
  MenuManager _menuManagerPrefab;

  [SerializeField]
  float _transitionCameraAnimationSpeed = 1f;
  [SerializeField]
  float _transitionCameraShotDuration = 8f;

  #endregion

  #region Public Variables and methods

  /// <summary>
  /// Static, so the walk through spawn points carries on from the last one used instead of
  /// restarting at zero for each instance.
  /// </summary>
  static int lastSpawnPointIndex = 0;
  public List<HUD> playerHUDs { get { return _playerHUDs; } }

  public void CreatePlayerCameras()
  {
    for (int i = 0; i < SingletonBehaviour<GameSession>.instance.numLocalPlayers; i++)
    {
      // The clone keeps the main camera's components; the Apply call below has no null check, so
      // the main camera needs a CameraFOV.
      GameObject camGO = Instantiate(_mainCamera.gameObject) as GameObject;
      Camera playerCam = camGO.camera;
      camGO.AddComponent<MultiAudioListener>();

      ApplyCameraSplitScreen(playerCam, i);

      // Clones stay inactive until SetPlayerCamera gives them a transform to follow.
      playerCam.gameObject.SetActive(false);
      playerCam.GetComponent<CameraFOV>().Apply();

      // For i = 0 this clears the bit of layer "Player1Model", so a player's own camera does not
      // draw that player's model while the other players' models stay visible.
      int mask = ~(1 << LayerMask.NameToLayer("Player" + (i + 1).ToString() + "Model"));
      playerCam.cullingMask &= mask;

      _playerCameras.Add(playerCam);

      HUD playerHUDInstance = Instantiate(_HUDprefab) as HUD;
      playerHUDInstance.transform.parent = this.transform;
      // Spaces the HUD instances 5000 units apart along x; player 2, for example, sits at x =
      // 10000.
      playerHUDInstance.transform.position = new Vector3(5000 * i, 0, 0);
      playerHUDInstance.playerIndex = i;
      // The HUD camera starts disabled and gets the same viewport as its player's camera.
      playerHUDInstance.camera.enabled = false;

      ApplyCameraSplitScreen(playerHUDInstance.camera, i);

      _playerHUDs.Add(playerHUDInstance);
    }
  }

  /// <summary>
  /// Entries that Unity has already destroyed compare equal to null and are skipped; clearing both
  /// lists lets CreatePlayerCameras build a fresh set.
  /// </summary>
  public void DestroyPlayerCameras()
  {
    foreach (Camera camera in _playerCameras)
    {
      if (camera != null)
      {
        Destroy(camera.gameObject);
      }
    }
    _playerCameras.Clear();

    foreach (HUD hud in _playerHUDs)
    {
      if (hud != null)
      {
        Destroy(hud.gameObject);
      }
    }
    _playerHUDs.Clear();
  }
  #endregion

  #region MonoBehaviour methods

  void Start()
  {
    _playerCameras = new List<Camera>();
    _playerHUDs = new List<HUD>();

    // Temporary Audio Listener Code.
    if (SingletonBehaviour<GameSession>.instance.numLocalPlayers == 0)
    {
      // With no local players there are no clones to carry a listener, so the main camera gets
      // one.
      _mainCamera.gameObject.AddComponent<MultiAudioListener>();
    }

    // Transition Camera
    _transitionCameraShotTimer = new GameTimer(_transitionCameraShotDuration);
    // This timer is advanced only in Update, and only while the transition view is running.
    _transitionCameraShotTimer.StartTimer();
  }
  #endregion

  #region Split screen	
  /// <summary>
  /// The FOV is applied again after the rect changes because the viewport shape has changed.
  /// </summary>
  public static void ApplyCameraSplitScreen(Camera cam, int playerIndex)
  {
    DebugUtils.Log("Applying split screen to ", cam.name, " for player ", playerIndex);

    // Bounds
    cam.rect = GetCameraBounds(playerIndex);

    // Update FOV
    CameraFOV cameraFOV = cam.GetComponent<CameraFOV>();
    if (cameraFOV != null)
    {
      cameraFOV.Apply();
    }

    //Tablet
    if (SingletonBehaviour<GameSession>.instance.isTabletSplitScreen)
    {
      RotateProjectionMatrix(cam, playerIndex);
    }
    else
    {
      // Resetting here removes any rotated projection or custom aspect left over from tablet mode.
      cam.ResetProjectionMatrix();
      cam.ResetAspect();
    }
  }

  public static void RemoveCameraSplitScreen(Camera cam)
  {
    // Bounds
    cam.rect = new Rect(0, 0, 1, 1);

    // Update FOV
    CameraFOV cameraFOV = cam.GetComponent<CameraFOV>();
    if (cameraFOV != null)
    {
      cameraFOV.Apply();
    }

    cam.ResetProjectionMatrix();
    cam.ResetAspect();
  }

  /// <summary>
  /// Each tablet player sees a half-width column turned sideways, so the aspect is screen height
  /// over half the width; on 1920x1080 that gives 1080 / 960 = 1.125.
  /// </summary>
  static void RotateProjectionMatrix(Camera cam, int playerIndex)
  {
    cam.ResetAspect();
    cam.aspect = 1.0F / cam.aspect;
    cam.aspect = Screen.height / (Screen.width * .5f);

    // The projection is rebuilt from the new aspect before it is read and rotated.
    cam.ResetProjectionMatrix();
    Matrix4x4 projection = cam.projectionMatrix;

    Matrix4x4 matrix = new Matrix4x4();
    // These rows map clip-space x to y and y to -x, which turns the image by 90 degrees.
    matrix.SetRow(0, new Vector4(0, 1, 0, 0));
    matrix.SetRow(1, new Vector4(-1, 0, 0, 0));
    matrix.SetRow(2, new Vector4(0, 0, 1, 0));
    matrix.SetRow(3, new Vector4(0, 0, 0, 1));

    // Player 0 gets the inverse, which turns the image the opposite way, so the two halves face
    // opposite edges of the screen.
    if (playerIndex == 0)
    {
      matrix = matrix.inverse;
    }

    // Multiplying on the left applies the turn after projection, in clip space.
    projection = matrix * projection;

    cam.projectionMatrix = projection;
  }
  #endregion

  #region HUD Management
  public void EachHUD(Action<HUD> action)
  {
    foreach (HUD playerHUD in _playerHUDs)
    {
      if (playerHUD != null)
      {
        action(playerHUD);
      }
    }
  }
  #endregion

  #region Private Variables and Methods

  #region Variables
  List<Camera> _playerCameras;
  List<HUD> _playerHUDs;

  GameTimer _transitionCameraShotTimer;
  #endregion

  #region Public Methods
  /// <summary>
  /// An out-of-range index returns null instead of throwing.
  /// </summary>
  public Camera GetPlayerCamera(int index)
  {
    if (index >= 0 && index < _playerCameras.Count)
    {
      return _playerCameras[index];
    }
    return null;
  }

  /// <summary>
  /// The index must be within the created lists because it is used directly. A zero local position
  /// and rotation make the camera follow the given transform exactly.
  /// </summary>
  public void SetPlayerCamera(int index, Transform playerCameraTransform)
  {
    _playerCameras[index].transform.parent = playerCameraTransform;
    _playerCameras[index].transform.localPosition = Vector3.zero;
    _playerCameras[index].transform.localRotation = Quaternion.identity;
    _playerCameras[index].gameObject.SetActive(true);
    _playerCameras[index].GetComponent<CameraFOV>().Apply();

    _playerHUDs[index].Show();
    _mainCamera.gameObject.SetActive(false);
  }

  /// <summary>
  /// The main camera is positioned before it is shown. The player cameras are parked under the
  /// starting transform and deactivated, and the HUD cameras are disabled.
  /// </summary>
  public void ShowTransitionCamera()
  {
    FindTransitionPosition();

    _mainCamera.gameObject.SetActive(true);
    foreach (Camera camera in _playerCameras)
    {
      camera.transform.parent = _startingCameraTransform;
      camera.transform.localPosition = Vector3.zero;
      camera.transform.localRotation = Quaternion.identity;
      camera.gameObject.SetActive(false);
    }

    foreach (HUD hud in _playerHUDs)
    {
      hud.camera.enabled = false;
    }
  }

  public void HidePlayerCameras()
  {
    foreach (Camera camera in _playerCameras)
    {
      camera.gameObject.SetActive(false);
    }
  }

  public void ShowPlayerCameras()
  {
    foreach (Camera camera in _playerCameras)
    {
      camera.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Rects are normalized viewport coordinates with the origin at the bottom left. With two
  /// players, player 1 gets the left half in tablet mode and the bottom half otherwise. With three,
  /// player 0 spans the top. With four, the players take the quadrants in reading order. Unknown
  /// indexes get player 0's rect, and any other player count gets the full screen.
  /// </summary>
  public static Rect GetCameraBounds(int playerIndex)
  {
    switch (SingletonBehaviour<GameSession>.instance.numLocalPlayers)
    {
      case 2:
        if (SingletonBehaviour<GameSession>.instance.isTabletSplitScreen)
        {
          if (playerIndex == 1)
          {
            return new Rect(0, 0, 0.5f, 1);
          }
          else
          {
            return new Rect(0.5f, 0, 0.5f, 1);
          }
        }
        else
        {
          if (playerIndex == 1)
          {
            return new Rect(0, 0, 1, 0.5f);
          }
          else
          {
            return new Rect(0, 0.5f, 1, 0.5f);
          }
        }
      case 3:
        switch (playerIndex)
        {
          case 0:
          default:
            return new Rect(0, 0.5f, 1, 0.5f);
          case 1:
            return new Rect(0, 0, 0.5f, 0.5f);
          case 2:
            return new Rect(0.5f, 0, 0.5f, 0.5f);
        }
      case 4:
        switch (playerIndex)
        {
          case 0:
          default:
            return new Rect(0, 0.5f, 0.5f, 0.5f);
          case 1:
            return new Rect(0.5f, 0.5f, 0.5f, 0.5f);
          case 2:
            return new Rect(0, 0, 0.5f, 0.5f);
          case 3:
            return new Rect(0.5f, 0, 0.5f, 0.5f);
        }
      case 1:
      default:
        return new Rect(0, 0, 1, 1);
    }
  }
  #endregion

  #region Transition Camera

  /// <summary>
  /// When the timer finishes, a fade-and-move starts and the timer restarts. The rotation continues
  /// every frame, so a speed of 1 over an 8-second shot turns the camera 8 degrees.
  /// </summary>
  void Update()
  {
    if (_mainCamera.gameObject.activeSelf)
    {
      if (SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Deathmatch)
      {
        if (SingletonBehaviour<GameController>.instance.stateMachine.state != GameController.State.Playing)
        {
          _transitionCameraShotTimer.Update(Time.deltaTime);
          if (_transitionCameraShotTimer.hasFinished)
          {
            UpdateTransitionPosition();
            _transitionCameraShotTimer.Reset();
          }

          UpdateTransitionRotation();
        }
      }
    }
  }

  public void UpdateTransitionRotation()
  {
    _mainCamera.transform.Rotate(0, _transitionCameraAnimationSpeed * Time.deltaTime, 0);
  }

  public void UpdateTransitionPosition()
  {
    StartCoroutine(UpdateTransitionPositionRoutine());
  }

  private void FindTransitionPosition()
  {
    // Using Spawn Points for the Camera at the Moment.
    if (SingletonBehaviour<LevelManager>.hasInstance && SingletonBehaviour<LevelManager>.instance.spawnPoints != null && SingletonBehaviour<LevelManager>.instance.spawnPoints.Count > 0)
    {
      if (lastSpawnPointIndex >= SingletonBehaviour<LevelManager>.instance.spawnPoints.Count)
      {
        lastSpawnPointIndex = 0;
      }

      GameObject spawnPoint = SingletonBehaviour<LevelManager>.instance.spawnPoints[lastSpawnPointIndex];
      // The index advances before the null check, so a null spawn point is skipped on the next
      // call and the camera stays where it is.
      lastSpawnPointIndex++;

      if (spawnPoint == null)
      {
        return;
      }

      // The search starts one unit above the spawn point.
      Vector3 location = spawnPoint.transform.position + Vector3.up;
      int mask = LayerPresets.WorldMask | LayerPresets.PropMask | LayerPresets.DoorMask;
      RaycastHit hit;
      float hitDistance = 0;
      float hitHeight = 1;
      Vector3 direction = spawnPoint.transform.forward;
      // f is an absolute world height and takes the values 2.5, 3.5, 4.5 and 5.5. Each upward ray
      // checks the gap from the last clear height up to f, so once a level is clear, later checks
      // cover only the next one-unit step.
      for (float f = 2.5f; f <= 5.6f; f += 1f)
      {
        if (Physics.Raycast(location, Vector3.up, f - location.y, mask) == false)
        {
          // Vertical cast
          location.y = f;
          // Eight rays at 45 degree steps go out from world forward. Rays that hit nothing are
          // ignored, and the longest hit at any height sets the view direction, distance and
          // height.
          for (int i = 0; i < 8; ++i)
          {
            // Horizontal cast
            float angle = i * 45;

            // First cast toward diagonal.
            Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
            if (Physics.Raycast(location, dir, out hit, float.PositiveInfinity, mask))
            {
              // Save any higher successful casts.
              if (hit.distance > hitDistance)
              {
                hitDistance = hit.distance;
                direction = dir;

                hitHeight = f;
              }
            }
          }
        }
      }

      // If no ray hit, the height stays 1 and the view uses the spawn point's forward with
      // distance 0.
      location.y = hitHeight;

      _mainCamera.transform.position = location;
      Vector3 lookAtVector = location + (direction * hitDistance);
      // The look target is the hit point dropped to y = 0, so the camera tilts down toward ground
      // level.
      lookAtVector.y = 0;
      _mainCamera.transform.LookAt(lookAtVector, Vector3.up);
    }
  }
  #endregion

  /// <summary>
  /// The screen fades to black over 0.25 seconds, and the wait lets the camera move happen while it
  /// is black before it fades back in.
  /// </summary>
  IEnumerator UpdateTransitionPositionRoutine()
  {
    SingletonBehaviour<MenuManagerFactory>.instance.ForEachMenuManager((MenuManager manager) =>
      {
        manager.FadeInBlack(0.25f);
      });


    yield return new WaitForSeconds(0.25f);

    FindTransitionPosition();

    SingletonBehaviour<MenuManagerFactory>.instance.ForEachMenuManager((MenuManager manager) =>
      {
        manager.FadeOutBlack(0.25f);
      });
  }
  #endregion
}
