/*
 * Plays the same meeting sequence as the second meeting, with its own dialog key and session flag.
 * A FinalBoss appears after the player lands, the camera pans, the player walks forward during the
 * dialog, and the boss vanishes; if the scene is skipped, OnEnd makes it vanish instead. Unlike
 * the second meeting, the boss keeps the position computed in the constructor: 64 pixels right of
 * and 20 pixels above where the player stood on entering the trigger, even if the player fell
 * before landing.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Mil_3rdmeet_bof : CutsceneEntity {
    private Player player;
    private FinalBoss boss;
    
    public const string Flag = "bof_ch2_3rdmeet_flag";
    public CS_Mil_3rdmeet_bof(Player player) : base(true, false) {
        this.player = player;
        boss = new FinalBoss(player.Position + new Vector2(64, -20), Array.Empty<Vector2>(), 10, 0, false, false, false);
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
        player.Facing = Facings.Right;
        yield return BadelineAppears();
        yield return 1f;
        yield return Textbox.Say("bof_ch2_3rdmeet_dialog",MadelineApproach);

        if (boss != null)
        {
            Vanish(boss);
        }
        yield return 0.3f;
        EndCutscene(level);
    }

    private IEnumerator MadelineApproach()
    {
        yield return 0.2f;
        yield return player.DummyWalkToExact((int)player.X + 24);
        yield return 0.2f;
    }
    private IEnumerator BadelineAppears()
    {
        Level.Add(boss);
        Audio.Play("event:/game/02_old_site/sequence_badeline_intro", boss.Position);
        yield return 0.1f;
        
        if (boss != null)
        {
            // Clearing the frame-change callback works together with Render below, which keeps the
            // animation off frame 22.
            boss.Sprite.OnFrameChange = null;
        }
        
        Level.Displacement.AddBurst(boss.Position + new Vector2(0, -4), 0.8f, 8, 48, 0.5f);
        Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
        yield return 0.1f;
        yield return PanCamera(player.CameraTarget + new Vector2(20, 0), 1f);
        yield return 2f;
    }
    private IEnumerator PanCamera(Vector2 to, float duration, Ease.Easer ease = null)
    {
        if (ease == null)
        {
            ease = Ease.CubeInOut;
        }
        Vector2 from = Level.Camera.Position;
        // With a duration of 1, the camera moves from its start to the target over roughly
        // 1/DeltaTime frames, eased in and out by CubeInOut unless another easer is passed.
        for (float p = 0; p < 1; p += Engine.DeltaTime / duration)
        {
            yield return null;
            float percent = ease(Math.Min(p, 1));
            Level.Camera.Position = from + (to - from) * percent;
        }
    }
    
    private void Vanish(Entity entity)
    {
        Audio.Play("event:/char/badeline/disappear", entity.Position);
        entity.SceneAs<Level>().Displacement.AddBurst(entity.Center, 0.5f, 24f, 96f, 0.4f);
        entity.SceneAs<Level>().Particles.Emit(BadelineOldsite.P_Vanish, 12, entity.Center, Vector2.One * 6f);
        entity.RemoveSelf();
    }

    public override void OnEnd(Level level)
    {
        if (WasSkipped && boss != null && boss.Sprite != null && boss.Scene != null)
        {
            Vanish(boss);
        }
        level.CameraLockMode = Level.CameraLockModes.None;
        // EventTrigger_OnEnter checks this flag, so the meeting does not start again.
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }
    
    public override void Render()
    {
        if (boss.Sprite != null && boss.Sprite.CurrentAnimationFrame == 22)
        {
            boss.Sprite.SetAnimationFrame(0);
        }
        base.Render();
    }
}
