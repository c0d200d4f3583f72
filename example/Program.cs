/*
 * Does the host's part for the mod: loads BoFModule into the stand-in game, builds a session whose
 * map has the room ROOM and the room "wake", loads ROOM, then plays each STEP and prints the state.
 * Usage: dotnet run --project example -- SID ROOM [STEP ...]
 * A STEP is "bell" (walk into the bell), "reload" (load the room again) or an event name.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod.BoFHelper;
using Microsoft.Xna.Framework;
using Monocle;

if (args.Length < 2) {
    Console.WriteLine("usage: SID ROOM [STEP ...]");
    return 1;
}
BoFModule module = new BoFModule();
module.Load();
Host host = new Host(args[0], args[1]);
foreach (string step in args.Skip(2)) {
    host.Step(step);
    Console.WriteLine(host.Describe());
}
module.Unload();
return 0;

public class Host {
    public readonly Level Level;
    /// <summary>The event trigger that the player entered last.</summary>
    public EventTrigger Trigger;

    public Host(string sid, string room) {
        Session session = new Session { Level = room, Dreaming = true };
        session.Area.SID = sid;
        session.MapData.Levels.Add(new LevelData {
            Name = room, Bounds = new Rectangle(0, 0, 320, 184), Spawns = { new Vector2(24, 160) },
            Entities = {
                new EntityData { Name = "gondola", Position = new Vector2(160, 120) },
                new EntityData { Name = "windController" },
                new EntityData { Name = "BoFHelper/hangingBell", Position = new Vector2(280, 160), Values = { ["room"] = "wake" } },
            },
        });
        session.MapData.Levels.Add(new LevelData {
            Name = "wake", Bounds = new Rectangle(320, 0, 320, 184), Spawns = { new Vector2(600, 40), new Vector2(344, 160) },
        });
        Level = new Level { Session = session };
        Engine.Scene = Level;
        Level.LoadLevel(Player.IntroTypes.Respawn, true);
        RunFrames(CutsceneLeft);
    }

    public Player Player => Level.Entities.FindFirst<Player>();

    private bool CutsceneLeft() => Level.Entities.FindFirst<CutsceneEntity>() != null;

    /// <summary>Runs frames while busy says so, ten minutes of game time at the most.</summary>
    public void RunFrames(Func<bool> busy) {
        for (int frame = 0; frame < 36000 && busy(); frame++) {
            Level.Update();
        }
    }

    public void Step(string step) {
        if (step == "bell") {
            Coroutine walk = new Coroutine(Player.DummyWalkTo(Level.Entities.FindFirst<HangingBell>().X));
            Player.Add(walk);
            RunFrames(() => !walk.Finished);
        } else if (step == "reload") {
            Level.Remove(Player);
            Level.UnloadLevel();
            Level.LoadLevel(Player.IntroTypes.Respawn);
        } else {
            Trigger = new EventTrigger(step);
            Trigger.OnEnter(Player);
        }
        RunFrames(CutsceneLeft);
    }

    public string Describe() {
        Player player = Player;
        return $"room {Level.Session.Level} player {player.Position} state {player.StateMachine.State} dashes {player.Dashes}"
            + $" flags [{string.Join(" ", Level.Session.Flags)}] wind {Level.Entities.FindFirst<WindController>()?.Pattern}"
            + $" jumpthru {Level.Entities.FindAll<JumpThru>().Count} boss {Level.Entities.FindAll<FinalBoss>().Count}"
            + $" badeline {Level.Entities.FindAll<BadelineDummy>().Count} game-handled {Trigger?.HandledByGame ?? false}"
            + $" complete {Level.Completed}";
    }
}
