/*
 * A plain stand-in of the host game's engine, written for this mod: scenes that run their entities
 * and components frame by frame, and coroutines. No rendering, sound, input or physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine {
    public static Scene Scene;
    /// <summary>
    /// Fixed at one sixtieth of a second here, whereas the engine's own DeltaTime follows the
    /// measured frame time.
    /// </summary>
    public static float DeltaTime = 1f / 60f;
}

public class EntityList : List<Entity> {
    public T FindFirst<T>() where T : Entity => this.OfType<T>().FirstOrDefault();
    public List<T> FindAll<T>() where T : Entity => this.OfType<T>().ToList();
}

public class Scene {
    public readonly EntityList Entities = new EntityList();
    public event Action OnEndOfFrame;

    /// <summary>
    /// Adds the entity and calls Added at once. Monocle's own scene queues additions and removals
    /// until its entity list next updates, so an entity added during a frame is found by lookups
    /// sooner here.
    /// </summary>
    public void Add(Entity entity) {
        Entities.Add(entity);
        entity.Scene = this;
        entity.Added(this);
    }

    public void Remove(Entity entity) {
        if (Entities.Remove(entity)) {
            entity.Scene = null;
        }
    }

    /// <summary>
    /// Runs one frame over the entities present at its start, skipping those removed meanwhile,
    /// then the actions queued for the end of the frame.
    /// </summary>
    public void Update() {
        foreach (Entity entity in Entities.ToArray()) {
            if (entity.Scene == this) {
                entity.Update();
            }
        }
        Action endOfFrame = OnEndOfFrame;
        OnEndOfFrame = null;
        endOfFrame?.Invoke();
    }
}

public class Hitbox {
    public float Width, Height, X, Y;

    public Hitbox(float width, float height, float x = 0, float y = 0) {
        Width = width;
        Height = height;
        X = x;
        Y = y;
    }
}

public class Entity {
    public Vector2 Position;
    public Scene Scene;
    public Hitbox Collider;
    public readonly List<Component> Components = new List<Component>();

    public Entity(Vector2 position = default) {
        Position = position;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public Vector2 Center => Collider == null ? Position
        : Position + new Vector2(Collider.X + Collider.Width / 2, Collider.Y + Collider.Height / 2);

    public bool CollideCheck(Entity other) => Collider != null && other.Collider != null
        && X + Collider.X < other.X + other.Collider.X + other.Collider.Width
        && other.X + other.Collider.X < X + Collider.X + Collider.Width
        && Y + Collider.Y < other.Y + other.Collider.Y + other.Collider.Height
        && other.Y + other.Collider.Y < Y + Collider.Y + Collider.Height;

    public virtual void Added(Scene scene) {
    }

    public void Add(Component component) {
        component.Entity = this;
        Components.Add(component);
    }

    public virtual void Update() {
        foreach (Component component in Components.ToArray()) {
            if (component.Entity == this) {
                component.Update();
            }
        }
    }

    public virtual void Render() {
    }

    public void RemoveSelf() => Scene?.Remove(this);

    public T SceneAs<T>() where T : Scene => Scene as T;
}

public class Component {
    public Entity Entity;

    public virtual void Update() {
    }

    public void RemoveSelf() {
        Entity?.Components.Remove(this);
        Entity = null;
    }
}

/// <summary>
/// Steps its IEnumerator once a frame: a float waits that many seconds, an IEnumerator runs to its
/// end first, anything else waits one frame.
/// </summary>
public class Coroutine : Component {
    private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    private readonly bool removeOnComplete;
    private float wait;
    public bool Finished;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) {
        stack.Push(functionCall);
        this.removeOnComplete = removeOnComplete;
    }

    public override void Update() {
        wait -= Engine.DeltaTime;
        if (wait > 0) {
            return;
        }
        while (stack.Count > 0) {
            IEnumerator now = stack.Peek();
            if (!now.MoveNext()) {
                stack.Pop();
            } else if (now.Current is IEnumerator next) {
                stack.Push(next);
            } else {
                wait = now.Current is float seconds ? seconds : 0;
                return;
            }
        }
        Finished = true;
        if (removeOnComplete) {
            RemoveSelf();
        }
    }
}

public class StateMachine {
    public int State;
}

public class Sprite {
    public Vector2 Scale = Vector2.One;
    public Action<string> OnFrameChange;
    public int CurrentAnimationFrame;

    public void Play(string id) {
    }

    public void SetAnimationFrame(int frame) => CurrentAnimationFrame = frame;
}

public class Camera {
    public Vector2 Position;
}

public class ParticleType {
}

public class ParticleSystem {
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) {
    }
}

public static class MInput {
    public static bool Disabled;
}

public static class Ease {
    public delegate float Easer(float t);
    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeInOut = t => t <= 0.5f ? CubeIn(t * 2) / 2 : 1 - CubeIn((1 - t) * 2) / 2;
}
