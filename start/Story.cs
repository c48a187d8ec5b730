// The levels' story content (their scenes are not in the repository), built under the level's content by
// Scenes.LevelContent: in level_1 a letter (its lore node), a tape player, a ladder, a jump pad, the debug teleport points, a
// cinematic's trigger, a secret, a blue key door and its keycard, a fire hazard, the level script (GarleRix.Scripting) and a FlowCanvas
// graph; in the campaign's last level a boss, started by its level script.
using System.Linq;
using FlowCanvas;
using GarleRix.Scripting;
using NodeCanvas.Tasks.Actions;
using TalriRia;
using UnityEngine;

namespace Start
{
    public static class Story
    {
        public static void Build(GameObject content)
        {
            string level = content.scene.name;
            if (level == "level_1")
            {
                Level1(content);
            }

            if (level == Scenes.Levels().LastOrDefault())
            {
                Boss(content);
            }
        }

        private static void Level1(GameObject content)
        {
            var letter = Placed("Letter", content, new Vector3(2, 0, 3), false).AddComponent<PPRHD_Letter>();
            letter.FastText = "level_1_letter";
            letter.MarkerType = MapManager.MarkerType.Letter;
            letter.LoreNodeId = "lore_node_letter_1";
            Wire.Fill(letter);

            var tape = Wire.Obj("TapePlayer", content.transform).AddComponent<TapePlayer>();
            Wire.Set(tape, "tapeEvent", "event:/Tapes/Tape_1");

            // The ladder's trigger (it doubles its width on start).
            Placed("Ladder", content, new Vector3(4, 0, 8)).AddComponent<PPRHD_Ladder>();

            // The jump pad: its field (a trigger child) and the point it throws the player at.
            GameObject pad = Placed("JumpPad", content, new Vector3(-4, 0, 8));
            GameObject field = Placed("JumpField", pad, Vector3.zero);
            field.AddComponent<PPRHD_SimpleTrigger>();
            var jumpPad = pad.AddComponent<PPRHD_JumpPad>();
            jumpPad.jumpField = field;
            jumpPad.jumpTarget = Wire.Obj("JumpTarget", pad.transform).transform;
            jumpPad.jumpTarget.localPosition = new Vector3(0, 0, 10);
            Wire.Fill(jumpPad);

            // The debug teleport window's points (F3): by the button and before the exit.
            GameObject points = Wire.Obj("tp_points", content.transform);
            Wire.Obj("AtButton", points.transform).transform.localPosition = new Vector3(0, 0, 3);
            Wire.Obj("AtExit", points.transform).transform.localPosition = new Vector3(0, 0, 13);

            // A trigger zone that plays the intro cinematic (a blank clip of Scenes.ClipLength seconds; its subtitles in Resources).
            var cinematic = Placed("CinematicTrigger", content, new Vector3(0, 0, 12)).AddComponent<MELDEVO_Trigger>();
            cinematic.PlayCinematic = new UnityEngine.Video.VideoClip { name = "PPRHD_Cinem_Intro", length = Scenes.ClipLength };
            Wire.Fill(cinematic);

            // A secret: a trigger zone counted once as found, under its tag.
            var secret = Placed("Secret", content, new Vector3(-6, 0, 4)).AddComponent<MELDEVO_Trigger>();
            secret.IsSecret = true;
            Wire.Set(secret, "_secretTag", "level_1_secret");
            Scenes.Saved(secret.gameObject, "Secret");
            Wire.Fill(secret);

            // A door the blue keycard opens, and the keycard to pick up (the game data's pickup, placed).
            var keyDoor = Placed("KeyDoor", content, new Vector3(6, 0, 10), false).AddComponent<PPRHD_Door>();
            keyDoor.DoorAccess = PPRHD_Door.DoorAccessType.BlueKey;
            Scenes.Saved(keyDoor.gameObject, "KeyDoor");
            Wire.Fill(keyDoor);
            var data = (PPRHD_GameData)Wire.Config(typeof(PPRHD_GameData));
            GameObject keycard = Object.Instantiate(data.PickUpArchetypes[PPRHD_ItemPickupType.key_blue], content.transform);
            keycard.name = "BlueKeycard";
            keycard.transform.localPosition = new Vector3(-2, 0, 6);
            Wire.Set(keycard.GetComponent<Saves.ToBeSaved>(), "guid", "BlueKeycard");

            // A surface on fire: standing in it sets the player on fire (the fire preset's data).
            var hazard = Placed("Hazard", content, new Vector3(2, 0, 12)).AddComponent<PPRHD_HazardSurface>();
            hazard.EffectPreset = (StatusEffectPreset)Wire.ConfigList(typeof(StatusEffectPreset)).First(p => p.name == "MELDEVO_StatusEffectPreset_Fire");

            var button = content.transform.Find("Button").GetComponent<MELDEVO_button>();
            var door = content.transform.Find("Door").GetComponent<PPRHD_Door>();

            // The level script: on start a story message, once it was shown a save; the button opens the door after a timed message;
            // reading the letter plays the tape.
            SGraph graph = LevelScript(content);
            SStartNode start = Node(graph, "start", new SStartNode());
            MELDEVO_SStoryMessageNode intro = Node(graph, "intro", new MELDEVO_SStoryMessageNode());
            graph.Set(intro, "Text", SValue.Str("level_1_story_intro"));
            MELDEVO_SSaveCheckpointNode save = Node(graph, "save", new MELDEVO_SSaveCheckpointNode());
            graph.Set(save, "Tag", SValue.Str("level_1_script"));
            graph.Connect(start, "Start", intro, "In");
            graph.Connect(intro, "Done", save, "In");

            SEventNode used = Node(graph, "button used", new SEventNode("PPRHD_button.on_used_unity_event", button));
            MELDEVO_SStoryMessageNode wait = Node(graph, "door timer", new MELDEVO_SStoryMessageNode());
            graph.Set(wait, "Text", SValue.Str("level_1_story_door_timer"));
            graph.Set(wait, "Seconds", SValue.Float(3f));
            SCallNode open = Node(graph, "door open", new SCallNode("PPRHD_Door.DoorOpen", door));
            graph.Connect(used, "Out", wait, "In");
            graph.Connect(wait, "Done", open, "In");

            SEventNode read = Node(graph, "letter read", new SEventNode("PPRHD_button.on_used_unity_event", letter));
            SCallNode play = Node(graph, "tape play", new SCallNode("TapePlayer.PlayAudioTape", tape));
            graph.Connect(read, "Out", play, "In");

            // The FlowCanvas graph: when the game is loaded it logs and registers the level's trigger; entering the
            // trigger shakes the camera and shows a story message.
            var flow = ScriptableObject.CreateInstance<FlowScript>();
            var loaded = flow.AddNode<PPRHD_Node_Load>();
            var log = flow.AddNode<PPRHD_Node_DebugLog>();
            var trigger = flow.AddNode<PPRHD_Node_Trigger>();
            var shake = flow.AddNode<PPRHD_Node_Shake>();
            var message = flow.AddNode<PPRHD_Node_PlayerFeedback>();
            ((ValueInput<string>)log.GetInputPort("Text")).serializedValue = "[level_1 flow] game loaded";
            trigger.MELDEVO_Trigger.serializedValue = content.transform.Find("Trigger").GetComponent<MELDEVO_Trigger>();
            ((ValueInput<string>)message.GetInputPort("MessageText")).serializedValue = "level_1_story_walls";
            flow.ConnectPorts(loaded.GetOutputPort("Game loaded"), log.GetInputPort("In"));
            flow.ConnectPorts(log.GetOutputPort("Out"), trigger.GetInputPort("Register Trigger"));
            flow.ConnectPorts(trigger.GetOutputPort("OnTriggerEnter"), shake.GetInputPort("ShakeSmall"));
            flow.ConnectPorts(shake.GetOutputPort(""), message.GetInputPort("PrintMessageText"));
            Wire.Obj("FlowScript", content.transform).AddComponent<FlowScriptController>().graph = flow;
        }

        // The game data's zombie placed as the boss, with its stages; the level script shows its health on the boss bar as
        // the level starts.
        private static void Boss(GameObject content)
        {
            var data = (PPRHD_GameData)Wire.Config(typeof(PPRHD_GameData));
            if (!data.TryGetEnemyPrefab(PPRHD_EnemyType.Zombie, out GameObject prefab))
            {
                return;
            }

            GameObject boss = Object.Instantiate(prefab, content.transform);
            boss.name = "Boss";
            boss.transform.position = new Vector3(0, 0, 30);
            boss.AddComponent<PPRHD_BossStages>();

            SGraph graph = LevelScript(content);
            SStartNode start = Node(graph, "start", new SStartNode());
            MELDEVO_SBossHealthNode health = Node(graph, "boss health", new MELDEVO_SBossHealthNode());
            graph.Set(health, "Healths", SValue.List(new[] { boss.GetComponent<PPRHD_Health_Base>() }));
            graph.Set(health, "Boss Name", SValue.Str("Boss"));
            graph.Connect(start, "Start", health, "Init");
        }

        // A level script on the object "LevelScript": its graph, for the nodes the level adds.
        private static SGraph LevelScript(GameObject content)
        {
            return Wire.Obj("LevelScript", content.transform).AddComponent<SLevelScript>().Graph;
        }

        // A node with a fixed id, as the saved scene keeps it: a save's script state fits the graph built again on load.
        private static T Node<T>(SGraph graph, string id, T node) where T : SNode
        {
            Wire.Set(node, "_id", id);
            return graph.Add(node);
        }

        // An object with a box collider (a trigger, unless it is a thing to use) at a place in the level.
        private static GameObject Placed(string name, GameObject parent, Vector3 position, bool trigger = true)
        {
            GameObject go = Wire.Obj(name, parent.transform);
            go.transform.localPosition = position;
            go.AddComponent<BoxCollider>().isTrigger = trigger;
            return go;
        }
    }
}
