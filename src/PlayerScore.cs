/*
 * Holds a PlayerInfo and integer tallies for one player; every counter starts at zero.
 */
using UnityEngine;

public class PlayerScore 
{
    public PlayerInfo playerInfo;
    public int frags;
    public int deaths;
    public int enemiesKilled;
    public int itemsFound;
    public int maxCombo;
    public int numberOfCombos;

    public PlayerScore(PlayerInfo info)
    {
        playerInfo = info;
    }
}
