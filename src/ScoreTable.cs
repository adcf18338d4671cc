/*
 * Shows a frag scoreboard of names, kills and deaths in three text columns, highlighting the local
 * player whose index matches playerIndex. It subscribes to score changes on start and then hides
 * itself. It refreshes the columns on change only while active, and redraws them whenever shown.
 * It unsubscribes on destroy if the score controller still exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreTable : MonoBehaviour
{
    public int playerIndex { get; set; }

    [SerializeField]
    private SpriteText _playerNames;
    [SerializeField]
    private SpriteText _playerKills;
    [SerializeField]
    private SpriteText _playerDeaths;

    [SerializeField]
    private Color _headingColor = Color.red;

	[SerializeField]
    private Color _localPlayerColor = Color.cyan;
    [SerializeField]
    private Color _otherPlayerColor = Color.white;

    private void Start()
    {
		ScoreController.instance.onFragScoreChange += OnScoreChange;
        Hide();
    }

	private void OnDestroy()
    {
        // The controller may be destroyed first during teardown, so it is only touched if it still
        // exists.
        if(ScoreController.hasInstance)
        {
		    ScoreController.instance.onFragScoreChange -= OnScoreChange;
        }
    }

    private void OnScoreChange()
    {
        if(this.gameObject.activeInHierarchy)
        {
            UpdateTexts();
        }
    }

    private void UpdateTexts()
    {
        List<PlayerScore> scores = ScoreController.instance.GetSortedScores();
        // Every line is prefixed with a colour's string form so each row takes its own colour;
        // rows follow the controller's sorted order.
        string nameStr = _headingColor + "Name\n";
        string killStr = _headingColor + "Kills\n";
        string deathStr = _headingColor + "Deaths\n";
        foreach (PlayerScore score in scores)
        {
            Color playerColor = _otherPlayerColor;
            // Only a local player with the matching index is highlighted, so each table marks its
            // own player.
            if (score.playerInfo.isLocal && score.playerInfo.localPlayerIndex == playerIndex)
            {
                playerColor = _localPlayerColor;
            }
            nameStr += playerColor + score.playerInfo.name + "\n";
            killStr += playerColor.ToString() + score.frags + "\n";
            deathStr += playerColor.ToString() + score.deaths + "\n";
        }

        _playerNames.Text = nameStr;
        _playerKills.Text = killStr;
        _playerDeaths.Text = deathStr;
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void Show()
    {
        // Texts are refreshed before activation because score changes arriving while hidden were
        // skipped.
        UpdateTexts();

        this.gameObject.SetActive(true);
    }
}
