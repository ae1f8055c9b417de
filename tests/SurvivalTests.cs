/*
 * Tests the survival match simulation through its callbacks and the engine clock. Each test starts
 * a Match, pushes scores and moves game time with Engine.Advance. It then finishes, fails or lets
 * the clock run out, and compares the recorded waves and results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game's scripts and the engine stand-in keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SurvivalTests
{
    /// <summary>
    /// A match started through FOnSurvivalSimulation.StartGame, recording what its callbacks get.
    /// </summary>
    class Match
    {
        /// <summary>
        /// Read when the Match is built, so wave times are measured from this match's start.
        /// Time.time carries over between tests.
        /// </summary>
        public readonly float startedAt = Time.time;
        public float satellitePower;
        public readonly List<(float time, int wave)> waves = new List<(float, int)>();
        public readonly List<FOnSurvival.SurvivalFinishInformation> results = new List<FOnSurvival.SurvivalFinishInformation>();
        public Action<FOnSurvival.PlayerAddScoreInformation> score;
        public Action finish, fail;
        public int exits;

        public Match()
        {
            // The ref arguments come back filled by StartGame. Calling score, finish or fail
            // before this would throw, since they are null.
            FOnSurvivalSimulation.StartGame(start => satellitePower = start.satellitePower, ref score,
                competitor => waves.Add((Time.time - startedAt, competitor.wave)), ref finish, results.Add, ref fail, () => exits++);
            // Frame does not move the clock, so the first wave is recorded at offset 0.
            Engine.Frame();
        }

        public void Score(int points, bool headshot = false) =>
            score(new FOnSurvival.PlayerAddScoreInformation { Score = points, IsHeadshot = headshot });
    }

    [Fact]
    public void StartGivesSatellitePowerAndEachMatchRunsOnItsOwn()
    {
        var first = new Match();
        first.Score(10);
        Engine.Advance(3);
        var second = new Match();
        second.Score(4);
        // This ends only the first match. The second started 3 seconds later and, over 6 more
        // seconds, reaches waves 1 and 2 on its own timer.
        first.finish();
        Engine.Advance(6);
        second.finish();

        Assert.Equal(1f, second.satellitePower);
        Assert.Equal(10, first.results[0].myScore);
        Assert.Equal(4, second.results[0].myScore);
        Assert.Equal(new[] { 1, 2 }, second.waves.ConvertAll(w => w.wave));
    }

    [Fact]
    public void ScorePushesAddUpCountHeadshotsAndAreLogged()
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        var match = new Match();
        match.Score(10, true);
        match.Score(5);
        match.finish();
        Console.SetOut(console);

        Assert.Equal(15, match.results[0].myScore);
        Assert.Equal(1, match.results[0].headshot);
        Assert.Contains("Push to server: add 10 score point and isHeadshot=True", log.ToString());
    }

    [Fact]
    public void CompetitorWavesComeEveryFiveSecondsFromTheStart()
    {
        var match = new Match();
        Engine.Advance(12);
        match.fail();

        // Frames of 1/32 s add up exactly, so the waves fall at offsets 0, 5 and 10. Offset 15 is
        // never reached in 12 seconds.
        Assert.Equal(new List<(float, int)> { (0, 1), (5, 2), (10, 3) }, match.waves);
    }

    [Fact]
    public void DeathEndsInALossWithTheTotalsAndNothingAfter()
    {
        var match = new Match();
        match.Score(10, true);
        match.Score(5);
        Engine.Advance(12);
        match.finish();
        Engine.Advance(100);

        var result = Assert.Single(match.results);
        Assert.False(result.win);
        // Waves at 0, 5 and 10 s before death give yourWave 3. Score 10 + 5 gives 15, with one
        // headshot.
        Assert.Equal((15, 1, 3, 0), (result.myScore, result.headshot, result.yourWave, result.yourNumberOfWins));
        Assert.Equal(3, match.waves.Count);
    }

    [Fact]
    public void SixtySecondsWithoutDeathEndInAWin()
    {
        var match = new Match();
        match.Score(7);
        Engine.Advance(59);
        // No result at 59 seconds means the win comes once 60 seconds have passed.
        Assert.Empty(match.results);
        Engine.Advance(100);

        var result = Assert.Single(match.results);
        Assert.True(result.win);
        // One wave every 5 seconds from 0 through 60 makes 13, and the last one is yourWave.
        Assert.Equal((7, 13), (result.myScore, result.yourWave));
        Assert.Equal(13, match.waves.Count);
    }

    [Fact]
    public void SuddenExitTellsExitCBGivesNoResultAndStopsTheWaves()
    {
        var match = new Match();
        match.fail();
        Engine.Advance(100);

        Assert.Equal(1, match.exits);
        Assert.Empty(match.results);
        // Leaving right after the start leaves only the wave given at the start.
        Assert.Single(match.waves);
    }
}
