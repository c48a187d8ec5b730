// The program's start: plays the part the engine plays for the game's scripts (data folder, scenes, frame loop) and
// reads typed commands from standard input, one a line (see Commands.cs and README.md, "Start").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
            bool manual = false;
            int seed = Environment.TickCount;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "--fps" when i + 1 < args.Length:
                        Engine.FrameStep = 1f / float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "--manual":
                        manual = true;
                        break;
                    case "--seed" when i + 1 < args.Length:
                        seed = int.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "--help":
                    case "-h":
                        Console.WriteLine("dotnet run --project start -- [--data <folder>] [--fps <frames per second>] [--manual] [--seed <n>]");
                        Console.WriteLine("Commands on standard input: " + Commands.Help);
                        return 0;
                    default:
                        if (args[i].StartsWith("-"))
                        {
                            Console.Error.WriteLine("unknown option " + args[i] + " (see --help)");
                            return 2;
                        }

                        data = args[i];
                        break;
                }
            }

            // As the engine: UnityEngine.Random starts from a new seed at each launch, so a restart on the same data
            // folder doesn't repeat the last run's numbers (a save's id names its screenshot); --seed repeats a run.
            UnityEngine.Random.InitState(seed);
            Console.WriteLine("[start] random seed " + seed);
            Boot(data);
            if (!manual)
            {
                // To the main menu, then two more seconds for the loading screen's fade-out to end.
                if (Commands.RunUntil(() => Commands.MainMenuOpen(), 60f))
                {
                    Engine.RunFor(2f);
                }

                Commands.Show();
            }

            Commands.Run(Console.In);
            Commands.Quit();
            return 0;
        }

        // Unity's part at start-up: data folder, runtime initializers, the scenes in build order, scene 0. Tests call it
        // too (after Engine.Reset() for a fresh start), then drive the game with Commands.Execute / RunUntil.
        public static void Boot(string dataFolder)
        {
            Application.SetDataFolder(dataFolder);
            Console.WriteLine("[start] data folder " + Application.persistentDataPath + ", resources " + Resources.Root);
            RegisterInputManager();
            RegisterLayers();
            Engine.RunRuntimeInitializers(Wire.Game);
            Scenes.Register();
            if (Wire.BlankConfigs.Count > 0)
            {
                Console.WriteLine("[start] configs without a data file (blank): " + string.Join(", ", Wire.BlankConfigs));
            }

            Commands.Watch();
            SceneManager.LoadScene(0);
            Engine.Step();
            Engine.RunAfterSceneLoadInitializers(Wire.Game);
        }

        // The project's layers (its tag manager's list, a project setting): the layer names the game's code names, on
        // Unity's user layers 3 and 6-31. There are 27 of those for 28 names: "doors" (named once, in RangeAttackState,
        // beside PPRHD_Doors) is left out, so its mask stays 0.
        private static readonly string[] Layers =
        {
            "PPRHD_Player", "PPRHD_AI", "PPRHD_Dynamic", "PPRHD_Static", "PPRHD_Doors", "PPRHD_Explosives", "PPRHD_Projectiles",
            "PPRHD_Corpses", "PPRHD_Debris", "PPRHD_Kickable", "PPRHD_SharpObjs", "PPRHD_Pickups", "PPRHD_Camera", "PPRHD_Domains",
            "PPRHD_MapHider", "PPRHD_DynamicNoRaycast", "PPRHD_InteractionChecker", "PPRHD_PlayerConstrain", "PPRHD_PlayerMeleeCol",
            "MELDEVO_Player", "MELDEVO_AI", "MELDEVO_Dynamic", "MELDEVO_Door", "MELDEVO_Doors", "MELDEVO_Explosives",
            "MovingPlatform", "leg_collider",
        };

        private static void RegisterLayers()
        {
            int layer = 3;
            foreach (string name in Layers)
            {
                LayerMask.SetLayerName(layer, name);
                layer = layer == 3 ? 6 : layer + 1;
            }
        }

        [Serializable]
        private class InputData
        {
            public List<InputMapCategory> mapCategories = new List<InputMapCategory>();
            public List<InputAction> actions = new List<InputAction>();
            public List<InputManager.ElementMapData> defaultMaps = new List<InputManager.ElementMapData>();
        }

        // Rewired's input data, as the "RewiredInputManager" prefab the game loads (data file RewiredInputManager.json).
        private static void RegisterInputManager()
        {
            GameObject prefab = Engine.CreatePrefab("RewiredInputManager", typeof(InputManager));
            string file = Path.Combine(Resources.Root, "RewiredInputManager.json");
            if (File.Exists(file))
            {
                var manager = prefab.GetComponent<InputManager>();
                var data = JsonUtility.FromJson<InputData>(File.ReadAllText(file));
                manager.mapCategories = data.mapCategories;
                manager.actions = data.actions;
                manager.defaultMaps = data.defaultMaps;
            }

            Resources.Register("RewiredInputManager", prefab);
        }
    }
}
