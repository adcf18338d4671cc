/*
 * Marks a camera that hears the game's sounds. Each local player's camera carries one in
 * split-screen, so there may be several at once.
 */
using UnityEngine;

public class MultiAudioListener : MonoBehaviour
{
}
