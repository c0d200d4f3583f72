/*
 * A plain stand-in of the host game, written for this mod: a level that loads rooms from a session's
 * map, the player, the entities and cutscene frame that the mod uses, and dialog read from the
 * mod's Dialog/English.txt. No rendering, sound, input or physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class AreaKey {
    public string SID;
}

public record PlayerInventory(int Dashes, bool DreamDash, bool Backpack, bool NoRefills);

public class EntityData {
    public string Name;
    public Vector2 Position;
    public Dictionary<string, object> Values = new Dictionary<string, object>();

    public string Attr(string key, string defaultValue = "") =>
        Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;
}

/// <summary>
/// A room: its bounds and spawn points in world coordinates, its entities relative to its corner.
/// </summary>
public class LevelData {
    public string Name;
    public Rectangle Bounds;
    public List<Vector2> Spawns = new List<Vector2>();
    public List<EntityData> Entities = new List<EntityData>();
}

public class MapData {
    public List<LevelData> Levels = new List<LevelData>();

    public LevelData Get(string levelName) => Levels.Find(level => level.Name == levelName);
}

public class Session {
    public AreaKey Area = new AreaKey();
    public MapData MapData = new MapData();
    public string Level;
    public PlayerInventory Inventory;
    public bool FirstLevel = true;
    public bool Dreaming;
    public Vector2? RespawnPoint;
    public readonly HashSet<string> Flags = new HashSet<string>();

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag) => Flags.Add(flag);
}

public class DisplacementRenderer {
    /// <summary>
    /// Empty here, whereas the game's renderer draws the burst.
    /// </summary>
    public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha,
        Ease.Easer alphaEaser = null, Ease.Easer radiusEaser = null) {
    }
}

public class Level : Scene {
    public enum CameraLockModes { None }

    public Session Session;
    public Camera Camera = new Camera();
    public CameraLockModes CameraLockMode;
    public DisplacementRenderer Displacement = new DisplacementRenderer();
    public ParticleSystem Particles = new ParticleSystem();
    public bool Completed;
    private readonly List<Entity> roomEntities = new List<Entity>();

    public Rectangle Bounds => Session.MapData.Get(Session.Level).Bounds;

    public Vector2 GetSpawnPoint(Vector2 from) =>
        Session.MapData.Get(Session.Level).Spawns.OrderBy(spawn => Vector2.DistanceSquared(spawn, from)).First();

    /// <summary>
    /// Loads the room that Session.Level names: offers each entity to the mod loader, creates the
    /// game's own where no handler takes it, adds the player, then raises OnLoadLevel.
    /// </summary>
    public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
        LevelData room = Session.MapData.Get(Session.Level);
        Vector2 offset = new Vector2(room.Bounds.Left, room.Bounds.Top);
        int first = Entities.Count;
        foreach (EntityData data in room.Entities) {
            if (Everest.Events.Level.LoadEntity(this, room, offset, data)) {
                continue;
            }
            if (data.Name == "gondola") {
                Add(new Gondola(data, offset));
            } else if (data.Name == "windController") {
                Add(new WindController());
            }
        }
        roomEntities.AddRange(Entities.Skip(first));
        Add(new Player(Session.RespawnPoint ?? room.Spawns[0]));
        Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);
    }

    public void UnloadLevel() {
        foreach (Entity entity in roomEntities) {
            Remove(entity);
        }
        roomEntities.Clear();
    }

    public void RegisterAreaComplete() => Completed = true;

    /// <summary>
    /// Ignores its arguments and only sets Completed; the game's own call also leaves the level for
    /// the chapter's end.
    /// </summary>
    public void CompleteArea(bool spotlightWipe, bool skipScreenWipe, bool skipCompleteScreen) => Completed = true;

    /// <summary>
    /// Skips the running cutscene as a player would.
    /// </summary>
    public void SkipCutscene() {
        CutsceneEntity cutscene = Entities.FindFirst<CutsceneEntity>();
        cutscene.WasSkipped = true;
        cutscene.EndCutscene(this);
    }
}

public enum Facings { Right = 1, Left = -1 }

public class PlayerCollider : Component {
    public Action<Player> OnCollide;

    public PlayerCollider(Action<Player> onCollide) {
        OnCollide = onCollide;
    }
}

public class Player : Entity {
    public enum IntroTypes { Respawn, WakeUp }

    public StateMachine StateMachine = new StateMachine();
    public Sprite Sprite = new Sprite();
    public int Dashes = 1;
    public Facings Facing = Facings.Right;
    public bool OnSafeGround = true;
    public bool DummyAutoAnimate = true, DummyFriction = true, AutoJump;
    public float AutoJumpTimer;
    public Vector2 Speed, DashDir;
    public Vector2? OverrideDashDirection;

    public Player(Vector2 position) : base(position) {
        Collider = new Hitbox(8, 11, -4, -11);
    }

    public Vector2 CameraTarget => Position - new Vector2(160, 90);

    public int StartDash() {
        Dashes = Math.Max(0, Dashes - 1);
        return 2;
    }

    /// <summary>
    /// Does nothing here, whereas the game's Jump launches the player upward.
    /// </summary>
    public void Jump(bool particles, bool playSfx) {
    }

    /// <summary>
    /// Moves straight at 64 pixels a second times the multiplier, with no acceleration, walls or
    /// gravity, and ignores walkBackwards and keepWalkingIntoWalls.
    /// </summary>
    public IEnumerator DummyWalkTo(float x, bool walkBackwards = false, float speedMultiplier = 1f, bool keepWalkingIntoWalls = false) {
        while (X != x) {
            float step = 64f * speedMultiplier * Engine.DeltaTime;
            X = Math.Abs(x - X) <= step ? x : X + Math.Sign(x - X) * step;
            yield return null;
        }
    }

    public IEnumerator DummyWalkToExact(int x, bool walkBackwards = false, float speedMultiplier = 1f, bool cancelOnFall = false) =>
        DummyWalkTo(x, walkBackwards, speedMultiplier);

    /// <summary>
    /// Runs the player's components, then calls each player collider that the player overlaps.
    /// </summary>
    public override void Update() {
        base.Update();
        foreach (Entity entity in Scene.Entities.ToArray()) {
            foreach (PlayerCollider collider in entity.Components.OfType<PlayerCollider>().ToArray()) {
                if (CollideCheck(entity)) {
                    collider.OnCollide(this);
                }
            }
        }
    }
}

public class BadelineDummy : Entity {
    public Sprite Sprite = new Sprite();

    public BadelineDummy(Vector2 position) : base(position) {
    }

    public void Vanish() => RemoveSelf();

    public IEnumerator FloatTo(Vector2 target, int? turnAtEndTo = null, bool faceDirection = true, bool fadeLight = false, bool quickEnd = false) {
        while (Position != target) {
            Vector2 left = target - Position;
            float step = 90f * Engine.DeltaTime;
            Position = left.Length() <= step ? target : Position + Vector2.Normalize(left) * step;
            yield return null;
        }
        if (turnAtEndTo.HasValue) {
            Sprite.Scale.X = turnAtEndTo.Value;
        }
    }
}

public class FinalBoss : Entity {
    public Sprite Sprite = new Sprite();

    public FinalBoss(Vector2 position, Vector2[] nodes, int patternIndex, float cameraYPastMax, bool dialog, bool startHit, bool cameraLockY)
        : base(position) {
    }
}

public static class BadelineOldsite {
    public static ParticleType P_Vanish = new ParticleType();
}

public class Gondola : Entity {
    public Entity RightCliffside;

    public Gondola(EntityData data, Vector2 offset) : base(data.Position + offset) {
        RightCliffside = new Entity(Position);
    }
}

public class WindController : Entity {
    public enum Patterns { None, Right }

    public Patterns Pattern;

    public void SetPattern(Patterns pattern) => Pattern = pattern;
}

public class JumpThru : Entity {
    public int SurfaceSoundIndex;

    public JumpThru(Vector2 position, int width, bool safe) : base(position) {
    }
}

public class EventTrigger : Entity {
    public string Event;
    /// <summary>Set by the game's own handling, at the end of the hook chain.</summary>
    public bool HandledByGame;

    public EventTrigger(string eventName) {
        Event = eventName;
    }

    public void OnEnter(Player player) => global::On.Celeste.EventTrigger.Run(this, player);
}

public abstract class CutsceneEntity : Entity {
    public bool WasSkipped { get; internal set; }

    /// <summary>
    /// Both arguments are ignored, and Added only calls OnBegin; the game's own cutscene also
    /// registers with the level so that the player can skip it.
    /// </summary>
    public CutsceneEntity(bool fadeInOnSkip = true, bool endingChapterAfter = false) {
    }

    public Level Level => Scene as Level;

    public override void Added(Scene scene) {
        if (scene is Level level) {
            OnBegin(level);
        }
    }

    public abstract void OnBegin(Level level);

    public abstract void OnEnd(Level level);

    public void EndCutscene(Level level) {
        OnEnd(level);
        RemoveSelf();
    }
}

/// <summary>
/// Calls its callback once it has run its course.
/// </summary>
public class FadeWipe : Entity {
    private readonly Action onComplete;
    private float time;

    public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null) {
        this.onComplete = onComplete;
    }

    public override void Update() {
        time += Engine.DeltaTime;
        if (time >= 0.5f) {
            RemoveSelf();
            onComplete?.Invoke();
        }
    }
}

public static class Textbox {
    private static Dictionary<string, string> dialog;

    /// <summary>
    /// Writes the lines under the key in Dialog/English.txt to the console, each after the key,
    /// and runs events[N] where the text has {trigger N}.
    /// </summary>
    public static IEnumerator Say(string dialogKey, params Func<IEnumerator>[] events) {
        // Unlike the game's textbox, nothing waits for the player to advance, so a dialog without
        // triggers finishes in the frame it starts.
        dialog ??= Load(Path.Combine(AppContext.BaseDirectory, "Dialog", "English.txt"));
        string[] parts = Regex.Split(dialog[dialogKey], @"\{trigger (\d+)[^}]*\}");
        for (int i = 0; i < parts.Length; i++) {
            if (i % 2 == 1) {
                yield return events[int.Parse(parts[i])]();
                continue;
            }
            foreach (string line in parts[i].Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
                Console.WriteLine($"{dialogKey}: {line}");
            }
        }
    }

    private static Dictionary<string, string> Load(string path) {
        Dictionary<string, string> texts = new Dictionary<string, string>();
        string key = null;
        foreach (string line in File.ReadLines(path)) {
            Match match = Regex.Match(line, @"^(\w+)=(.*)$");
            if (match.Success) {
                key = match.Groups[1].Value;
                texts[key] = match.Groups[2].Value;
            } else if (key != null && !line.TrimStart().StartsWith('#')) {
                texts[key] += "\n" + line;
            }
        }
        return texts;
    }
}

public static class Audio {
    /// <summary>
    /// Plays nothing, whereas the game's Audio.Play starts the sound event.
    /// </summary>
    public static void Play(string path, Vector2 position) {
    }

    public static void SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) {
    }
}

public enum RumbleStrength { Light }

public enum RumbleLength { Medium }

public static class Input {
    /// <summary>
    /// Empty here; the game rumbles the controller.
    /// </summary>
    public static void Rumble(RumbleStrength strength, RumbleLength length) {
    }
}
