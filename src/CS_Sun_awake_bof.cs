/*
 * Plays chapter three's scene in which the player wakes up: the player is held while the dialog plays. It has no
 * flag, so BoFModule adds a new one each time its trigger is entered.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Sun_awake_bof : CutsceneEntity {
    private Player player;

    public CS_Sun_awake_bof(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level)
    {
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level)
    {
        player.StateMachine.State = 11;
        yield return 0.5f;
        yield return Textbox.Say("bof_ch3_awake_dialog");
        yield return 0.3f;
        EndCutscene(level);
    }

    public override void OnEnd(Level level)
    {
        player.StateMachine.State = 0;
    }
}
