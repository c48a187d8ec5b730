// The start's typed commands (one a line) and its report of what is going on: game state, scenes, windows, texts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Start
{
    public static class Commands
    {
        public const string Help =
            "press|hold|release <KeyCode or input action>, type <text>, axis <action> <value>, call <object> <method> [args], " +
            "click <object or label>, enter|leave <object>, gui <label>, tree <object> [depth], config <type>, wait <seconds> | wait <frames>f, until <state, window or text> [seconds], show, quit";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static string s_State = "";
        public static int Errors;
        private static bool s_Watching;

        // Prints each scene load and each change of the game state as it happens, and counts errors.
        public static void Watch()
        {
            s_State = "";
            s_Inside.Clear();
            Engine.OnUpdate += Poll;
            Engine.OnFixedUpdate += Stay;
            if (s_Watching)
            {
                return;
            }

            s_Watching = true;
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name + " loaded");
            Application.logMessageReceived += (condition, trace, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    Errors++;
                }
            };
        }

        // Prints the game state when it has changed.
        public static void Poll()
        {
            string state = CurrentState();
            if (state != s_State)
            {
                s_State = state;
                Console.WriteLine("[state] " + (state.Length > 0 ? state : "none"));
            }
        }

        public static void Run(TextReader input)
        {
            string line;
            while (!Application.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                Console.WriteLine("> " + line);
                bool more = Execute(line);
                Poll();
                if (!more)
                {
                    break;
                }
            }
        }

        // Runs one command; false for quit.
        public static bool Execute(string line)
        {
            string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (a[0].ToLowerInvariant())
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "show":
                        Show();
                        break;
                    case "wait":
                        if (a.Length > 1 && a[1].EndsWith("f"))
                        {
                            Engine.Step(int.Parse(a[1].TrimEnd('f'), Inv));
                        }
                        else
                        {
                            Engine.RunFor(a.Length > 1 ? float.Parse(a[1], Inv) : 1f);
                        }

                        break;
                    case "until":
                        // The rest of the line is what to wait for; a last word that is a number is the time limit.
                        bool timed = a.Length > 2 && float.TryParse(a[a.Length - 1], NumberStyles.Float, Inv, out _);
                        string what = string.Join(" ", a.Skip(1).Take(a.Length - (timed ? 2 : 1)));
                        float limit = timed ? float.Parse(a[a.Length - 1], Inv) : 60f;
                        if (!RunUntil(() => Matches(what), limit))
                        {
                            Console.WriteLine("[start] not reached in " + limit + " s: " + what);
                        }

                        break;
                    case "press":
                        Input(a[1], true);
                        Engine.Step();
                        Input(a[1], false);
                        Engine.Step();
                        break;
                    case "type":
                        // Text typed on the keyboard, a character a frame (string.Join keeps the spaces).
                        foreach (char c in string.Join(" ", a.Skip(1)))
                        {
                            UnityEngine.InputSystem.Keyboard.current.SimulateTextInput(c);
                            Engine.Step();
                        }

                        break;
                    case "hold":
                        Input(a[1], true);
                        break;
                    case "release":
                        Input(a[1], false);
                        break;
                    case "axis":
                        ReInput.Simulate.SetAxis(a[1], float.Parse(a[2], Inv));
                        break;
                    case "call":
                        Call(a[1], a[2], a.Skip(3).ToArray());
                        Engine.Step();
                        break;
                    case "config":
                        Type type = Wire.T(a[1]);
                        if (type != null && !typeof(ScriptableObject).IsAssignableFrom(type))
                        {
                            Console.WriteLine("[start] " + a[1] + " is not a config (a ScriptableObject)");
                        }
                        else if (type != null)
                        {
                            Console.WriteLine("[config] " + JsonUtility.ToJson(Wire.Config(type)));
                        }

                        break;
                    case "tree":
                        Tree(Wire.Find(a[1])?.transform, "", a.Length > 2 ? int.Parse(a[2], Inv) : 3);
                        break;
                    case "click":
                        Click(string.Join(" ", a.Skip(1)));
                        Engine.Step();
                        break;
                    case "enter":
                    case "leave":
                        // Until a physics step has passed (the first OnTriggerStay).
                        Trigger(a[1], a[0].ToLowerInvariant() == "enter");
                        Engine.RunFor(Time.fixedDeltaTime);
                        break;
                    case "gui":
                        Gui(string.Join(" ", a.Skip(1)));
                        break;
                    default:
                        Console.WriteLine("[start] unknown command; commands: " + Help);
                        break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                Console.WriteLine("[start] bad command: " + line + " (" + Help + ")");
            }

            return true;
        }

        public static void Quit()
        {
            Application.Quit();
            // As the engine: a wantsToQuit handler may refuse the quit to finish its work (the storage waits for its
            // pending writes on worker threads, then quits itself), so frames go on until the quit goes through, at most
            // 10 s; each frame also lets a millisecond of real time pass, as frames take time in the engine.
            float end = Time.realtimeSinceStartup + 10f;
            while (!Application.QuitRequested && Time.realtimeSinceStartup < end)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }

            Engine.Quit();
            Console.WriteLine("[start] quit at " + Time.realtimeSinceStartup.ToString("0.00", Inv) + " s, frame " + Time.frameCount + ", " + Errors + " errors logged");
        }

        // Runs frames until the condition holds or the time (unscaled seconds) is up.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (!done() && Time.realtimeSinceStartup < end && !Application.QuitRequested)
            {
                Engine.Step();
            }

            Poll();
            return done();
        }

        public static bool MainMenuOpen() => OpenWindows().Contains("PPRHD_MainMenu");

        private static bool Matches(string what)
        {
            return CurrentState() == what || OpenWindows().Contains(what) || SceneManager.GetActiveScene().name == what
                   || VisibleTexts().Any(t => t.Text.Contains(what));
        }

        // A key (UnityEngine.KeyCode name) goes to the legacy Input and to Rewired's keyboard; anything else is a
        // Rewired action (GameKey / GameAxis names).
        private static void Input(string name, bool down)
        {
            if (TryKey(name, out KeyCode key))
            {
                UnityEngine.Input.SetKey(key, down);
                ReInput.Simulate.SetKey(key, down);
            }
            else
            {
                ReInput.Simulate.SetButton(name, down);
            }
        }

        // Unity's KeyCode numbers: the stand-in's enum names, letters, Alpha0-9 (or a digit), arrows, F1-F12, Tab.
        private static bool TryKey(string name, out KeyCode key)
        {
            int code = -1;
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && char.IsLetterOrDigit(n[0]))
            {
                code = n[0];
            }
            else if (n.StartsWith("alpha") && n.Length == 6 && char.IsDigit(n[5]))
            {
                code = n[5];
            }
            else if (n.Length > 1 && n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15)
            {
                code = 281 + f;
            }
            else
            {
                string[] named = { "tab:9", "uparrow:273", "downarrow:274", "rightarrow:275", "leftarrow:276", "delete:127" };
                string match = named.FirstOrDefault(e => e.StartsWith(n + ":"));
                if (match != null)
                {
                    code = int.Parse(match.Substring(n.Length + 1), Inv);
                }
                else if (Enum.TryParse(name, true, out key) && !int.TryParse(name, out _))
                {
                    return true;
                }
            }

            key = (KeyCode)code;
            return code >= 0;
        }

        // As a wired button does: the public method of a component on the named object, with the given arguments.
        // A named object that is no scene object may be a service the ProjectContext binds (call GameGlobal LoadLevel
        // level_1 0), as a debug menu would call it. A public field's name instead of a method prints its value.
        private static void Call(string objectName, string method, string[] args)
        {
            GameObject go = Named(objectName);
            IEnumerable<object> targets = go != null ? go.GetComponents<Component>() : Service(objectName);
            if (targets == null)
            {
                Console.WriteLine("[start] no object " + objectName);
                return;
            }

            foreach (object c in targets)
            {
                foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != method || m.ContainsGenericParameters || ps.Length < args.Length || ps.Skip(args.Length).Any(p => !p.HasDefaultValue))
                    {
                        continue;
                    }

                    object[] values;
                    try
                    {
                        values = ps.Select((p, i) => i < args.Length ? Value(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
                    {
                        continue;
                    }

                    try
                    {
                        object result = m.Invoke(c, values);
                        if (m.ReturnType != typeof(void) && result != null)
                        {
                            Console.WriteLine("[call] " + result);
                        }
                    }
                    catch (TargetInvocationException e)
                    {
                        // As the engine does for a button's listener: the exception is logged and the frame goes on.
                        Debug.LogException(e.InnerException ?? e);
                    }

                    return;
                }
            }

            FieldInfo field = args.Length > 0 ? null : targets.Select(c => c.GetType().GetField(method, BindingFlags.Instance | BindingFlags.Public))
                .FirstOrDefault(f => f != null);
            if (field != null)
            {
                Console.WriteLine("[call] " + (field.GetValue(targets.First(c => field.DeclaringType.IsInstanceOfType(c))) ?? "null"));
                return;
            }

            Console.WriteLine("[start] " + objectName + " has no public method " + method + " taking " + args.Length + " arguments");
        }

        // The object of that name a user means: one in an open window before others, one with components before a blank
        // placeholder, an active one before an inactive one.
        private static GameObject Named(string name)
        {
            Type window = Wire.T("UI.Base.BaseWindow");
            return Wire.AllObjects().Where(go => go.name == name || go.name == "~" + name)
                .OrderByDescending(go => window != null && go.activeInHierarchy && go.GetComponentInParent(window) != null)
                .ThenByDescending(go => go.GetComponents<Component>().Length > 1 || go.transform.childCount > 0)
                .ThenByDescending(go => go.activeInHierarchy)
                .FirstOrDefault();
        }

        private static IEnumerable<object> Service(string name)
        {
            // Only a game type is looked up (Wire.T would report any other name as missing from the build).
            Type type = Wire.GameTypes().Any(t => t.Name == name || t.FullName == name) ? Wire.T(name) : null;
            if (type == null || typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }

            MethodInfo resolve = typeof(Zenject.DiContainer).GetMethod("Resolve", Type.EmptyTypes).MakeGenericMethod(type);
            try
            {
                return new[] { resolve.Invoke(Zenject.ProjectContext.Instance.Container, null) };
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        // "x,y,z" as a vector, or the object of that name (a position or rotation argument).
        private static GameObject Place(string text, out Vector3 xyz)
        {
            string[] parts = text.Split(',');
            xyz = parts.Length == 3 ? new Vector3(float.Parse(parts[0], Inv), float.Parse(parts[1], Inv), float.Parse(parts[2], Inv)) : Vector3.zero;
            GameObject at = parts.Length == 3 ? null : Wire.Find(text);
            if (parts.Length != 3 && at == null)
            {
                throw new FormatException("no object or x,y,z " + text);
            }

            return at;
        }

        private static object Value(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }

            if (type == typeof(Vector3))
            {
                // "x,y,z", or an object's name for its position (SpawnPickup coin Player).
                GameObject at = Place(text, out Vector3 xyz);
                return at != null ? at.transform.position : xyz;
            }

            if (type == typeof(Quaternion))
            {
                // Euler angles "x,y,z", or an object's name for its rotation.
                GameObject at = Place(text, out Vector3 xyz);
                return at != null ? at.transform.rotation : Quaternion.Euler(xyz);
            }

            if (typeof(Object).IsAssignableFrom(type))
            {
                GameObject go = Wire.Find(text);
                return type == typeof(GameObject) ? go : go != null ? go.GetComponent(type) : null;
            }

            if (!typeof(IConvertible).IsAssignableFrom(type))
            {
                // A plain class or struct made from one value by its one-argument constructor (Damage 30 makes a
                // PPRHD_Damage of 30).
                ConstructorInfo make = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                    && typeof(IConvertible).IsAssignableFrom(c.GetParameters()[0].ParameterType));
                if (make != null)
                {
                    return make.Invoke(new[] { Value(text, make.GetParameters()[0].ParameterType) });
                }
            }

            return Convert.ChangeType(text, type, Inv);
        }

        // As a user clicks: a Button or Toggle that is active and interactable and takes the pointer (no canvas group above
        // it blocks raycasts), the one on the named object, else the one whose shown label reads so (click Hardcore).
        private static void Click(string objectName)
        {
            List<Selectable> found = Engine.AllRootObjects.SelectMany(r => r.GetComponentsInChildren<Selectable>(true))
                .Where(b => b is Button || b is Toggle).ToList();
            List<Selectable> named = found.Where(b => b.name == objectName || b.name == "~" + objectName)
                .Concat(found.Where(b => b.GetComponentsInChildren<TMP_Text>(false).Any(t => t.enabled && t.text == objectName))).ToList();
            Selectable button = named.FirstOrDefault(Pressable);
            if (button == null)
            {
                Console.WriteLine(named.Count > 0 ? "[start] button " + objectName + " can't be pressed now (hidden or not interactable)" : "[start] no button " + objectName);
                return;
            }

            try
            {
                ((UnityEngine.EventSystems.IPointerClickHandler)button).OnPointerClick(null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static bool Pressable(Selectable b)
        {
            if (!b.IsActive() || !b.IsInteractable())
            {
                return false;
            }

            for (Transform t = b.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>().Where(g => g.enabled))
                {
                    if (!group.blocksRaycasts)
                    {
                        return false;
                    }

                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }

            return true;
        }

        // The engine's trigger events, which the plain physics never raises: from `enter` until `leave` the player is inside the
        // named object. Both sides get them, enabled or not, as the engine sends them: the object's components with the
        // player's collider, the components of the player's trigger colliders (the use collider) with the object's collider;
        // OnTriggerEnter, then OnTriggerStay on every fixed step (Stay), OnTriggerExit on leave.
        private static readonly List<GameObject> s_Inside = new List<GameObject>();

        private static void Trigger(string objectName, bool enter)
        {
            GameObject go = Named(objectName);
            if (go == null || Player() == null)
            {
                Console.WriteLine(go == null ? "[start] no object " + objectName : "[start] no player in the scene");
            }
            else if (s_Inside.Contains(go) == enter)
            {
                Console.WriteLine("[start] the player is " + (enter ? "already" : "not") + " inside " + objectName);
            }
            else
            {
                if (enter)
                {
                    s_Inside.Add(go);
                }
                else
                {
                    s_Inside.Remove(go);
                }

                Send(go, enter ? "OnTriggerEnter" : "OnTriggerExit");
                Console.WriteLine("[start] the player " + (enter ? "entered " : "left ") + objectName);
            }
        }

        // Each fixed step, as the physics engine does for what overlaps: OnTriggerStay (an object gone or inactive is left
        // without an exit).
        private static void Stay()
        {
            s_Inside.RemoveAll(go => go == null || !go.activeInHierarchy);
            foreach (GameObject go in s_Inside.ToList())
            {
                Send(go, "OnTriggerStay");
            }
        }

        private static Component Player()
        {
            Type playerType = Wire.T("PPRHD_player_locomotion_rb");
            return playerType == null ? null : Engine.AllRootObjects.SelectMany(r => r.GetComponentsInChildren(playerType, false)).FirstOrDefault();
        }

        // The trigger message to the object's components and to the player's trigger colliders' components.
        private static void Send(GameObject go, string message)
        {
            Component player = Player();
            Collider own = go.GetComponent<Collider>();
            if (player == null)
            {
                return;
            }

            var to = go.GetComponents<MonoBehaviour>().Select(c => (c, player.GetComponentInChildren<Collider>()))
                .Concat(player.GetComponentsInChildren<Collider>(false).Where(t => t.isTrigger && t.enabled && own != null)
                    .SelectMany(t => t.GetComponents<MonoBehaviour>()).Select(c => (c, own)));
            foreach ((MonoBehaviour c, Collider other) in to.ToList())
            {
                MethodInfo m = null;
                for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(Collider) }, null);
                }

                try
                {
                    m?.Invoke(c, new object[] { other });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        // A click on the IMGUI button with that label: the next OnGUI pass gives it to the first button drawn so.
        private static void Gui(string label)
        {
            GUI.Press(label);
            Engine.Step();
            if (!GUI.PressTaken)
            {
                Console.WriteLine("[start] no GUI button " + label);
            }
        }

        // The object's hierarchy with each object's components ("-" marks an inactive object).
        private static void Tree(Transform t, string indent, int depth)
        {
            if (t == null || depth < 0)
            {
                return;
            }

            Console.WriteLine("[tree] " + indent + (t.gameObject.activeSelf ? "" : "-") + t.name + " ["
                              + string.Join(", ", t.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name)) + "]");
            for (int i = 0; i < t.childCount; i++)
            {
                Tree(t.GetChild(i), indent + "  ", depth - 1);
            }
        }

        public static string CurrentState()
        {
            Type gameState = Wire.T("StateMachine.GameState");
            if (gameState == null)
            {
                return "";
            }

            foreach (GameObject root in Engine.AllRootObjects)
            {
                foreach (Component c in root.GetComponentsInChildren(gameState, true))
                {
                    if (c.name.EndsWith("(running)"))
                    {
                        return c.GetType().Name;
                    }
                }
            }

            return "";
        }

        public static List<string> OpenWindows()
        {
            var open = new List<string>();
            Type window = Wire.T("UI.Base.BaseWindow");
            if (window == null)
            {
                return open;
            }

            foreach (GameObject root in Engine.AllRootObjects)
            {
                foreach (Component c in root.GetComponentsInChildren(window, false))
                {
                    open.Add(c.GetType().Name);
                }
            }

            return open;
        }

        private struct ShownText
        {
            public string Path;
            public string Text;
        }

        private static IEnumerable<ShownText> VisibleTexts()
        {
            foreach (GameObject root in Engine.AllRootObjects)
            {
                foreach (TMP_Text t in root.GetComponentsInChildren<TMP_Text>(false))
                {
                    if (t.enabled && !string.IsNullOrEmpty(t.text))
                    {
                        yield return new ShownText { Path = PathOf(t.transform), Text = t.text };
                    }
                }
            }
        }

        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        public static void Show()
        {
            Console.WriteLine("[show] time " + Time.realtimeSinceStartup.ToString("0.00", Inv) + " s, frame " + Time.frameCount);
            Console.WriteLine("[show] scene: " + SceneManager.GetActiveScene().name);
            string state = CurrentState();
            Console.WriteLine("[show] state: " + (state.Length > 0 ? state : "none"));
            List<string> windows = OpenWindows();
            Console.WriteLine("[show] windows: " + (windows.Count > 0 ? string.Join(", ", windows) : "none"));
            List<string> buttons = Engine.AllRootObjects.SelectMany(r => r.GetComponentsInChildren<Button>(false))
                .Where(b => b.enabled && b.interactable).Select(b => b.name).Distinct().ToList();
            Console.WriteLine("[show] buttons: " + (buttons.Count > 0 ? string.Join(", ", buttons) : "none"));
            foreach (ShownText t in VisibleTexts())
            {
                Console.WriteLine("[show] text " + t.Path + ": " + t.Text.Replace("\n", " "));
            }

            if (GUI.Drawn.Count > 0)
            {
                Console.WriteLine("[show] gui: " + string.Join(", ", GUI.Drawn.Select(d => d.Replace("\n", " "))));
            }
        }
    }
}
