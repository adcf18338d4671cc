/*
 * Runs two scripted events on a boss level and offers static helpers for player messages and
 * nearest-object lookup. CountdownSeqeunce plays a dialog line to every player, raises the alarm
 * and locks the door nearest _doorPosition, then plays a follow-up line. DoorSequence freezes and
 * hides the real players, moves them to _endOfIntroTransform, and shows cinematic actors and
 * cameras while the door opens and closes. It then hands control back to the players.
 * _doorSequenceActivated lets the door cutscene start only once until OnRestartLevel clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossLevelScript : MonoBehaviour
{
    /// <summary>
    /// The door acted on is whichever Door component is nearest this point, and the cinematic
    /// actors are placed relative to it.
    /// </summary>
    [SerializeField] Transform _doorPosition;
    [SerializeField] Camera _cinematicCamera01;
    [SerializeField] Camera _cinematicCamera02;
    /// <summary>
    /// Indices 0 and 1 are always accessed, so the array needs at least two entries even for a
    /// single player.
    /// </summary>
    [SerializeField] CinematicPlayer[] _playerActor;
    /// <summary>
    /// Players are moved to this position and facing while they are hidden during the door
    /// cutscene.
    /// </summary>
    [SerializeField] Transform _endOfIntroTransform;

    /// <summary>
    /// Set by the first StartDoorSeqeunce call and cleared by OnRestartLevel, so later calls in
    /// between do nothing.
    /// </summary>
    bool _doorSequenceActivated = false;

    void Awake()
    {
        // Cameras and actors start hidden. DoorSequence shows them only for the cutscene and hides
        // them again at its end.
        _cinematicCamera01.gameObject.SetActive(false);
        _cinematicCamera02.gameObject.SetActive(false);

        _playerActor[0].gameObject.SetActive(false);
        _playerActor[1].gameObject.SetActive(false);
    }

    public void StartCountdownSeqeunce()
    {
        StartCoroutine(CountdownSeqeunce());
    }

    /// <summary>
    /// Player objects that have no Player component are skipped.
    /// </summary>
    public static void ShowHUDMessage(string message)
    {
        List<GameObject> players = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects();
        foreach(GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            if(p != null )
            {
                p.playerHUD.ShowGenericMessage(message);
            }
        }
    }

    /// <summary>
    /// Linear scan for the source entry nearest to target. source must hold at least one element,
    /// because source[0] is read before the loop. Squared distances rank entries the same way real
    /// distances do, without a square root. i == 0 seeds the best value, and on a tie the earlier
    /// entry is kept.
    /// </summary>
    public static Transform FindClosestTransform(Transform target, Transform[] source)
    {
        float shortestDist = 0;
        Transform shortestTrans = source[0];
        for (int i = 0; i < source.Length; i++)
        {
            Transform t = source[i];
            float d = (target.position - t.position).sqrMagnitude;
            if (i == 0 || d < shortestDist)
            {
                shortestDist = d;
                shortestTrans = t;
            }
        }

        return shortestTrans;
    }

    public static T FindClosestObjectOfType<T>(Transform posTrans) where T : Component
    {
        // Collects every loaded T and turns them into transforms so the nearest-transform search
        // can be reused. At least one T must exist.
        T[] values = FindObjectsOfType(typeof(T)) as T[];

        Transform[] vTrans = new Transform[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            vTrans[i] = values[i].transform;
        }

        Transform t = FindClosestTransform(posTrans, vTrans);
        return t.GetComponent(typeof(T)) as T;
    }

    /// <summary>
    /// The first line goes to every player. Half a second later the alarm sounds and the door locks
    /// while that line is still playing. The agent line waits until the dialog has finished.
    /// </summary>
    IEnumerator CountdownSeqeunce()
    {
        List<GameObject> players = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects();
        yield return new WaitForSeconds(0.5f);
        string message = Language.Get("DLG_BOSS_DESTRUCT");
        // Only the last player's dialog coroutine is kept, so the later wait follows that player's
        // line.
        Coroutine routine = null;
        foreach (GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            routine = p.playerHUD.dialogSystem.SayOneOff(message, NSDialogSystem.Character.Noise, false, false);
        }
        yield return new WaitForSeconds(0.5f);
        SingletonBehaviour<LevelManager>.instance.TriggerAlarm();
        Door door = FindClosestObjectOfType<Door>(_doorPosition);
        // Locking before closing makes Door.Close mark the door's AI node as closed. It also stops
        // Door.Update and the door's triggers from opening it again.
        door.isLocked = true;
        door.Close();
        // Yielding a Coroutine suspends this coroutine until that dialog has finished.
        yield return routine;
        yield return new WaitForSeconds(0.5f);
        message = Language.Get("DLG_BOSS_AGENT");
        foreach (GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            p.playerHUD.dialogSystem.SayOneOff(message, NSDialogSystem.Character.Agent, true, false);
        }
        yield break;
    }

    public void StartDoorSeqeunce()
    {
        // Music is stopped only on the first call. Later calls before a level restart do nothing.
        if (!_doorSequenceActivated)
        {
            _doorSequenceActivated = true;
            SingletonBehaviour<MusicManager>.instance.StopMusicSlow();
            StartCoroutine(DoorSequence());
        }
    }

    /// <summary>
    /// Timeline: fade to black, then a 0.75 s wait; teleport and hide the players and show the
    /// actors and cameras; open the door 1 s later, close it 6 s after that, and restore the
    /// players 2 s after that. The whole cutscene takes about 9.75 s.
    /// </summary>
    IEnumerator DoorSequence()
    {
        // The door is looked up once, so the door opened later is the same one that gets closed.
        Door door = FindClosestObjectOfType<Door>(_doorPosition);

        List<GameObject> players = SingletonBehaviour<PlayerManager>.instance.GetPlayerObjects();
        foreach (GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            p.playerMenu.FadeInBlack(0.5f);
            // Weapon and movement are turned off while the screen fades, so players cannot act
            // during the cut.
            p.playerWeapon.enabled = false;
            p.GetComponent<PlayerMovement>().enabled = false;
        }

        yield return new WaitForSeconds(0.75f);
        Quaternion rotation = _endOfIntroTransform.rotation;

        // In coop, each local player gets a corner of a square around the end point so the bodies
        // do not overlap. In other modes, all players go to the same point.
        if (SingletonBehaviour<GameSession>.instance.gameMode == GameSession.GameMode.Coop)
        {
            List<PlayerInfo> allPlayers = SingletonBehaviour<PlayerManager>.instance.GetAllPlayerInfos();
            foreach (PlayerInfo player in allPlayers)
            {
                Vector3 position = _endOfIntroTransform.position;
                int tempIndex = player.localPlayerIndex;
                Vector3 offset = Vector3.zero;
                // Bit 0 of the index picks the x side and bit 1 picks the z side, each mapped to
                // -1 or +1 and then scaled by 0.75. Index 0 gives (-0.75, -0.75), 1 gives (0.75,
                // -0.75), 2 gives (-0.75, 0.75) and 3 gives (0.75, 0.75). Index 4 repeats index 0.
                offset.x = .75f * (((tempIndex % 2 * 2) - 1));
                offset.z = .75f * (((tempIndex / 2 % 2 * 2) - 1));
                // TransformDirection turns the local offset into world space, so the square
                // follows the end point's facing.
                position += _endOfIntroTransform.TransformDirection(offset);

                player.playerObject.transform.position = position;
                player.playerObject.transform.rotation = rotation;
            }
        }
        else
        {
            foreach (GameObject g in players)
            {
                g.transform.position = _endOfIntroTransform.position;
                g.transform.rotation = _endOfIntroTransform.rotation;
            }
        }

        foreach (GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            // The real players are turned off and their HUD cameras disabled while the actors
            // stand in for them. FadeOutBlack then reveals the cinematic view.
            g.SetActive(false);
            p.playerHUD.EnableHUDCamera(false);
            p.playerMenu.FadeOutBlack(1);
        }

        // With one player, a single actor stands at the door and one full-screen camera is used.
        // Otherwise two actors stand 0.75 units either side of the door along its right axis, each
        // with its own split-screen camera. Only local players 0 and 1 are mirrored.
        if (players.Count == 1)
        {
            _playerActor[0].transform.position = _doorPosition.position;
            _playerActor[0].gameObject.SetActive(true);
            _playerActor[0].anim.Play();
            Player p = SingletonBehaviour<PlayerManager>.instance.GetLocalPlayer(0);
            // Each actor holds the same weapon as its player, matched by inventory index.
            int weaponIndex = p.inventory.GetWeaponIndex(p.currentWeapon);
            _playerActor[0].SetWeapon(weaponIndex);

            _cinematicCamera01.gameObject.SetActive(true);
            _cinematicCamera02.gameObject.SetActive(false);

            _cinematicCamera01.animation.Play();
        }
        else
        {
            _playerActor[0].transform.position = _doorPosition.position + _doorPosition.right * .75f;
            _playerActor[1].transform.position = _doorPosition.position + _doorPosition.right * -.75f;
            _playerActor[0].gameObject.SetActive(true);
            _playerActor[1].gameObject.SetActive(true);
            _playerActor[0].anim.Play();
            _playerActor[1].anim.Play();
            Player p = SingletonBehaviour<PlayerManager>.instance.GetLocalPlayer(0);
            int weaponIndex = p.inventory.GetWeaponIndex(p.currentWeapon);
            _playerActor[0].SetWeapon(weaponIndex);
            p = SingletonBehaviour<PlayerManager>.instance.GetLocalPlayer(1);
            weaponIndex = p.inventory.GetWeaponIndex(p.currentWeapon);
            _playerActor[1].SetWeapon(weaponIndex);

            _cinematicCamera01.gameObject.SetActive(true);
            _cinematicCamera02.gameObject.SetActive(true);
            CameraController.ApplyCameraSplitScreen(_cinematicCamera01, 0);
            CameraController.ApplyCameraSplitScreen(_cinematicCamera02, 1);
            _cinematicCamera01.animation.Play();
            _cinematicCamera02.animation.Play();
        }

        SingletonBehaviour<CameraController>.instance.HidePlayerCameras();

        yield return new WaitForSeconds(1);

        // Keeping the door locked stops its own timer and triggers from acting on it, so this
        // sequence controls both the opening and the closing.
        door.isLocked = true;
        door.Open();

        yield return new WaitForSeconds(6);
        door.Close();

        yield return new WaitForSeconds(2);
        // Undoes the setup: players come back with weapon, HUD camera and movement enabled, the
        // actors are hidden, and the player cameras return before the cinematic cameras are turned
        // off.
        foreach (GameObject g in players)
        {
            Player p = g.GetComponent<Player>();
            g.SetActive(true);
            p.playerWeapon.enabled = true;
            p.playerHUD.EnableHUDCamera(true);
            p.GetComponent<PlayerMovement>().enabled = true;
        }
        _playerActor[0].gameObject.SetActive(false);
        _playerActor[1].gameObject.SetActive(false);

        SingletonBehaviour<CameraController>.instance.ShowPlayerCameras();

        _cinematicCamera01.gameObject.SetActive(false);
        _cinematicCamera02.gameObject.SetActive(false);



        yield break;
    }

    /// <summary>
    /// Lets the door cutscene play again after a level restart.
    /// </summary>
    void OnRestartLevel()
    {
        _doorSequenceActivated = false;
    }
}
