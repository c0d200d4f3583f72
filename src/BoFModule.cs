/*
 * Hooks the game so that named event triggers start this pack's story cutscenes, entities named
 * with the "BoFHelper/" prefix become custom objects, and some rooms get extra setup when they
 * load. Load subscribes three handlers and Unload removes the same three, so the two lists must
 * stay in step. Cutscenes meant to play once are gated on session flags. The trigger handler
 * checks a flag before adding its cutscene, and each cutscene sets that flag when it ends, so
 * entering the trigger again later does nothing.
 */
using System;
using Celeste;
using Celeste.Mod;
using Monocle;
using Microsoft.Xna.Framework;
using On.Celeste;

namespace Celeste.Mod.BoFHelper;

public class BoFModule : EverestModule {
    /// <summary>
    /// Assigned in the constructor, so it refers to the most recently constructed module.
    /// </summary>
    public static BoFModule Instance;
    public override Type SettingsType => null;

    public BoFModule() {
        Instance = this;
    }

    public override void Load() {
        On.Celeste.EventTrigger.OnEnter += EventTrigger_OnEnter;
        Everest.Events.Level.OnLoadEntity += Level_OnLoadEntity;
        Everest.Events.Level.OnLoadLevel += Level_OnLoadLevel;
    }

    public override void Initialize() {
    }

    public override void LoadContent(bool firstLoad) {
    }

    public override void Unload() {
        On.Celeste.EventTrigger.OnEnter -= EventTrigger_OnEnter;
        Everest.Events.Level.OnLoadEntity -= Level_OnLoadEntity;
        Everest.Events.Level.OnLoadLevel -= Level_OnLoadLevel;
    }

    /// <summary>
    /// Runs every time a room loads, not only on the first visit, so each branch must cope with
    /// running again after a respawn or a room transition.
    /// </summary>
    private void Level_OnLoadLevel(Level level, Player.IntroTypes playerIntro, bool isFromLoader)
    {
        if (level.Session.Area.SID == "oblerex/blueoceanfloor/1-separated"
            && level.Session.Level == "a01" && !level.Session.GetFlag("bof_ch1_start_flag")) {
            level.Add(new CS_Sep_start_bof(level.Entities.FindFirst<Player>()));
        }

        // The two a01 branches split on the same flag. Before the opening cutscene has set it, the
        // cutscene is queued. Once it is set, reloading a01 skips the scene and only restores the
        // rightward wind.
        if (level.Session.Area.SID == "oblerex/blueoceanfloor/1-separated"
            && level.Session.Level == "a01" && level.Session.GetFlag("bof_ch1_start_flag")) {
            level.Entities.FindFirst<WindController>().SetPattern(WindController.Patterns.Right);
        }

        if (level.Session.Area.SID == "oblerex/blueoceanfloor/2-millennium" && level.Session.Level == "a02") {
            Gondola gondola = level.Entities.FindFirst<Gondola>();
            // The JumpThru count check stops repeated loads of a02 from stacking another platform
            // on the first one; if the room has no gondola, nothing is added.
            if (gondola != null && level.Entities.FindAll<JumpThru>().Count < 1) {
                // With the offset (-32, -36) and width 64, the platform spans 32 pixels either
                // side of the gondola's X and sits 36 pixels above its position.
                JumpThru jumpThru = new JumpThru(gondola.Position + new Vector2(-32, -36), 64, true);
                jumpThru.SurfaceSoundIndex = 28;
                level.Add(jumpThru);
            }
        }
    }

    /// <summary>
    /// Returning true tells Everest this handler dealt with the entity, so the early false for
    /// names without the prefix leaves every other entity to the game's normal loading.
    /// </summary>
    private bool Level_OnLoadEntity(Level level, LevelData levelData, Vector2 offset, EntityData entityData)
    {
        string name = entityData.Name;
        if (!name.StartsWith("BoFHelper/")) return false;
        // Strips the prefix so the switch matches bare names: "BoFHelper/hangingBell" becomes
        // "hangingBell".
        name = name.Remove(0, "BoFHelper/".Length);

        switch (name) {
            case "hangingBell":
                level.Add(new HangingBell(entityData, entityData.Position + offset));
            break;
        }
        
        return true;
    }

    /// <summary>
    /// Replaces EventTrigger.OnEnter for this pack's event names. Each matched branch returns
    /// without calling orig, so the game's own handling of that trigger is skipped.
    /// </summary>
    private void EventTrigger_OnEnter(On.Celeste.EventTrigger.orig_OnEnter orig, global::Celeste.EventTrigger self, Player player)
    {
        Level level = Engine.Scene as Level;
        string eventTrigger = self.Event;
        if (eventTrigger == "sep_meetingone_bof") {
            if (!level.Session.GetFlag("bof_ch1_meetingone_flag")) {
                Engine.Scene.Add(new CS_Sep_meetingone_bof(player));
            }
            return;
        } else if (eventTrigger == "sep_meetingtwo_bof") {
            if (!level.Session.GetFlag("bof_ch1_meetingtwo_flag")) {
                Engine.Scene.Add(new CS_Sep_meetingtwo_bof(player));
            }
            return;
        } else if (eventTrigger == "sep_meetingthree_bof") {
            if (!level.Session.GetFlag("bof_ch1_meetingthree_flag")) {
                Engine.Scene.Add(new CS_Sep_meetingthree_bof(player));
            }
            return;
        } else if (eventTrigger == "sep_heart_bof") {
            if (!level.Session.GetFlag("bof_ch1_heart_flag")) {
                Engine.Scene.Add(new CS_Sep_heart_bof(player));
            }
            return;
        } else if (eventTrigger == "sep_moonberry_bof") {
            if (!level.Session.GetFlag("bof_ch1_moonberry_flag")) {
                Engine.Scene.Add(new CS_Sep_moonberry_bof(player));
            }
            return;
        } else if (eventTrigger == "sep_end_bof") {
            // The end scene and the two sun scenes below have no flag check, so a new cutscene is
            // added each time their trigger is entered. The end scene also receives the room's
            // first Gondola.
            Gondola objectGondola = level.Entities.FindFirst<Gondola>();
            Engine.Scene.Add(new CS_Sep_end_bof(player, objectGondola));
            return;
        } else if (eventTrigger == "mil_intro_bof") {
            if (!level.Session.GetFlag("bof_ch2_intro_flag")) {
                Engine.Scene.Add(new CS_Mil_intro_bof(player));
            }
            return;
        } else if (eventTrigger == "mil_meet_bof") {
            if (!level.Session.GetFlag("bof_ch2_meet_flag")) {
                Engine.Scene.Add(new CS_Mil_meet_bof(player));
            }
            return;
        } else if (eventTrigger == "mil_2ndmeet_bof") {
            if (!level.Session.GetFlag("bof_ch2_2ndmeet_flag")) {
                Engine.Scene.Add(new CS_Mil_2ndmeet_bof(player));
            }
            return;
        } else if (eventTrigger == "mil_3rdmeet_bof") {
            if (!level.Session.GetFlag("bof_ch2_3rdmeet_flag")) {
                Engine.Scene.Add(new CS_Mil_3rdmeet_bof(player));
            }
            return;
        } else if (eventTrigger == "mil_lastmeet_bof") {
            if (!level.Session.GetFlag("bof_ch2_lastmeet_flag")) {
                Engine.Scene.Add(new CS_Mil_lastmeet_bof(player));
            }
            return;
        } else if (eventTrigger == "sun_meet_bof") {
            if (!level.Session.GetFlag("bof_ch3_meet_flag")) {
                Engine.Scene.Add(new CS_Sun_meet_bof(player));
            }
            return;
        } else if (eventTrigger == "sun_dream_end_bof") {
            Engine.Scene.Add(new CS_Sun_dream_end_bof(player));
            return;
        } else if (eventTrigger == "sun_awake_bof") {
            Engine.Scene.Add(new CS_Sun_awake_bof(player));
            return;
        }
        // Reached only by event names that none of the branches above matched.
        orig(self, player);
    }
}
