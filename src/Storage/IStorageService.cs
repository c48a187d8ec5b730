/*
 * Declares file storage for the game: root, saves, decals and logs paths, saving objects by name
 * right away or deferred with a callback before the save, backups, and loading all saves with an
 * optional filter. Screenshots and minimap textures are stored and loaded per save, the minimap
 * written from raw RGBA32 bytes with explicit width and height.
 */
using Cysharp.Threading.Tasks;
using Progress;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Storage
{
    public interface IStorageService
    {
        string RootPath { get; }
        string SavesPath { get; }
        string DecalsPath { get; }
        string LogsPath { get; }

        void OpenFolder(StorageService.FolderType folderType);

        void Save<T>(string name, T obj, string comment = null) where T : class;
        void SaveDeferred<T>(string name, T obj, System.Action beforeSave = null) where T : class;

        void Backup(string name, string comment = null);
        IEnumerable<SaveFile> LoadAllSaves(string filter = "");
        UniTask SaveScreenshot(string fileName, Texture2D screenshot);
        bool TryLoadScreenshot(SavedGame savedGame, out Sprite screenshot);
        bool TryLoadScreenshot(string fileName, out Sprite screenshot);
        void TryDeleteScreenshot(string fileName);

        bool TryLoadMinimapTexture(SavedGame savedGame, out Texture2D texture);
        /// <summary>
        /// For RGBA32 the byte array should hold width × height × 4 bytes, for example 256 × 256 ×
        /// 4 = 262144.
        /// </summary>
        UniTask SaveMinimapRaw(string fileName, NativeArray<byte> rawRgba32, int width, int height);
        void TryDeleteMinimapTexture(string fileName);

        void SaveTextureAsPNG(Texture2D texture, string path);
        void SaveSpriteAsPNG(Sprite sprite, string path);

        bool TryReadLogs(out string logs);
        void WriteLogs(string logs);
    }
}
