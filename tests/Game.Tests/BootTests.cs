/*
 * Boots the example through its loader scene and checks the start-up path. The splash fades and
 * Main loads when the expansion file is present; the file is fetched when missing; the message
 * stays when its folder cannot be reached. It also checks the menu state on a first run, and that
 * progress saved with savePrefs is read back after Engine.Quit and a start that keeps the prefs
 * file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void Job1_SplashChecksTheExpansionFileThenLoadsMain()
	{
		Host.Start(toMenu: false);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Main", 1f));
		UIGameLoader loader = Object.FindObjectOfType<UIGameLoader>();
		Engine.Run(6f);
		// Six seconds of frames after Main loads are enough for the third splash to reach alpha 0
		// and for the loader object to switch itself off.
		Assert.Equal(0f, loader.splashes[2].alpha);
		Assert.False(loader.gameObject.activeSelf);

		// File missing: Loading..., the download is fetched, polling finds it and loads the game.
		File.Delete(GooglePlayDownloader.GetMainOBBPath(Host.Dir));
		// Host.Start is not reused here because it would fetch the file again, so the same reset,
		// register and load steps are repeated by hand.
		Engine.Reset();
		Scenes.Register();
		Engine.LoadScene("loader");
		loader = Object.FindObjectOfType<UIGameLoader>();
		Assert.Equal("Loading...", loader.messageLabel.text);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Main", 1f));

		// No storage: the message stays and the game never loads.
		System.Environment.SetEnvironmentVariable("OBB_DIR", Path.Combine(Host.Dir, "missing"));
		Engine.Reset();
		Scenes.Register();
		Engine.LoadScene("loader");
		Engine.Run(1f);
		Assert.StartsWith("UNABLE TO DOWNLOAD", Object.FindObjectOfType<UIGameLoader>().messageLabel.text);
		Assert.NotEqual("Main", Application.loadedLevelName);
	}

	[Fact]
	public void Job2_FirstRunBootsToTheMainMenu()
	{
		Host.Start();
		Assert.True(Host.M.tutorial);
		Assert.Equal(2, Host.M.currentClass);
		Assert.NotNull(GameObject.Find("**spawn** MENU CAR car(Clone)"));
		Assert.Equal("0", Host.UI.creditLabels[0].text);
	}

	[Fact]
	public void Job3_ProgressSurvivesARestart()
	{
		Host.Start();
		// These values are set straight on the Manager and written only by savePrefs, so the
		// restart below shows what that call stored.
		Host.M.credits = 12345;
		Host.M.classes[3].level = 4;
		Host.M.classes[2].cars[1].engineLevel = 3;
		Host.M.savePrefs("test");
		Engine.Quit();

		Host.Start(keepPrefs: true);
		Assert.False(Host.M.firstRun);
		Assert.Equal(12345, (int)Host.M.credits);
		Assert.Equal(4, Host.M.classes[3].level);
		Assert.Equal(3, Host.M.classes[2].cars[1].engineLevel);
		// Host.Start sets the invariant culture, so 12345 is shown with a comma group separator as
		// 12,345.
		Assert.Equal("12,345", Host.UI.creditLabels[0].text);
	}
}
