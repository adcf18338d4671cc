/*
 * Stays loaded across scenes, waits one frame, stores the launch screen size in static fields,
 * then loads the MainMenu scene.
 */
using UnityEngine;

public class Starter : MonoBehaviour
{
	public static int nativeScreenWidth;
	public static int nativeScreenHeight;
	
	private System.Collections.IEnumerator Start()
	{
		DontDestroyOnLoad(gameObject);
		
		// Give Java some time to set up JNI
		yield return null;	
		
		nativeScreenWidth = Screen.width;
		nativeScreenHeight = Screen.height;

        Application.LoadLevel("MainMenu");
	}
}
