/*
 * Runs a one-time meeting in which a FinalBoss appears beside the player, the camera pans,
 * dialogue plays while the player walks forward, and the boss vanishes. The boss is built in the
 * constructor but is only added to the level once the player has landed. OnEnd sets the session
 * flag that stops the trigger from replaying the scene, and it makes the boss vanish there if the
 * scene was skipped. Render keeps the boss's animation off frame 22.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_Mil_2ndmeet_bof : CutsceneEntity {
    private Player player;
    private FinalBoss boss;
    
    public const string Flag = "bof_ch2_2ndmeet_flag";
    public CS_Mil_2ndmeet_bof(Player player) : base(true, false) {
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
        // This wait can last several frames while the player falls, which is why BadelineAppears
        // recomputes the boss position instead of keeping the one set in the constructor.
        while (!player.OnSafeGround)
        {
            yield return null;
        }
        yield return 0.5f;
        player.Facing = Facings.Right;
        yield return BadelineAppears();
        yield return 1f;
        // Textbox.Say runs MadelineApproach when the dialog reaches its trigger. That method walks
        // the player to the truncated X plus 24, so X 100.7 walks to 124.
        yield return Textbox.Say("bof_ch2_2ndmeet_dialog", MadelineApproach);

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
        boss.Position = player.Position + new Vector2(64, -20);
        Level.Add(boss);
        Audio.Play("event:/game/02_old_site/sequence_badeline_intro", boss.Position);
        yield return 0.1f;
        
        if (boss != null)
        {
            // NOTE: 바보 같게 들리겠지만 스프라이트를 렌더를 하지 않으려면 이거밖에 생각이 안 난다..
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
        // p grows by DeltaTime/duration each frame, so a 1-second pan at 1/60 s per frame takes
        // about 60 frames. Each frame's percent uses the value of p from before that frame's
        // increment.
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
        // Only a skipped scene reaches this point with the boss still present, because the normal
        // path has already called Vanish.
        if (WasSkipped && boss != null && boss.Sprite != null && boss.Scene != null)
        {
            Vanish(boss);
        }
        level.CameraLockMode = Level.CameraLockModes.None;
        level.Session.SetFlag(Flag);
        player.StateMachine.State = 0;
    }

    public override void Render()
    {
        // Checked on every render, so once the animation reaches frame 22 it is set back to frame
        // 0 before drawing and loops without ever showing that frame.
        if (boss.Sprite != null && boss.Sprite.CurrentAnimationFrame == 22)
        {
            // NOTE: 코드에서 그리지말라는데 그리면 안 되죠..!
            boss.Sprite.SetAnimationFrame(0);
        }
        base.Render();
    }
}
