/*
 * Plays the opening scene of chapter one, which BoFModule adds when room a01 loads before the flag
 * is set. OnEnd sets the flag and starts the rightward wind that later loads of a01 only restore.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Sep_start_bof : CutsceneEntity {
    private Player player;

    public const string Flag = "bof_ch1_start_flag";
    public CS_Sep_start_bof(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level)
    {
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level)
    {
        player.StateMachine.State = 11;
        player.Dashes = 1;
        while (!player.OnSafeGround)
        {
            yield return null;
        }
        yield return 0.5f;
        yield return Textbox.Say("bof_ch1_start_dialog");
        yield return 0.3f;
        EndCutscene(level);
    }

    public override void OnEnd(Level level)
    {
        level.Entities.FindFirst<WindController>().SetPattern(WindController.Patterns.Right);
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }
}
