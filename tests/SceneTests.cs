/*
 * These tests check scene behaviour by stepping fixed frames and sampling transforms and the
 * screen. They cover the compass following the direction variable, the splash hiding after
 * initialization, and the tank raid scene played from a temporary resource folder holding a
 * four-node story. They also count heartbeats as the heart's scale crosses 1, feed synthetic
 * touches to the InputManager, and move a chat message to show that it is hidden or shown by its
 * height.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;
using Object = UnityEngine.Object;

/// <summary>The effects, the splash and input, and the tank and obsolete scenes.</summary>
public class SceneTests
{
    /// <summary>
    /// Each expected pair differs by 1200, for example 230 and -970, so either equivalent position
    /// is accepted within 70 units.
    /// </summary>
    static bool Near(float x, params float[] positions) { return positions.Any(p => Math.Abs(x - p) <= 70f); }

    [Fact]
    public void CompassTurnsToTheDirectionAndSpinsAtAnomaly()
    {
        Start();
        Assert.True(RunUntil(() => GlobalStat.initialized));
        RectTransform value = (RectTransform)Object.FindObjectOfType<CompassEffect>().transform.FindChild("valuesMask/value");
        Run(2.5f);
        // The start direction puts the strip near 230 or -970.
        Assert.True(Near(value.anchoredPosition.x, 230f, -970f));
        Answer("0x5");
        Run(2.5f);
        // After the 0x5 answer, the strip moves to 535 or -665, a shift of 305.
        Assert.True(Near(value.anchoredPosition.x, 535f, -665f));
        Assert.True(RunUntil(() => GlobalStat.variables["direction"] == 0f));
        List<float> xs = new List<float>();
        // These are 160 frames, or 8 s of game time, sampled after the direction has dropped to 0.
        for (int i = 0; i < 160; i++) { Engine.Step(Step); xs.Add(value.anchoredPosition.x); }
        // Within the first 22 frames (1.1 s), the strip sits on a direction-0 position to within 1
        // unit. A spread of more than 300 afterwards shows that it keeps spinning.
        Assert.Contains(xs.Take(22), x => Math.Abs(x - 230f) < 1f || Math.Abs(x + 970f) < 1f);
        Assert.True(xs.Max() - xs.Min() > 300f);
        Assert.Empty(Engine.exceptions);
    }

    [Theory]
    [InlineData("alice")]
    [InlineData("tankRaid")]
    [InlineData("helloStranger")]
    public void SplashHidesOnceInitialized(string scene)
    {
        Start(scene);
        // The object is taken at the start, while the splash is still active, so that its
        // activeSelf can be checked later.
        GameObject splash = Object.FindObjectOfType<SplashRoutine>().gameObject;
        Assert.True(RunUntil(() => GlobalStat.initialized));
        // The notification title is on screen while the splash shows, and it is gone within 0.2 s
        // of initialization.
        Assert.Contains(GameConfigManager.notificationTitle, Screen);
        Assert.True(RunUntil(() => !splash.activeSelf, 0.2f));
        Assert.DoesNotContain(GameConfigManager.notificationTitle, Screen);
    }

    [Fact]
    public void TankRaidPlaysWithItsMenuAndEffects()
    {
        // The resource root is replaced by a temporary folder that links the real Prefabs and
        // Textures. It contains the English texts and a story of its own, and the original root is
        // restored in finally.
        string root = Resources.root, dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(dir, "Config/alice"));
        foreach (string sub in new[] { "Prefabs", "Textures" }) Directory.CreateSymbolicLink(Path.Combine(dir, sub), Path.Combine(root, sub));
        File.Copy(Path.Combine(root, "Config/alice/alice_localizationEN.xml"), Path.Combine(dir, "Config/alice/alice_localizationEN.xml"));
        // 0x1 sets move and fire to 1. 0x2 is a message. After a delay of 4, 0x3 sets move and
        // fire back to 0, and 0x4 is the last message.
        File.WriteAllText(Path.Combine(dir, "Config/alice/alice.xml"), "<nodes first='0x1'>"
            + "<node id='0x1' type='3' text='move##=##1@@fire##=##1'><link>0x2</link></node><node id='0x2' type='0'><link>0x3</link></node>"
            + "<node id='0x3' type='3' delay='4' text='move##=##0@@fire##=##0'><link>0x4</link></node><node id='0x4' type='0' /></nodes>");
        Resources.root = dir;
        try
        {
            Start("tankRaid");
            Assert.True(RunUntil(() => GlobalStat.initialized && Shows(Text("0x2"))));
            Transform tank = Object.FindObjectOfType<TankMovementEffect>().transform;
            GameObject flash = Object.FindObjectOfType<TankShootEffect>().transform.GetChild(0).gameObject;
            HashSet<string> seen = new HashSet<string>();
            // Twenty frames of tank x and flash state are recorded. More than ten distinct pairs
            // mean the tank is moving, and both flash states mean it is firing.
            for (int i = 0; i < 20; i++) { Engine.Step(Step); seen.Add(tank.localPosition.x + ":" + flash.activeSelf); }
            Assert.True(seen.Count > 10 && seen.Any(s => s.EndsWith("True")) && seen.Any(s => s.EndsWith("False")));

            Tap("dalvovanButton");
            Assert.True(RunUntil(() => HasButton("Restart"), 3f));
            // This scene's menu has Restart but no watch button.
            Assert.False(HasButton(LocalizationManager.GetButtonText("watch")));
            Tap("dalvovanButton");
            Assert.True(RunUntil(() => !HasButton("Restart") && HasButton("dalvovanButton"), 3f));

            Assert.True(RunUntil(() => Shows(Text("0x4"))));
            Run(1f);
            // Once move and fire are 0 again, the tank is back at the origin and the flash is off.
            Assert.Equal(Vector3.zero, tank.localPosition);
            Assert.False(flash.activeSelf);
            Assert.Empty(Engine.exceptions);
        }
        finally { Resources.root = root; Directory.Delete(dir, true); }
    }

    /// <summary>
    /// A beat is counted each time the heart's x scale rises above 1 after being at or below it.
    /// </summary>
    static int Beats(Transform heart, float seconds)
    {
        int beats = 0;
        bool up = false;
        for (float t = 0f; t < seconds; t += Step) { Engine.Step(Step); if (heart.localScale.x > 1f && !up) beats++; up = heart.localScale.x > 1f; }
        return beats;
    }

    [Fact]
    public void ObsoleteControllerPlaysAndTheHeartFollowsPulse()
    {
        Start("helloStranger");
        Transform heart = Object.FindObjectOfType<HeartMonitorEffect>().transform;
        Assert.True(RunUntil(() => GlobalStat.initialized && HasButton(Text("0x6"))));
        // 7 to 9 beats in 6 s corresponds to 70 to 90 per minute.
        Assert.InRange(Beats(heart, 6f), 7, 9);
        Tap(Text("0x6"));
        // 4 or 5 beats in 2.2 s corresponds to roughly 109 to 136 per minute, so the answer must
        // have raised the rate.
        Assert.InRange(Beats(heart, 2.2f), 4, 5);
        Assert.True(RunUntil(() => Shows(Text("0x15"))));
        Assert.Contains(Text("0x6"), Screen);
        Assert.True(RunUntil(() => Shows("[" + Text("0x17") + "]")));
        // The heart must make no beat in the 3 s after 0x17 shows.
        Assert.Equal(0, Beats(heart, 3f));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void InputManagerTurnsTouchesIntoEvents()
    {
        Start();
        List<string> events = new List<string>();
        List<Vector2> deltas = new List<Vector2>();
        InputManager.InputEventHandler handler = phase => events.Add(phase + " " + InputManager.instance.screenPosition + " " + InputManager.instance.delta + " " + InputManager.instance.worldPosition);
        InputManager.InputEvent += handler;
        try
        {
            foreach (Touch touch in new[] { new Touch { position = new Vector2(540f, 960f), phase = TouchPhase.Began },
                new Touch { position = new Vector2(640f, 760f), phase = TouchPhase.Moved }, new Touch { position = new Vector2(640f, 760f), phase = TouchPhase.Stationary },
                new Touch { position = new Vector2(640f, 760f), phase = TouchPhase.Ended }, new Touch { position = new Vector2(540f, 960f), phase = TouchPhase.Began } })
            {
                // One touch is fed per frame, and the resulting delta is read after that frame.
                Engine.touches = new[] { touch };
                Engine.Step(Step);
                deltas.Add(InputManager.instance.delta);
            }
        }
        finally { InputManager.InputEvent -= handler; }
        // The Stationary touch produces no event, so five touches yield four events. Across these
        // samples, the world position tracks the screen offset from (540, 960) divided by 100,
        // giving (1, -2, 0).
        Assert.Equal(new[] { "Start (540, 960) (0, 0) (0, 0, 0)", "Changed (640, 760) (100, -200) (1, -2, 0)", "End (640, 760) (0, 0) (1, -2, 0)", "Start (540, 960) (0, 0) (0, 0, 0)" }, events);
        // Delta is nonzero only for the Moved touch, where it is (100, -200) from the previous
        // position.
        Assert.Equal(new[] { Vector2.zero, new Vector2(100f, -200f), Vector2.zero, Vector2.zero, Vector2.zero }, deltas);
    }

    [Fact]
    public void OptimizationHidesAMessageOutsideTheBand()
    {
        Start();
        Assert.True(RunUntil(() => GlobalStat.initialized && Shows(Text("0x2"))));
        Run(1f);
        Transform message = Object.FindObjectOfType<DalvovanOptimizationController>().transform;
        List<bool> shown = new List<bool>();
        // The message hides at a height of 9 and stays hidden back at 7. It shows again only at 5,
        // and the same holds for the negative heights.
        foreach (float y in new[] { 7f, 9f, 7f, 5f, -7f, -9f, -7f, -5f })
        {
            message.position = new Vector3(0f, y, 0f);
            Engine.Step(Step);
            shown.Add(Shows(Text("0x2")));
        }
        Assert.Equal(new[] { true, false, false, true, true, false, false, true }, shown);
    }
}
