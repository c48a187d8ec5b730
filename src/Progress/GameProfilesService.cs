/*
 * Loads the player's game profiles from storage when the proto config does not ask to reset all
 * character progress, and falls back to one new profile named from the core game setup when none
 * were loaded. Every profile is then injected, and one is marked current. Zenject calls Construct
 * once after field injection. It prepares the game progress, keeps this object alive across scene
 * loads, builds the profile list and then picks the current profile, so the list is never empty by
 * the time First() runs. Save and BackupProfile pass work to the storage service under a file name
 * from GetProfileSaveFileName, which returns "save1" for every profile.
 */
using System.Collections.Generic;
using System;
using Storage;
using UnityEngine;
using Zenject;
using Progress;
using Proto;
using System.Linq;

namespace Progress
{
    public class GameProfilesService : MonoBehaviour, IGameProfilesService
    {
        /// <summary>
        /// Prefix passed to LoadAllSaves to select which stored saves are read as profiles.
        /// </summary>
        public const string SAVE_PREFIX = "save";

        [Inject] private IStorageService _storageService;
        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private ICoreGameSetup _coreGameSetup;
        [Inject] private ILogService _logService;
        [Inject] private DiContainer _diContainer;
        [Inject] private ProtoConfig _protoConfig;

        [SerializeField] private List<GameProfile> _gameProfiles = new List<GameProfile>();

        public IGameProfile Current { get; private set; }
        public IEnumerable<IGameProfile> GameProfiles => _gameProfiles;

        [Inject]
        private void Construct(IGameProgress gameProgress)
        {
            // Fills the [Inject] fields of the game progress instance that Zenject handed to this
            // method.
            _diContainer.Inject(gameProgress);

            DontDestroyOnLoad(gameObject);
            // Moves the object to the scene root.
            transform.SetParent(null);

            InitializeGameProfiles();
            // Prefers the profile already flagged current in its saved data; otherwise takes the
            // first one, which always exists after InitializeGameProfiles.
            SetCurrentProfile(_gameProfiles.FirstOrDefault(p => p.IsCurrent) ?? _gameProfiles.First());
        }

        private void SetCurrentProfile(IGameProfile profile)
        {
            // Same reference means nothing changes, so the flags on every profile are left as they
            // are.
            if (Current == profile)
            {
                return;
            }

            Current = profile;
            foreach (var saveProfile in _gameProfiles)
            {
                // Matches by Guid rather than by reference, so a profile equal in Guid to the
                // argument is flagged current and all others are cleared.
                saveProfile.SetCurrentState(saveProfile.Guid == profile.Guid);
            }
        }

        private void InitializeGameProfiles()
        {
            // With the reset flag on, no saves are read, so the count check below always creates a
            // fresh profile.
            if (!_protoConfig.ResetAllCharacterProgress)
            {
                var saves = _storageService.LoadAllSaves(SAVE_PREFIX);
                foreach (var save in saves)
                {
                    var profile = new GameProfile("");
                    // Builds with an empty name and lets the saved JSON overwrite the fields;
                    // fields missing from the JSON keep constructor values.
                    _jsonSerializer.FromJsonOverwrite(save.Data, profile);
                    _gameProfiles.Add(profile);
                }
            }

            if (_gameProfiles.Count == 0)
            {
                var profile = new GameProfile(_coreGameSetup.ProfileName);
                _gameProfiles.Add(profile);
            }

            foreach (var profile in _gameProfiles)
            {
                // Runs after the fallback is added, so loaded, newly created and inspector-listed
                // profiles all receive their dependencies.
                _diContainer.Inject(profile);
            }
        }

        public void Save(IGameProfile profile, Action beforeSave = null)
        {
            var saveFileName = GetProfileSaveFileName(profile);
            // The storage service decides when the write happens; beforeSave is handed to it
            // unchanged and may be null.
            _storageService.SaveDeferred(saveFileName, profile, beforeSave);
        }

        public void BackupProfile(IGameProfile profile, Exception exception = null)
        {
            var fileName = GetProfileSaveFileName(profile);
            // Exception may be null; the log service turns it into the text stored alongside the
            // backup.
            var info = _logService.GetExceptionMessage(exception);
            _storageService.Backup(fileName, info);
        }

        private static string GetProfileSaveFileName(IGameProfile profile)
        {
            return "save1";
        }
    }
}
