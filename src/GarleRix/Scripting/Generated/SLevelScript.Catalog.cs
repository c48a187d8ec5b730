/*
 * Fills the SBindings catalog that level scripts use to reach scene components. Each line
 * registers one method, getter or event under a "Type.Member" key, together with the target type,
 * the member name, a display name, a category, an optional description, an integer and a parameter
 * list. Method and getter entries carry an invoker: it casts the untyped target t, reads arguments
 * from the SValue array a by position, calls the member, and wraps any result as an SValue. Event
 * entries carry a subscriber: it hooks a handler that fills the sink's Payload and raises it, then
 * returns a closure that unhooks that same handler. Unity calls Register at startup, and this file
 * keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GarleRix.Scripting.Generated
{
    /// <summary>
    /// Nothing in code calls this class directly; it is reached only through the load attribute
    /// below. Preserve keeps Unity's managed code stripping from removing the class and its
    /// Register method in player builds.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    internal static class SLevelScriptBindings
    {
        /// <summary>
        /// Being a const, this string is copied into any assembly that reads
        /// SLevelScriptBindings.Hash at compile time. Changing it here has no effect on such
        /// readers until they are rebuilt as well.
        /// </summary>
        public const string Hash = "d779bec902517597175ed246313e4f45";

        /// <summary>
        /// Unity invokes this static method itself at the SubsystemRegistration stage, the earliest
        /// load stage, which runs before the first scene loads. As a result, every entry below is
        /// in the catalog before any component in that scene wakes up.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        [UnityEngine.Scripting.Preserve]
        private static void Register()
        {
            // The hash is handed to SBindings before any entry is added, so SBindings already
            // holds it when the first binding arrives. This method only passes the value through
            // and never reads it.
            SBindings.SetGeneratedHash(Hash);

            // ---- component: DeactivatorOnStart ----
            SBindings.Method("DeactivatorOnStart.Activate", typeof(global::DeactivatorOnStart), "Activate", "Activate", "Activation", null, 0, SBindings.NoParams, null, (t, a) => { ((global::DeactivatorOnStart)t).Activate(); return default; });
            // For void members with no arguments, the entry passes SBindings.NoParams and a null
            // return type. The invoker ignores a and returns default instead of a wrapped value,
            // which is the pattern every void Method entry below follows.
            SBindings.Method("DeactivatorOnStart.Deactivate", typeof(global::DeactivatorOnStart), "Deactivate", "Deactivate", "Activation", null, 0, SBindings.NoParams, null, (t, a) => { ((global::DeactivatorOnStart)t).Deactivate(); return default; });

            // ---- component: EncounterManager.Encounter ----
            SBindings.Event("EncounterManager.Encounter.OnEncounterEnded", typeof(global::EncounterManager.Encounter), "OnEncounterEnded", "On Encounter Ended", "Encounters", null, 0, SBindings.NoParams, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction h = () => s.Raise(); c.OnEncounterEnded.AddListener(h); return () => c.OnEncounterEnded.RemoveListener(h); });
            // The handler h lives in a local so that the returned closure removes the very
            // delegate that was added. If RemoveListener were given a fresh lambda instead, it
            // would not match h, and the component would keep raising the sink after unsubscribe.
            SBindings.Event("EncounterManager.Encounter.OnEncounterStarted", typeof(global::EncounterManager.Encounter), "OnEncounterStarted", "On Encounter Started", "Encounters", null, 0, SBindings.NoParams, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction h = () => s.Raise(); c.OnEncounterStarted.AddListener(h); return () => c.OnEncounterStarted.RemoveListener(h); });
            // The wave number is written into Payload[0] before Raise, so anything reading the
            // payload during the raise sees the current value. For example, when wave 3 completes,
            // Payload[0] becomes SValue.Int(3) and then the sink is raised. Index 0 matches the
            // single SParam declared here.
            SBindings.Event("EncounterManager.Encounter.OnWaveCompleted", typeof(global::EncounterManager.Encounter), "OnWaveCompleted", "On Wave Completed", "Encounters", null, 0, new SParam[]{ SBindings.P("Int 32", typeof(int)) }, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction<int> h = (p0) => { s.Payload[0] = SValue.Int(p0); s.Raise(); }; c.OnWaveCompleted.AddListener(h); return () => c.OnWaveCompleted.RemoveListener(h); });
            // This entry has the same shape as the int event, but it wraps the tag with
            // SValue.Str. The same slot is overwritten on each invocation, so the payload holds
            // only the most recent tag.
            SBindings.Event("EncounterManager.Encounter.OnWaveCompletedByTag", typeof(global::EncounterManager.Encounter), "OnWaveCompletedByTag", "On Wave Completed By Tag", "Encounters", null, 0, new SParam[]{ SBindings.P("String", typeof(string)) }, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction<string> h = (p0) => { s.Payload[0] = SValue.Str(p0); s.Raise(); }; c.OnWaveCompletedByTag.AddListener(h); return () => c.OnWaveCompletedByTag.RemoveListener(h); });
            // This entry mirrors the completion event and fills Payload[0] with the starting
            // wave's number before raising the sink.
            SBindings.Event("EncounterManager.Encounter.OnWaveStarted", typeof(global::EncounterManager.Encounter), "OnWaveStarted", "On Wave Started", "Encounters", null, 0, new SParam[]{ SBindings.P("Int 32", typeof(int)) }, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction<int> h = (p0) => { s.Payload[0] = SValue.Int(p0); s.Raise(); }; c.OnWaveStarted.AddListener(h); return () => c.OnWaveStarted.RemoveListener(h); });
            // This is the string counterpart of the wave-start event; the tag goes into Payload[0]
            // ahead of Raise.
            SBindings.Event("EncounterManager.Encounter.OnWaveStartedByTag", typeof(global::EncounterManager.Encounter), "OnWaveStartedByTag", "On Wave Started By Tag", "Encounters", null, 0, new SParam[]{ SBindings.P("String", typeof(string)) }, (t, s) => { var c = (global::EncounterManager.Encounter)t; UnityAction<string> h = (p0) => { s.Payload[0] = SValue.Str(p0); s.Raise(); }; c.OnWaveStartedByTag.AddListener(h); return () => c.OnWaveStartedByTag.RemoveListener(h); });
            // The key spells the nested type as "EncounterManager.Encounter.", while typeof and
            // the cast refer to the nested type itself. Both must name the same type for the
            // invoker's cast to succeed on targets looked up by this key.
            SBindings.Method("EncounterManager.Encounter.StartEncounter", typeof(global::EncounterManager.Encounter), "StartEncounter", "Start Encounter", "Encounters", null, 0, SBindings.NoParams, null, (t, a) => { ((global::EncounterManager.Encounter)t).StartEncounter(); return default; });

            // ---- component: PPRHD_AI_Group ----
            SBindings.Method("PPRHD_AI_Group.AggroAllEnemiesToPlayer", typeof(global::PPRHD_AI_Group), "AggroAllEnemiesToPlayer", "Aggro All Enemies To Player", "Enemies", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_AI_Group)t).AggroAllEnemiesToPlayer(); return default; });
            // The display name "On All Enemies Dead" differs from the member AllEnemiesAreDead.
            // Both the key and the AddListener/RemoveListener pair keep the member's own spelling.
            SBindings.Event("PPRHD_AI_Group.AllEnemiesAreDead", typeof(global::PPRHD_AI_Group), "AllEnemiesAreDead", "On All Enemies Dead", "Enemies", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_AI_Group)t; UnityAction h = () => s.Raise(); c.AllEnemiesAreDead.AddListener(h); return () => c.AllEnemiesAreDead.RemoveListener(h); });
            // The group's method is called on the cast target with no arguments. Nothing is
            // returned to the script.
            SBindings.Method("PPRHD_AI_Group.DisableAllSpawnedEnemies", typeof(global::PPRHD_AI_Group), "DisableAllSpawnedEnemies", "Disable All Spawned Enemies", "Enemies", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_AI_Group)t).DisableAllSpawnedEnemies(); return default; });
            // This event uses the same add/remove pairing as the other parameterless events. No
            // payload is written, so Raise carries only the fact that the event fired.
            SBindings.Event("PPRHD_AI_Group.OneEnemyDied", typeof(global::PPRHD_AI_Group), "OneEnemyDied", "On One Enemy Died", "Enemies", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_AI_Group)t; UnityAction h = () => s.Raise(); c.OneEnemyDied.AddListener(h); return () => c.OneEnemyDied.RemoveListener(h); });
            // This key shares its member name and display name with the random spawner group's
            // entry further down. The type prefix in the key keeps the two apart, and so do their
            // different categories, "Enemies" and "Spawners".
            SBindings.Method("PPRHD_AI_Group.SpawnAllSpawners", typeof(global::PPRHD_AI_Group), "SpawnAllSpawners", "Spawn All Spawners", "Enemies", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_AI_Group)t).SpawnAllSpawners(); return default; });

            // ---- component: PPRHD_AI_Health ----
            SBindings.Method("PPRHD_AI_Health.ForceFall", typeof(global::PPRHD_AI_Health), "ForceFall", "Force Fall", "Enemies", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_AI_Health)t).ForceFall(); return default; });

            // ---- component: PPRHD_AI_Spawner ----
            SBindings.Method("PPRHD_AI_Spawner.CustomSimpleForceSpawn", typeof(global::PPRHD_AI_Spawner), "CustomSimpleForceSpawn", "Force Spawn", "Enemies", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_AI_Spawner)t).CustomSimpleForceSpawn(); return default; });
            // Get takes a return type in place of a parameter list, here List of PPRHD_AI_Health,
            // and its invoker ignores a. The property value read from the cast target is handed to
            // SValue.List, so a script receives whatever that property holds at the moment of the
            // call.
            SBindings.Get("PPRHD_AI_Spawner.SpawnedEnemiesHealths:get", typeof(global::PPRHD_AI_Spawner), "SpawnedEnemiesHealths", "Spawned Enemies", "Enemies", null, 4, typeof(List<global::PPRHD_AI_Health>), (t, a) => SValue.List(((global::PPRHD_AI_Spawner)t).SpawnedEnemiesHealths));

            // ---- component: PPRHD_BossStages ----
            SBindings.Event("PPRHD_BossStages.OnBossStageStarted", typeof(global::PPRHD_BossStages), "OnBossStageStarted", "On Boss Stage Started", "Boss", null, 0, new SParam[]{ SBindings.P("obj", typeof(int)) }, (t, s) => { var c = (global::PPRHD_BossStages)t; Action<int> h = (p0) => { s.Payload[0] = SValue.Int(p0); s.Raise(); }; c.OnBossStageStarted.AddListener(h, false); return () => c.OnBossStageStarted.RemoveListener(h); });

            // ---- component: PPRHD_Button_Group ----
            SBindings.Event("PPRHD_Button_Group.AllButtonsArePressed", typeof(global::PPRHD_Button_Group), "AllButtonsArePressed", "On All Buttons Pressed", "Buttons", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Button_Group)t; UnityAction h = () => s.Raise(); c.AllButtonsArePressed.AddListener(h); return () => c.AllButtonsArePressed.RemoveListener(h); });
            // This event fires per press, while AllButtonsArePressed above fires for the whole
            // group. Both subscribe independently and return their own removal closures.
            SBindings.Event("PPRHD_Button_Group.OneButtonPressed", typeof(global::PPRHD_Button_Group), "OneButtonPressed", "On One Button Pressed", "Buttons", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Button_Group)t; UnityAction h = () => s.Raise(); c.OneButtonPressed.AddListener(h); return () => c.OneButtonPressed.RemoveListener(h); });

            // ---- component: PPRHD_Destructible ----
            SBindings.Method("PPRHD_Destructible.CustomDestroyDestructible", typeof(global::PPRHD_Destructible), "CustomDestroyDestructible", "Destroy", "Destruction", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Destructible)t).CustomDestroyDestructible(); return default; });

            // ---- component: PPRHD_Door ----
            SBindings.Method("PPRHD_Door.DoorChaotic", typeof(global::PPRHD_Door), "DoorChaotic", "Door Chaotic", "Doors", null, 2, new SParam[]{ SBindings.P("start", typeof(bool), SValue.Bool(true)) }, null, (t, a) => { ((global::PPRHD_Door)t).DoorChaotic(a[0].AsBool); return default; });
            // The door entries that take no parameters cast t to PPRHD_Door and call straight
            // through. Any sequencing of door states is left to the door component itself.
            SBindings.Method("PPRHD_Door.DoorClose", typeof(global::PPRHD_Door), "DoorClose", "Door Close", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door)t).DoorClose(); return default; });
            // This call has no arguments and no result. Its key, display name and category follow
            // the same "Doors" grouping as its neighbours.
            SBindings.Method("PPRHD_Door.DoorCloseAndLock", typeof(global::PPRHD_Door), "DoorCloseAndLock", "Door Close And Lock", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door)t).DoorCloseAndLock(); return default; });
            // This is the instant variant of close-and-lock. Like the others, it takes no
            // arguments and returns default.
            SBindings.Method("PPRHD_Door.DoorCloseAndLockInstant", typeof(global::PPRHD_Door), "DoorCloseAndLockInstant", "Door Close And Lock Instant", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door)t).DoorCloseAndLockInstant(); return default; });
            // The single float parameter defaults to SValue.Float(1f) and is read back with
            // AsFloat. If a script passes 2, the door receives DoorCloseSimpleFast(2f).
            SBindings.Method("PPRHD_Door.DoorCloseSimpleFast", typeof(global::PPRHD_Door), "DoorCloseSimpleFast", "Door Close Simple Fast", "Doors", null, 0, new SParam[]{ SBindings.P("CustomSpeed", typeof(float), SValue.Float(1f)) }, null, (t, a) => { ((global::PPRHD_Door)t).DoorCloseSimpleFast(a[0].AsFloat); return default; });
            // DoorOpen takes no arguments. To open or close instantly by flag, use the "open"
            // entry on the next line.
            SBindings.Method("PPRHD_Door.DoorOpen", typeof(global::PPRHD_Door), "DoorOpen", "Door Open", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door)t).DoorOpen(); return default; });
            // The "open" flag defaults to true, so an unset argument opens the door, and the
            // script passes false to close it. a[0].AsBool feeds the flag straight into the call.
            SBindings.Method("PPRHD_Door.DoorOpenCloseInstant", typeof(global::PPRHD_Door), "DoorOpenCloseInstant", "Door Open Close Instant", "Doors", null, 0, new SParam[]{ SBindings.P("open", typeof(bool), SValue.Bool(true)) }, null, (t, a) => { ((global::PPRHD_Door)t).DoorOpenCloseInstant(a[0].AsBool); return default; });
            // This entry has the same parameter shape as the instant variant, with "open"
            // defaulting to true. The bool is forwarded as is.
            SBindings.Method("PPRHD_Door.DoorOpenSimple", typeof(global::PPRHD_Door), "DoorOpenSimple", "Door Open Simple", "Doors", null, 0, new SParam[]{ SBindings.P("open", typeof(bool), SValue.Bool(true)) }, null, (t, a) => { ((global::PPRHD_Door)t).DoorOpenSimple(a[0].AsBool); return default; });
            // The key and member keep the trailing underscore of OnDoorOpened_, while the display
            // name drops it. Renaming the member means updating the key, the AddListener call and
            // the RemoveListener call together.
            SBindings.Event("PPRHD_Door.OnDoorOpened_", typeof(global::PPRHD_Door), "OnDoorOpened_", "On Door Opened", "Doors", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Door)t; UnityAction h = () => s.Raise(); c.OnDoorOpened_.AddListener(h); return () => c.OnDoorOpened_.RemoveListener(h); });
            // This event fires when opening begins, as opposed to OnDoorOpened_. The subscriber
            // wiring is the same.
            SBindings.Event("PPRHD_Door.OnDoorStartedOpening", typeof(global::PPRHD_Door), "OnDoorStartedOpening", "On Door Started Opening", "Doors", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Door)t; UnityAction h = () => s.Raise(); c.OnDoorStartedOpening.AddListener(h); return () => c.OnDoorStartedOpening.RemoveListener(h); });
            // Here the integer argument is 2, as on DoorChaotic and SetUsable, instead of the 0 on
            // most door entries. The "restore" flag defaults to true.
            SBindings.Method("PPRHD_Door.RestorePower", typeof(global::PPRHD_Door), "RestorePower", "Restore Power", "Doors", null, 2, new SParam[]{ SBindings.P("restore", typeof(bool), SValue.Bool(true)) }, null, (t, a) => { ((global::PPRHD_Door)t).RestorePower(a[0].AsBool); return default; });
            // The "usable" parameter is declared without a default value, unlike the other bool
            // door parameters. a[0].AsBool is forwarded directly.
            SBindings.Method("PPRHD_Door.SetUsable", typeof(global::PPRHD_Door), "SetUsable", "Set Usable", "Doors", null, 2, new SParam[]{ SBindings.P("usable", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_Door)t).SetUsable(a[0].AsBool); return default; });

            // ---- component: PPRHD_Door_Group ----
            SBindings.Method("PPRHD_Door_Group.CloseAndLockAllDoors", typeof(global::PPRHD_Door_Group), "CloseAndLockAllDoors", "Close And Lock All Doors", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door_Group)t).CloseAndLockAllDoors(); return default; });
            // This group call takes no arguments. Fanning out to the individual doors happens
            // inside PPRHD_Door_Group.
            SBindings.Method("PPRHD_Door_Group.OpenAllDoors", typeof(global::PPRHD_Door_Group), "OpenAllDoors", "Open All Doors", "Doors", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Door_Group)t).OpenAllDoors(); return default; });
            // The "open" flag has no default here, whereas the single-door open/close entries
            // default it to true.
            SBindings.Method("PPRHD_Door_Group.OpenCloseAllDoors", typeof(global::PPRHD_Door_Group), "OpenCloseAllDoors", "Open Close All Doors", "Doors", null, 0, new SParam[]{ SBindings.P("open", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_Door_Group)t).OpenCloseAllDoors(a[0].AsBool); return default; });
            // "restore" carries no default here, while PPRHD_Door.RestorePower defaults it to
            // true. The type prefix in the key keeps the two RestorePower entries distinct.
            SBindings.Method("PPRHD_Door_Group.RestorePower", typeof(global::PPRHD_Door_Group), "RestorePower", "Restore Power Of All", "Doors", null, 2, new SParam[]{ SBindings.P("restore", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_Door_Group)t).RestorePower(a[0].AsBool); return default; });

            // ---- component: PPRHD_DrawableLetter ----
            SBindings.Event("PPRHD_DrawableLetter.CurrentLetterEqual", typeof(global::PPRHD_DrawableLetter), "CurrentLetterEqual", "On Letter Matched", "Drawing", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_DrawableLetter)t; UnityAction h = () => s.Raise(); c.CurrentLetterEqual.AddListener(h); return () => c.CurrentLetterEqual.RemoveListener(h); });

            // ---- component: PPRHD_DrawableObjectBase ----
            SBindings.Event("PPRHD_DrawableObjectBase.OnBeingDrawn", typeof(global::PPRHD_DrawableObjectBase), "OnBeingDrawn", "On Being Drawn", "Drawing", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_DrawableObjectBase)t; UnityAction h = () => s.Raise(); c.OnBeingDrawn.AddListener(h); return () => c.OnBeingDrawn.RemoveListener(h); });
            // The display name is spelled "On Being Erased", while the key and member keep the
            // member's spelling, OnBeingErazed. Scripts looking this up by key must use the member
            // spelling.
            SBindings.Event("PPRHD_DrawableObjectBase.OnBeingErazed", typeof(global::PPRHD_DrawableObjectBase), "OnBeingErazed", "On Being Erased", "Drawing", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_DrawableObjectBase)t; UnityAction h = () => s.Raise(); c.OnBeingErazed.AddListener(h); return () => c.OnBeingErazed.RemoveListener(h); });

            // ---- component: PPRHD_DrawableWireReciever ----
            SBindings.Event("PPRHD_DrawableWireReciever.OnPoweredOff", typeof(global::PPRHD_DrawableWireReciever), "OnPoweredOff", "On Powered Off", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_DrawableWireReciever)t; UnityAction h = () => s.Raise(); c.OnPoweredOff.AddListener(h); return () => c.OnPoweredOff.RemoveListener(h); });
            // The on and off power events of this receiver are registered separately. Each returns
            // its own removal closure over its own h.
            SBindings.Event("PPRHD_DrawableWireReciever.OnPoweredOn", typeof(global::PPRHD_DrawableWireReciever), "OnPoweredOn", "On Powered On", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_DrawableWireReciever)t; UnityAction h = () => s.Raise(); c.OnPoweredOn.AddListener(h); return () => c.OnPoweredOn.RemoveListener(h); });

            // ---- component: PPRHD_HackingDisplay ----
            SBindings.Event("PPRHD_HackingDisplay.GoodPower", typeof(global::PPRHD_HackingDisplay), "GoodPower", "On Good Power", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_HackingDisplay)t; UnityAction h = () => s.Raise(); c.GoodPower.AddListener(h); return () => c.GoodPower.RemoveListener(h); });
            // Together with GoodPower above, this gives two separate events on the hacking
            // display. They do not share a handler, so unsubscribing one leaves the other
            // attached.
            SBindings.Event("PPRHD_HackingDisplay.OffPower", typeof(global::PPRHD_HackingDisplay), "OffPower", "On Off Power", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_HackingDisplay)t; UnityAction h = () => s.Raise(); c.OffPower.AddListener(h); return () => c.OffPower.RemoveListener(h); });

            // ---- component: PPRHD_Health_Base ----
            SBindings.Method("PPRHD_Health_Base.DieSimple", typeof(global::PPRHD_Health_Base), "DieSimple", "Die", "Health", null, 0, new SParam[]{ SBindings.P("destroyObject", typeof(bool), SValue.Bool(true)), SBindings.P("damage", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { ((global::PPRHD_Health_Base)t).DieSimple(a[0].AsBool, a[1].AsBool); return default; });
            // The event is registered against PPRHD_Health_Base. Because the subscriber casts to
            // that base type, any target of a type derived from it can be subscribed through this
            // key too.
            SBindings.Event("PPRHD_Health_Base.OnKilled", typeof(global::PPRHD_Health_Base), "OnKilled", "On Killed", "Health", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Health_Base)t; UnityAction h = () => s.Raise(); c.OnKilled.AddListener(h); return () => c.OnKilled.RemoveListener(h); });

            // ---- component: PPRHD_JumpPad ----
            SBindings.Method("PPRHD_JumpPad.ActivateJumpPad", typeof(global::PPRHD_JumpPad), "ActivateJumpPad", "Activate Jump Pad", "Objects", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_JumpPad)t).ActivateJumpPad(); return default; });

            // ---- component: PPRHD_Lights_Group ----
            SBindings.Event("PPRHD_Lights_Group.OnAllSwitched", typeof(global::PPRHD_Lights_Group), "OnAllSwitched", "On All Switched", "Lights", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_Lights_Group)t; UnityAction h = () => s.Raise(); c.OnAllSwitched.AddListener(h); return () => c.OnAllSwitched.RemoveListener(h); });
            // The display name "Toggle All" stands for the member SwitchAllChildren. The key keeps
            // the member name.
            SBindings.Method("PPRHD_Lights_Group.SwitchAllChildren", typeof(global::PPRHD_Lights_Group), "SwitchAllChildren", "Toggle All", "Lights", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Lights_Group)t).SwitchAllChildren(); return default; });
            // This entry takes no arguments. The one-by-one sequencing is left to
            // PPRHD_Lights_Group, and no completion is reported here apart from the OnAllSwitched
            // event above.
            SBindings.Method("PPRHD_Lights_Group.SwitchAllOneByOne", typeof(global::PPRHD_Lights_Group), "SwitchAllOneByOne", "Switch All One By One", "Lights", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Lights_Group)t).SwitchAllOneByOne(); return default; });

            // ---- component: PPRHD_MeatStation ----
            SBindings.Event("PPRHD_MeatStation.OnNoPower", typeof(global::PPRHD_MeatStation), "OnNoPower", "On No Power", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_MeatStation)t; UnityAction h = () => s.Raise(); c.OnNoPower.AddListener(h); return () => c.OnNoPower.RemoveListener(h); });
            // This is one of three power events on the meat station, along with OnNoPower and
            // OnPowerGood. Each is hooked and unhooked independently.
            SBindings.Event("PPRHD_MeatStation.OnPowerBad", typeof(global::PPRHD_MeatStation), "OnPowerBad", "On Power Bad", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_MeatStation)t; UnityAction h = () => s.Raise(); c.OnPowerBad.AddListener(h); return () => c.OnPowerBad.RemoveListener(h); });
            // This entry is wired in the same way as OnPowerBad. A script that wants every power
            // state must subscribe to all three keys.
            SBindings.Event("PPRHD_MeatStation.OnPowerGood", typeof(global::PPRHD_MeatStation), "OnPowerGood", "On Power Good", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_MeatStation)t; UnityAction h = () => s.Raise(); c.OnPowerGood.AddListener(h); return () => c.OnPowerGood.RemoveListener(h); });

            // ---- component: PPRHD_Monitor_Switcher ----
            SBindings.Method("PPRHD_Monitor_Switcher.TurnImageOff", typeof(global::PPRHD_Monitor_Switcher), "TurnImageOff", "Turn Image Off", "Objects", null, 2, new SParam[]{ SBindings.P("start", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { ((global::PPRHD_Monitor_Switcher)t).TurnImageOff(a[0].AsBool); return default; });
            // TurnImageOn takes no parameters, while TurnImageOff above takes "start" with a
            // default of false. Both carry the integer 2.
            SBindings.Method("PPRHD_Monitor_Switcher.TurnImageOn", typeof(global::PPRHD_Monitor_Switcher), "TurnImageOn", "Turn Image On", "Objects", null, 2, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_Monitor_Switcher)t).TurnImageOn(); return default; });

            // ---- component: PPRHD_MovableWall ----
            SBindings.Method("PPRHD_MovableWall.MoveSimpleBackward", typeof(global::PPRHD_MovableWall), "MoveSimpleBackward", "Move Backward", "Walls", null, 0, new SParam[]{ SBindings.P("enableNavmesh", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_MovableWall)t).MoveSimpleBackward(a[0].AsBool); return default; });
            // "enableNavmesh" has no default in any of the four wall moves. The bool is forwarded
            // with AsBool.
            SBindings.Method("PPRHD_MovableWall.MoveSimpleBackwardInstant", typeof(global::PPRHD_MovableWall), "MoveSimpleBackwardInstant", "Move Backward Instant", "Walls", null, 0, new SParam[]{ SBindings.P("enableNavmesh", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_MovableWall)t).MoveSimpleBackwardInstant(a[0].AsBool); return default; });
            // This is the animated forward move. The navmesh flag is passed through unchanged.
            SBindings.Method("PPRHD_MovableWall.MoveSimpleForward", typeof(global::PPRHD_MovableWall), "MoveSimpleForward", "Move Forward", "Walls", null, 0, new SParam[]{ SBindings.P("enableNavmesh", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_MovableWall)t).MoveSimpleForward(a[0].AsBool); return default; });
            // This is the instant counterpart of the forward move, with the same single bool
            // parameter.
            SBindings.Method("PPRHD_MovableWall.MoveSimpleForwardInstant", typeof(global::PPRHD_MovableWall), "MoveSimpleForwardInstant", "Move Forward Instant", "Walls", null, 0, new SParam[]{ SBindings.P("enableNavmesh", typeof(bool)) }, null, (t, a) => { ((global::PPRHD_MovableWall)t).MoveSimpleForwardInstant(a[0].AsBool); return default; });
            // This event is raised without a payload. Which of the four moves triggered it is not
            // passed along.
            SBindings.Event("PPRHD_MovableWall.OnWallMoved", typeof(global::PPRHD_MovableWall), "OnWallMoved", "On Wall Moved", "Walls", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_MovableWall)t; UnityAction h = () => s.Raise(); c.OnWallMoved.AddListener(h); return () => c.OnWallMoved.RemoveListener(h); });

            // ---- component: PPRHD_PickUpSpawner_Group ----
            SBindings.Event("PPRHD_PickUpSpawner_Group.OnPickupPickedUp", typeof(global::PPRHD_PickUpSpawner_Group), "OnPickupPickedUp", "On Pickup Picked Up", "Pickups", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_PickUpSpawner_Group)t; UnityAction h = () => s.Raise(); c.OnPickupPickedUp.AddListener(h); return () => c.OnPickupPickedUp.RemoveListener(h); });
            // The display name is "Spawn Pickups" for the member SimpleSpawn. It takes no
            // arguments and has no result.
            SBindings.Method("PPRHD_PickUpSpawner_Group.SimpleSpawn", typeof(global::PPRHD_PickUpSpawner_Group), "SimpleSpawn", "Spawn Pickups", "Pickups", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_PickUpSpawner_Group)t).SimpleSpawn(); return default; });

            // ---- component: PPRHD_RandomSpawner ----
            SBindings.Method("PPRHD_RandomSpawner.CustomSpawn", typeof(global::MELDEVO_RandomSpawner), "CustomSpawn", "Custom Spawn", "Spawners", null, 0, SBindings.NoParams, null, (t, a) => { ((global::MELDEVO_RandomSpawner)t).CustomSpawn(); return default; });
            // The key uses the PPRHD_RandomSpawner prefix, while typeof and the cast use
            // MELDEVO_RandomSpawner. This is the only entry in this file that returns a GameObject
            // from an instance method; the result is wrapped with SValue.Obj, and the return type
            // is declared as typeof(GameObject). "tryLoad" defaults to false.
            SBindings.Method("PPRHD_RandomSpawner.SpawnObj", typeof(global::MELDEVO_RandomSpawner), "SpawnObj", "Spawn Object", "Spawners", null, 0, new SParam[]{ SBindings.P("tryLoad", typeof(bool), SValue.Bool(false)) }, typeof(GameObject), (t, a) => SValue.Obj(((global::MELDEVO_RandomSpawner)t).SpawnObj(a[0].AsBool)));

            // ---- component: PPRHD_RandomSpawner_Group ----
            SBindings.Method("PPRHD_RandomSpawner_Group.RefilAllSpawners", typeof(global::PPRHD_RandomSpawner_Group), "RefilAllSpawners", "Refill All Spawners", "Spawners", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_RandomSpawner_Group)t).RefilAllSpawners(); return default; });
            // The display name and member name match the enemy group entry, but the key and
            // category differ. Looking it up by "PPRHD_RandomSpawner_Group.SpawnAllSpawners"
            // reaches this one.
            SBindings.Method("PPRHD_RandomSpawner_Group.SpawnAllSpawners", typeof(global::PPRHD_RandomSpawner_Group), "SpawnAllSpawners", "Spawn All Spawners", "Spawners", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_RandomSpawner_Group)t).SpawnAllSpawners(); return default; });

            // ---- component: PPRHD_SLevelScriptActions ----
            SBindings.Method("PPRHD_SLevelScriptActions.Flashlight", typeof(global::PPRHD_SLevelScriptActions), "Flashlight", "Flashlight", "Player", null, 3, new SParam[]{ SBindings.P("on", typeof(bool)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.Flashlight(a[0].AsBool); return default; });
            // The static action entries ignore t and call static methods on
            // PPRHD_SLevelScriptActions directly. Here "text" carries the "loc" hint via WithHint,
            // "secret" defaults to false, and the arguments are read in declared order from a[0]
            // and a[1].
            SBindings.Method("PPRHD_SLevelScriptActions.GameplayMessage", typeof(global::PPRHD_SLevelScriptActions), "GameplayMessage", "Gameplay Message", "Messages", "Short message in the middle of the screen", 1, new SParam[]{ SBindings.WithHint(SBindings.P("text", typeof(string)), "loc"), SBindings.P("secret", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.GameplayMessage(a[0].AsString, a[1].AsBool); return default; });
            // As<GameObject>() converts the first argument to a GameObject before the static call.
            SBindings.Method("PPRHD_SLevelScriptActions.HideTargetMarker", typeof(global::PPRHD_SLevelScriptActions), "HideTargetMarker", "Hide Target Marker", "Level", null, 1, new SParam[]{ SBindings.P("target", typeof(GameObject)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.HideTargetMarker(a[0].As<GameObject>()); return default; });
            // This entry takes no arguments and returns default. Like the other static entries, it
            // does not depend on which target was passed.
            SBindings.Method("PPRHD_SLevelScriptActions.KillPlayer", typeof(global::PPRHD_SLevelScriptActions), "KillPlayer", "Kill Player", "Player", null, 1, SBindings.NoParams, null, (t, a) => { global::PPRHD_SLevelScriptActions.KillPlayer(); return default; });
            // This entry returns a value: the return type is typeof(string), and the static
            // method's result is wrapped with SValue.Str. No argument is read.
            SBindings.Method("PPRHD_SLevelScriptActions.LastSaveTag", typeof(global::PPRHD_SLevelScriptActions), "LastSaveTag", "Last Save Tag", "Level", "Tag of the save the level was loaded from", 5, SBindings.NoParams, typeof(string), (t, a) => SValue.Str(global::PPRHD_SLevelScriptActions.LastSaveTag()));
            // The "key" parameter carries the "loc" hint, the same as GameplayMessage's text. The
            // looked-up string is returned through SValue.Str.
            SBindings.Method("PPRHD_SLevelScriptActions.Localized", typeof(global::PPRHD_SLevelScriptActions), "Localized", "Localized", "Text", "The text of a localization key in the current language", 5, new SParam[]{ SBindings.WithHint(SBindings.P("key", typeof(string)), "loc") }, typeof(string), (t, a) => SValue.Str(global::PPRHD_SLevelScriptActions.Localized(a[0].AsString)));
            // Enum parameters arrive as ints. a[0].AsInt is cast to GameMusic.Region, while the
            // SParam records the enum type itself. "intense" and "ambientify" each default to 0f.
            SBindings.Method("PPRHD_SLevelScriptActions.MusicState", typeof(global::PPRHD_SLevelScriptActions), "MusicState", "Music State", "Music", "Region intensity and ambient mix of the playing music", 1, new SParam[]{ SBindings.P("region", typeof(global::GameMusic.Region)), SBindings.P("intense", typeof(float), SValue.Float(0f)), SBindings.P("ambientify", typeof(float), SValue.Float(0f)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.MusicState((global::GameMusic.Region)a[0].AsInt, a[1].AsFloat, a[2].AsFloat); return default; });
            SBindings.Method("PPRHD_SLevelScriptActions.NextLevelState", typeof(global::PPRHD_SLevelScriptActions), "NextLevelState", "Next Level State", "Level", null, 1, SBindings.NoParams, null, (t, a) => { global::PPRHD_SLevelScriptActions.NextLevelState(); return default; });
            // The Music enum is read the same way as Region, through AsInt and a cast.
            SBindings.Method("PPRHD_SLevelScriptActions.PlayMusic", typeof(global::PPRHD_SLevelScriptActions), "PlayMusic", "Play Music", "Music", null, 1, new SParam[]{ SBindings.P("music", typeof(global::Music)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.PlayMusic((global::Music)a[0].AsInt); return default; });
            // The three parameters are read strictly by position: the event string with the "fmod"
            // hint, then a Vector3 via AsVector3, then "atPlayer", which defaults to false.
            // Reordering the SParam array without reordering the reads would feed the wrong
            // values.
            SBindings.Method("PPRHD_SLevelScriptActions.PlaySound", typeof(global::PPRHD_SLevelScriptActions), "PlaySound", "Play Sound", "Sound", "One FMOD event at a point, at the player or as 2D sound when the point is zero", 1, new SParam[]{ SBindings.WithHint(SBindings.P("fmodEvent", typeof(string)), "fmod"), SBindings.P("position", typeof(Vector3)), SBindings.P("atPlayer", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.PlaySound(a[0].AsString, a[1].AsVector3, a[2].AsBool); return default; });
            // This entry takes no parameters and returns the player as a GameObject wrapped by
            // SValue.Obj. It carries the integer 5, the same as the other two value-returning
            // static entries.
            SBindings.Method("PPRHD_SLevelScriptActions.Player", typeof(global::PPRHD_SLevelScriptActions), "Player", "Player", "Player", "The player object", 5, SBindings.NoParams, typeof(GameObject), (t, a) => SValue.Obj(global::PPRHD_SLevelScriptActions.Player()));
            // "enabled" has no default value, so the caller chooses the input state every time.
            SBindings.Method("PPRHD_SLevelScriptActions.PlayerInput", typeof(global::PPRHD_SLevelScriptActions), "PlayerInput", "Player Input", "Player", "Turns looking around and gameplay input on or off", 3, new SParam[]{ SBindings.P("enabled", typeof(bool)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.PlayerInput(a[0].AsBool); return default; });
            // The integer state number is forwarded from a[0].AsInt. For example, passing 2 calls
            // RunLevelState(2).
            SBindings.Method("PPRHD_SLevelScriptActions.RunLevelState", typeof(global::PPRHD_SLevelScriptActions), "RunLevelState", "Run Level State", "Level", null, 1, new SParam[]{ SBindings.P("state", typeof(int)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.RunLevelState(a[0].AsInt); return default; });
            // This entry takes no parameters and has no result.
            SBindings.Method("PPRHD_SLevelScriptActions.SecretRevealed", typeof(global::PPRHD_SLevelScriptActions), "SecretRevealed", "Secret Revealed", "Messages", "The sound of a secret showing up somewhere", 1, SBindings.NoParams, null, (t, a) => { global::PPRHD_SLevelScriptActions.SecretRevealed(); return default; });
            // "power" defaults to SValue.Float(1f). The same default is used for ShakeMid on the
            // next line.
            SBindings.Method("PPRHD_SLevelScriptActions.ShakeBig", typeof(global::PPRHD_SLevelScriptActions), "ShakeBig", "Shake Big", "Camera", null, 1, new SParam[]{ SBindings.P("power", typeof(float), SValue.Float(1f)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.ShakeBig(a[0].AsFloat); return default; });
            // This entry has the same single float parameter and default as ShakeBig.
            SBindings.Method("PPRHD_SLevelScriptActions.ShakeMid", typeof(global::PPRHD_SLevelScriptActions), "ShakeMid", "Shake Mid", "Camera", null, 1, new SParam[]{ SBindings.P("power", typeof(float), SValue.Float(1f)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.ShakeMid(a[0].AsFloat); return default; });
            // Unlike ShakeBig and ShakeMid, this entry exposes no "power" parameter.
            SBindings.Method("PPRHD_SLevelScriptActions.ShakeSmall", typeof(global::PPRHD_SLevelScriptActions), "ShakeSmall", "Shake Small", "Camera", null, 1, SBindings.NoParams, null, (t, a) => { global::PPRHD_SLevelScriptActions.ShakeSmall(); return default; });
            // This is the counterpart of HideTargetMarker and reads its target the same way, with
            // As<GameObject>().
            SBindings.Method("PPRHD_SLevelScriptActions.ShowTargetMarker", typeof(global::PPRHD_SLevelScriptActions), "ShowTargetMarker", "Show Target Marker", "Level", null, 1, new SParam[]{ SBindings.P("target", typeof(GameObject)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.ShowTargetMarker(a[0].As<GameObject>()); return default; });
            // Five parameters are read in order. The scale's default is stored with SValue.Enum(1)
            // and read back with AsInt, then cast to PPRHD_ExplosionScale. Both damage values
            // default to 50f, so leaving them unset passes 50f and 50f.
            SBindings.Method("PPRHD_SLevelScriptActions.SpawnExplosion", typeof(global::PPRHD_SLevelScriptActions), "SpawnExplosion", "Spawn Explosion", "Explosions", null, 1, new SParam[]{ SBindings.P("position", typeof(Vector3)), SBindings.P("scale", typeof(global::PPRHD_Explosion.PPRHD_ExplosionScale), SValue.Enum(1)), SBindings.P("damageToPlayer", typeof(float), SValue.Float(50f)), SBindings.P("damageToEnemies", typeof(float), SValue.Float(50f)), SBindings.P("enemiesFall", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.SpawnExplosion(a[0].AsVector3, (global::PPRHD_Explosion.PPRHD_ExplosionScale)a[1].AsInt, a[2].AsFloat, a[3].AsFloat, a[4].AsBool); return default; });
            // "force" defaults to false.
            SBindings.Method("PPRHD_SLevelScriptActions.StopMusic", typeof(global::PPRHD_SLevelScriptActions), "StopMusic", "Stop Music", "Music", null, 1, new SParam[]{ SBindings.P("force", typeof(bool), SValue.Bool(false)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.StopMusic(a[0].AsBool); return default; });
            // The point is converted with As<Transform>(), so the entry takes a Transform rather
            // than a position.
            SBindings.Method("PPRHD_SLevelScriptActions.TeleportPlayer", typeof(global::PPRHD_SLevelScriptActions), "TeleportPlayer", "Teleport Player", "Player", "Puts the player at a point looking along its forward axis", 1, new SParam[]{ SBindings.P("point", typeof(Transform)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.TeleportPlayer(a[0].As<Transform>()); return default; });
            // This is the walking counterpart of PlayerInput, with the same single "enabled" flag
            // that has no default.
            SBindings.Method("PPRHD_SLevelScriptActions.WalkInput", typeof(global::PPRHD_SLevelScriptActions), "WalkInput", "Walk Input", "Player", "Turns walking on or off", 3, new SParam[]{ SBindings.P("enabled", typeof(bool)) }, null, (t, a) => { global::PPRHD_SLevelScriptActions.WalkInput(a[0].AsBool); return default; });

            // ---- component: PPRHD_SocketReciever ----
            SBindings.Event("PPRHD_SocketReciever.OnSocketReceived_", typeof(global::PPRHD_SocketReciever), "OnSocketReceived_", "On Socket Received", "Power", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_SocketReciever)t; UnityAction h = () => s.Raise(); c.OnSocketReceived_.AddListener(h); return () => c.OnSocketReceived_.RemoveListener(h); });

            // ---- component: PPRHD_Trigger ----
            SBindings.Event("PPRHD_Trigger.OnPPRHDTriggerEnter", typeof(global::MELDEVO_Trigger), "OnMELDEVOTriggerEnter", "On Trigger Enter", "Triggers", null, 0, SBindings.NoParams, (t, s) => { var c = (global::MELDEVO_Trigger)t; UnityAction h = () => s.Raise(); c.OnMELDEVOTriggerEnter.AddListener(h); return () => c.OnMELDEVOTriggerEnter.RemoveListener(h); });
            // The key and display name use PPRHD_Trigger and OnPPRHDTriggerExit, but the bound
            // type is MELDEVO_Trigger and the hooked member is OnMELDEVOTriggerExit. Scripts find
            // the entry by the first string, while the subscriber works on the second.
            SBindings.Event("PPRHD_Trigger.OnPPRHDTriggerExit", typeof(global::MELDEVO_Trigger), "OnMELDEVOTriggerExit", "On Trigger Exit", "Triggers", null, 0, SBindings.NoParams, (t, s) => { var c = (global::MELDEVO_Trigger)t; UnityAction h = () => s.Raise(); c.OnMELDEVOTriggerExit.AddListener(h); return () => c.OnMELDEVOTriggerExit.RemoveListener(h); });

            // ---- component: PPRHD_button ----
            SBindings.Method("PPRHD_button.LockUnlock", typeof(global::MELDEVO_button), "LockUnlock", "Lock", "Buttons", null, 0, new SParam[]{ SBindings.P("lockOrNot", typeof(bool)) }, null, (t, a) => { ((global::MELDEVO_button)t).LockUnlock(a[0].AsBool); return default; });
            // The key prefix is PPRHD_button, while typeof and the cast use MELDEVO_button. The
            // member on_used_unity_event is shown to scripts as "On Used", in the same way that
            // LockUnlock above is shown as "Lock".
            SBindings.Event("PPRHD_button.on_used_unity_event", typeof(global::MELDEVO_button), "on_used_unity_event", "On Used", "Buttons", null, 0, SBindings.NoParams, (t, s) => { var c = (global::MELDEVO_button)t; UnityAction h = () => s.Raise(); c.on_used_unity_event.AddListener(h); return () => c.on_used_unity_event.RemoveListener(h); });

            // ---- component: PPRHD_explosionGroup ----
            SBindings.Event("PPRHD_explosionGroup.AllDetonatedAtOnce", typeof(global::PPRHD_explosionGroup), "AllDetonatedAtOnce", "On All Detonated At Once", "Explosions", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_explosionGroup)t; UnityAction h = () => s.Raise(); c.AllDetonatedAtOnce.AddListener(h); return () => c.AllDetonatedAtOnce.RemoveListener(h); });
            // This completion event is separate from AllDetonatedAtOnce. Each is raised by its own
            // event on the group.
            SBindings.Event("PPRHD_explosionGroup.AllDetonatedOneByOne", typeof(global::PPRHD_explosionGroup), "AllDetonatedOneByOne", "On All Detonated One By One", "Explosions", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_explosionGroup)t; UnityAction h = () => s.Raise(); c.AllDetonatedOneByOne.AddListener(h); return () => c.AllDetonatedOneByOne.RemoveListener(h); });
            // AllDone is hooked with a plain Action and a two-argument AddListener, so it is not a
            // UnityEvent. The same h is still captured so that RemoveListener can drop exactly
            // that delegate.
            SBindings.Event("PPRHD_explosionGroup.AllDone", typeof(global::PPRHD_explosionGroup), "AllDone", "On All Done", "Explosions", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_explosionGroup)t; Action h = () => s.Raise(); c.AllDone.AddListener(h, false); return () => c.AllDone.RemoveListener(h); });
            // This explodes the whole group in one call. Completion is reported through the
            // AllDetonatedAtOnce and AllDone events above.
            SBindings.Method("PPRHD_explosionGroup.ExplodeAllAtOnce", typeof(global::PPRHD_explosionGroup), "ExplodeAllAtOnce", "Explode All At Once", "Explosions", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_explosionGroup)t).ExplodeAllAtOnce(); return default; });
            // This is the ordered one-by-one variant, with no arguments and no result.
            SBindings.Method("PPRHD_explosionGroup.ExplodeAllOneByOneInOrder", typeof(global::PPRHD_explosionGroup), "ExplodeAllOneByOneInOrder", "Explode All One By One In Order", "Explosions", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_explosionGroup)t).ExplodeAllOneByOneInOrder(); return default; });
            // This is the random-order counterpart of the entry above, with the same signature.
            SBindings.Method("PPRHD_explosionGroup.ExplodeAllOneByOneInRandom", typeof(global::PPRHD_explosionGroup), "ExplodeAllOneByOneInRandom", "Explode All One By One In Random", "Explosions", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_explosionGroup)t).ExplodeAllOneByOneInRandom(); return default; });

            // ---- component: PPRHD_info_player_start ----
            SBindings.Method("PPRHD_info_player_start.ManualStopCombo", typeof(global::PPRHD_info_player_start), "ManualStopCombo", "Stop Combo", "Level", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_info_player_start)t).ManualStopCombo(); return default; });
            // This entry takes no arguments and has no result. The key and member keep the
            // member's name, while the display name matches it word for word.
            SBindings.Method("PPRHD_info_player_start.ShowLevelTitle", typeof(global::PPRHD_info_player_start), "ShowLevelTitle", "Show Level Title", "Level", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_info_player_start)t).ShowLevelTitle(); return default; });

            // ---- component: PPRHD_pickup_spawner ----
            SBindings.Event("PPRHD_pickup_spawner.OnPickupPickedUp", typeof(global::PPRHD_pickup_spawner), "OnPickupPickedUp", "On Pickup Picked Up", "Pickups", null, 0, SBindings.NoParams, (t, s) => { var c = (global::PPRHD_pickup_spawner)t; UnityAction h = () => s.Raise(); c.OnPickupPickedUp.AddListener(h); return () => c.OnPickupPickedUp.RemoveListener(h); });
            // The display name "Spawn Pickup" belongs to the single spawner, whereas the group's
            // entry uses "Spawn Pickups". The keys differ by type prefix as well.
            SBindings.Method("PPRHD_pickup_spawner.SpawnPickupSimple", typeof(global::PPRHD_pickup_spawner), "SpawnPickupSimple", "Spawn Pickup", "Pickups", null, 0, SBindings.NoParams, null, (t, a) => { ((global::PPRHD_pickup_spawner)t).SpawnPickupSimple(); return default; });

            // ---- component: TapePlayer ----
            SBindings.Method("TapePlayer.ForceStopAudioTape", typeof(global::TapePlayer), "ForceStopAudioTape", "Force Stop Audio Tape", "Tapes", null, 0, SBindings.NoParams, null, (t, a) => { ((global::TapePlayer)t).ForceStopAudioTape(); return default; });
            // This entry starts the tape. Its end is reported only through TapeFinished on the
            // next line.
            SBindings.Method("TapePlayer.PlayAudioTape", typeof(global::TapePlayer), "PlayAudioTape", "Play Audio Tape", "Tapes", null, 0, SBindings.NoParams, null, (t, a) => { ((global::TapePlayer)t).PlayAudioTape(); return default; });
            // This is the last entry registered. Once Register returns, every binding in this file
            // has been added under its key.
            SBindings.Event("TapePlayer.TapeFinished", typeof(global::TapePlayer), "TapeFinished", "On Tape Finished", "Tapes", null, 0, SBindings.NoParams, (t, s) => { var c = (global::TapePlayer)t; UnityAction h = () => s.Raise(); c.TapeFinished.AddListener(h); return () => c.TapeFinished.RemoveListener(h); });
        }
    }
}
