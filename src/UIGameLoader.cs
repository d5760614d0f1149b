/*
 * Shows the splash panels at startup, checks for the Android expansion (OBB) file, then loads the
 * main scene and fades the splashes out. If the main OBB path is missing, it starts a download and
 * polls every 0.3 seconds until the path appears. The object survives the scene load so that
 * OnLevelWasLoaded can still run Close on it.
 */
using UnityEngine;

/*
 * Presenting back-to-head splash screen and perform download OBB data if necessary.
 */
public class UIGameLoader : MonoBehaviour
{	
	public UILabel messageLabel;
	public UIPanel[] splashes;
	public UITexture welmeniaTexture;

	private void Awake () {
		ImmersiveMode.AddCurrentActivity();
		// Keeps the loader alive through LoadLevel so OnLevelWasLoaded and the fade-out tweens
		// still reach it.
		DontDestroyOnLoad(gameObject);

		messageLabel.text = string.Empty;
		foreach(UIPanel p in splashes) {
			p.alpha = 1;
			p.gameObject.SetActive(true);
		}
		welmeniaTexture.alpha = 0;		

		gameObject.SetActive(true);
		CheckForObbFile();
	}

	void RunGame() {
		Application.LoadLevel("main");
	}

	private void OnLevelWasLoaded(int sceneId) {
		if (Application.loadedLevelName == "Main") {
			Close();
		}
	}

	void Close() {
		// Fades start at 0.2, 3 and 5 seconds and last 0.3 seconds each, so the loader deactivates
		// at about 5.3 s; splashes needs at least three entries.
		Go.to(splashes[0], 0.3f, new GoTweenConfig().setDelay(0.2f).floatProp("alpha", 0).setEaseType(GoEaseType.QuadOut));
		Go.to(splashes[1], 0.3f, new GoTweenConfig().setDelay(3).floatProp("alpha", 0).setEaseType(GoEaseType.QuadOut));
		Go.to(splashes[2], 0.3f, new GoTweenConfig().setDelay(5).floatProp("alpha", 0).setEaseType(GoEaseType.QuadOut).onComplete((AbstractGoTween thisTween) => {
     		gameObject.SetActive(false);
		}));
	}

	void CheckForObbFile() {
		if (UnityEngine.Application.isEditor) {
			Debug.Log("ignoring Android OBB downloader because running in editior");
			RunGame();
			return;
		}

		var expPath = GooglePlayDownloader.GetExpansionFilePath();

		// A null expansion path leaves this message on screen with no retry and no game load.
		if(expPath == null) {		
			messageLabel.text = "UNABLE TO DOWNLOAD\nPLEASE ENSURE YOU HAVE AN SD CARD OR EXTERNAL STORAGE";
		} else {
			var mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			if(mainPath == null) {
				Debug.Log("Downloading Update...");
				messageLabel.text = "Loading...";

				GooglePlayDownloader.FetchOBB();

				InvokeRepeating("CheckForDownloadCompleted", 0, 0.3f);
			} else {
				Debug.Log("Obb file found. Running game...");

				RunGame();
			}
		}
	}
	
	void CheckForDownloadCompleted() {
		Debug.Log("Checking for download completed...");
		var expPath = GooglePlayDownloader.GetExpansionFilePath();
		var mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		if (mainPath != null)  {
			Debug.Log("download completed. Running game...");
			// Cancelling first stops later polls from loading the scene again.
			CancelInvoke("CheckForDownloadCompleted");
			RunGame();
		}
	}
}
