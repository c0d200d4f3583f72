/*
 * Plays a short falling-asleep scene, then moves the player into the room named by the entity
 * data's "room" attribute, where they wake up. The coroutine ends the cutscene only from the fade
 * wipe's completion callback, and OnEnd performs the room swap.
 */
using System.Collections;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class CS_BellTeleport : CutsceneEntity
{
    private readonly Player player;
    private readonly string room;

    public CS_BellTeleport(Player player, EntityData data) : base(false)
    {
        this.player = player;
        this.room = data.Attr("room", defaultValue: "");
    }

    public override void OnBegin(Level level)
    {
        Add(new Coroutine(Cutscene(level)));
    }

    /// <summary>
    /// Waits 0.3 + 1.25 + 3 = 4.55 seconds in total before the fade-out begins.
    /// </summary>
    private IEnumerator Cutscene(Level level)
    {
        player.StateMachine.State = 11;
        player.Dashes = 1;
        yield return 0.3f;
        Audio.SetMusic(null);
        player.Facing = Facings.Right;
        yield return 1.25f;
        player.DummyAutoAnimate = false;
        player.Sprite.Play("sleep");
        yield return 3.0f;
        FadeWipe wipe = new FadeWipe(level, wipeIn: false, delegate
        {
            EndCutscene(level);
        });
        level.Add(wipe);
    }

    public override void OnEnd(Level level)
    {
        // Deferred to the end of the frame so the current room is not unloaded while its entities
        // are still updating.
        level.OnEndOfFrame += () =>
        {
            level.Remove(player);
            level.UnloadLevel();
            level.Session.FirstLevel = false;
            level.Session.Dreaming = false;
            level.Session.Level = room;
            // GetSpawnPoint picks the spawn point nearest the bottom-left corner of level.Bounds,
            // which is read after Session.Level has been changed to room.
            level.Session.RespawnPoint = level.GetSpawnPoint(new Vector2(level.Bounds.Left, level.Bounds.Bottom));
            level.LoadLevel(Player.IntroTypes.WakeUp);
        };
    }
}
