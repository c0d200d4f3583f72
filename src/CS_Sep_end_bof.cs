/*
 * Plays an area-ending scene next to a Gondola. The player walks toward it and is forced into an
 * up-right dash onto a platform added for the scene. The camera pans to the gondola's right
 * cliffside and back, and a BadelineDummy splits out of the player. OnBegin registers the area as
 * complete and starts Cutscene, which sets the music and runs the dialog with MadelineGoUp,
 * Looking and BadelineAppears as triggers 0 to 2 before calling EndCutscene. OnEnd completes the
 * area; it sets no flag and does not write the player state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BoFHelper {
    public class CS_Sep_end_bof : CutsceneEntity {



        private Player player;

        private BadelineDummy badeline;

        private Gondola gondola;

        /// <summary>
        /// The gondola is kept so the walk target, the platform and the camera pan can be computed
        /// from its position when the triggers fire.
        /// </summary>
        public CS_Sep_end_bof(Player player, Gondola gondola) : base(false, true) {
            this.player = player;
            this.gondola = gondola;
        }

        public override void OnBegin(Level level) {
            // Registered at the start, before any of the scene plays.
            level.RegisterAreaComplete();
            Add(new Coroutine(Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level) {
            player.StateMachine.State = 11;
            // Dash count is set to 1 here and again in BadelineAppears after the split.
            player.Dashes = 1;
            yield return 0.5f;

            player.Facing = Facings.Left;

            yield return 0.5f;

            // Music changes before the dialog opens.
            Audio.SetMusic("event:/music/lvl1/theo", true, true);

            yield return Textbox.Say("bof_ch1_end_dialog", new Func<IEnumerator>[] {
                MadelineGoUp,
                Looking,
                BadelineAppears,
            });





            yield return 0.3f;
            EndCutscene(level);
        }

        private IEnumerator MadelineGoUp() {
            yield return 0.2f;

            // The walk target is 84 pixels left of the gondola's X.
            yield return player.DummyWalkTo(gondola.X - 84, false, 1f, false);

            yield return 0.2f;

            player.Facing = Facings.Right;

            yield return 0.8f;

            // The platform is 64 pixels wide and 36 above the gondola's position; since its left
            // edge is at X − 32, it spans X − 32 to X + 32.
            JumpThru jt = new JumpThru(gondola.Position + new Vector2(-32, -36), 64, true);
            jt.SurfaceSoundIndex = 28;
            Scene.Add(jt);
            // Input stays off for the 2 s the forced dash and its aftermath play.
            MInput.Disabled = true;

            player.DummyAutoAnimate = true;
            // The direction (1, -1) goes into both DashDir and the override before StartDash;
            // StartDash's return value is not written to the state machine here, since state 2 is
            // set directly.
            player.StateMachine.State = 2;
            player.DashDir.X = 1;
            player.DashDir.Y = -1;
            player.OverrideDashDirection = new Vector2(player.DashDir.X, player.DashDir.Y);
            player.StartDash();

            yield return 2f;

            MInput.Disabled = false;
            // Back in state 11 for the rest of the dialog.
            player.StateMachine.State = 11;
            yield break;
        }

        private IEnumerator Looking() {
            // Auto-animate is turned off so the lookUp animation stays on screen during the pan.
            player.DummyAutoAnimate = false;
            player.Sprite.Play("lookUp");

            // Pans over 4 s to 240 pixels left of and 64 above the right cliffside, then holds for
            // 1 s.
            yield return PanCamera(gondola.RightCliffside.Position + new Vector2(-240, -64), 4f, null);

            yield return 1f;

            player.Sprite.Play("idle");

            yield return PanCamera(player.CameraTarget, 4f, null);

            yield return 2f;

            player.Facing = Facings.Left;

            yield return 0.5f;
            yield break;
        }

        /// <summary>
        /// Eases the camera toward 'to', defaulting to CubeInOut; t advances by DeltaTime/duration
        /// each frame, so a 4 s pan takes about 240 frames at 60 fps.
        /// </summary>
        private IEnumerator PanCamera(Vector2 to, float duration, Ease.Easer ease = null) {
            if (ease == null) {
                ease = Ease.CubeInOut;
            }
            Vector2 from = this.Level.Camera.Position;
            float t = 0f;
            while (t < 1f)
            {
                yield return null;
                this.Level.Camera.Position = from + (to - from) * ease(Math.Min(t, 1f));
                t += Engine.DeltaTime / duration;
            }
        }

        private IEnumerator BadelineAppears() {
            Audio.Play("event:/char/badeline/maddy_split", player.Position);
            // Spawned at the player's center; the field keeps the reference for the float below.
            Scene.Add(this.badeline = new BadelineDummy(player.Center));
            this.Level.Displacement.AddBurst(this.badeline.Center, 0.5f, 8f, 32f, 0.5f, null, null);
            this.player.Dashes = 1;
            // Scale.X = -1 mirrors the dummy's sprite horizontally.
            this.badeline.Sprite.Scale.X = -1;
            // Floats to 18 pixels left of and 10 above the player's center.
            yield return this.badeline.FloatTo(this.player.Center + new Vector2(-18f, -10f), 1, false, false, false);
            yield return 0.2f;
            yield break;
        }

        /// <summary>
        /// Completes the area both after the dialog and on a skip.
        /// </summary>
        public override void OnEnd(Level level) {
            level.CompleteArea(true, false, false);
        }
    }
}
