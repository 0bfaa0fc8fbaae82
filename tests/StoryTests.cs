/*
 * Each test starts a new game in the main scene and steps it with the Harness until a text or
 * button appears. It then checks the screen and the story variables in GlobalStat: pulse and
 * direction set by the answers, the busy message shown during a delay, a tap that is ignored while
 * a chooser is still appearing, and an answer handed in as if it came from a notification.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>The main scene plays the story: messages, delays, choosers, actions and conditions.</summary>
public class StoryTests
{
    [Fact]
    public void NewGameReachesChooserAndTapGoesOn()
    {
        Start();
        Answer("0x5");
        // The chosen answer stays in the chat as plain text, and the other option's button is
        // gone.
        Assert.True(RunUntil(() => Shows(Text("0xA"))));
        Assert.Contains(Text("0x5"), Screen);
        Assert.False(HasButton(Text("0x6")));
        Assert.Empty(Engine.exceptions);
    }

    [Theory]
    [InlineData("0x5", 60f, 4f, "0xA")]
    [InlineData("0x6", 110f, 2f, "0x15")]
    public void AnswerActionsAndConditionBranch(string answer, float pulse, float direction, string next)
    {
        Start();
        Assert.True(RunUntil(() => GlobalStat.initialized));
        Run(0.5f);
        // Before any answer, pulse is 80.
        Assert.Equal(80f, GlobalStat.variables["pulse"]);
        Answer(answer);
        Assert.True(RunUntil(() => Shows(Text(next))));
        // Answering 0x5 gives pulse 60 and direction 4 and leads to 0xA. Answering 0x6 gives 110
        // and 2 and leads to 0x15.
        Assert.Equal(pulse, GlobalStat.variables["pulse"]);
        Assert.Equal(direction, GlobalStat.variables["direction"]);
    }

    [Fact]
    public void DelayShowsBusyMessageThenTheMessage()
    {
        Start();
        Assert.True(RunUntil(() => Shows(Text("0x2"))));
        // During the delay, the busy message appears in brackets within half a second.
        Assert.True(RunUntil(() => Shows("[" + Text("0x18") + "]"), 0.5f));
        Run(1.5f);
        // 0x3 has not appeared after 1.5 s more, but it must appear within the next second.
        Assert.False(Shows(Text("0x3")));
        Assert.True(RunUntil(() => Shows(Text("0x3")), 1f));
    }

    [Fact]
    public void TapWhileElementAppearsIsIgnored()
    {
        Start();
        Assert.True(RunUntil(() => HasButton(Text("0x5"))));
        CustomScrollRect chat = Object.FindObjectOfType<CustomScrollRect>();
        // The chooser is still appearing, so the first tap leaves its description starting with
        // "0;". The tap made 1 s later is the one taken.
        Assert.NotNull(chat.addingElement);
        Tap(Text("0x5"));
        Assert.StartsWith(AnswerChooser.prefix + "0;", chat.GetLastEventDescription());
        Run(1f);
        Tap(Text("0x5"));
        Assert.True(RunUntil(() => Shows(Text("0xA"))));
    }

    [Fact]
    public void NotificationAnswerReachesTheChooser()
    {
        Start();
        Run(0.2f);
        // The answer is handed over as if from a notification. It must reach the chooser and then
        // be cleared.
        Object.FindObjectOfType<DalvovanTempController>().ScheduleNotificationAnswer("0x6");
        Assert.True(RunUntil(() => Shows(Text("0x15"))));
        Assert.Equal(string.Empty, GlobalStat.scheduledNotificationAnswer);
    }
}
