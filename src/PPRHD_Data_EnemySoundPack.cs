/*
 * Asset that maps SoundType values and free-form keys to sound event strings. Misses return an
 * empty string, and the string-based lookups also log an error.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_Data_EnemySoundPack_", menuName = "DALDELOR/Data/PPRHD_Data_EnemySoundPack")]
public class PPRHD_Data_EnemySoundPack : SerializedScriptableObject {
    public enum SoundType {
        Attack,
        Death,
        GetHit,
        Idle,
        Warn,
        Footstep,
        Engage,
        Stunned,
        Jump,
        Land,
        ChasePlayer
    }

    public Dictionary<SoundType, string> Sounds = new();

    public Dictionary<string, string> CustomSounds = new();

    public string TryGetSound(SoundType soundType) {
        // A missing key or a null value yields an empty string, with no log.
        Sounds.TryGetValue(soundType, out var sound);
        return sound ?? "";
    }

    public string TryGetSound(string soundType) {
        // Enum.TryParse without ignoreCase: names are case-sensitive, and numeric strings also
        // parse.
        if (!System.Enum.TryParse<SoundType>(soundType, out var soundTypeEnum)) {
            Debug.LogError($"Invalid sound type {soundType}. Could not convert to SoundTypeEnum.", this);
            return "";
        }

        if (Sounds.TryGetValue(soundTypeEnum, out var sound)) {
            // A key that is present with a null value returns null here, unlike the SoundType
            // overload.
            return sound;
        }

        Debug.LogError($"No sound {soundType} was found in sound pack! (or it has null)", this);
        return "";
    }

    public string TryGetCustomSound(string soundType) {
        if (CustomSounds.TryGetValue(soundType, out var sound)) {
            // As above, a null stored value is returned as null.
            return sound;
        }

        Debug.LogError($"No sound {soundType} was found in custom sound pack! (or it has null)", this);
        return "";
    }
}
