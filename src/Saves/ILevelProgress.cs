/*
 * Declares the save state of the loaded level. Objects register by guid, ToBeSaved components
 * report being enabled, disabled or destroyed, and guids resolve back to typed savables or are
 * filtered to those still actual. It also carries level stats, the player, level info, and hooks
 * for level start and win.
 */
using Progress;
using System.Collections.Generic;
using UnityEngine;

namespace Saves
{
    public interface ILevelProgress
    {
        string LevelName { get; }
        LevelStats LevelStats { get; }
        GlobalLevelStats GlobalLevelStats { get; }
        IPlayer Player { get; }
        ILevelInfo Info { get;  }
        bool IsSpawningTargetsOnLoad { get; }

        void TryLoadFromSave();
        void Load(SharedCameraPosition sharedCameraPosition);
        T GetSavable<T>(string guid) where T : class;
        IEnumerable<T> GetSavables<T>(IEnumerable<string> guids) where T : class;
        IEnumerable<string> FilterActualSavables(IEnumerable<string> guids);
        /// <summary>
        /// Unlike the guid overload, this one takes target objects and returns a List.
        /// </summary>
        List<string> FilterActualSavables<T>(IEnumerable<T> targets);
        string GetSavableGuidIfActual<T>(T target);
        void Save();

        void OnToBeSavedEnabled(ToBeSaved toBeSaved);
        void OnToBeSavedDisabled(ToBeSaved toBeSaved);
        void OnToBeSavedDestroy(ToBeSaved toBeSaved);
        void RegisterObject(IdentifiedObject identifiedObject);
        void UnregisterIdentifiedObject(string guid);
        bool TryGetObject(string guid, out IdentifiedObject identifiedObject);

        void OnWin(LevelRank rank);
        void ApplyGlobalLevelStats();
        void OnLevelStarted();
    }
}
