/*
 * Simulates a survival match server inside Unity: StartGame spawns a persistent host object, and
 * its _StartGame reports start data, swaps in score, death and exit handlers through the ref
 * parameters, and drives timed wave updates with coroutines. Those closures share the score,
 * headshot and wave counters, so every later report reads the running totals. The death,
 * time-limit and exit paths all destroy the host, which also ends its pending coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FOnSurvivalSimulation : MonoBehaviour
{
	void Start()
	{
	}

	public void _StartGame(System.Action<FOnSurvival.SurvivalStartInformation> startCB, ref System.Action<FOnSurvival.PlayerAddScoreInformation> scoreCB,
		System.Action<FOnSurvival.CompetitorScoreInformation> competitorScoreCB, ref System.Action finishCB,
		System.Action<FOnSurvival.SurvivalFinishInformation> successFinishCB, ref System.Action failFinishCB, System.Action exitCB)
	{
		startCB(new FOnSurvival.SurvivalStartInformation() { satellitePower = 1f });

		int myScore = 0;
		int headshot = 0;
		// Overwrites the caller's delegate, so the caller must invoke scoreCB only after StartGame
		// returns; each call adds to the captured myScore and headshot, which the finish reports
		// read later.
		scoreCB = (FOnSurvival.PlayerAddScoreInformation data) => {
			myScore += data.Score;
			headshot += data.IsHeadshot ? 1 : 0;
			Debug.Log("Push to server: add " + data.Score + " score point and isHeadshot=" + data.IsHeadshot);
		};

		int currentWave = 0;
		int playerWin = 0;
		// Schedules one wave tick every 5 seconds, at 0, 5, 10 … 175; each tick raises currentWave
		// by one before reporting it.
		for (int i = 0; i < 180; i += 5)
		{
			delay(() => {
				currentWave++;
				competitorScoreCB(new FOnSurvival.CompetitorScoreInformation() { wave = currentWave , numberOfWins = playerWin});
			}, i);
		}


		finishCB = () => {
			Debug.Log("Player dead");
			successFinishCB(new FOnSurvival.SurvivalFinishInformation() { win = false, myScore = myScore, headshot = headshot, yourWave = currentWave, yourNumberOfWins = playerWin });
			stopAllConnection();
		};
		// .... when exceed the time limit
		delay(() => {
			// Runs 60 seconds after start and reports a win with the counters as they stand at
			// that moment.
			successFinishCB(new FOnSurvival.SurvivalFinishInformation() { win = true, myScore = myScore, headshot = headshot, yourWave = currentWave, yourNumberOfWins = playerWin });
			stopAllConnection();
		}, 60f);

		// A sudden exit reports no result to successFinishCB; it tells exitCB and tears down the simulation.
		failFinishCB = () =>
		{
			Debug.Log("Push to server: Player has exit suddenly");
			exitCB();
			stopAllConnection();
		};
	}

	void stopAllConnection()
	{
		// Destroying the host also ends every delay coroutine still waiting, so after a death or
		// exit the 60-second win report and the remaining wave ticks never fire.
		Destroy(gameObject);
	}

	void delay(System.Action action, float seconds)
	{
		StartCoroutine(delayCoroutine(action, seconds));
	}

	IEnumerator delayCoroutine(System.Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	public static void StartGame(System.Action<FOnSurvival.SurvivalStartInformation> startCB, ref System.Action<FOnSurvival.PlayerAddScoreInformation> scoreCB,
		System.Action<FOnSurvival.CompetitorScoreInformation> competitorScoreCB, ref System.Action finishCB,
		System.Action<FOnSurvival.SurvivalFinishInformation> successFinishCB, ref System.Action failFinishCB, System.Action exitCB)
	{
		var controller = new GameObject("Survival Server Simulator").AddComponent<FOnSurvivalSimulation>();
		DontDestroyOnLoad(controller.gameObject);

		controller._StartGame(startCB, ref scoreCB, competitorScoreCB, ref finishCB, successFinishCB, ref failFinishCB, exitCB);
	}
}
