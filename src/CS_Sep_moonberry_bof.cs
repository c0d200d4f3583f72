/*
 * Plays chapter one's moonberry scene once: the player lands and the dialog plays. OnEnd sets the
 * flag that stops the trigger from replaying it.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Sep_moonberry_bof : CutsceneEntity {
    private Player player;

    public const string Flag = "bof_ch1_moonberry_flag";
    public CS_Sep_moonberry_bof(Player player) : base(true, false) {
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
        yield return Textbox.Say("bof_ch1_moonberry_dialog");
        yield return 0.3f;
        EndCutscene(level);
    }

    public override void OnEnd(Level level)
    {
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }
}
