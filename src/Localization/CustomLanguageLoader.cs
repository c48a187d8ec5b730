/*
 * Loads a player-made translation from a JSON file in a folder next to the game's data folder and
 * serves its strings by token. All state lives in static fields that are filled lazily: the first
 * use of any public member that needs data runs EnsureInitialized once, and Reload clears the flag
 * so the file is read again. On load, a README is written into the folder if it is absent. If the
 * JSON file is missing, a template is built from the localization container's English tokens,
 * written to disk and loaded into memory, so the language is available at once with English text.
 * Parse and IO errors are logged and leave the language unavailable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Localization;

public static class CustomLanguageLoader
{
    public const string FOLDER_NAME = "CustomLanguageTranslation";
    public const string FILE_NAME = "MELDEVO_CustomLanguage.json";
    public const string README_FILE_NAME = "README.txt";
    /// <summary>
    /// Set before any loading work starts, so a failed load is not retried until Reload or
    /// ResetOnPlayMode clears it.
    /// </summary>
    private static bool _initialized;
    private static bool _isAvailable;
    private static CustomLanguageMeta _meta;
    private static Dictionary<string, string> _tokens;

    /// <summary>
    /// Clears the cached statics at startup, because statics can outlive a play session, so the
    /// first access afterwards reads the file again.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetOnPlayMode()
    {
        _initialized = false;
        _isAvailable = false;
        _meta = null;
        _tokens = null;
    }

    public static bool IsAvailable
    {
        get
        {
            EnsureInitialized();
            return _isAvailable;
        }
    }

    /// <summary>
    /// Reads the file's isTemplate flag; it is false when nothing was loaded.
    /// </summary>
    public static bool IsTemplate
    {
        get
        {
            EnsureInitialized();
            return _meta != null && _meta.isTemplate;
        }
    }

    public static CustomLanguageMeta Meta
    {
        get
        {
            EnsureInitialized();
            return _meta;
        }
    }

    /// <summary>
    /// Uses nativeName first, then name, and only when metadata exists and is not a template; in
    /// every other case it returns "CUSTOM". For example, an empty nativeName with name "Japanese"
    /// gives "Japanese".
    /// </summary>
    public static string GetDisplayName()
    {
        EnsureInitialized();
        if (_meta != null && !_meta.isTemplate)
        {
            if (!string.IsNullOrEmpty(_meta.nativeName))
            {
                return _meta.nativeName;
            }
            if (!string.IsNullOrEmpty(_meta.name))
            {
                return _meta.name;
            }
        }
        return "CUSTOM";
    }

    /// <summary>
    /// Returns false with a null value whenever no tokens were loaded (platform skip, malformed
    /// file, error). Otherwise it is a plain dictionary lookup, so keys must match exactly,
    /// including case.
    /// </summary>
    public static bool TryGet(string token, out string value)
    {
        EnsureInitialized();
        if (_tokens == null)
        {
            value = null;
            return false;
        }
        return _tokens.TryGetValue(token, out value);
    }

    /// <summary>
    /// Only clears the flag; EnsureInitialized then resets every field itself before reading, so no
    /// stale tokens survive a failed reload.
    /// </summary>
    public static void Reload()
    {
        _initialized = false;
        EnsureInitialized();
    }

    public static string GetExpectedFilePath()
    {
        // Uses the parent of Application.dataPath. For example, ".../Game/Game_Data" becomes
        // ".../Game/CustomLanguageTranslation/MELDEVO_CustomLanguage.json". These names are
        // written out here, in GetFolderPath and in the constants, so a rename must change all
        // three.
        return Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? string.Empty, "CustomLanguageTranslation", "MELDEVO_CustomLanguage.json");
    }

    /// <summary>
    /// Same parent folder as GetExpectedFilePath, without the file name.
    /// </summary>
    public static string GetFolderPath()
    {
        return Path.Combine(Path.GetDirectoryName(Application.dataPath) ?? string.Empty, "CustomLanguageTranslation");
    }

    /// <summary>
    /// True only when the environment variable "SteamDeck" is exactly "1"; in that case no file,
    /// README or template is touched.
    /// </summary>
    private static bool IsConsoleLikePlatform()
    {
        return Environment.GetEnvironmentVariable("SteamDeck") == "1";
    }

    /// <summary>
    /// The order matters: fields are reset first, the README and folder are created before the file
    /// check, and a missing file takes the template path, which fills the fields itself. On the
    /// read path, _isAvailable becomes true only after tokens are built, so any exception before
    /// that leaves the language unavailable.
    /// </summary>
    private static void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        _isAvailable = false;
        _meta = null;
        _tokens = null;
        
        if (IsConsoleLikePlatform())
        {
            return;
        }
        
        try
        {
            string expectedFilePath = GetExpectedFilePath();
            TryWriteReadme(Path.GetDirectoryName(expectedFilePath));
            // The template path returns here; TryGenerateTemplate sets _meta, _tokens and
            // _isAvailable when it succeeds.
            if (!File.Exists(expectedFilePath))
            {
                TryGenerateTemplate(expectedFilePath);
                return;
            }
            CustomLanguageFile customLanguageFile = JsonUtility.FromJson<CustomLanguageFile>(File.ReadAllText(expectedFilePath));
            // A null result gets its own warning and leaves the language unavailable; exceptions
            // thrown by the parser are handled by the catch below instead.
            if (customLanguageFile == null)
            {
                Debug.LogWarning("[CustomLanguage] Failed to parse \"" + expectedFilePath + "\" \u2014 JSON is malformed.");
                return;
            }
            // Missing meta becomes a default object, so later reads of _meta fields cannot hit
            // null; its isTemplate is false, so the log below takes the non-template branch.
            _meta = customLanguageFile.meta ?? new CustomLanguageMeta();
            // A missing token list gives an empty but non-null dictionary, so TryGet returns false
            // per key rather than failing for all of them.
            _tokens = new Dictionary<string, string>(customLanguageFile.tokens?.Count ?? 0);
            if (customLanguageFile.tokens != null)
            {
                foreach (CustomLanguageEntry item in customLanguageFile.tokens)
                {
                    if (!string.IsNullOrEmpty(item.key))
                    {
                        // Entries with an empty key are dropped, and a null value becomes an empty
                        // string. Duplicate keys keep the last entry: two "continue" entries with
                        // values "A" then "B" leave "B".
                        _tokens[item.key] = item.value ?? string.Empty;
                    }
                }
            }
            // Template files still count as available; in this class isTemplate only changes the
            // display name and the log message.
            _isAvailable = true;
            if (_meta.isTemplate)
            {
                Debug.Log($"[CustomLanguage] Loaded template file at \"{expectedFilePath}\" \u2014 {_tokens.Count} tokens. Translate values and set meta.isTemplate to false to use a custom display name.");
            }
            else
            {
                Debug.Log($"[CustomLanguage] Loaded \"{_meta.name}\" by {_meta.author} (v{_meta.version}, gameVersion {_meta.gameVersion}) — {_tokens.Count} tokens");
            }
        }
        catch (Exception ex)
        {
            // Logs the full exception; any fields assigned before the failure stay as they are
            // until the next reload.
            Debug.LogError($"[CustomLanguage] Error loading custom translation: {ex}");
        }
    }

    /// <summary>
    /// Creates the folder if needed and writes the README only when none exists, so a README edited
    /// by the player is never overwritten. Failures are logged as warnings and do not stop the
    /// translation from loading.
    /// </summary>
    private static void TryWriteReadme(string folder)
    {
        try
        {
            if (!string.IsNullOrEmpty(folder))
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                string path = Path.Combine(folder, "README.txt");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, BuildReadmeContent());
                    Debug.Log("[CustomLanguage] Wrote README at \"" + path + "\".");
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("[CustomLanguage] Could not write README: " + ex.Message);
        }
    }

    /// <summary>
    /// Fixed help text with CRLF line endings. It only reaches disk when no README exists, so edits
    /// here do not update folders that already have one.
    /// </summary>
    private static string BuildReadmeContent()
    {
        return "\r\n**************\r\n\r\nATTENTION!!! \r\n================\r\nSET !!! isTemplate !!! FlAG TO !!! FALSE !!! TO ENABLE YOUR TRANSLATION! \r\nOVERWISE YOU WILL SEE THE ENGLISH TEXT INSTEAD OF YOUR CUSTOM TRANSLATION!\r\n\r\n**************\r\n\r\n1. HOW TO USE?\r\n================\r\n1. edit meldevo_customlanguage.json (just translate the values).\r\n2. set isTemplate to false to enable translation\r\n3. launch the game.\r\n4. options -> language. your translation appears in the dropdown\r\n5. select it. switches immediately.\r\n\r\n2. HOW TO SHARE?\r\n================\r\ngive other players just the meldevo_customlanguage.json file. they drop it into their own CustomLanguageTranslation folder and it works.\r\n\r\n3. ADD INFO\r\n================\r\n3.1 TRANSLATION RULES\r\n- keep keys exactly as they are (\"menu_play\", not \"Menu Play\"). game looks up by key. rename it and the line stops working\r\n- keep all placeholders intact. if english is:\r\n       \"You found {0} of {1}\"\r\n  {0} and {1} must stay, in any order:\r\n       \"Du hast {0} von {1} gefunden\"\r\n  remove or break them (e.g. \"{0 broken\") and the line falls back to the raw key (e.g. \"hud_pickup_count\") so you can spot it\r\n- keep <tags> intact. <player_name>, <gamekey_jump> etc. are replaced at runtime. don't translate the contents\r\n- newlines: use \\n inside the string, e.g. \"Line one\\nLine two\"\r\n- missing keys: untranslated keys show as the raw key name in-game (e.g. \"weapon_pistol_desc\")\r\n\r\n3.2 name VS nativeName\r\nname - is language name in English. e.g. \"Japanese\".\r\nnativeName - is language name in the language itself \"日本語\". This will be shown in the language selector.\r\n\r\n3.2. NEW KEYS?\r\nif the game updates and adds new keys, your file just misses them (they show as raw names in-game). \r\nto get a fresh template:\r\n1. back up your meldevo_customlanguage.json.\r\n2. delete it from this folder.\r\n3. launch the game once - a new template is generated with the latest keys.\r\n4. merge your translations from the backup into the new file.\r\n\r\n3.3 SHOWING ENGLISH STILL BUT I EDITED THE FILE?\r\nunfortunately the are a few duplicates of same keys in the file. \"continue\",\"options\" and probably others.\r\nyou need to copy your translations for all of these. Ctrl+F and copy-paste...\r\nWhy its like that? Cuz making games sometimes is a mess of a process... sorry...\r\n\r\n3.3 ALL  TRANSLATE TEXT SHOWS RAW KEY NAMES???\r\nkeys in your file don't match the game's keys. don't rename them\r\n\r\n3.4 I SEE SQUARES INSTEAD OF CHARACTERS???\r\nProbably current font doesn't include those glyphs. Ask me (Robin(STUDIO_DEV)) on official game's discord to add them. https://community.example/invite\r\n\r\n:-)\r\n";
    }

    /// <summary>
    /// Needs the localization service's container; without it, a warning is logged and the language
    /// stays unavailable. The file is written before the in-memory state is set, so a failed write
    /// leaves nothing loaded.
    /// </summary>
    private static void TryGenerateTemplate(string path)
    {
        try
        {
            ILocalizationContainer localizationContainer = LocalizationService.LocalizationContainer;
            if (localizationContainer == null)
            {
                Debug.LogWarning("[CustomLanguage] LocalizationContainer is not available — cannot generate template.");
                return;
            }
            // The English key order is kept in the written file; duplicate keys are written as
            // separate entries.
            List<KeyValuePair<string, string>> allEnglishTokens = localizationContainer.GetAllEnglishTokens();
            CustomLanguageFile customLanguageFile = new CustomLanguageFile
            {
                meta = new CustomLanguageMeta
                {
                    name = "Custom Translation",
                    nativeName = "Custom Translation",
                    author = string.Empty,
                    version = "1.0",
                    gameVersion = Application.version,
                    isTemplate = true
                },
                tokens = new List<CustomLanguageEntry>(allEnglishTokens.Count)
            };
            foreach (KeyValuePair<string, string> englishToken in allEnglishTokens)
            {
                customLanguageFile.tokens.Add(new CustomLanguageEntry
                {
                    key = englishToken.Key,
                    value = englishToken.Value
                });
            }
            // Repeats the folder creation from TryWriteReadme, so this method still works when
            // called on its own.
            string directoryName = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            string contents = JsonUtility.ToJson(customLanguageFile, prettyPrint: true);
            File.WriteAllText(path, contents);
            // Loads the in-memory state with the same empty-key and null-value rules as the read
            // path, so the first run serves the English values as custom tokens.
            _meta = customLanguageFile.meta;
            _tokens = new Dictionary<string, string>(customLanguageFile.tokens.Count);
            foreach (CustomLanguageEntry token in customLanguageFile.tokens)
            {
                if (!string.IsNullOrEmpty(token.key))
                {
                    _tokens[token.key] = token.value ?? string.Empty;
                }
            }
            _isAvailable = true;
            Debug.Log($"[CustomLanguage] Generated template at \"{path}\" with {customLanguageFile.tokens.Count} tokens. Translate values and set meta.isTemplate to false to use a custom display name.");
        }
        catch (Exception ex)
        {
            // Any exception here, including a failed write, leaves _isAvailable false.
            Debug.LogError($"[CustomLanguage] Error generating template: {ex}");
        }
    }
}
