/*
 * Drives the example's menus with typed lines sent through Host.Say, then checks the UI and
 * Manager state after each step. It covers the race type and class menus, buying classes, cars,
 * upgrades, blueprinting and ad removal, the option checkboxes and the tutorial, and the price and
 * unlock rules behind them. Each test begins with a fresh Host.Start. Tests that call Engine.Quit
 * and restart with keepPrefs check what PlayerPrefs kept. Small helpers wrap common line sequences
 * and the waits for panels that show a loading overlay.
 */
using UnityEngine;
using Xunit;

// Jobs 4, 5, 10-14 and 17: the menus, the garage and what is bought there, then the rules they rest on.
public class MenuTests
{
	/// <summary>
	/// These read through Host on every use, so after a quit and a new Host.Start they give the
	/// instances of the new start.
	/// </summary>
	static Manager M { get { return Host.M; } }
	static UIController UI { get { return Host.UI; } }

	// Credits as a save would hold them.
	static void Credits(int c)
	{
		M.credits = c;
		UI.refreshCredits(c);
	}

	/// <summary>
	/// Each line gets 0.25 s of frames, half of Host.Say's default, which is enough for the menu
	/// panels to switch.
	/// </summary>
	static void Say(params string[] lines)
	{
		foreach (string line in lines)
			Host.Say(line, 0.25f);
	}

	static void ClassMenu() { Say("_interface mainmenu_raceBTN", "_interface raceType_chooseSinglePlayerBTN"); }

	/// <summary>
	/// Sends the line with no frames, then runs frames until the condition holds and the loading
	/// overlay is hidden. The test fails if that takes more than 5 s.
	/// </summary>
	static void Await(string line, System.Func<bool> shown)
	{
		Host.Say(line, 0f);
		Assert.True(Engine.RunUntil(() => shown() && !UI.loading.activeSelf, 5f));
	}

	static void OpenGarage() { Await("_interface garageBTN", () => UI.garagePanel.activeSelf); }

	/// <summary>
	/// A box counts as open only once its scale tween has reached (1,1,1); a box still growing or
	/// shrinking compares as closed.
	/// </summary>
	static bool Open(TweenScale box) { return box.transform.localScale == Vector3.one; }

	[Fact]
	public void Job4_RaceTypeAndClassMenusShowEachClass()
	{
		Host.Start();
		Credits(25000);
		Say("_interface mainmenu_raceBTN");
		Assert.True(UI.chooseRaceTypePanel.activeSelf);
		Assert.False(UI.mainmenuPanel.activeSelf);
		Say("_interface raceType_BackBTN");
		Assert.True(UI.mainmenuPanel.activeSelf);
		ClassMenu();
		Assert.True(UI.chooseClassPanel.activeSelf);
		// On a first run class 2 is owned, class 3 can be bought, and class 4 is still locked.
		// Indexes 2, 3 and 4 pick one button of each state.
		UIClassButton owned = UI.classButtons[2], open = UI.classButtons[3], locked = UI.classButtons[4];
		Assert.True(owned.tapToRace.gameObject.activeSelf);
		Assert.Equal("LEVEL 1", owned.toUnlock.text);
		Assert.True(open.credits.gameObject.activeSelf);
		// The class button shows the price unformatted, while the confirmation dialog for the same
		// class shows 30,000 (see Job5).
		Assert.Equal("30000", open.credits.text);
		Assert.Equal("OR LEVEL 5", open.toUnlock.text);
		Assert.True(locked.lockSprite.gameObject.activeSelf);
		Assert.False(locked.credits.gameObject.activeSelf);
		Say("_interface chooseClassBackBTN");
		Assert.True(UI.chooseRaceTypePanel.activeSelf);
		Say("_interface storeSeriesBackBTN");
		// The credits set by Credits only in memory are found in PlayerPrefs after this back
		// button, so the save happens on this path.
		Assert.Equal(25000, PlayerPrefs.GetInt("credits"));
		ClassMenu();
		Say("_interface chooseClass01BTN");
		Assert.Equal(GameMode.singleplayer, M.mode);
		Assert.Equal(1, M.currentClass);
	}

	[Fact]
	public void Job5_BuyingAClassTakesItsPriceUnlocksTheNextAndIsSaved()
	{
		Host.Start();
		Credits(35000);
		ClassMenu();
		Say("_interface chooseClass03BTN");
		Assert.Equal("Unlock CLASS3 class for", UI.confirmation_textline[1].text);
		Assert.Equal("30,000", UI.confirmation_textline[2].text);
		Say("_interface confirmationCancel");
		Assert.False(M.classes[3].purchased);
		Assert.Equal(35000, (int)M.credits);
		// 35000 minus the 30000 price leaves 5000, shown as 5,000. Buying class 3 also lets class
		// 4's price show.
		Say("_interface chooseClass03BTN", "_interface confirmationBuy");
		Assert.Equal("5,000", UI.creditLabels[0].text);
		Assert.True(UI.classButtons[3].tapToRace.gameObject.activeSelf);
		Assert.True(UI.classButtons[4].credits.gameObject.activeSelf);
		Engine.Quit();
		Host.Start(keepPrefs: true);
		Assert.True(M.classes[3].purchased);
		Assert.True(M.classes[4].unlocked);
		Assert.Equal(5000, (int)M.credits);
	}

	[Fact]
	public void Job10_GarageShowsClassesAndCarsOrbitsAndCommitsOnBack()
	{
		Host.Start();
		OpenGarage();
		Assert.NotNull(GameObject.Find("**spawn** car"));
		Assert.Equal("CLASS2", UI.garage_className.text);
		// Car 0 of class 2 is owned, so it shows UPGRADE. Car 1 is not owned and shows its price.
		// Its engine pips light from index 0 up to its level of 0.
		Assert.True(UI.garage_carButtons[0].isSelected());
		Assert.Equal("UPGRADE", UI.garage_carButtons[0].credits.text);
		Assert.Equal("6,000", UI.garage_carButtons[1].credits.text);
		Assert.Equal(UI.enginePipActive, UI.preview_enginePips[0].color);
		Assert.Equal(UI.enginePipInactive, UI.preview_enginePips[1].color);
		Collider upgrades = UI.upgrades_btntext.transform.parent.collider;
		Assert.True(upgrades.enabled);
		// Selecting the unowned car 2 turns its label to BUY and disables the upgrades button's
		// collider, so upgrades are only reachable for owned cars.
		Say("_interface car2BTN");
		Assert.Equal("BUY", UI.garage_carButtons[2].credits.text);
		Assert.False(upgrades.enabled);
		Say("_interface garage_nextClass");
		Assert.Equal("CLASS3", UI.garage_className.text);
		Assert.True(UI.garage_lockedClass.activeSelf);
		// From class 3, two steps back reach class 1, which is not locked.
		Say("_interface garage_prevClass", "_interface garage_prevClass");
		Assert.Equal("CLASS1", UI.garage_className.text);
		Assert.False(UI.garage_lockedClass.activeSelf);

		// A drag of 10 down tilts the orbit camera to an 80 degree pitch while it stays 10 units
		// from its target. The checks allow 1 and 2 decimal places.
		Say("drag 0 -10");
		Transform cam = UI.garageCam.transform;
		Assert.Equal(80f, cam.eulerAngles.x, 1);
		Assert.Equal(10f, (cam.position - UI.garageCam.target.position).magnitude, 2);

		// Leaving with class 1 on show commits it as the current class and saves it.
		Await("_interface garage_backBTN", () => UI.mainmenuPanel.activeSelf);
		Assert.Null(GameObject.Find("**spawn** car"));
		Assert.Equal(1, M.currentClass);
		Assert.Equal(1, PlayerPrefs.GetInt("currentClass"));
	}

	[Fact]
	public void Job11_BuyingACarTakesItsPriceAndIsSaved()
	{
		Host.Start();
		Credits(10000);
		OpenGarage();
		// The first tap selects car 1, and the second tap on the selected car opens the buy
		// dialog.
		Say("_interface car1BTN", "_interface car1BTN");
		Assert.Equal("BUY CAR", UI.confirmation_textline[0].text);
		Assert.Equal("6,000", UI.confirmation_textline[2].text);
		Say("_interface confirmationBuy");
		Assert.True(M.classes[2].cars[1].purchased);
		// 10000 minus the 6000 price leaves 4000, both in memory and in PlayerPrefs.
		Assert.Equal(4000, (int)M.credits);
		Assert.Equal("UPGRADE", UI.garage_carButtons[1].credits.text);
		Assert.True(PlayerPrefsX.GetBool("215BE38"));
		Assert.Equal(4000, PlayerPrefs.GetInt("credits"));
	}

	[Fact]
	public void Job12_UpgradesRaiseLevelsTakeThePriceAndRefreshPips()
	{
		Host.Start();
		Credits(10000);
		OpenGarage();
		Say("click upgradesBTN");
		Assert.True(Open(UI.upgrades_box));
		Assert.Equal("1,500", UI.enginePrice.text);
		// Three upgrades cost 4500 in all from 10000, leaving 5500. The engine's share is 1500.
		Say("_interface buyEngineUpgrade", "_interface buySuperchargerUpgrade", "_interface buyTireUpgrade");
		carBaseClass car = M.classes[2].cars[0];
		Assert.Equal(new[] { 1, 1, 1 }, new[] { car.engineLevel, car.superchargerLevel, car.tireLevel });
		Assert.Equal(5500, (int)M.credits);
		// After one engine level the next engine price is 1600. Pip 1 is lit and pip 2 is not, so
		// pips up to the level index are lit.
		Assert.Equal("1,600", UI.enginePrice.text);
		Assert.Equal(UI.enginePipActive, UI.enginePips[1].color);
		Assert.Equal(UI.enginePipInactive, UI.enginePips[2].color);
		Say("_interface upgrades_close");
		Assert.Equal(UI.tiresPipActive, UI.preview_tirePips[1].color);
		Assert.Equal(1, PlayerPrefs.GetInt("202BBFB"));
		// The race car's engine gets the upgrades: 3.2 base + 0.05 engine + 0.05 supercharger.
		Await("_interface garage_raceBTN", () => UI.chooseRaceTypePanel.activeSelf);
		Await("_interface raceType_chooseSinglePlayerBTN", () => UI.blueprintingButton.activeSelf);
		Assert.Equal(3.3f, M.player.controller.enginePower, 3);
	}

	[Fact]
	public void Job13_BlueprintingBeforeARaceMaxesPowerAndTurnsTheFlamesBlue()
	{
		Host.Start();
		Credits(5000);
		// From the main menu this line goes through the class pick to the pre-race screen, where
		// the blueprinting button shows.
		Await("_interface chooseClass02BTN", () => UI.blueprintingButton.activeSelf);
		Say("_interface blueprintBTN", "_interface confirmationBuy");
		Assert.True(M.player.blueprintPurchased);
		// Blueprinting costs 3000 of the 5000. It raises engine power to 5 against the 3.2 base,
		// whatever the upgrade levels are.
		Assert.Equal(2000, (int)M.credits);
		Assert.Equal("blueprinting glowing icon", UI.blueprintingSprite.spriteName);
		Assert.Equal(5f, M.player.controller.enginePower, 3);
		VehicleEnginePlayer car = M.player.controller;
		Assert.NotEmpty(car.flameSprites);
		Assert.All(car.flameSprites, f => Assert.Same(car.flamesBlue, f.material.mainTexture));
		Assert.True(PlayerPrefsX.GetBool("206C5A6"));
	}

	[Fact]
	public void Job14_RemovingAdsWithCreditsStopsBannersAndHidesTheButton()
	{
		Host.Start();
		Credits(6000);
		ClassMenu();
		// 6000 minus the 5000 price leaves 1000. Once bought, banners are switched off and the
		// button is hidden.
		Assert.Equal("5000", UI.removeAdsButton.credits.text);
		Say("_interface removeAdsBTN", "_interface confirmationBuy");
		Assert.True(M.removeAdsPurchased);
		Assert.Equal(1000, (int)M.credits);
		Assert.True(BannerAds.deactivated);
		Assert.False(UI.removeAdsButton.gameObject.activeSelf);
		Assert.True(PlayerPrefsX.GetBool("shownMenuHint"));
	}

	[Fact]
	public void Job17_OptionsCheckboxesSetAndSaveFlagsAndTheTutorialStepsThrough()
	{
		Host.Start();
		Say("_interface optionsBTN");
		// One click on each of the four checkboxes turns off, in order, Play Games, the tutorial,
		// sound (volume 0) and vibration.
		Say("click checkboxes0", "click checkboxes1", "click checkboxes2", "click checkboxes3");
		Assert.False(M.gamecenter_active);
		Assert.False(PlayerPrefsX.GetBool("gamecenter_active"));
		Assert.False(M.tutorial);
		Assert.Equal(0f, AudioListener.volume);
		Assert.False(PlayerPrefsX.GetBool("soundActive"));
		Assert.False(M.vibration);
		Assert.Equal(1, PlayerPrefs.GetInt("vibration"));

		// A second click turns the tutorial back on. The class pick then shows its first panel,
		// and each click moves to the next. Clicking the third panel closes it and clears
		// M.tutorial.
		Say("click checkboxes1");
		Assert.True(M.tutorial);
		Await("_interface chooseClass02BTN", () => UI.tutorial.activeSelf);
		Say("click tutorial");
		Assert.False(UI.tutorial.activeSelf);
		Assert.True(UI.tutorialB.activeSelf);
		Say("click tutorialB", "click tutorialC");
		Assert.False(UI.tutorialC.activeSelf);
		Assert.False(M.tutorial);

		// After a restart the options show what was saved: Play Games and sound off.
		Engine.Quit();
		Host.Start(keepPrefs: true);
		Say("_interface optionsBTN");
		// Checkboxes 0 and 2 stay unchecked after the restart, so those two flags are read back
		// from the saved prefs.
		Assert.False(UI.checkboxes[0].isChecked);
		Assert.False(UI.checkboxes[2].isChecked);
	}

	[Fact]
	public void ADialogAfterAPopupWithoutCancelCanBeCancelled()
	{
		Host.Start();
		Credits(10000);
		M.classes[2].level = 4;
		// Class 2's level is 4 before this call, and the call shows a popup with no cancel button.
		M.tryUnlockNextClass(); // as a final win reaching level 5 does
		Assert.Equal("NEW CLASS UNLOCKED!", UI.confirmation_textline[0].text);
		Assert.False(UI.confirmation_cancelBtn.activeSelf);
		Say("_interface confirmationBuy");
		ClassMenu();
		Say("_interface removeAdsBTN");
		// The next dialog turns the cancel button back on, and cancelling it leaves the credits at
		// 10000 with ads still in place.
		Assert.True(UI.confirmation_cancelBtn.activeSelf);
		Say("_interface confirmationCancel");
		Assert.False(M.removeAdsPurchased);
		Assert.Equal(10000, (int)M.credits);
	}

	[Fact]
	public void AffordabilityAndTheNotEnoughCreditsBranch()
	{
		Host.Start();
		Credits(6000);
		OpenGarage();
		// A price equal to the credits counts as affordable and is shown white. Car 2 costs more
		// and is shown red.
		Assert.Equal(Color.white, UI.garage_carButtons[1].credits.color); // exactly the price
		Assert.Equal(Color.red, UI.garage_carButtons[2].credits.color);
		// One credit short of car 1's price, the buy tap opens the not-enough-credits box instead
		// of the confirmation. Closing that box reveals the confirmation with a buy-credits button
		// in place of OK. Nothing is bought.
		Credits(5999);
		Say("_interface car1BTN", "_interface car1BTN");
		Assert.True(Open(UI.notEnoughCredits_box));
		Assert.False(Open(UI.confirmation_box));
		Say("_interface notEnoughCredits_cancel");
		Assert.False(Open(UI.notEnoughCredits_box));
		Assert.True(Open(UI.confirmation_box));
		Assert.True(UI.confirmation_buycreditsbtn.activeSelf);
		Assert.False(UI.confirmation_okbtn.activeSelf);
		Say("_interface confirmationCancel");
		Assert.False(M.classes[2].cars[1].purchased);
		Assert.Equal(5999, (int)M.credits);

		Credits(100);
		// 100 credits are below the upgrade price, so the tire level stays 0. The box's buy button
		// then opens the buy-credits menu.
		Say("_interface car0BTN", "_interface buyTireUpgrade");
		Assert.True(Open(UI.notEnoughCredits_box));
		Assert.Equal(0, M.classes[2].cars[0].tireLevel);
		Say("_interface notEnoughCredits_buy");
		Assert.True(UI.buyCreditsMenu.gameObject.activeSelf);
	}

	[Fact]
	public void UpgradePriceFollowsTheFormulaAndStopsAtTheMaximum()
	{
		Host.Start();
		Credits(10000);
		carBaseClass car = M.classes[2].cars[0];
		// One level below the maximum, a single buy reaches the top. The second buy is refused
		// without a charge and without the not-enough-credits box.
		car.engineLevel = car.maxPipsEngine - 1;
		car.upgradePriceDelta = 1.234f;
		OpenGarage();
		Say("_interface upgrades_open");
		// 100 * 16 * 1.234 = 1974.4, and 1500 + 1974.4 = 3474.4, rounded to 3470. 10000 - 3470
		// leaves 6530.
		Assert.Equal("3,470", UI.enginePrice.text); // 1500 + 100 * 16 * 1.234, to the nearest 10
		Say("_interface buyEngineUpgrade");
		Assert.Equal(car.maxPipsEngine, car.engineLevel);
		Assert.Equal(6530, (int)M.credits);
		Say("_interface buyEngineUpgrade");
		Assert.Equal(car.maxPipsEngine, car.engineLevel);
		Assert.Equal(6530, (int)M.credits);
		Assert.False(Open(UI.notEnoughCredits_box));
	}

	[Fact]
	public void AClassIsFreeOnceThePreviousClassReachesTheLevel()
	{
		Host.Start();
		ClassMenu();
		// With 0 credits and the level short, tapping class 3 opens the confirmation instead of
		// taking the class.
		M.classes[2].level = 3; // level 4 shown, 5 needed
		Say("_interface chooseClass03BTN");
		Assert.True(Open(UI.confirmation_box));
		Say("_interface confirmationCancel");
		Assert.False(M.classes[3].purchased);
		// With the level reached, the tap takes class 3 at no charge (credits stay 0) and unlocks
		// class 4. Class 5 stays locked because class 4 is not bought.
		M.classes[2].level = 4;
		Say("_interface chooseClass03BTN");
		Assert.True(M.classes[3].purchased);
		Assert.True(M.classes[4].unlocked);
		Assert.Equal(0, (int)M.credits);
		Say("_interface chooseClass05BTN"); // still locked
		Assert.False(M.classes[5].purchased);
	}

	[Fact]
	public void TheGarageCommitsAnOwnedCarAndRevertsAnUnownedOne()
	{
		Host.Start();
		// The car is marked owned in memory only, so selecting it in the garage is what commits
		// and saves car ID 1.
		M.classes[2].cars[1].purchased = true;
		OpenGarage();
		Say("_interface car1BTN");
		Await("_interface garage_backBTN", () => UI.mainmenuPanel.activeSelf);
		Assert.Equal(1, M.classes[2].carID);
		Assert.Equal(1, PlayerPrefs.GetInt("BB88D2"));
		OpenGarage();
		// Car 2 is not owned, so leaving for a race keeps car ID 1, and the class menu is not
		// flagged to show.
		Say("_interface car2BTN");
		Await("_interface garage_raceBTN", () => UI.chooseRaceTypePanel.activeSelf);
		Assert.Equal(1, M.classes[2].carID);
		Assert.False(UI.ShowSelectClassMenu);
	}
}
