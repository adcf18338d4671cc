/*
 * Marks a hidden door in a level; LevelManager counts them as the level's secrets.
 */
using UnityEngine;

public class SecretDoor : MonoBehaviour
{
}
