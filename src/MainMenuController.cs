/*
 * Runs the main menu. On start it settles the player name, shows it in the text field and hides
 * the transition camera one frame later. The button handlers write the chosen connectivity and
 * local player count into the GameSession singleton. The two start handlers show the transition
 * camera before loading the playertest scene.
 */
using System;
using System.Collections;
using UnityEngine;

public class MainMenuController : MonoBehaviour
{

    [SerializeField]
    private MenuElement _numPlayers;

    [SerializeField]
    private UITextField _playerName;

    IEnumerator Start()
    {

        if (PlayerPrefs.HasKey("Player_name"))
        {
            PlayerManager.chosenPlayerName = PlayerPrefs.GetString("Player_name");
        }
        else
        {
            // With no stored name, desktop players take the OS user name and other platforms get a
            // fixed fallback; either one is stored so later launches read it back.
            if ((Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer))
            {
                PlayerManager.chosenPlayerName = Environment.UserName;
            }
            else
            {
                PlayerManager.chosenPlayerName = "Anonymous";
            }

            PlayerPrefs.SetString("Player_name", PlayerManager.chosenPlayerName);
        }
        _playerName.Text = PlayerManager.chosenPlayerName;

        yield return null;
        // Force transition camera to hide, if it is still showing.
        AutoSingletonBehaviour<TransitionCamera>.instance.Hide();
    }

    void SplitScreenPressed()
    {
        SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.Offline;
    }

    void OnlinePressed()
    {
        SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.Online;
    }

    void LANPressed()
    {
        SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.LAN;
    }

    void SplitScreenStart()
    {
        SingletonBehaviour<GameSession>.instance.connectivity = GameSession.Connectivity.Offline;
        SingletonBehaviour<GameSession>.instance.numLocalPlayers = _numPlayers.intValue;
        // Split-screen play ignores the typed name and uses a fixed one.
        PlayerManager.chosenPlayerName = "OUYA Player";
        AutoSingletonBehaviour<TransitionCamera>.instance.Show();
        Application.LoadLevel("playertest");
    }

    void NetworkGameHost()
    {
        SingletonBehaviour<GameSession>.instance.numLocalPlayers = 1;
        PlayerManager.chosenPlayerName = _playerName.Text;

        // Stores the typed name and flushes PlayerPrefs to disk so it is the default on the next
        // start.
        PlayerPrefs.SetString("Player_name", PlayerManager.chosenPlayerName);
        PlayerPrefs.Save();

        AutoSingletonBehaviour<TransitionCamera>.instance.Show();
        Application.LoadLevel("playertest");
    }

    void NetworkJoinPressed()
    {
        PlayerManager.chosenPlayerName = _playerName.Text;
    }
}
