// Stand-in for the Google Play expansion-file (OBB) downloader: the expansion folder comes from OBB_DIR; FetchOBB
// writes the main file there in place of the download.
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader {
	const string mainFileName = "main.obb";

	// null when OBB_DIR is unset or not an existing folder (as with no external storage).
	public static string GetExpansionFilePath() {
		string dir = Environment.GetEnvironmentVariable("OBB_DIR");
		return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : null;
	}

	public static string GetMainOBBPath(string expansionFilePath) {
		if (expansionFilePath == null) return null;
		string path = Path.Combine(expansionFilePath, mainFileName);
		return File.Exists(path) ? path : null;
	}

	public static void FetchOBB() {
		string dir = GetExpansionFilePath();
		if (dir == null) { Debug.Log("GooglePlayDownloader: no expansion folder, nothing fetched"); return; }
		string path = Path.Combine(dir, mainFileName);
		File.WriteAllText(path, "expansion file written by the GooglePlayDownloader stand-in\n");
		Debug.Log("GooglePlayDownloader: fetched " + path);
	}
}
