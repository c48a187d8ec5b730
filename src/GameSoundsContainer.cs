/*
 * Serialized asset that maps short event names to FMOD event paths, plus static helpers that split
 * an FMOD event path into a type and a name. GetFmodEventByName accepts either the short name or
 * the full path, and falls back to returning its input.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSoundsContainer", menuName = "DALDELOR/GameSoundsContainer")]
public class GameSoundsContainer : SerializedScriptableObject, IGameSoundsContainer
{
    private const string GENERATED_PATH = "DALDELOR/Scripts/_new/Audio/Generated";

    private const string FILE_TEMPLATE =
@"// ReSharper disable InconsistentNaming
public enum {0}
<
	None = 0,
{1}
>";

    [FMODUnity.BankRef] [SerializeField]
    private string _fmodBankPath;

    [SerializeField]
    private List<FmodEvent> _events;

    [SerializeField]
    private List<EventByType> _eventsByTypes;

    public string GetFmodEventByName(string eventName)
    {
        // Entries are checked in list order, and the first whose name or path equals the input
        // wins.
        foreach (var fmodEvent in _events)
        {
            if (fmodEvent.EventName == eventName || fmodEvent.EventPath == eventName)
                return fmodEvent.EventPath;
        }

        return eventName;
    }

    /// <summary>
    /// например Sfx
    /// </summary>
    public static void GetEventNameAndType(string input, out string name, out string type)
    {
        // Strips "event:/" and takes the first segment as the type: the text before any colon,
        // with the first letter upper case and the rest lower case. Text after that colon and the
        // remaining segments are joined by underscores. Example:
        // "event:/SFX:Player/Footstep/Basic" gives type "Sfx" and name "Player_Footstep_Basic". A
        // one-segment path leaves the name empty.
        name = string.Empty;
        type = string.Empty;

        if (string.IsNullOrEmpty(input))
            return;

        input = input.Replace("event:/", string.Empty);

        var rootElements = input.Split('/');

        if (rootElements.Length == 0)
            return;

        var typeSplit = rootElements[0].Split(':');

        var sfxOrPath = typeSplit[0];

        if (sfxOrPath.Length > 0)
            type = char.ToUpper(sfxOrPath[0]) + sfxOrPath.Substring(1).ToLower();

        if (rootElements.Length <= 1)
            return;

        var parts = new List<string>();

        if (typeSplit.Length > 1 && typeSplit[1].Length > 0)
            parts.Add(typeSplit[1]);

        for (int i = 1; i < rootElements.Length; i++)
            parts.Add(rootElements[i]);

        name = string.Join("_", parts);

        // A purely numeric name gets the type prefix, so "event:/Music/12" gives "Music_12". A
        // name of "007" stays as it is, since 7 prints without the zeros.
        if (int.TryParse(name, out int number) && name == number.ToString())
        {
            name = type + "_" + name;
        }
    }

    /// <summary>
    /// например Sfx
    /// </summary>
    public static void GetEventNameAndTypeSubs(string input, out string name, out string type)
    {
        // Uses the same type rule, but the name is only the last segment. "event:/SFX/Player/Jump"
        // gives "Jump", and a one-segment input takes that segment as its name.
        name = string.Empty;
        type = string.Empty;

        if (string.IsNullOrEmpty(input))
            return;

        input = input.Replace("event:/", string.Empty);

        var rootElements = input.Split('/');

        if (rootElements.Length == 0)
            return;

        var typeSplit = rootElements[0].Split(':');

        var sfxOrPath = typeSplit[0];

        if (sfxOrPath.Length > 0)
            type = char.ToUpper(sfxOrPath[0]) + sfxOrPath.Substring(1).ToLower();

        name = rootElements[^1];

        if (int.TryParse(name, out int number) && name == number.ToString())
            name = type + "_" + name;
    }

    [Serializable]
    public class FmodEvent
    {
        public string EventName;
        public string EventType;
        public string EventPath;
    }

    [Serializable]
    public class EventByType
    {
        public string EventType;
        public List<string> Events = new();
    }
}
