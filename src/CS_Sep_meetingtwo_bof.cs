/*
 * Plays a scene in which a BadelineDummy appears 32 pixels left of and 8 above the player before
 * any dialog, the camera pans toward it, and a dialog with no triggers plays. The dummy then
 * vanishes and a session flag is set. Cutscene awaits BadelineAppears directly, so the dummy
 * exists before the dialog starts; OnEnd still tests for null because a skip can stop the
 * coroutine earlier.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BoFHelper {
    public class CS_Sep_meetingtwo_bof : CutsceneEntity {



        private Player player;

        private BadelineDummy badeline;

        /// <summary>
        /// Set in OnEnd in every case, including after a skip.
        /// </summary>
        public const string Flag = "bof_ch1_meetingtwo_flag";

        public CS_Sep_meetingtwo_bof(Player player) : base(true, false) {
            // Only the player is stored; the dummy is created in BadelineAppears.
            this.player = player;
        }

        public override void OnBegin(Level level)
        {
            Add(new Coroutine(Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level) {
            // State 11 lasts until OnEnd writes 0; the dash count is reset to 1.
            player.StateMachine.State = 11;
            player.Dashes = 1;

            // Waits frame by frame for safe ground.
            while (!player.OnSafeGround) {
                yield return null;
            }

            yield return 0.5f;

            player.Facing = Facings.Left;

            yield return BadelineAppears();

            yield return 0.3f;

            // No trigger functions are passed, so nothing runs mid-dialog.
            yield return Textbox.Say("bof_ch1_meetingtwo_dialog");

            if (badeline != null) {
                badeline.Vanish();
            }

            yield return 0.3f;
            EndCutscene(level);
        }

        private IEnumerator BadelineAppears() {
            Scene.Add(badeline = new BadelineDummy(player.Position + new Vector2(-32, -8)));
            badeline.Sprite.Scale.X = 1;
            Audio.Play("event:/game/02_old_site/sequence_badeline_intro", badeline.Position);
            yield return 0.1f;
            Level.Displacement.AddBurst(badeline.Position + new Vector2(0f, -4f), 0.8f, 8f, 48f, 0.5f, null, null);
            Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
            yield return 0.1f;
            // Pans by the same (-32, -8) offset as the spawn, taken from the camera target, over 1
            // s, before the sprite switches to idle.
            yield return PanCamera(player.CameraTarget + new Vector2(-32, -8), 1f, null);

            this.badeline.Sprite.Play("idle");
            yield return 2f;
        }

        /// <summary>
        /// Eases the camera toward 'to', CubeInOut by default; each frame writes the position and
        /// then adds DeltaTime/duration to t.
        /// </summary>
        private IEnumerator PanCamera(Vector2 to, float duration, Ease.Easer ease = null) {
            if (ease == null)
            {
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

        public override void OnEnd(Level level) {
            // On a skip the dummy vanishes only if it was already created; the flag and state 0
            // are applied either way.
            if (WasSkipped && badeline != null) {
                if (badeline.Sprite != null) {
                    badeline.Vanish();
                }
            }
            level.Session.SetFlag(Flag);
            player.StateMachine.State = 0;
        }
    }
}
