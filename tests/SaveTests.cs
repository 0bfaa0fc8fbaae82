/*
 * These tests cover persistence. Pausing or quitting turns pending story nodes into scheduled
 * notifications in the UM_NotificationController singleton. Resuming or restarting reads
 * PlayerPrefs back and adds whatever came due in the meantime. The tests edit the save directly to
 * simulate time that has passed or an old chat format, and they check the converted chat
 * description. Other tests use the menu's Checkpoints and Restart buttons and then check
 * GlobalStat's chat strings, checkpoints and variables. Every test begins with its save wiped,
 * either through New or through StartWithOldChat.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>Leave and return, old saves, checkpoints and restart.</summary>
public class SaveTests
{
    /// <summary>
    /// These are the notifications that pausing or quitting queued, each with a message, a delay in
    /// seconds and a title.
    /// </summary>
    static List<UM_NotificationController.Notification> Notifications { get { return SA_Singleton<UM_NotificationController>.Instance.scheduled; } }

    /// <summary>
    /// This is the chat's serialized description, which is compared against the expected output of
    /// each old-format conversion.
    /// </summary>
    static string Chat { get { return Object.FindObjectOfType<CustomScrollRect>().GetChatDescription(); } }

    /// <summary>A new game, run until the story and its texts are loaded.</summary>
    static void New()
    {
        Start();
        Assert.True(RunUntil(() => GlobalStat.initialized));
    }

    static void OpenMenu(string button)
    {
        Tap("dalvovanButton");
        // The menu button appears only after the opening animation has run, which is why the wait
        // allows 2 s.
        Assert.True(RunUntil(() => HasButton(button), 2f));
        Tap(button);
    }

    [Fact]
    public void PauseSchedulesNotificationsAndResumeAddsWhatCameDue()
    {
        New();
        Answer("0x5");
        Run(0.3f);
        // The story config is edited in memory before the pause, so the scheduling step sees the
        // extra link.
        GameConfigManager.GetEvent("0xB").links.Add("0xFF");
        Engine.Pause(true);
        // The three pending messages become notifications, at 3, 5 and 6 seconds respectively, in
        // the order the story would show them.
        Assert.Equal(new[] { "0xA", "0xB", "0xD" }.Select(Text), Notifications.Select(n => n.message));
        Assert.Equal(new[] { 3, 5, 6 }, Notifications.Select(n => n.seconds));
        Assert.All(Notifications, n => Assert.Equal(GameConfigManager.notificationTitle, n.title));
        // This moves the saved scheduling time three seconds back. On resume, the notification for
        // 0xA at 3 s therefore counts as already due.
        PlayerPrefs.SetString("al_qe_schedulingTime", (Utils.GetTime() - 3).ToString());
        // A scheduled entry takes the form "id&&&number", one per line. This prepends an extra
        // entry to the saved list.
        PlayerPrefs.SetString("al_qe_scheduledString", "0xFF&&&0\n" + PlayerPrefs.GetString("al_qe_scheduledString"));
        Engine.Pause(false);
        // 0xA appears almost at once, because it is added as already due rather than replayed with
        // its delay.
        Assert.True(RunUntil(() => Shows(Text("0xA")), 0.5f));
        // Resuming clears the notifications that the pause had scheduled.
        Assert.Empty(Notifications);
        Run(0.5f);
        Assert.False(Shows(Text("0xB")));
        Assert.True(RunUntil(() => Shows(Text("0xD")), 4f));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void QuitAndNewStartWaitForTheRest()
    {
        New();
        Assert.True(RunUntil(() => Shows("[" + Text("0x18") + "]")));
        // Blanking 0x3's text before the quit changes what gets scheduled, and the count of two is
        // checked against that.
        GameConfigManager.GetEvent("0x3").text = string.Empty;
        Engine.Quit();
        Assert.Equal(2, Notifications.Count);
        Start(keepSave: true);
        Run(0.5f);
        // Half a second after the restart, 0x2 is restored, but 0x3 is still waiting out its
        // remaining delay.
        Assert.True(Shows(Text("0x2")) && !Shows(Text("0x3")));
        Assert.True(RunUntil(() => HasButton(Text("0x5")), 5f));
    }

    [Fact]
    public void ObsoleteControllerShowsAChooserQueuedAtPauseAfterResume()
    {
        Start("helloStranger");
        Assert.True(RunUntil(() => GlobalStat.initialized));
        // This replaces the second link of 0x4 before that node is reached.
        GameConfigManager.GetEvent("0x4").links[1] = "0xFF";
        Assert.True(RunUntil(() => GlobalStat.checkpoints.Contains("0x4")));
        Engine.Pause(true);
        // The 0x5 chooser is not turned into a notification at the pause. It is kept and shown
        // within 2 s of resuming.
        Assert.DoesNotContain(Notifications, n => n.message == Text("0x5"));
        Engine.Pause(false);
        Assert.True(RunUntil(() => HasButton(Text("0x5")), 2f));
    }

    [Fact]
    public void ChooserOpenAtQuitIsOpenAfterNewStart()
    {
        New();
        Assert.True(RunUntil(() => HasButton(Text("0x5"))));
        Engine.Quit();
        Start(keepSave: true);
        Answer("0x6");
        Assert.True(RunUntil(() => Shows(Text("0x15"))));
        // Restoring the chooser must not duplicate earlier messages: exactly one screen line
        // equals 0x4's text.
        Assert.Single(Screen, Text("0x4"));
    }

    static void StartWithOldChat(params string[] lines)
    {
        // The save is wiped first, so the old "al_qe_chat" value is the only progress present.
        PlayerPrefs.path = null;
        PlayerPrefs.DeleteAll();
        // Old entries are newline-separated with a trailing newline. A message is
        // "text###number&&&", and a chooser is "first&&&second&&&chosen&&&".
        PlayerPrefs.SetString("al_qe_chat", string.Join("\n", lines) + "\n");
        Start(keepSave: true);
        Assert.True(RunUntil(() => GlobalStat.initialized));
    }

    [Fact]
    public void OldSaveIsConvertedShownAndGoesOn()
    {
        // The old messages are given as Russian text. The conversion has to match them back to
        // node ids 0x2 and 0xA.
        StartWithOldChat("Привет? Тут кто-нибудь есть? Это Алиса.###0&&&", "0x5&&&0x6&&&0x5&&&", "Я у реки. Вода спокойная, и я тоже.###0&&&");
        Assert.True(Shows(Text("0x2")) && Shows(Text("0x5")) && Shows(Text("0xA")));
        Assert.True(RunUntil(() => Shows(Text("0xB")), 3f));
        Engine.Quit();
        // The quit saves the converted chat under the new format and removes the old key.
        Assert.False(PlayerPrefs.HasKey("al_qe_chat"));
        // For example, the old chooser "0x5&&&0x6&&&0x5&&&" becomes "chooser_1;:0x5:0x6;0x5".
        Assert.StartsWith("message_0x2;0\nchooser_1;:0x5:0x6;0x5\nmessage_0xA;0", GlobalStat.GetChatString());
    }

    [Theory]
    [InlineData("Алиса занята###3&&&", "message_0x18;3")]
    [InlineData("Алиса перестала отвечать###1&&&", "message_0x17;1")]
    [InlineData("Алиса нашла дорогу домой###2&&&", "message_0x13;2")]
    [InlineData("0x5&&&0x6&&&0x6&&&", "chooser_1;:0x5:0x6;0x6")]
    [InlineData("unknown text###0&&&", "")]
    public void OldLineKindsConvert(string line, string description)
    {
        StartWithOldChat(line);
        // A text that matches no node converts to nothing, which leaves the description empty.
        Assert.Equal(description, Chat);
    }

    [Fact]
    public void CheckpointReloadsWithItsVariablesAndGoesOn()
    {
        New();
        Answer("0x6");
        Assert.True(RunUntil(() => Shows(Text("0x15"))));
        // 0x4 is recorded as a checkpoint on the way to the first chooser.
        Assert.Equal(new[] { "0x4" }, GlobalStat.checkpoints);
        // This is the chat saved at that checkpoint, which ends with the checkpoint's own message.
        Assert.EndsWith("message_0x4;0", GlobalStat.GetChatString("0x4"));
        OpenMenu("Checkpoints");
        Run(0.5f);
        // The checkpoint screen lists one button, labelled with the time the checkpoint was saved.
        Assert.Single(Screen, l => l.StartsWith("[") && l.EndsWith("] " + GlobalStat.checkpointsTime[0]));
        Tap(GlobalStat.checkpointsTime[0]);
        Assert.True(RunUntil(() => HasButton(Text("0x5"))));
        // Loading the checkpoint restores pulse 80 and direction 1, undoing the 110 and 2 that
        // answering 0x6 sets.
        Assert.Equal(80f, GlobalStat.variables["pulse"]);
        Assert.Equal(1f, GlobalStat.variables["direction"]);
        Answer("0x5");
        Assert.True(RunUntil(() => Shows(Text("0xA"))));
        // The branch abandoned by the reload is gone, and the chat is not duplicated.
        Assert.False(Shows(Text("0x15")));
        Assert.Single(Screen, Text("0x2"));
    }

    [Fact]
    public void RestartErasesProgressAndStartsAgain()
    {
        New();
        Answer("0x5");
        Assert.True(RunUntil(() => Shows(Text("0xA"))));
        OpenMenu("Restart");
        // Restart empties the checkpoint's saved chat and resets pulse to 0 immediately. The
        // checkpoint list is empty once the new game has run for half a second.
        Assert.Equal(string.Empty, GlobalStat.GetChatString("0x4"));
        Assert.Equal(0f, GlobalStat.variables["pulse"]);
        Run(0.5f);
        Assert.Empty(GlobalStat.checkpoints);
        Assert.True(Shows(Text("0x2")) && !Shows(Text("0xA")));
        Assert.True(RunUntil(() => HasButton(Text("0x5"))));
    }

    [Theory]
    [InlineData("0x5", "0x5 0x7 0xA 0xB 0xC 0xD 0xE 0xF")]
    [InlineData("0x6", "0x6 0x8 0x15 0x16 0x17")]
    public void SequenceFollowsActionAndCondition(string answer, string ids)
    {
        New();
        Run(0.5f);
        DalvovanEventDescriptor first = GameConfigManager.GetEvent(answer);
        List<DalvovanEventDescriptor> sequence = new List<DalvovanEventDescriptor>();
        // This collects the nodes that would follow the answer, taking its actions and conditions
        // into account. Pulse staying at 80 shows that the collection leaves the live variables
        // unchanged.
        GameConfigManager.GetSequence(first, ref sequence, 0f, first);
        Assert.Equal(ids, string.Join(" ", sequence.Select(e => e.id)));
        Assert.Equal(80f, GlobalStat.variables["pulse"]);
    }
}
