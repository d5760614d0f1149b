using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// A copy of the example in its own process (own PlayerPrefs and player name, a test-only relay port, 5 times real
// time), driven by typed lines, read from its output.
sealed class Copy : IDisposable
{
	readonly Process p;
	readonly List<string> output = new List<string>();

	public Copy(string name, int port, string savedPrefs = "")
	{
		string dir = Path.Combine(Host.Dir, "mp" + port), prefs = Path.Combine(dir, name + ".txt");
		Directory.CreateDirectory(dir); // the copy's loader fetches the expansion file into it
		if (savedPrefs != null)
			File.WriteAllText(prefs, savedPrefs);
		ProcessStartInfo s = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
		s.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		s.Environment["PHOTON_PORT"] = port.ToString();
		s.Environment["UNITY_PREFS_FILE"] = prefs;
		s.Environment["OBB_DIR"] = dir;
		s.Environment["PLAYER_NAME"] = name;
		s.Environment["GAME_SPEED"] = "5";
		p = Process.Start(s);
		p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
		p.BeginOutputReadLine();
	}

	public static int FreePort() { TcpListener l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int n = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return n; }

	public void Say(params string[] lines) { foreach (string l in lines) p.StandardInput.WriteLine(l); }
	public int Mark { get { lock (output) return output.Count; } }

	// The first line from `from` on that matches, waiting up to `seconds`.
	public string Find(string pattern, float seconds = 0, int from = 0)
	{
		for (Stopwatch w = Stopwatch.StartNew(); ; Thread.Sleep(20)) {
			lock (output)
				for (int i = from; i < output.Count; i++)
					if (Regex.IsMatch(output[i], pattern))
						return output[i];
			if (w.Elapsed.TotalSeconds >= seconds)
				return null;
		}
	}

	public void Wait(string pattern, float seconds = 5, int from = 0)
	{
		if (Find(pattern, seconds, from) == null)
			lock (output) Assert.Fail(pattern + " not in\n" + string.Join("\n", output));
	}

	// The active labels (typed `screen`); with `ok`, polled until it holds.
	public string Screen(Func<string, bool> ok = null, float seconds = 5)
	{
		for (Stopwatch w = Stopwatch.StartNew(); ; ) {
			int from = Mark;
			Say("screen", "screen-end");
			Wait(@"^\? screen-end", 3, from);
			string s;
			lock (output)
				s = string.Join("\n", output.GetRange(from, output.IndexOf("? screen-end", from) - from)) + "\n";
			if (ok == null || ok(s) || w.Elapsed.TotalSeconds > seconds) {
				Assert.True(ok == null || ok(s), s);
				return s;
			}
		}
	}

	public bool Quit() { Say("quit"); return p.WaitForExit(5000); }
	public void Dispose() { if (!p.HasExited) p.Kill(true); p.Dispose(); }
}

public class MultiplayerTests
{
	// PB has raced: best ET, MPH, 3 wins in 4 races, dial-in 11.5 s (new: 11 s).
	const string Veteran = "f\t1C59C2\t10.5\nf\t57AD22\t150\ni\tE62C92\t3\ni\t6BED72\t4\nf\t20DF4CE\t11.5\n";

	static void ToLobby(Copy c, string actor)
	{
		c.Wait("authenticationSucceededEvent");
		c.Say("_interface mainmenu_raceBTN", "_interface raceType_chooseMultiPlayerBTN");
		c.Wait("joined room Lobby001 as actor " + actor);
	}

	static void Meet(Copy a, Copy b)
	{
		ToLobby(a, "1 with 0");
		ToLobby(b, "2 with 1");
		a.Wait("PB's button generated");
		b.Wait("PA's button generated");
	}

	static void NoErrors(params Copy[] copies) { foreach (Copy c in copies) Assert.Null(c.Find("EXCEPTION")); }

	[Fact]
	public void Job18_CopiesSeeEachOtherInTheLobby()
	{
		int port = Copy.FreePort();
		using Copy a = new Copy("PA", port), b = new Copy("PB", port, Veteran), c = new Copy("PC", port);
		Meet(a, b);
		Assert.Matches("opponentsLabelMessage: TAP TO CHALLENGE\n(.*\n)*labels0: PB\nlabels1: 10.500\nlabels2: 150.000\nlabels3: 3\nlabels4: \\[ffffff]75%", a.Screen());
		Assert.Contains("labels0: PA\nlabels1: 0.000\n", b.Screen());

		// PA challenges PB: both busy; PC, coming in, sees them greyed, can't challenge PA.
		a.Say("wait 0.3", "click PB"); // a panel takes taps from its 11th frame
		b.Wait("RPC OnRemoteChallengeReceived");
		ToLobby(c, "3 with 2");
		c.Wait("PA's button generated. Busy-prop = TRUE");
		c.Wait("PB's button generated. Busy-prop = TRUE");
		c.Say("wait 0.3", "click PA");
		Assert.DoesNotContain("waitingCountdownLabel", c.Screen(s => s.Contains("labels0: PB")));

		// Back: PB leaves for the main menu; PC's list loses PB.
		b.Say("_multiplayer multiplayer_backBTN");
		b.Wait("ExitMultiplayer");
		Assert.DoesNotContain("TAP TO CHALLENGE", b.Screen());
		c.Screen(s => s.Contains("labels0: PA") && !s.Contains("labels0: PB"));
		NoErrors(a, b, c);
	}

	[Fact]
	public void Job19_AnUnansweredChallengeTimesOutAndCoolsThePanel()
	{
		int port = Copy.FreePort();
		using Copy a = new Copy("PA", port), b = new Copy("PB", port);
		Meet(a, b);
		a.Say("wait 0.3", "click PB");
		a.Screen(s => s.Contains("waitingCountdownLabel: "));
		b.Screen(s => s.Contains("labels0: PB\nlabels1: 0.000\n")); // the challenge: PB (left) v PA

		// PB lets it run 10 s: rejected, both in the lobby, PA's PB panel cooled down for 60 s.
		a.Wait("Challenger rejected challenge", 20);
		a.Wait("PB's button disabled for 60sec");
		Assert.DoesNotContain("labels0: PB", b.Screen(s => s.Contains("TAP TO CHALLENGE")));
		a.Say("click PB");
		Assert.DoesNotContain("waitingCountdownLabel", a.Screen());
		NoErrors(a, b);
	}

	// Accepted: both in a private room, lanes by actor (the accepting PB created it: actor 1, left).
	static void Challenge(Copy a, Copy b)
	{
		a.Say("wait 0.3", "click PB");
		b.Wait("RPC OnRemoteChallengeReceived");
		b.Say("_multiplayer IncomingChallengeAcceptButton");
		b.Wait("joined room [0-9a-f-]+ as actor 1 with 0");
		a.Wait("joined room [0-9a-f-]+ as actor 2 with 1");
		b.Wait("local lane = 0, challenger lane = 1");
		a.Wait("local lane = 1, challenger lane = 0");
	}

	// A race from the pre-race screen (auto tap): burnout, both staged, launch after green, but `unfinished` types
	// `itsLines` instead. Gives both result screens.
	static string[] Race(Copy a, Copy b, Copy unfinished = null, params string[] itsLines)
	{
		Copy[] both = { a, b };
		int[] from = { a.Mark, b.Mark };
		string[] results = new string[2];
		foreach (Copy c in both)
			c.Say("wait 5.5", "_interface accellPRESS", "wait 0.3", "_interface accellRELEASE");
		for (int i = 0; i < 2; i++)
			both[i].Wait(@"RPC OnRemoteMessageReceived\(OnPlayerStage\)", 10, from[i]);
		for (int i = 0; i < 2; i++) {
			both[i].Say("wait 2");
			both[i].Say(both[i] == unfinished ? itsLines : new[] { "_interface accellPRESS" });
		}
		for (int i = 0; i < 2; i++) {
			both[i].Wait(both[1 - i] == unfinished ? "RPC OnRemotePlayerUnableToFinish" : @"RPC OnResultsReceived\(Finished", 15, from[i]);
			results[i] = both[i].Screen(s => s.Contains("takeWinLabel"), 10);
			both[i].Say("_interface accellRELEASE");
		}
		return results;
	}

	// Both lanes' results and win/lose labels; a player's RT, ET, total.
	static string Outcome(string screen) { return Regex.Match(screen, @"labels0: PB\n(.*\n){9}label: .*\nlabel: .*\n").Value; }

	static float[] Times(string screen, string name)
	{
		Match m = Regex.Match(screen, "labels0: " + name + @"\nlabels1: ([\d.]+)\nlabels2: ([\d.]+)\nlabels3: [\d.]+\nlabels4: ([\d.]+)\n");
		return Array.ConvertAll(new[] { 1, 2, 3 }, i => float.Parse(m.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture));
	}

	[Fact]
	public void Job20_AcceptedChallengeRacesBothCopies()
	{
		int port = Copy.FreePort();
		using Copy a = new Copy("PA", port), b = new Copy("PB", port, Veteran);
		Meet(a, b);
		Challenge(a, b);
		string[] r = Race(a, b);
		a.Wait("RPC OnRaceStartTimeReceived"); // one start time, the master's (PB)
		a.Wait("RPC OnPlayerReactionTimeReceived");
		b.Wait("RPC OnPlayerReactionTimeReceived");

		// Same results on both; dial-ins PB 11.5, PA 11 s: 0.5 s on PA's total. Lower wins $5.
		Assert.Equal(Outcome(r[0]), Outcome(r[1]));
		float[] pa = Times(r[0], "PA"), pb = Times(r[0], "PB");
		Assert.Equal(pa[0] + pa[1] + 0.5f, pa[2], 0.002f);
		Assert.Equal(pb[0] + pb[1], pb[2], 0.002f);
		string w = "[ffffff]WINNER";
		Assert.EndsWith("label: " + (pb[2] <= pa[2] ? w : " ") + "\nlabel: " + (pa[2] <= pb[2] ? w : " ") + "\n", Outcome(r[0]));
		Assert.Contains("takeWinLabel: " + (pa[2] < pb[2] ? "TAKE | $5" : "CHICKEN | OUT"), r[0]);
		Assert.Contains("takeWinLabel: " + (pb[2] < pa[2] ? "TAKE | $5" : "CHICKEN | OUT"), r[1]);
		Assert.Contains("nextRoundBtnLabel: UP PRIZE | $20", r[0]);
		NoErrors(a, b);
		// PB closes its copy: no next round.
		Assert.True(b.Quit());
		Assert.Contains("takeWinLabel: " + (pa[2] < pb[2] ? "TAKE | $5" : "LEAVE"), a.Screen(s => !s.Contains("nextRoundBtnLabel")));
	}

	[Fact]
	public void Job20_APlayerWhoStopsAfterTheLaunchIsDisqualifiedAtTheFinishLimit()
	{
		int port = Copy.FreePort();
		using Copy a = new Copy("PA", port), b = new Copy("PB", port, Veteran);
		Meet(a, b);
		Challenge(a, b);
		// PA launches at green, then lets go: at dial-in + 9 s it is out, and both copies show the results.
		string[] r = Race(a, b, a, "_interface accellPRESS", "wait 0.5", "_interface accellRELEASE");
		Assert.Matches(@"scoreboard_reaction0: \.\d{3}\n", r[0]); // PA's RT: launched, no red light
		foreach (string screen in r)
			Assert.EndsWith("label: [ffffff]WINNER\nlabel: [ff0000]DISQUALIFIED\n", Outcome(screen));
		NoErrors(a, b);
	}

	[Fact]
	public void Job21_RematchRaisesThePrizeAndTheWinnerTakesIt()
	{
		int port = Copy.FreePort();
		using Copy a = new Copy("PA", port), b = new Copy("PB", port, Veteran);
		Meet(a, b);
		Challenge(a, b);
		Race(a, b);

		// Both ask for a next round: prize 20. PB does not launch.
		a.Say("multiplayerRematchPanel OnNextRoundButtonPressed");
		Assert.Contains("nextRoundBtnLabel: WAITING...", a.Screen());
		b.Wait("RPC OnRemoteRequestRematch");
		b.Say("multiplayerRematchPanel OnNextRoundButtonPressed");
		a.Screen(s => s.Contains("raceInfoUPPER3: 20"));
		string[] r = Race(a, b, b);
		Assert.Contains("label: [ff0000]DISQUALIFIED\n", r[0]);
		Assert.Contains("takeWinLabel: TAKE | $20", r[0]);
		Assert.Contains("takeWinLabel: CHICKEN | OUT", r[1]);

		// PA takes 20, kept over a restart; PB is told.
		a.Say("multiplayerRematchPanel OnTakeWinButtonPressed");
		a.Screen(s => s.Contains("message1: CONGRATULATIONS!\nmessage2: YOU WON\nmessage3: 20") && s.Contains("creditLabels0: 20\n"));
		b.Screen(s => s.Contains("message1: OPPONENT CHICKENED OUT!"));
		NoErrors(a, b);
		Assert.True(a.Quit());
		using Copy again = new Copy("PA", port, null);
		again.Wait("screen Main Menu");
		Assert.Contains("creditLabels0: 20\n", again.Screen());
	}

	// In-process: in a room with another player, no relay (RPCs logged, not sent); a race set up by the rematch path,
	// both totals in (<0: disqualified). Gives both lanes' win/lose, the take and next-round labels, the handicap.
	static string[] Round(int me, int other, float quicker, float local, float remote)
	{
		PhotonClient.inRoom = true;
		PhotonClient.player = new PhotonPlayer(me, "ME");
		PhotonPlayer opp = new PhotonPlayer(other, "OPP");
		PlayerInfo info = Host.M.GetLocalPlayerProperties();
		info.dialInTime -= quicker;
		foreach (System.Collections.DictionaryEntry e in info.GetHashTable())
			opp.customProperties[e.Key] = e.Value;
		PhotonClient.others = new List<PhotonPlayer> { opp };
		UIMultiplayerController mp = UIMultiplayerController.Instance;
		MultiplayerRaceController old = MultiplayerRaceController.Instance;
		mp.StartCoroutine(mp.BeginRematch());
		UIRaceInfoPanel panel = Host.UI.raceinfoPanel;
		Assert.True(Engine.RunUntil(() => MultiplayerRaceController.Instance != old && panel.raceInfoTitles[1].text == "ET", 5f));
		Assert.Equal(me < other ? 0 : 1, mp.localPlayerLane);
		UIHandicapPanel head = mp.localPlayerLane == 0 ? panel.leftLaneHandicap : panel.rightLaneHandicap;
		string handicap = head.gameObject.activeSelf ? head.label.text : "";

		if (remote < 0)
			mp.OnRemotePlayerUnableToFinish();
		else
			mp.OnResultsReceived("Finished", remote, remote - 0.5f, 0.5f, 150f, 0f, 0f);
		Host.M.RT = 0.5f;
		Host.M.ETbeginTimePlayer = Time.time - (local - 0.5f);
		if (local < 0)
			MultiplayerRaceController.Instance.OnPlayerUnableToFinish();
		else
			MultiplayerRaceController.Instance.OnPlayerCrossedFinishLine();
		Engine.Run(0.5f);
		UIMultiplayerRematchPanel m = panel.multiplayerRematchPanel;
		UIWinloseButton[] lanes = { panel.leftLaneWinLoseButton, panel.rightLaneWinLoseButton };
		return new[] { lanes[mp.localPlayerLane].label.text, lanes[1 - mp.localPlayerLane].label.text,
			m.takeWinButton.GetComponentInChildren<UILabel>().text, m.nextRoundButton.activeSelf ? m.nextRoundBtnLabel.text : "", handicap };
	}

	[Fact]
	public void Rules_LanesHandicapOutcomeAndPrizeByRound()
	{
		Host.Start();
		// Rematches, the prize rising. Round 2: lane 1 as the higher actor, a head start from the other's
		// quicker dial-in; lower total wins.
		Assert.Equal(new[] { "[ffffff]WINNER", " ", "TAKE\n$20", "UP PRIZE\n$100", "0.25 HEAD START" }, Round(2, 1, 0.25f, 8.9f, 9.0f));
		// Round 3: lane 0 as the lower actor; the quicker dial-in's 0.3 s handicap adds to the total.
		Assert.Equal(new[] { " ", "[ffffff]WINNER", "CHICKEN\nOUT", "UP PRIZE\n$400", "" }, Round(1, 3, -0.3f, 8.9f, 9.1f));
		// The final: disqualified loses to any time; no further round.
		Assert.Equal(new[] { "[ffffff]WINNER", "[ff0000]DISQUALIFIED", "TAKE\n$400", "", "" }, Round(1, 3, 0f, 30f, -1f));
		Assert.Equal(new[] { "[ff0000]DISQUALIFIED", "[ffffff]WINNER", "LEAVE", "", "" }, Round(1, 3, 0f, -1f, 9f));
		UIMultiplayerController.Instance.OnRemoteTookWinnings();
		Assert.Equal("OPPONENT WON THE FINAL!", Host.UI.raceinfoPanel.multiplayerRematchPanel.winningsMessage.message1.text);
		// Both disqualified: no winner; equal totals: a draw (two winners).
		Assert.Equal(new[] { "[ff0000]DISQUALIFIED", "[ff0000]DISQUALIFIED", "LEAVE", "", "" }, Round(1, 3, 0f, -1f, -1f));
		Assert.Equal(new[] { "[ffffff]WINNER", "[ffffff]WINNER", "LEAVE", "", "" }, Round(1, 3, 0f, 9.5f, 9.5f));

		// Multiplayer results hide the credits; single-player ones show them.
		UIRaceInfoPanel panel = Host.UI.raceinfoPanel;
		Assert.False(panel.creditsDisplay.activeSelf);
		PlayerInfo me = Host.M.GetLocalPlayerProperties();
		panel.ShowRaceResults(false, false, me, me, new PlayerRaceResults(), new PlayerRaceResults());
		Assert.True(panel.creditsDisplay.activeSelf);
	}
}
