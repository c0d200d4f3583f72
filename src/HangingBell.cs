/*
 * A bell hanging in a room. The first time the player touches it, it starts CS_BellTeleport with
 * its own entity data, which moves the player into the room that the data's "room" attribute names.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BoFHelper;

public class HangingBell : Entity {
    private readonly EntityData data;
    private bool rung;

    public HangingBell(EntityData data, Vector2 position) : base(position) {
        this.data = data;
        Collider = new Hitbox(16, 16, -8, -8);
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player) {
        if (rung) {
            return;
        }
        rung = true;
        Scene.Add(new CS_BellTeleport(player, data));
    }
}
