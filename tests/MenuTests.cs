/*
 * Each test drives the menu the way a player would, through the Harness: it starts a fresh
 * program, waits for initialization, taps the "dalvovanButton" to open or close the menu, and then
 * checks the screen, the PlayerPrefs and the GlobalStat flags. Button labels are looked up through
 * localization, so the same checks hold whatever language is active. The persistence tests call
 * Engine.Quit and then Start with keepSave true. Statics are reset on that restart, so the save is
 * the only thing that can carry a toggle across it.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>The menu: its animator, language, music and sound, fast mode and the store links.</summary>
public class MenuTests
{
    /// <summary>
    /// This resolves a button id to its text in the current language. After a language switch the
    /// same id yields the new label.
    /// </summary>
    static string Label(string id) { return LocalizationManager.GetButtonText(id); }

    /// <summary>Taps the menu's main button and lets every animator coroutine end.</summary>
    static void ToggleMenu()
    {
        // Harness.Tap looks the label up with First, which throws if no line matches. The wait
        // therefore has to come before the tap.
        Assert.True(RunUntil(() => GlobalStat.initialized && HasButton("dalvovanButton")));
        Tap("dalvovanButton");
        // This is 2.5 s in 0.05 s steps, or 50 frames. The exact size checks below rely on the
        // open and close animations having finished within that time.
        Run(2.5f);
    }

    [Fact]
    public void MenuOpensWithLabelsWithoutWatchAndCloses()
    {
        Start();
        Transform menu = UnityEngine.Object.FindObjectOfType<MenuController>().transform;
        RectTransform back = (RectTransform)menu.FindChild("back");
        // A second round checks that the menu can be toggled again and reaches the same sizes each
        // time.
        for (int i = 0; i < 2; i++)
        {
            ToggleMenu();
            // When open, the back panel measures 1322 by 1613. When closed, it returns to 922 by
            // 400.
            Assert.Equal(new Vector2(1322f, 1613f), back.sizeDelta);
            Assert.True(HasButton(Label("language")) && HasButton(Label("checkpoint")) && HasButton(Label("restart")));
            Assert.False(HasButton(Label("watch")));
            ToggleMenu();
            Assert.Equal(new Vector2(922f, 400f), back.sizeDelta);
            Assert.False(menu.FindChild("buttons").gameObject.activeSelf);
            Assert.False(HasButton(Label("language")));
        }
        // Exceptions thrown during frames are collected instead of ending the run. This list must
        // be empty for the test to count the run as clean.
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void LanguageReloadsChatChoosersAndMenuInIt()
    {
        Start();
        // This plays to the first chooser and answers it, so the chat holds messages and a chosen
        // answer that the reload has to rebuild.
        Answer("0x5");
        ToggleMenu();
        Tap(Label("language"));
        Tap("Русский");
        // The choice is saved as the integer value of the SystemLanguage.
        Assert.Equal((int)SystemLanguage.Russian, PlayerPrefs.GetInt("al_qe_appLanguage"));
        // Waiting for the 0xE chooser confirms that the story went on after the reload.
        Assert.True(RunUntil(() => HasButton(Text("0xE"))));
        Assert.Equal("Я у реки. Вода спокойная, и я тоже.", Text("0xA"));
        // Shows matches line endings, so every earlier node reappears in the chat as Russian text.
        Assert.True(Shows(Text("0x2")) && Shows(Text("0x5")) && Shows(Text("0xA")) && Shows(Text("0xD")));
        ToggleMenu();
        // The literal Russian label shows that the menu itself was relabelled, not only the chat.
        Assert.True(HasButton("Сменить язык"));
    }

    [Theory]
    [InlineData("language")]
    [InlineData("checkpoint")]
    public void CloseButtonClosesScreen(string screen)
    {
        Start();
        ToggleMenu();
        Tap(Label(screen));
        // The screen needs a few frames to appear before its close button can be tapped.
        Run(0.1f);
        Tap("close");
        Run(0.1f);
        Assert.False(HasButton("close"));
    }

    [Theory]
    [InlineData("music")]
    [InlineData("sound")]
    public void AudioToggleFlipsLabelIconAndHoldsAfterNewStart(string id)
    {
        Start();
        ToggleMenu();
        // While audio is on, the button carries the "Off" label. Tapping it turns the audio off,
        // so after the restart the "On" label is expected.
        Tap(Label(id + "Off"));
        Image icon = UnityEngine.Object.FindObjectOfType<MenuController>().transform.FindChild("buttons/" + id + "/icon").GetComponent<Image>();
        // Assert.Same requires the icon to hold the very sprite object loaded from this path.
        Assert.Same(Resources.Load<Sprite>("Textures/alice/Icons/" + id + "Off"), icon.sprite);
        // Quitting and starting again with the save kept means the off state can only come from
        // PlayerPrefs.
        Engine.Quit();
        Start(keepSave: true);
        ToggleMenu();
        Assert.True(HasButton(Label(id + "On")));
        Assert.False(id == "music" ? GlobalStat.musicEnabled : GlobalStat.soundEnabled);
    }

    [Fact]
    public void FastModeSkipsPendingDelaysAndIsSavedWithProgress()
    {
        Start();
        // The menu is opened first, so once Answer has tapped, the fast mode button is already on
        // screen.
        ToggleMenu();
        Answer("0x5");
        Tap(Label("fastModeOn"));
        Assert.True(GlobalStat.fastMode && HasButton(Label("fastModeOff")));
        // Reaching the 0xE chooser within 4 s of game time is the check that the pending delays
        // were cut short.
        Assert.True(RunUntil(() => HasButton(Text("0xE")), 4f));
        Engine.Quit();
        Start(keepSave: true);
        Assert.True(RunUntil(() => GlobalStat.initialized));
        // After the restart, the fast mode record for node 0xD must still be present in the save.
        Assert.True(GlobalStat.FastModeNodeExist("0xD"));
    }

    [Fact]
    public void RateAndMoreGamesOpenTheirUrls()
    {
        Start();
        ToggleMenu();
        // Opened URLs are read from the console. The writer is restored in finally so that a
        // failed tap cannot leave the output redirected for later tests.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { Tap(Label("like")); Tap(Label("moreGames")); }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: " + GameConfigManager.storeURL + "\n", output.ToString());
        Assert.Contains("OpenURL: " + GameConfigManager.moreGamesURL + "\n", output.ToString());
    }
}
