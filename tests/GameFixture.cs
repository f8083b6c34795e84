using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valrovel.View;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("ByNameOrderer", "Tests")]

/// <summary>
/// Starts the game once, exactly as the program does (the game keeps static state, as it would
/// in one run of the player), then pumps the engine's frames.
/// </summary>
public static class Game
{
    public static Controller Boot()
    {
        if (Controller.Instance == null)
        {
            Program.Boot();
            Pump(() => Controller.Initialised);
        }
        return Controller.Instance;
    }

    public static void Pump(Func<bool> until, int maxFrames = 20000, [CallerArgumentExpression("until")] string what = null)
    {
        for (int i = 0; i < maxFrames && !until(); i++)
            Engine.Step();
        Assert.True(until(), what + " did not come true within " + maxFrames + " frames");
    }
}

/// <summary>The game's tests follow one run of the game: they run in the order of their names.</summary>
public class ByNameOrderer : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
