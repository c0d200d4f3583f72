/*
 * Plays a scripted scene in which a FinalBoss appears 64 pixels right of and 20 pixels above the
 * player, the camera pans toward it, and a dialog runs with one walk-forward trigger. The boss
 * then vanishes and a session flag is set. OnBegin starts the Cutscene coroutine, which awaits
 * BadelineAppears, the dialog (with MadelineApproach as its trigger), Vanish and EndCutscene;
 * EndCutscene leads to OnEnd. The boss is built in the constructor but only joins the scene inside
 * BadelineAppears, so OnEnd checks boss.Scene before vanishing it on a skip.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BoFHelper {
    public class CS_Mil_lastmeet_bof : CutsceneEntity {


        private Player player;

        private FinalBoss boss;

        /// <summary>
        /// Set in OnEnd both when the scene plays out and when it is skipped.
        /// </summary>
        public const string Flag = "bof_ch2_lastmeet_flag";

        public CS_Mil_lastmeet_bof(Player player) : base(true, false) {
            this.player = player;
            // Built now but not added to the scene until BadelineAppears; the offset is taken from
            // the player's position when the cutscene is constructed.
            boss = new FinalBoss(player.Position + new Vector2(64f, -20f), new Vector2[0], 10, 0f, false, false, false); 
        }

        public override void OnBegin(Level level) {
            Add(new Coroutine(Cutscene(level), true));
        }

        private IEnumerator Cutscene(Level level) {
            // The player stays in state 11 for the whole scene; OnEnd restores state 0, including
            // after a skip.
            player.StateMachine.State = 11;

            // Checked once per frame; if the player never reaches safe ground, the scene does not
            // advance past this loop.
            while (!player.OnSafeGround) {
                yield return null;
            }

            yield return 0.5f;

            player.Facing = Facings.Right;

            yield return BadelineAppears();

            yield return 1f;
            // Each function in the array runs when the dialog reaches the trigger with that index;
            // here index 0 is MadelineApproach.
            yield return Textbox.Say("bof_ch2_lastmeet_dialog", new Func<IEnumerator>[] {
                MadelineApproach,
            });





            if (boss != null) {
                Vanish(boss);
            }


            yield return 0.3f;
            EndCutscene(level);
        }

        private IEnumerator MadelineApproach() {
            yield return 0.2f;

            // X is cast to int before adding, so the target is a whole pixel; for example, X =
            // 100.6 gives a target of 124.
            yield return player.DummyWalkToExact((int)player.X + 24, false, 1f, false);

            yield return 0.2f;
        }


        private IEnumerator BadelineAppears() {
            Scene.Add(boss);
            Audio.Play("event:/game/02_old_site/sequence_badeline_intro", boss.Position);
            yield return 0.1f;
            if (boss != null) {
                // Drops the sprite's frame-change callback so frame changes during the scene call
                // nothing.
                boss.Sprite.OnFrameChange = null;
            }
            Level.Displacement.AddBurst(boss.Position + new Vector2(0f, -4f), 0.8f, 8f, 48f, 0.5f, null, null);
            Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
            yield return 0.1f;
            yield return PanCamera(player.CameraTarget + new Vector2(20f, 0f), 1f, null);
            yield return 2f;
        }

        /// <summary>
        /// Eases the camera from its current position toward 'to', using CubeInOut when no easer is
        /// given. Each frame t grows by DeltaTime/duration (about 1/60 for a 1 s pan at 60 fps).
        /// The position is written before t increases, so the last write uses the final t below 1.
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

        /// <summary>
        /// Plays the sound, bursts and emits 12 particles at the entity, then removes it;
        /// SceneAs&lt;Level&gt; is read twice, so the entity must currently belong to a Level.
        /// </summary>
        private void Vanish(Entity entity) {
            Audio.Play("event:/char/badeline/disappear", entity.Position);
            entity.SceneAs<Level>().Displacement.AddBurst(entity.Center, 0.5f, 24f, 96f, 0.4f, null, null);
            entity.SceneAs<Level>().Particles.Emit(BadelineOldsite.P_Vanish, 12, entity.Center, Vector2.One * 6f);
            entity.RemoveSelf();
        }

        /// <summary>
        /// A skip can stop the coroutine before the boss was added or after it already vanished, so
        /// only a boss that is still in a scene is vanished here. The camera unlock, the flag and
        /// state 0 apply in every case.
        /// </summary>
        public override void OnEnd(Level level) {
            if (WasSkipped && boss != null) {
                if (boss.Sprite != null && boss.Scene != null) {

                    Vanish(boss);
                }
            }
            level.CameraLockMode = Level.CameraLockModes.None;

            level.Session.SetFlag(Flag);
            player.StateMachine.State = 0;
        }

        public override void Render() {
            // Every render, a boss sprite that reaches frame 22 is sent back to frame 0; this runs
            // even before the boss joins the scene.
            if (boss.Sprite != null && boss.Sprite.CurrentAnimationFrame == 22) {
                boss.Sprite.SetAnimationFrame(0);
            }
            base.Render();
        }
    }
}
