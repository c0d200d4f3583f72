/*
 * Tests BoFModule by driving the Host class from the example program. The test constructor loads
 * the module and Dispose unloads it. Each test builds a session for a chapter SID and a room, then
 * plays an event, a bell touch, a reload or a skip, and checks the flags, the player's state and
 * dashes, and which entities remain. Host runs frames until no CutsceneEntity is left, so most
 * asserts see the state after a scene has ended. Said captures console output, which shows which
 * dialog keys Textbox printed.
 */
using System;
using System.IO;
using Celeste;
using Celeste.Mod.BoFHelper;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

// The stand-in's statics (the scene, the hooks) are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoFModuleTests : IDisposable {
    private const string Chapter1 = "oblerex/blueoceanfloor/1-separated";
    private const string Chapter2 = "oblerex/blueoceanfloor/2-millennium";

    public BoFModuleTests() {
        new BoFModule().Load();
    }

    public void Dispose() => BoFModule.Instance.Unload();

    /// <summary>
    /// Restores the previous writer in finally, so an action that throws still leaves console
    /// output working for later tests. It returns everything written during the action.
    /// </summary>
    private static string Said(Action action) {
        TextWriter console = Console.Out;
        StringWriter said = new StringWriter();
        Console.SetOut(said);
        try {
            action();
        } finally {
            Console.SetOut(console);
        }
        return said.ToString();
    }

    [Theory]
    [InlineData("sep_meetingone_bof", "bof_ch1_meetingone_flag", "bof_ch1_meetingone_dialog")]
    [InlineData("sep_meetingtwo_bof", "bof_ch1_meetingtwo_flag", "bof_ch1_meetingtwo_dialog")]
    [InlineData("sep_meetingthree_bof", "bof_ch1_meetingthree_flag", "bof_ch1_meetingthree_dialog")]
    [InlineData("sep_heart_bof", "bof_ch1_heart_flag", "bof_ch1_heart_dialog")]
    [InlineData("sep_moonberry_bof", "bof_ch1_moonberry_flag", "bof_ch1_moonberry_dialog")]
    [InlineData("mil_intro_bof", "bof_ch2_intro_flag", "bof_ch2_intro_dialog")]
    [InlineData("mil_meet_bof", "bof_ch2_meet_flag", "bof_ch2_meet_dialog")]
    [InlineData("mil_2ndmeet_bof", "bof_ch2_2ndmeet_flag", "bof_ch2_2ndmeet_dialog")]
    [InlineData("mil_3rdmeet_bof", "bof_ch2_3rdmeet_flag", "bof_ch2_3rdmeet_dialog")]
    [InlineData("mil_lastmeet_bof", "bof_ch2_lastmeet_flag", "bof_ch2_lastmeet_dialog")]
    [InlineData("sun_meet_bof", "bof_ch3_meet_flag", "bof_ch3_meet_dialog")]
    [InlineData("sun_dream_end_bof", null, "bof_ch3_dream_end_dialog")]
    [InlineData("sun_awake_bof", null, "bof_ch3_awake_dialog")]
    public void TriggerPlaysItsSceneToTheEnd(string trigger, string flag, string dialog) {
        // Every row uses the chapter two SID and room b00, including the chapter one and chapter
        // three events.
        Host host = new Host(Chapter2, "b00");
        string said = Said(() => host.Step(trigger));

        Assert.Contains(dialog + ":", said);
        // A null flag marks the two scenes that set no flag; for them, only the dialog and the end
        // state are checked.
        Assert.True(flag == null || host.Level.Session.GetFlag(flag));
        Assert.Equal(0, host.Player.StateMachine.State);
        // Only mil_intro_bof is expected to leave the player with two dashes; every other row
        // expects one.
        Assert.Equal(trigger == "mil_intro_bof" ? 2 : 1, host.Player.Dashes);
        Assert.Empty(host.Level.Entities.FindAll<BadelineDummy>());
        Assert.Empty(host.Level.Entities.FindAll<FinalBoss>());
        // False means a module hook took the event without calling orig, so the game's handling at
        // the end of the chain never ran.
        Assert.False(host.Trigger.HandledByGame);
    }

    [Fact]
    public void ChapterOneEndCompletesTheChapter() {
        Host host = new Host(Chapter1, "b00");
        string said = Said(() => host.Step("sep_end_bof"));

        Assert.Contains("bof_ch1_end_dialog:", said);
        Assert.True(host.Level.Completed);
    }

    [Fact]
    public void FlagGatedTriggerDoesNothingASecondTime() {
        Host host = new Host(Chapter1, "b00");
        host.Step("sep_meetingone_bof");
        string said = Said(() => host.Step("sep_meetingone_bof"));

        // The flag set by the first run must stop the second run from printing any dialog.
        Assert.Empty(said);
        Assert.False(host.Trigger.HandledByGame);
    }

    [Fact]
    public void UnknownEventGoesToTheGame() {
        Host host = new Host(Chapter1, "b00");
        host.Step("some_other_event");

        // True means every hook passed the event on through orig down to the game's handling.
        Assert.True(host.Trigger.HandledByGame);
    }

    [Theory]
    [InlineData("mil_intro_bof", "bof_ch2_intro_flag")]
    [InlineData("sun_meet_bof", "bof_ch3_meet_flag")]
    public void SkippedSceneEndsInTheSameState(string trigger, string flag) {
        Host host = new Host(Chapter2, "b00");
        // Enters the trigger directly rather than through Host.Step, which would run frames until
        // the scene ended. At the fixed 1/60 step, 120 frames is two seconds, and by then the
        // dummy is expected to be in the scene.
        new EventTrigger(trigger).OnEnter(host.Player);
        int frames = 0;
        host.RunFrames(() => frames++ < 120);
        Assert.NotEmpty(host.Level.Entities.FindAll<BadelineDummy>());
        // SkipCutscene sets WasSkipped and calls EndCutscene at once, so OnEnd must undo whatever
        // the coroutine had not reached yet.
        host.Level.SkipCutscene();

        Assert.Null(host.Level.Entities.FindFirst<CutsceneEntity>());
        Assert.True(host.Level.Session.GetFlag(flag));
        Assert.Equal(0, host.Player.StateMachine.State);
        Assert.Equal(trigger == "mil_intro_bof" ? 2 : 1, host.Player.Dashes);
        Assert.Empty(host.Level.Entities.FindAll<BadelineDummy>());
    }

    [Theory]
    [InlineData("sep_meetingthree_bof", "bof_ch1_meetingthree_flag")]
    [InlineData("sep_heart_bof", "bof_ch1_heart_flag")]
    [InlineData("mil_meet_bof", "bof_ch2_meet_flag")]
    [InlineData("mil_2ndmeet_bof", "bof_ch2_2ndmeet_flag")]
    [InlineData("mil_3rdmeet_bof", "bof_ch2_3rdmeet_flag")]
    [InlineData("mil_lastmeet_bof", "bof_ch2_lastmeet_flag")]
    public void SceneSkippedBeforeTheBossAppearsOrAfterItVanishedEnds(string trigger, string flag) {
        // With vanished false, frames run only until the player is put in state 11, which skips
        // the scene before any boss appears. With vanished true, they run until a FinalBoss has
        // been seen and is gone again.
        foreach (bool vanished in new[] { false, true }) {
            Host host = new Host(Chapter2, "b00");
            new EventTrigger(trigger).OnEnter(host.Player);
            bool appeared = false;
            host.RunFrames(() => {
                bool present = host.Level.Entities.FindFirst<FinalBoss>() != null;
                appeared |= present;
                return vanished ? !appeared || present : host.Player.StateMachine.State != 11;
            });
            host.Level.SkipCutscene();

            Assert.True(host.Level.Session.GetFlag(flag));
            Assert.Equal(0, host.Player.StateMachine.State);
            Assert.Empty(host.Level.Entities.FindAll<FinalBoss>());
        }
    }

    [Fact]
    public void PrefixedEntitiesAreTakenAndOthersLeftToTheGame() {
        Host host = new Host(Chapter1, "b00");

        Assert.NotNull(host.Level.Entities.FindFirst<HangingBell>());
        Assert.NotNull(host.Level.Entities.FindFirst<Gondola>());
        Assert.NotNull(host.Level.Entities.FindFirst<WindController>());
    }

    [Fact]
    public void PlatformStandsAboveTheGondolaOnceAndNotWithoutOne() {
        // Room a02 is loaded three times in all, and exactly one JumpThru is expected afterwards,
        // offset (-32, -36) from the gondola.
        Host host = new Host(Chapter2, "a02");
        host.Step("reload");
        host.Step("reload");

        JumpThru platform = Assert.Single(host.Level.Entities.FindAll<JumpThru>());
        Assert.Equal(host.Level.Entities.FindFirst<Gondola>().Position + new Vector2(-32, -36), platform.Position);

        // Renames b00's data and the session's room to a02, so MapData.Get finds the room on
        // reload. The gondola is removed first, so the a02 load runs with no gondola to stand a
        // platform above.
        Host bare = new Host(Chapter2, "b00");
        LevelData room = bare.Level.Session.MapData.Get("b00");
        room.Entities.RemoveAll(entity => entity.Name == "gondola");
        room.Name = bare.Level.Session.Level = "a02";
        bare.Step("reload");

        Assert.Empty(bare.Level.Entities.FindAll<JumpThru>());
    }

    [Fact]
    public void OpeningScenePlaysBeforeItsFlagAndOnlyTheWindAfter() {
        Host host = null;
        // The Host constructor loads a01 and runs frames until the opening scene ends, so its
        // dialog is printed during construction.
        string first = Said(() => host = new Host(Chapter1, "a01"));

        Assert.Contains("bof_ch1_start_dialog:", first);
        Assert.True(host.Level.Session.GetFlag(CS_Sep_start_bof.Flag));
        Assert.Equal(WindController.Patterns.Right, host.Level.Entities.FindFirst<WindController>().Pattern);
        Assert.Equal(0, host.Player.StateMachine.State);

        string again = Said(() => host.Step("reload"));

        Assert.Empty(again);
        Assert.Equal(WindController.Patterns.Right, host.Level.Entities.FindFirst<WindController>().Pattern);
    }

    [Fact]
    public void UnloadLeavesTheGameUnhooked() {
        Host host = new Host(Chapter1, "a01");
        // The reload creates a new WindController with pattern None. With the module unloaded,
        // nothing sets that pattern, creates the bell or takes the event.
        BoFModule.Instance.Unload();
        host.Step("reload");
        host.Step("sep_meetingone_bof");

        Assert.Equal(WindController.Patterns.None, host.Level.Entities.FindFirst<WindController>().Pattern);
        Assert.Null(host.Level.Entities.FindFirst<HangingBell>());
        Assert.True(host.Trigger.HandledByGame);
    }

    [Fact]
    public void BellMovesThePlayerToItsRoomOnce() {
        Host host = new Host(Chapter2, "b00");
        // The bell's box spans x 272 to 288 and the player's spans x-4 to x+4, so the player,
        // walking from x 24 at 64 pixels a second, touches it once x passes 268, before the walk
        // ends at 280.
        host.Step("bell");

        Assert.Equal("wake", host.Level.Session.Level);
        // A second touch would have started a second scene, and that one a second player.
        Player player = Assert.Single(host.Level.Entities.FindAll<Player>());
        // The expected position is the second of room wake's two spawns.
        Assert.Equal(new Vector2(344, 160), player.Position);
        Assert.False(host.Level.Session.Dreaming);
        Assert.False(host.Level.Session.FirstLevel);
        Assert.Null(host.Level.Entities.FindFirst<HangingBell>());
    }
}
