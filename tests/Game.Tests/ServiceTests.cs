/*
 * Checks the in-app store, Play Games sign-in and scores, adverts, device quality and UI scale,
 * gesture subscriptions and analytics. Each test boots the game and then reads the static state of
 * GoogleIAB, PlayGameServices, BannerAds, FlurryAndroid and GoogleAnalytics. Logged sets an
 * environment variable that the boot reads, such as BILLING_PRICES, PLAYER_NAME or the screen
 * size, and returns the console text so tests can assert on log lines. Unlike RaceTests, these
 * tests do not fail on logged exceptions.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Jobs 15, 16, 22-25: the store with the billing stand-in, Play Games, adverts, device settings, gestures, analytics.
public class ServiceTests
{
	// Runs the body with an environment setting and the console captured; returns what was logged.
	static string Logged(Action body, string variable = null, string value = null)
	{
		// Keeps the earlier value (null if it was unset) so the finally can restore it; setting
		// null removes the variable.
		string old = variable == null ? null : Environment.GetEnvironmentVariable(variable);
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		if (variable != null)
			Environment.SetEnvironmentVariable(variable, value);
		Console.SetOut(log);
		// The finally restores the console and the variable even when the body throws a failed
		// assertion.
		try { body(); }
		finally {
			Console.SetOut(console);
			if (variable != null)
				Environment.SetEnvironmentVariable(variable, old);
		}
		return log.ToString();
	}

	static UIBuyCash Store { get { return Host.UI.buyCreditsMenu; } }
	static UIprocessingPurchasePopup Popup { get { return Host.UI.processingPurchasePopup; } }

	// The store open once the boot's inventory query has priced it.
	static void OpenStore()
	{
		// Prices arrive after the boot, so this waits up to 1 s for the first item to show a
		// dollar price.
		Assert.True(Engine.RunUntil(() => Store.items[0].priceLabel.text.StartsWith("$"), 1f));
		Host.Say("_interface dollarBTN");
	}

	static void AssertCancelled()
	{
		Assert.True(Popup.gameObject.activeSelf);
		// After two seconds the popup has moved from processing to the cancellation message.
		Engine.Run(2f);
		Assert.Equal("YOUR PAYMENT WAS CANCELLED BEFORE IT WAS COMPLETED.", Popup.messageLabel.text);
		Assert.True(Popup.closeBtn.activeSelf);
		Host.Say("processingPurchasePopup OnCloseBtn");
		Assert.False(Popup.gameObject.activeSelf);
	}

	[Fact]
	public void Job15_StorePricesFromBillingUnpaidIsCancelledPaidDelivers()
	{
		// The default price applies to every SKU; credits_3 overrides item 3.
		Logged(() => { Host.Start(); OpenStore(); }, "BILLING_PRICES", "default=$0.99;credits_3=$19.99");
		Assert.True(Store.gameObject.activeSelf);
		Assert.Equal("$0.99", Store.items[0].priceLabel.text);
		Assert.Equal("$19.99", Store.items[3].priceLabel.text);
		// A typed line stands for a button: it does not reach Manager's unlock past the billing.
		Host.Say("_manager UnlockEverything");
		Assert.False(Host.M.EverythingUnlockedPurchased);

		Host.Say("buyCreditsMenu onItem01");
		Assert.Equal("PROCESSING", Popup.connectingLabel.text);
		AssertCancelled();
		Assert.Equal(0, (int)Host.M.credits);

		// Purchases succeed from here on instead of being cancelled.
		GoogleIAB.paid = true;
		Host.Say("buyCreditsMenu onItem01");
		Assert.Equal(15000, (int)Host.M.credits);
		// Both the balance label and the credit animation use a thousands separator.
		Assert.Equal("15,000", Host.UI.creditLabels[0].text);
		Assert.Equal("15,000", GameObject.Find("addCreditsAnimPrefab(Clone)").GetComponentInChildren<UILabel>().text);
		Host.Say("buyCreditsMenu onItem04");
		Host.Say("buyCreditsMenu onItem05");
		Assert.False(Popup.gameObject.activeSelf);
		Assert.True(BannerAds.deactivated);
		// Items 4 and 5 stay owned, so they show PURCHASED; item 4 also turns off the banner.
		Assert.Equal("PURCHASED", Store.items[4].priceLabel.text);
		Assert.Equal("PURCHASED", Store.items[5].priceLabel.text);
		Assert.False(Store.items[5].button.isEnabled);
		Host.Say("_interface closeBuyCredits");
		Assert.False(Store.gameObject.activeSelf);

		Engine.Quit();
		Host.Start(keepPrefs: true);
		Assert.Equal(15000, (int)Host.M.credits);
		Assert.True(Host.M.removeAdsPurchased);
		Assert.True(Host.M.EverythingUnlockedPurchased);
		// Item 5 marked every class and every car purchased, and this survived the restart.
		foreach (racingCatagory k in Host.M.classes) {
			Assert.True(k.purchased);
			Assert.All(k.cars, c => Assert.True(c.purchased));
		}
	}

	[Fact]
	public void Rule_ConsumablesAreUsedUpNonConsumablesStayOwnedAndRestore()
	{
		Host.Start();
		OpenStore();
		GoogleIAB.paid = true;
		Host.Say("buyCreditsMenu onItem00");
		Host.Say("buyCreditsMenu onItem00");
		// Each item00 purchase adds 5000, and both go through because consumables can be bought
		// again.
		Assert.Equal(10000, (int)Host.M.credits);
		Host.Say("buyCreditsMenu onItem04");

		// A new install on the same account: restoring brings back remove-ads, not the used-up credits.
		string[] account = GoogleIAB.owned.ToArray();
		Host.Start();
		OpenStore();
		Assert.False(Host.M.removeAdsPurchased);
		GoogleIAB.owned.AddRange(account);
		Host.Say("buyCreditsMenu OnRestorePurchases");
		Assert.True(Host.M.removeAdsPurchased);
		Assert.Equal("PURCHASED", Store.items[4].priceLabel.text);
		// Only non-consumables are restored; the credits bought earlier stay at 0.
		Assert.Equal(0, (int)Host.M.credits);
	}

	[Fact]
	public void Rule_UnknownSkuCancelsAndReinits()
	{
		Logged(() => { Host.Start(); OpenStore(); }, "BILLING_PRICES", "credits_0=$1.99");
		// Item 1 has no price in the catalogue, so it shows BUY.
		Assert.Equal("BUY", Store.items[1].priceLabel.text);
		GoogleIAB.paid = true;
		// The catalogue now knows the item: the re-init that the refused tap starts prices it.
		string log = Logged(() => Host.Say("buyCreditsMenu onItem01"), "BILLING_PRICES", "default=$2.99");
		// The refused tap never requests a purchase from billing.
		Assert.DoesNotContain("purchaseProduct", log);
		Assert.Equal("$2.99", Store.items[1].priceLabel.text);
		AssertCancelled();
		Assert.Equal(0, (int)Host.M.credits);
	}

	[Fact]
	public void Job16_PlayGamesSignsInSubmitsAfterARaceAndShowsTheBoard()
	{
		string log = Logged(() => {
			Host.Start();
			// The method group isSignedIn serves as RunUntil's condition.
			Assert.True(Engine.RunUntil(PlayGameServices.isSignedIn, 1f));
		}, "PLAYER_NAME", "Tester");
		Assert.Equal("Tester", Host.M.playername);
		Assert.Contains("licenseCheckFailedEvent", log);

		Host.M.classes[2].bestET = 11.5f;
		Host.M.classes[2].raceCount = 3;
		GameServices.Instance.Submit();
		// bestET is sent in milliseconds: 11.5 s becomes 11500.
		Assert.Equal(11500, PlayGameServices.scores["LEADERBOARD_BEST_ET_ID"]);
		Assert.Equal(3, PlayGameServices.scores["LEADERBOARD_RACE_COUNT_ID"]);
		// Only the class 2 achievement is unlocked; the class 3 one is not.
		Assert.True(PlayGameServices.achievements.ContainsKey("ACHIEVEMENT_CLASS2_ID"));
		Assert.False(PlayGameServices.achievements.ContainsKey("ACHIEVEMENT_CLASS3_ID"));

		log = Logged(() => Host.Say("_interface leaderboardBTN"));
		Assert.Contains("LEADERBOARD_BEST_ET_ID: 1. Tester 11500", log);
	}

	[Fact]
	public void Rule_ScoresNotSubmittedWhenSignedOutOrOptedOut()
	{
		Host.Start();
		Host.M.classes[2].raceCount = 3;
		Assert.False(PlayGameServices.isSignedIn());
		// Submitting while signed out logs an abort and sends nothing.
		Assert.Contains("Aborting GameServices.SubmitLeaderboards()", Logged(GameServices.Instance.Submit));

		Assert.True(Engine.RunUntil(PlayGameServices.isSignedIn, 1f));
		Host.Say("_interface optionsBTN");
		Host.Say("click checkboxes0");
		Assert.False(Host.M.gamecenter_active);
		// Clearing checkbox 0 turns the service off and saves 0 in prefs.
		Assert.Equal(0, PlayerPrefs.GetInt("gamecenter_active"));
		GameServices.Instance.Submit();
		Assert.Empty(PlayGameServices.scores);
		string log = Logged(() => Host.Say("_interface leaderboardBTN"));
		Assert.DoesNotContain("leaderboard", log);

		log = Logged(() => Host.Say("click checkboxes0"));
		Assert.True(Host.M.gamecenter_active);
		// Turning it back on starts a silent sign-in, and submitting then works again.
		Assert.Contains("silent sign-in", log);
		GameServices.Instance.Submit();
		Assert.Equal(3, PlayGameServices.scores["LEADERBOARD_RACE_COUNT_ID"]);
	}

	// Into the garage or back to the menu, through the loading fade.
	static void Garage(bool open)
	{
		Host.Say(open ? "_interface garageBTN" : "_interface garage_backBTN", 0f);
		// Waits until the panel matches the request and the loading fade has gone.
		Assert.True(Engine.RunUntil(() => Host.UI.garagePanel.activeSelf == open && !Host.UI.loading.activeSelf, 5f));
	}

	[Fact]
	public void Job22_HouseAdvertTogglesByChanceAndTheBannerFollowsTheGarageUntilAdsGo()
	{
		Host.Start();
		HouseAdvertController house = GameObject.Find("houseAdvert").GetComponent<HouseAdvertController>();
		UnityEngine.Random.InitState(3);
		house.respawnTime = 0.5f;
		// With a 0.5 s respawn time, 15 s gives at most about 30 checks, so about 10 toggles are
		// expected.
		float last = Time.time, end = Time.time + 15f;
		int toggles = 0;
		while (Time.time < end) {
			Engine.Frame();
			// An even count expects the button to be disabled, so each change bumps the count and
			// must come more than respawnTime after the last one.
			if (house.button.enabled != toggles % 2 > 0) {
				Assert.True(Time.time - last > house.respawnTime);
				last = Time.time;
				toggles++;
			}
		}
		// About one check in three (chance 3) toggles it.
		Assert.InRange(toggles, 2, 12);

		Garage(true);
		Garage(false);
		Assert.True(BannerAds.shown);
		Garage(true);
		// The banner shows on the menu and hides in the garage.
		Assert.False(BannerAds.shown);
		GoogleIAB.paid = true;
		Host.Say("_interface dollarBTN");
		Host.Say("buyCreditsMenu onItem04");
		Host.Say("_interface closeBuyCredits");
		Garage(false);
		// After remove-ads is bought, the banner stays hidden when the menu returns.
		Assert.False(BannerAds.shown);
	}

	[Fact]
	public void Job23_DeviceSetsQualityAndUiScaleFromTheScreen()
	{
		GameObject panel = null;
		// The screen type is read once a process: this start stands for a new process on a 4:3 screen.
		typeof(Device).GetField("cachedScreenType", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, ScreenType.notCached);
		// The nested calls set both variables for the same boot; the inner call sets the height,
		// the outer call the width, and both are restored afterwards.
		Logged(() => Logged(() => {
			Host.Start();
			panel = GameObject.Find("uiRoot");
			Engine.Frame();
		}, "SCREEN_HEIGHT", "768"), "SCREEN_WIDTH", "1024");
		Assert.Equal(4, QualitySettings.GetQualityLevel());
		// A 1024 by 768 screen gives quality level 4 and a UI scale of 0.8.
		Assert.Equal(Vector3.one * 0.8f, panel.transform.localScale);
	}

	// How many of FingerGestures' events (34) have the listener among their handlers.
	static int Subscribed(object listener)
	{
		int n = 0;
		// Only static non-public fields that hold a delegate are counted; a handler matches when
		// its target is this listener instance.
		foreach (FieldInfo f in typeof(FingerGestures).GetFields(BindingFlags.Static | BindingFlags.NonPublic)) {
			Delegate d = f.GetValue(null) as Delegate;
			if (d != null && Array.Exists(d.GetInvocationList(), h => h.Target == listener))
				n++;
		}
		return n;
	}

	[Fact]
	public void Job24_GestureListenerLogsSwipesWhileEnabled()
	{
		Host.Start();
		GameObject go = GameObject.Find("gestures");
		// While active, the listener is subscribed to all 34 events; deactivating it removes every
		// subscription.
		Assert.Equal(34, Subscribed(go.GetComponent<GestureListener>()));
		string log = Logged(() => Host.Say("swipe right 3.5"));
		// The swipe's magnitude of 3.5 is echoed in the log.
		Assert.Contains("swipe detected 3.5", log);
		go.SetActive(false);
		Assert.Equal(0, Subscribed(go.GetComponent<GestureListener>()));
		log = Logged(() => Host.Say("swipe right 3.5"));
		Assert.DoesNotContain("swipe detected", log);
	}

	[Fact]
	public void Job25_AnalyticsRecordTheSessionAndEachMainMenuScreen()
	{
		string log = Logged(() => Host.Start());
		Assert.Equal(new[] { "YOUR_FLURRY_API_KEY" }, FlurryAndroid.sessions.ToArray());
		Assert.Contains("FlurryAndroid: session started", log);
		Assert.Contains("GoogleAnalytics: screen Main Menu", log);
		Host.Say("_interface mainmenu_raceBTN");
		Host.Say("_interface raceType_BackBTN");
		// The boot records Main Menu, and going back from race type records it a second time.
		Assert.Equal(new[] { "Main Menu", "Main Menu" }, GoogleAnalytics.screens.ToArray());
	}
}
