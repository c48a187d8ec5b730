/*
 * Stores one save slot: its type, tag, id, a timestamp and a private copy of the game progress
 * taken once at construction through CopyTo. DateTime is kept in the dateTime string through
 * Unity's serialization callbacks. It is written in the round-trip "o" format before serialization
 * and parsed back after deserialization.
 */
using System;
using System.Globalization;
using Extensions;
using Storage;
using UnityEngine;

namespace Progress
{
    [Serializable]
    public class SavedGame : ISerializationCallbackReceiver
    {
        [SerializeField] private SaveType saveType;
        [SerializeField] private string saveTag;
        /// <summary>
        /// Owned by this save; CopyTo fills it, so later changes to the live progress do not reach
        /// it.
        /// </summary>
        [SerializeField] private GameProgress gameProgress = new GameProgress();
        [SerializeField] private string dateTime;
        [SerializeField] private int id;
        /// <summary>
        /// Defaults to creation time and is replaced with the parsed value after deserialization.
        /// </summary>
        public DateTime DateTime { get; private set; } = DateTime.Now;

        public SaveType SaveType => saveType;
        /// <summary>
        /// Short date and time pattern of the current culture, for display.
        /// </summary>
        public string DateTimeString => DateTime.ToString("g", CultureInfo.CurrentCulture);
        public int Id => id;
        public string SaveTag => saveTag;
        public string ScreenshotName => Id.ToString();

        public string CurrentLevel => gameProgress.CurrentLevel;
        public string LevelToLoad => gameProgress.LevelToLoad;

        public SavedGame(SaveType saveType, string saveTag, IGameProgress gameProgress)
        {
            this.saveType = saveType;
            this.saveTag = saveTag;
            gameProgress.CopyTo(this.gameProgress);

            id = Utils.GenerateSimpleId();
        }

        public string GetSerializedProgress(IJsonSerializer jsonSerializer)
        {
            return jsonSerializer.ToJson(gameProgress, true);
        }

        public void OnBeforeSerialize()
        {
            // The "o" format keeps the full precision and kind, so the parse below restores the
            // same value.
            dateTime = DateTime.ToString("o");
        }

        public void OnAfterDeserialize()
        {
            // A missing or unparseable string gives default(DateTime) instead of throwing.
            DateTime = DateTime.TryParse(dateTime, null, DateTimeStyles.RoundtripKind, out var time) ? time : default;
        }
    }
}
