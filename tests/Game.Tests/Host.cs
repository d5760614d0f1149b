using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does: a fresh engine, the example's scenes, the loader scene first.
public static class Host
{
	public static readonly string Dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

	// A fresh start; keepPrefs false also deletes the saved PlayerPrefs, as on a first install.
	public static void Start(bool keepPrefs = false, bool toMenu = true)
	{
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
		Directory.CreateDirectory(Dir);
		PlayerPrefs.path = Path.Combine(Dir, "prefs.txt");
		if (!keepPrefs)
			File.Delete(PlayerPrefs.path);
		Environment.SetEnvironmentVariable("OBB_DIR", Dir);
		GooglePlayDownloader.FetchOBB();
		Engine.Reset();
		Scenes.Register();
		Engine.LoadScene("loader");
		if (toMenu)
			Assert.True(Engine.RunUntil(() => Manager.Instance != null && UIController.Instance.mainmenuPanel.activeSelf, 5f));
	}

	// A typed line of the example, e.g. "_interface mainmenu_raceBTN", then frames for the given seconds.
	public static void Say(string line, float seconds = 0.5f)
	{
		Assert.True(Program.Command(line));
		Engine.Run(seconds);
	}

	public static Manager M { get { return Manager.Instance; } }
	public static UIController UI { get { return UIController.Instance; } }
}
