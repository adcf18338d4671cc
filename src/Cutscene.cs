/*
 * The root of one cutscene shot (a prefab under Resources/Cutscenes/): CutsceneController loads it
 * inactive and shows it when its shot comes.
 */
using UnityEngine;

public class Cutscene : MonoBehaviour
{
}
