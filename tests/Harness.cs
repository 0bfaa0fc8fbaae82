using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the player's scenes with a fixed time step, as a host would.</summary>
public static class Harness
{
    public const float Step = 0.05f;

    /// <summary>A start of the program: fresh statics, the save kept or wiped, then the named scene.</summary>
    public static void Start(string scene = null, bool keepSave = false)
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        if (!keepSave) { PlayerPrefs.path = null; PlayerPrefs.DeleteAll(); }
        GlobalStat.fastMode = GlobalStat.initialized = GlobalStat.scheduled = GlobalStat.characterBusy = false;
        GlobalStat.checkpointToLoad = GlobalStat.scheduledNotificationAnswer = string.Empty;
        GlobalStat.variables = new Dictionary<string, float>();
        GlobalStat.ApplyTempVariables();
        GlobalStat.ClearTempText();
        Scenes.Register();
        Engine.LoadScene(scene ?? GameConfigManager.mainSceneName);
    }

    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += Step) Engine.Step(Step);
    }

    /// <summary>Steps frames until the condition holds; false after the given game time.</summary>
    public static bool RunUntil(Func<bool> done, float seconds = 30f)
    {
        for (float t = 0f; t < seconds; t += Step)
        {
            if (done()) return true;
            Engine.Step(Step);
        }
        return done();
    }

    public static List<string> Screen { get { return Engine.Screen(); } }

    /// <summary>The localized text of a story node.</summary>
    public static string Text(string id) { return LocalizationManager.GetString(id); }

    public static bool Shows(string text) { return Screen.Any(line => line.EndsWith(text)); }

    public static bool HasButton(string label) { return Screen.Any(line => line.StartsWith("[") && line.EndsWith("] " + label)); }

    /// <summary>Taps the button with this label.</summary>
    public static void Tap(string label)
    {
        string line = Screen.First(l => l.StartsWith("[") && l.EndsWith("] " + label));
        Assert.True(Engine.Tap(int.Parse(line.Substring(1, line.IndexOf(']') - 1))));
    }

    /// <summary>Plays from a new game to the first chooser and taps the answer.</summary>
    public static void Answer(string answerId)
    {
        Assert.True(RunUntil(() => GlobalStat.initialized));
        Assert.True(RunUntil(() => HasButton(Text(answerId))));
        Run(0.5f);
        Tap(Text(answerId));
    }
}
