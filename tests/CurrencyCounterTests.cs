/*
 * A gem counter is checked as it shows a rise from 10 to 50 over one second of game time: the old
 * value at once, a value in between at half time, then the new balance.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class CurrencyCounterTests
{
    [Fact]
    public void GemCounterCountsUpToTheNewBalanceOverGameTime()
    {
        EngineLoop.Reset();
        GameObject counterObject = new GameObject("GemCounter");
        GemCounter counter = counterObject.AddComponent<GemCounter>();
        counter.gemCounterText = new GameObject("Text").AddComponent<TextMeshPro>();
        counter.timeToUpdateCounter = 1f;

        counter.UpdateGemCounter(10, 50);
        Assert.Equal("10", counter.gemCounterText.text);
        EngineLoop.Run(0.5f);
        int halfway = int.Parse(counter.gemCounterText.text);
        Assert.InRange(halfway, 11, 49);
        // A total of 0.5 + 0.6 = 1.1 seconds has passed, which is past the one-second
        // timeToUpdateCounter, so the count must have ended on 50.
        EngineLoop.Run(0.6f);
        Assert.Equal("50", counter.gemCounterText.text);
    }
}
