/*
 * Runs chapter three's one-time meeting: a BadelineDummy appears beside the player once she has
 * landed, the dialog plays, and the dummy vanishes. OnEnd sets the flag that stops the trigger from
 * replaying the scene, and makes the dummy vanish there if the scene was skipped.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Sun_meet_bof : CutsceneEntity {
    private Player player;
    private BadelineDummy badeline;

    public const string Flag = "bof_ch3_meet_flag";
    public CS_Sun_meet_bof(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level)
    {
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level)
    {
        player.StateMachine.State = 11;
        while (!player.OnSafeGround)
        {
            yield return null;
        }
        yield return 0.5f;
        player.Facing = Facings.Left;
        yield return BadelineAppears();
        yield return 0.3f;
        yield return Textbox.Say("bof_ch3_meet_dialog");
        if (badeline != null)
        {
            badeline.Vanish();
        }
        yield return 0.3f;
        EndCutscene(level);
    }

    private IEnumerator BadelineAppears()
    {
        Level.Add(badeline = new BadelineDummy(player.Position + new Vector2(-32, -8)));
        badeline.Sprite.Scale.X = 1;
        Audio.Play("event:/game/02_old_site/sequence_badeline_intro", badeline.Position);
        yield return 0.1f;
        Level.Displacement.AddBurst(badeline.Position + new Vector2(0, -4), 0.8f, 8, 48, 0.5f);
        Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
        yield return 2f;
    }

    public override void OnEnd(Level level)
    {
        if (WasSkipped && badeline != null)
        {
            badeline.Vanish();
        }
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }
}
