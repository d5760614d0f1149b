/*
 * Stores one player's timings and outcome for a single race.
 */
using UnityEngine;

public class PlayerRaceResults {
	public enum Result {
		Won, Lost, Draw, Finished, Disqualified,
		WonAndLeveledUp
	}

	// calculated
	public Result result;
	public float totalTime;
	public float elapsedTime;
	public float reactionTime;
	public float handicap;
	public float speed;

	// set by car
	public float timeAtBegin;
	public float timeAtFinish;

	// for UI
	public bool newBestET;
	public bool newBestRT;
	public bool newBestTT;
	public bool newBestSPD;

	/// <summary>
	/// Set reactionTime and handicap before calling. With begin 10.0, finish 17.5, reaction 0.4 and
	/// handicap 0.5, elapsed is 7.5 and total is 8.4.
	/// </summary>
	public void CalculateTimes(float finishTime) {
		timeAtFinish = finishTime;

		elapsedTime = this.timeAtFinish - this.timeAtBegin;
		totalTime = elapsedTime + reactionTime + handicap;
	}
}
