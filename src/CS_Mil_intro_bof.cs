/*
 * Runs the chapter-two intro, in which a BadelineDummy appears behind the player, joins her, and
 * gives her a second dash. The dialog drives four events in order: the appearance with a camera
 * pan, the player turning round, the grant of two dashes, and the dummy flying into the player and
 * disappearing. OnEnd grants the dashes and inventory again, removes the dummy and snaps the
 * camera, so a skipped scene ends in the same state as a finished one.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Mil_intro_bof : CutsceneEntity {
    private Player player;
    private BadelineDummy badeline;
    
    public const string Flag = "bof_ch2_intro_flag";
    public CS_Mil_intro_bof(Player player) : base(true, false) {
        this.player = player;
    }

    public override void OnBegin(Level level)
    {
        Add(new Coroutine(Cutscene(level)));
    }

    private IEnumerator Cutscene(Level level)
    {
        player.StateMachine.State = 11;
        // Set to 1 at the start; the player only gets 2 when the TwoDashes event runs or the scene
        // ends.
        player.Dashes = 1;
        while (!player.OnSafeGround)
        {
            yield return null;
        }
        yield return 0.5f;
        player.Facing = Facings.Right;
        // The four methods are dialog events, so each one runs when the dialog reaches its
        // matching trigger, not immediately.
        yield return Textbox.Say("bof_ch2_intro_dialog", BadelineAppears, MadelineTurnAround, TwoDashes, Connection);
        yield return 0.3f;
        EndCutscene(level);

    }
    
    private IEnumerator BadelineAppears()
    {
        // Placed 18 pixels left of and 10 pixels above the player's center, which is why the next
        // event turns the player to face left.
        Level.Add(badeline = new BadelineDummy(player.Center + new Vector2(-18, -10)));
        badeline.Sprite.Scale.X = 1;
        Audio.Play("event:/game/02_old_site/sequence_badeline_intro", badeline.Position);
        yield return 0.1f;
        Level.Displacement.AddBurst(badeline.Position + new Vector2(0, -4), 0.8f, 8, 48, 0.5f);
        Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
        yield return 0.1f;
        yield return PanCamera(player.CameraTarget + new Vector2(-16, -16), 1f);
        badeline.Sprite.Play("idle");
        yield return 2f;
    }

    private IEnumerator MadelineTurnAround()
    {
        if (player.Facing == Facings.Right)
        {
            player.Facing = Facings.Left;
        }
        yield return 1.5f;
    }
    private IEnumerator PanCamera(Vector2 to, float duration, Ease.Easer ease = null)
    {
        if (ease == null)
        {
            ease = Ease.CubeInOut;
        }
        Vector2 from = Level.Camera.Position;
        for (float p = 0; p < 1; p += Engine.DeltaTime / duration)
        {
            yield return null;
            float percent = ease(Math.Min(p, 1));
            Level.Camera.Position = from + (to - from) * percent;
        }
    }
    
    
    private IEnumerator TwoDashes()
    {
        player.Dashes = 2;
        // Also replaces the session inventory with a two-dash one, so the grant is stored beyond
        // the current player's Dashes value.
        Level.Session.Inventory = new PlayerInventory(2, true, true, true);
        yield return 0.5f;
    }

    private IEnumerator Connection()
    {
        Audio.Play("event:/new_content/char/badeline/maddy_join_quick", badeline.Position);
        Vector2 from = badeline.Position;
        // Over 0.25 seconds the dummy accelerates along CubeIn toward the player's position, which
        // is re-read every frame, so it follows a player who moves.
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / 0.25f)
        {
            badeline.Position = Vector2.Lerp(from, player.Position, Ease.CubeIn(p));
            yield return null;
        }

        Level.Displacement.AddBurst(player.Center, 0.5f, 8f, 32f, 0.5f);
        badeline.RemoveSelf();
    }
    
    public override void OnEnd(Level level)
    {
        player.Dashes = 2;
        Level.Session.Inventory = new PlayerInventory(2, true, true, true);
        if (badeline != null)
        {
            badeline.RemoveSelf();
        }
        // Snaps the camera to the player's target, because a skip can interrupt PanCamera partway
        // through.
        level.Camera.Position = player.CameraTarget;
        level.CameraLockMode = Level.CameraLockModes.None;
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }
}
