/*
 * Shows a splash image fitted to the screen while it waits for game data, then loads the first
 * scene. Start waits a frame and, on Android, checks the expansion path; if the main OBB is
 * missing it starts a fetch and polls every half second until the OBB appears. It then polls
 * Resources every half second until the DownloadCheck asset loads. Update refits the splash every
 * frame and quits on Escape.
 */
using UnityEngine;

public class GooglePlayStarter : MonoBehaviour
{
    [SerializeField]
    private Sprite _splashImage;
    [SerializeField]
    private SpriteText _errorMessage;
    [SerializeField]
    private string _firstSceneToLoad = string.Empty;

	private void Awake()
	{
		SetSpriteSize();
    }
	
    /// <summary>
    /// Keeps the texture's aspect: a 1024x512 texture on an 800x300 screen first gets 800 wide and
    /// 400 high, which is too tall, so it becomes 300 high and 600 wide.
    /// </summary>
    private void SetSpriteSize()
	{
		Texture2D spriteTexture = _splashImage.renderer.sharedMaterial.mainTexture as Texture2D;
        float aspect = (float)spriteTexture.width / (float)spriteTexture.height;
        float spriteWidth = Screen.width;
        float spriteHeight = (spriteWidth / aspect);
		
        if (spriteHeight > Screen.height)
        {
            spriteHeight = Screen.height;
            spriteWidth = (spriteHeight * aspect);
        }

        // Converts pixels to world units for the orthographic camera on this object.
        float pixelCorrectionRatio = GetComponent<Camera>().orthographicSize * 2 / Screen.height;

        _splashImage.SetSize(pixelCorrectionRatio * spriteWidth, pixelCorrectionRatio * spriteHeight);
	}
	
	private System.Collections.IEnumerator Start()
	{
		yield return null;
		
        if(GooglePlayDownloader.RunningOnAndroid())
        {
			string expPath = GooglePlayDownloader.GetExpansionFilePath();
			if (expPath == null)
			{
                _errorMessage.Text = "External storage is not available!";
				// Stops here for good with the message left on screen; no scene is loaded.
				yield break;
			}
			else
			{
				Debug.Log("Expansion path is " + expPath);
				string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
				if (mainPath == null)
				{
                    _errorMessage.Text = "Fetching data from Google Play";
					GooglePlayDownloader.FetchOBB();
					do
					{
						yield return new WaitForSeconds(0.5f);
						mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
					}
					while (mainPath == null);
				}
				
				Debug.Log("Main OBB path is " + mainPath);
            }
        }
        else
        {
            Debug.Log("Not running on Android!");
        }
		
		Debug.Log("Checking for expansion file...");
		
		TextAsset downloadTest = null;
		while(downloadTest == null)
		{
			downloadTest = Resources.Load("DownloadCheck") as TextAsset;
			yield return new WaitForSeconds(0.5f);
		}
		
		Debug.Log("Expansion file was loaded");
        _errorMessage.Text = string.Empty;
        Application.LoadLevel(_firstSceneToLoad);
	}
    
    private void Update()
    {
        SetSpriteSize();

        if (Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();
    }
}
