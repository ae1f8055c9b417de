// The start: does the engine's part for the game's scripts. It creates what the scene would, runs
// the frames and moves the game clock, then buys and plays as a player would.
using System;
using UnityEngine;
using UnityEngine.Events;

// The price at index 1, "$4.99", is what the tests show becoming the store SKU
// archerfight_product_jdi_499 when coins are bought with index 1.
var shop = new GameObject("Shop").AddComponent<ShopCoinPref>();
shop.items = new[] { new ShopCoinPref.ShopItem { price = "$0.99" }, new ShopCoinPref.ShopItem { price = "$4.99" } };
new GameObject("Purchase").AddComponent<PurchaseInappHandler>();
// One frame runs Start on both new components. After it, PurchaseInappHandler.mInstance is the new
// handler, as the tests check, so the purchases below can go through it.
Engine.Frame();

bool coinsGranted = false, packGranted = false;
var coins = new UnityEvent();
coins.AddListener(() => coinsGranted = true);
// Nothing here sets OpenIAB.paid, so the stub answers both purchases as unpaid. Neither callback
// runs, and the log shows both flags false.
PurchaseInappHandler.mInstance.Purchase(coins, 1);
PurchaseInappHandler.mInstance.Purchase(paid => packGranted = paid, 4.99f);
Debug.Log("Coins granted: " + coinsGranted + ", pack granted: " + packGranted);

// StartGame fills these through ref. Each StartMatch replaces them with the new match's delegates,
// so later calls reach only the latest match.
Action<FOnSurvival.PlayerAddScoreInformation> score = null;
Action finish = null, fail = null;
void StartMatch(string name)
{
    Debug.Log(name + " at " + Time.time + "s");
    FOnSurvivalSimulation.StartGame(
        start => Debug.Log("Match started, satellite power " + start.satellitePower),
        ref score,
        competitor => Debug.Log(Time.time + "s: competitor wave " + competitor.wave + ", wins " + competitor.numberOfWins),
        ref finish,
        result => Debug.Log("Result: win " + result.win + ", myScore " + result.myScore + ", headshot " + result.headshot
            + ", yourWave " + result.yourWave + ", yourNumberOfWins " + result.yourNumberOfWins),
        ref fail, () => Debug.Log("Match left"));
    // The clock does not move in this frame, so the first competitor wave comes at the match's
    // start, as the tests record it.
    Engine.Frame();
}

StartMatch("Match 1, the player dies after 12 seconds");
score(new FOnSurvival.PlayerAddScoreInformation { Score = 10, IsHeadshot = true });
score(new FOnSurvival.PlayerAddScoreInformation { Score = 5 });
// Dying at 12 seconds gives a loss with myScore 15, headshot 1 and yourWave 3. The following 60
// seconds show that nothing more arrives.
Engine.Advance(12);
finish();
Engine.Advance(60);

StartMatch("Match 2, the player lives");
score(new FOnSurvival.PlayerAddScoreInformation { Score = 7, IsHeadshot = true });
// Passing the 60-second mark without dying gives a win with yourWave 13.
Engine.Advance(70);

StartMatch("Match 3, the player leaves");
// Leaving calls the exit callback only: no result comes, and no wave after the first.
fail();
Engine.Advance(10);
