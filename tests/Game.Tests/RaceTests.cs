/*
 * Drives single-player drag races end to end: each test boots the game through Host, feeds
 * interface lines with Host.Say and advances frames with Engine.Run or Engine.RunUntil until a
 * condition holds or a time limit runs out. The helpers are meant to be called in order: ToStart
 * reaches the pre-race screen, ToGreen does the burnout and waits for racing, and ToResult waits
 * for both finishes and the result panel. Finish skips the driving by setting the timing fields
 * and starting the finish coroutine, so the winner logic can be checked alone. Console output goes
 * to a per-test log, and Dispose checks that log.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 6-9: the single-player race through the example's scene, typed lines and the frame loop (Random seeded).
public class RaceTests : IDisposable
{
	/// <summary>
	/// Kept so Dispose can restore the real console after the constructor has redirected it.
	/// </summary>
	readonly TextWriter stdout = Console.Out;
	readonly StringWriter log = new StringWriter();

	/// <summary>
	/// xUnit builds a new instance for each test, so each test writes to its own log.
	/// </summary>
	public RaceTests() { Console.SetOut(log); }
	public void Dispose()
	{
		Console.SetOut(stdout);
		// Fails the test if anything logged EXCEPTION, even when all its own assertions passed.
		Assert.DoesNotContain("EXCEPTION", log.ToString());
	}

	/// <summary>
	/// These shorthands read through Host on every access, so after Host.Start builds a new game
	/// they reach the new Manager.
	/// </summary>
	static Manager M { get { return Host.M; } }
	static VehicleEnginePlayer Car { get { return M.player.controller; } }
	/// <summary>
	/// Index 2 is the class the chooseClass02 button selects; PrizeByRoundAndLevel checks that
	/// currentClass is 2 after a start.
	/// </summary>
	static racingCatagory Class2 { get { return M.classes[2]; } }

	// A fresh game, then race, single player, class 2: the pre-race screen with both cars on the line.
	static void ToStart(int round = 1, bool skidmarks = true)
	{
		Host.Start();
		if (!skidmarks)
			UnityEngine.Object.Destroy(GameObject.Find("skidmarks"));
		// Seeding after the boot means the race's random draws are the same on every run, whatever
		// the boot consumed.
		UnityEngine.Random.InitState(7);
		Class2.round = round;
		Host.Say("_interface mainmenu_raceBTN");
		Host.Say("_interface raceType_chooseSinglePlayerBTN");
		// With no time after the last line, RunUntil does the waiting: it polls for up to 3 s for
		// a spawned car and the visible race info panel.
		Host.Say("_interface chooseClass02BTN", 0f);
		Assert.True(Engine.RunUntil(() => M.player.spawn != null && Host.UI.raceinfoPanel.gameObject.activeSelf, 3f));
	}

	// Tap to continue, burn out (the pedal let go shortly before the end unless held), wait for the green.
	static void ToGreen(bool hold = false)
	{
		Host.Say("_interface tapToContinue", 0.1f);
		Host.Say("_interface accellPRESS", 0f);
		Assert.True(Engine.RunUntil(() => Car.IsDoingBurnout, 2f));
		// Keeps the pedal down for 2.75 s of the burnout before the optional release.
		Engine.Run(2.75f);
		if (!hold)
			Host.Say("_interface accellRELEASE", 0f);
		// Allows up to 10 s for the light tree to reach green.
		Assert.True(Engine.RunUntil(() => M.legacyMode.racing, 10f));
	}

	static void ToResult()
	{
		// Both cars must have finished and the info panel must be showing again, within 20 s.
		Assert.True(Engine.RunUntil(() => M.player_finishedRace && M.NPC_finishedRace && Host.UI.raceinfoPanel.gameObject.activeSelf, 20f));
		// One more second lets the result labels and payouts settle before the checks.
		Engine.Run(1f);
	}

	/// <summary>
	/// Label 0 is skipped in the comparisons; labels 1 to 4 hold RT, ET, speed and TT.
	/// </summary>
	static string[] Labels(UIPlayerInfoPanel p) { return Array.ConvertAll(p.labels, l => l.text); }

	[Fact]
	public void Job6_SinglePlayerRaceWinsTheFinalPaysThePrizeAndLevelsUp()
	{
		// Round 4 is the final; with level 3 its prize is the rounded final amount checked in
		// PrizeByRoundAndLevel.
		ToStart(4);
		Class2.level = 3;
		M.player.blueprintPurchased = true;
		// Read before the race, so the later checks compare against the balance before the payout.
		int prize = M.getPrize(4), credits = (int)M.credits;
		ToGreen();
		Engine.Run(0.2f);
		// Pressing 0.2 s after green gives the reaction time that the 0.15 to 0.3 s range expects.
		Host.Say("_interface accellPRESS", 0.1f);
		Assert.True(Car.anim["launch02"].enabled);
		Assert.InRange(M.burnoutgame_engineBonus, 0.01f, 1f);
		// The blueprint is used up by the launch.
		Assert.False(M.player.blueprintPurchased);
		ToResult();

		Assert.Equal(1, M.winner);
		Assert.InRange(M.RT, 0.15f, 0.3f);
		Assert.InRange(M.ET, 5f, 10f);
		string[] player = Labels(Host.UI.raceinfoPanel.rightLaneInfoPanel), other = Labels(Host.UI.raceinfoPanel.leftLaneInfoPanel);
		// RT and TT are shown with three decimals, and speed is padded as 000.00.
		Assert.Equal(new[] { M.RT.ToString("0.000"), M.ET.ToString("0.000"), M.speed.ToString("000.00"), M.TT.ToString("0.000") }, player[1..]);
		Assert.Equal(new[] { M.opponent.RT.ToString("0.000"), M.opponent.ET.ToString("0.000"), M.opponent.speed.ToString("000.00"), M.opponent.TT.ToString("0.000") }, other[1..]);
		Assert.True(M.opponent.TT > M.TT);
		Assert.Equal("[ffffff]LEVEL UP", Host.UI.raceinfoPanel.rightLaneWinLoseButton.label.text);
		Assert.Equal(credits + prize, (int)M.credits);
		Assert.Equal(4, Class2.level);
		Assert.True(M.classes[3].purchased && M.classes[4].unlocked);
		Assert.Equal(M.ET, Class2.bestET);
		// The leaderboard stores ET in whole milliseconds; for example, 7.2345 s is stored as 7234
		// or 7235, depending on float rounding.
		Assert.Equal((long)Mathf.RoundToInt(M.ET * 1000), PlayGameServices.scores["LEADERBOARD_CLASS2_BEST_ET_ID"]);

		Host.Say("_interface tapToContinue", 1f);
		// After the final and the tap to continue, the series starts again at round 1.
		Assert.Equal(1, Class2.round);
		Engine.Quit();
		// Booting again with kept prefs shows that level, credits and the purchased class were
		// saved.
		Host.Start(keepPrefs: true);
		Assert.Equal(4, Class2.level);
		Assert.Equal(credits + prize, (int)M.credits);
		Assert.True(M.classes[3].purchased);
	}

	[Fact]
	public void Job7_PedalHeldAtGreenIsARedLight()
	{
		ToStart(3);
		ToGreen(hold: true);
		Engine.Run(0.3f);
		// A winner of -1 marks the disqualification.
		Assert.Equal(-1, M.winner);
		Assert.Equal("REDLIGHTED", Host.UI.disqualifiedLabel.text);
		Assert.True(Host.UI.disqualifiedPopup.activeSelf);
		Assert.True(M.lightTree._flareP1red[0].activeSelf);
		// The pedal held through the burnout overheats it: launch 1 and an engine penalty.
		Assert.Equal(1, Host.UI.badBurnoutCount);
		Assert.True(M.burnoutgame_engineBonus < 0);
		ToResult();
		Assert.Equal("[ff0000]DISQUALIFIED", Host.UI.raceinfoPanel.rightLaneWinLoseButton.label.text);
		// Labels[2] is the ET slot, shown as red dashes instead of a time.
		Assert.Equal("[ff0000]---", Host.UI.raceinfoPanel.rightLaneInfoPanel.labels[2].text);
		Host.Say("_interface tapToContinue", 0.5f);
		// A disqualification sends the series back to round 1.
		Assert.Equal(1, Class2.round);
	}

	[Fact]
	public void Job8_CarHeldStillWithThePedalDownIsStuckAndTheRaceResets()
	{
		ToStart(2, skidmarks: false); // a scene without skid marks, which the car tolerates
		ToGreen();
		Host.Say("_interface accellPRESS", 0.5f);
		GameObject car = M.player.spawn;
		// The 0.5 s of throttle has moved the car past z = 2, so it is away from the line.
		Assert.True(car.transform.position.z > 2f);
		car.rigidbody.velocity = Vector3.zero;
		// Making it kinematic holds the car still while the pedal stays down.
		car.rigidbody.isKinematic = true;
		Engine.Run(3.5f);
		Assert.True(car != null);
		// The car still exists after 3.5 s but is gone within 1 s more, which brackets the stuck
		// timeout.
		Assert.True(Engine.RunUntil(() => car == null, 1f));
		Assert.False(M.legacyMode.racing);
		Assert.Equal(1, Class2.round);
		// The new car spawns back near the start line.
		Assert.True(M.player.spawn.transform.position.z < 1f);
		Assert.True(Engine.RunUntil(() => Host.UI.raceinfoPanel.gameObject.activeSelf, 0.2f));
	}

	[Fact]
	public void Job9_RaceControls()
	{
		ToStart(3);
		// Four presses step camMode through 1, 2, 3 and 0; only mode 1 hides the glass part.
		for (int i = 1; i <= 4; i++) {
			Host.Say("_interface cameraBTN", 0.2f);
			Assert.Equal(i % 4, M.camMode);
			Assert.True(M.cams.drivingCams[i % 4].activeSelf);
			Assert.Equal(i != 1, Car.glassParts[0].activeSelf);
		}
		Host.Say("_interface tapToContinue", 0.2f);
		// While the engine is paused, Run does not advance Time.time.
		Engine.Pause(true);
		float t = Time.time;
		Engine.Run(0.5f);
		Assert.Equal(t, Time.time);
		Assert.True(Host.UI.HUDmenu.pausedPopup.activeSelf);
		Host.Say("HUDmenu OnResumeBtn");
		Assert.True(Time.time > t);
		Host.Say("HUDmenu OnPauseBtn", 0f);
		// The HUD pause sets timeScale to 0, and Exit sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Host.Say("HUDmenu OnExitBtn", 2f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Host.UI.mainmenuPanel.activeSelf);
		Assert.False(Host.UI.HUDmenu.gameObject.activeSelf);
		Assert.True(M.player.spawn == null);
		Assert.Equal(1, Class2.round);

		Class2.round = 2;
		Host.Say("_interface mainmenu_raceBTN");
		Host.Say("_interface raceType_chooseSinglePlayerBTN");
		// A 2 s wait lets the new car spawn before restart is pressed.
		Host.Say("_interface chooseClass02BTN", 2f);
		GameObject car = M.player.spawn;
		Host.Say("_interface restartBTN");
		// Restart replaces the car and resets round 2 back to 1.
		Assert.True(car == null && M.player.spawn != null);
		Assert.Equal(1, Class2.round);
		Host.Say("_interface upgradesHUDBTN", 2f);
		Assert.True(Host.UI.garagePanel.activeSelf);
	}

	// The other ends of a run: the centreline sensor disqualifies, the roof sensor and a car on its roof for
	// over 5 s reset the race.
	[Fact]
	public void CentrelineRoofAndFlipEndTheRun()
	{
		ToStart(3);
		GameObject car = M.player.spawn;
		// Moving 1.5 units to the left puts the car over the centreline sensor, which fires within
		// 0.1 s.
		car.transform.position += Vector3.left * 1.5f;
		Engine.Run(0.1f);
		Assert.Equal("CENTRELINE CROSSED", Host.UI.disqualifiedLabel.text);
		Assert.True(car == null);
		Assert.Equal(1, Class2.round);

		Class2.round = 2;
		car = M.player.spawn;
		car.transform.position = GameObject.Find("roof sensor").transform.position;
		Engine.Run(0.1f);
		Assert.True(car == null);
		Assert.Equal(1, Class2.round);

		Class2.round = 2;
		car = M.player.spawn;
		// A 150 degree roll leaves the car on its roof; it is removed between 4.8 s and 5.3 s.
		car.transform.rotation = Quaternion.Euler(0f, 0f, 150f);
		Engine.Run(4.8f);
		Assert.True(car != null);
		Assert.True(Engine.RunUntil(() => car == null, 0.5f));
		Assert.Equal(1, Class2.round);
	}

	// The finish: total time decides (ET alone with ET_includes_RT); equal ETs add 1-5 ms to the opponent;
	// a final win raises the level (the next class unlocks only at its required level), a final loss ends the series.
	[Fact]
	public void WinnerTieBreakAndFinal()
	{
		ToStart();
		// TT is ET plus RT: the player has 8 + 0.05 = 8.05 and the opponent 7.9 + 0.3 = 8.2, so
		// the player wins.
		Assert.Equal(1, Finish(8f, 0.05f, 7.9f, 0.3f));
		M.ET_includes_RT = true;
		// ET alone is compared: 8 against 7.9, so the opponent wins.
		Assert.Equal(2, Finish(8f, 0.05f, 7.9f, 0.3f));
		Assert.Equal(M.ET, M.TT);
		Assert.Equal(7.9f, M.opponent.TT);
		M.ET_includes_RT = false;
		// Repeats the subtraction that Finish sets up, so the player's measured ET equals this
		// float exactly, including its rounding.
		float same = Time.time - (Time.time - 8f);
		Assert.Equal(1, Finish(8f, 0.2f, same, 0.2f));
		// With equal ETs and RTs, the opponent's 1 to 5 ms penalty breaks the tie for the player.
		Assert.InRange(M.opponent.ET - M.ET, 0.001f, 0.005f);

		Class2.round = 4;
		Assert.Equal(1, Finish(8f, 0.1f, 9f, 0.1f));
		Assert.Equal(1, Class2.level);
		// Straight after a final the round counter reads 0; Job6 sees it become 1 only after
		// tapping to continue.
		Assert.Equal(0, Class2.round);
		Assert.False(M.classes[3].purchased);
		Class2.round = 4;
		Assert.Equal(2, Finish(9f, 0.1f, 8f, 0.1f));
		Assert.Equal(1, Class2.level);
		Assert.Equal(0, Class2.round);
	}

	/// <summary>
	/// Clears winner and back-dates both start times by et, so the game measures ET as et.
	/// StartCoroutine runs the coroutine up to its first yield at once, so the winner can be read
	/// straight away.
	/// </summary>
	static int Finish(float et, float rt, float opponentET, float opponentRT)
	{
		M.winner = 0;
		M.NPC_finishedRace = true;
		M.RT = rt;
		M.ETbeginTimePlayer = M.raceBeginTime = Time.time - et;
		M.opponent.ET = opponentET;
		M.opponent.RT = opponentRT;
		M.StartCoroutine(M.playerCrossFinishline());
		return M.winner;
	}

	// Prizes grow with the level squared, shrink with wins in that round down to a floor; the final rounds to 100s.
	[Fact]
	public void PrizeByRoundAndLevel()
	{
		Host.Start();
		Assert.Equal(2, M.currentClass);
		// Level 1, round 1, with no wins pays 300.
		Assert.Equal(300, M.getPrize(1));
		Class2.r1winCount = 2;
		// Two wins in round 1 cut it to 244.
		Assert.Equal(244, M.getPrize(1));
		Class2.level = 2;
		Assert.Equal(610, M.getPrize(2));
		Class2.r3winCount = 12;
		// Twelve wins in round 3 hit the floor of 150.
		Assert.Equal(150, M.getPrize(3));
		Class2.level = 3;
		Assert.Equal(3100, M.getPrize(4));
		// There is no round 5, so it pays 0.
		Assert.Equal(0, M.getPrize(5));
	}
}
