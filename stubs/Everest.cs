/*
 * A plain stand-in of the host game's mod loader, written for this mod: the module base, the level
 * events that a module subscribes to, and the hook on EventTrigger.OnEnter.
 */
using System;
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;

namespace Celeste.Mod {
    public abstract class EverestModule {
        public abstract Type SettingsType { get; }

        public abstract void Load();

        public virtual void Initialize() {
        }

        public virtual void LoadContent(bool firstLoad) {
        }

        public abstract void Unload();
    }

    public static class Everest {
        public static class Events {
            public static class Level {
                public delegate bool LoadEntityHandler(global::Celeste.Level level, LevelData levelData, Vector2 offset, EntityData entityData);
                public delegate void LoadLevelHandler(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader);

                public static event LoadEntityHandler OnLoadEntity;
                public static event LoadLevelHandler OnLoadLevel;

                /// <summary>
                /// Offers the entity to each handler in turn; true once one of them has taken it.
                /// </summary>
                internal static bool LoadEntity(global::Celeste.Level level, LevelData levelData, Vector2 offset, EntityData entityData) =>
                    OnLoadEntity != null && OnLoadEntity.GetInvocationList().Cast<LoadEntityHandler>()
                        .Any(handler => handler(level, levelData, offset, entityData));

                internal static void LoadLevel(global::Celeste.Level level, Player.IntroTypes playerIntro, bool isFromLoader) =>
                    OnLoadLevel?.Invoke(level, playerIntro, isFromLoader);
            }
        }
    }
}

namespace On.Celeste {
    public static class EventTrigger {
        public delegate void orig_OnEnter(global::Celeste.EventTrigger self, Player player);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::Celeste.EventTrigger self, Player player);

        public static event hook_OnEnter OnEnter;

        /// <summary>
        /// Runs the hooks, each handed the next as orig; the game's own handling comes last.
        /// </summary>
        internal static void Run(global::Celeste.EventTrigger self, Player player) {
            orig_OnEnter next = (trigger, _) => trigger.HandledByGame = true;
            foreach (hook_OnEnter hook in OnEnter?.GetInvocationList().Cast<hook_OnEnter>() ?? Enumerable.Empty<hook_OnEnter>()) {
                orig_OnEnter inner = next;
                next = (trigger, entering) => hook(inner, trigger, entering);
            }
            next(self, player);
        }
    }
}
