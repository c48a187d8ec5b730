/*
 * Manages the game's files under the persistent data path: JSON saves, PNG screenshots and
 * minimaps, and a log file. The static constructor builds the folder map first. The injected
 * CheckFolders then creates the folders, hooks the quit event and pulls newer Steam Cloud copies
 * into the saves folder. Saves, image writes and deletions queue behind one static semaphore, run
 * file I/O on the thread pool and then mirror save-folder files to the cloud on the main thread.
 * Each pending operation bumps the shared _pendingWrites counter, and the quit hook delays exit
 * until that counter drains or FLUSH_TIMEOUT seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Extensions;
using Options;
using Progress;
using Saves;
using Storage;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Zenject;
using Object = UnityEngine.Object;

namespace Storage
{
    public class StorageService : IStorageService
    {
        private const string DATA_EXTENSION = "json";
        private const string SCREENSHOT_EXTENSION = "png";

        [Inject] private IJsonSerializer _jsonSerializer;
        [Inject] private DevOptions _devOptions;
        [Inject(Optional = true)] private ISteamCloud _steamCloud;

        /// <summary>
        /// Sprites keyed by file name without extension. Entries are added on save or first load
        /// and destroyed in TryDeleteScreenshot.
        /// </summary>
        private readonly Dictionary<string, Sprite> _cachedScreenshots = new ();

        /// <summary>
        /// Static with a count of one, so across all instances only one disk write, encode or
        /// delete runs at a time.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _writeLock = new (1, 1);
        /// <summary>
        /// Counts queued or running async writes, deletes and scheduled deferred saves. It is
        /// changed only through Interlocked and read by the quit hook.
        /// </summary>
        private static int _pendingWrites;
        /// <summary>
        /// Set once quitting has been postponed. The Application.Quit issued later re-raises
        /// wantsToQuit, and this flag lets that second call return true.
        /// </summary>
        private static bool _isQuitting;
        private const float FLUSH_TIMEOUT = 5f;
        /// <summary>
        /// The most recently injected instance, which the static quit hook uses to flush deferred
        /// saves.
        /// </summary>
        private static StorageService _instance;

        public string RootPath => _folders[FolderType.Root];
        public string SavesPath => _folders[FolderType.Saves];
        public string DecalsPath => _folders[FolderType.Decals];
        public string LogsPath => _folders[FolderType.Logs];

        /// <summary>
        /// Runs before any instance exists, so the static GetSaveFiles and GetFilePath can rely on
        /// _folders.
        /// </summary>
        static StorageService()
        {
            InitPaths();
        }

        /// <summary>
        /// Zenject calls this after field injection, so _steamCloud is already set here. Removing
        /// before adding keeps exactly one quit handler if more than one instance is injected.
        /// </summary>
        [Inject]
        private void CheckFolders()
        {
            _instance = this;
            Application.wantsToQuit -= FlushBeforeQuit;
            Application.wantsToQuit += FlushBeforeQuit;
            foreach (var folderPath in _folders.Values)
                CheckFolderExistence(folderPath);

            SyncCloudToLocal();
        }

        /// <summary>
        /// Overwrites a local file only if it is absent or the cloud timestamp is strictly newer.
        /// For example, cloud 10:05 against local 10:00 is copied, while equal times keep the local
        /// file. Any exception stops the remaining files and is only logged.
        /// </summary>
        private void SyncCloudToLocal()
        {
            if (_steamCloud == null || !_steamCloud.IsAvailable)
                return;

            try
            {
                foreach (var fileName in _steamCloud.Files)
                {
                    if (string.IsNullOrEmpty(fileName) || fileName.Contains("backup"))
                        continue;

                    var localPath = Path.Combine(SavesPath, fileName);
                    // Converted to UTC so the comparison with GetLastWriteTimeUtc is made in the
                    // same time zone.
                    var cloudTime = _steamCloud.FileTime(fileName).ToUniversalTime();
                    var hasLocal = File.Exists(localPath);
                    var localTime = hasLocal ? File.GetLastWriteTimeUtc(localPath) : DateTime.MinValue;

                    if (hasLocal && cloudTime <= localTime)
                        continue;

                    if (!_steamCloud.TryRead(fileName, out var bytes))
                        continue;

                    // A cloud name may contain subfolders, so the matching local directory is
                    // created before writing.
                    var directory = Path.GetDirectoryName(localPath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    File.WriteAllBytes(localPath, bytes);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Only save-folder files without "backup" in their name are mirrored. The cloud name is
        /// name.extension, such as "slot1.json", which is the same relative name SyncCloudToLocal
        /// later maps back under SavesPath. The TryWrite result is ignored.
        /// </summary>
        private void PushToCloud(FolderType folderType, string name, string extension, byte[] bytes)
        {
            if (folderType != FolderType.Saves)
                return;

            if (_steamCloud == null || !_steamCloud.IsAvailable)
                return;

            if (name.IsNullOrEmpty() || name.Contains("backup"))
                return;

            using (SaveProfilerMarkers.SteamPush.Auto())
                _steamCloud.TryWrite($"{name}.{extension}", bytes);
        }

        /// <summary>
        /// Unlike PushToCloud there is no folder check; it is reached from DeleteFileAsync after
        /// the local delete attempt.
        /// </summary>
        private void DeleteFromCloud(string name, string extension)
        {
            if (_steamCloud == null || !_steamCloud.IsAvailable)
                return;

            if (name.IsNullOrEmpty())
                return;

            using (SaveProfilerMarkers.SteamDelete.Auto())
                _steamCloud.Delete($"{name}.{extension}");
        }

        public void OpenFolder(FolderType folderType)
        {
            if (_folders.TryGetValue(folderType, out var path))
                OpenFolder(path, true);
        }

        /// <summary>
        /// Serializes on the calling thread and prepends the optional comment as a "// " line. The
        /// write is fire-and-forget, so the file may not be on disk yet when this returns.
        /// </summary>
        public void Save<T>(string name, T obj, string comment = null) where T : class
        {
            string data;
            using (SaveProfilerMarkers.ToJson.Auto())
                data = _jsonSerializer.ToJson(obj, false);
            if (!comment.IsNullOrEmpty())
                data = $"// {comment}\n{data}";
            TryWrite(FolderType.Saves, name, data);
        }

        // Откладывает сохранение до следующего кадра: повторные вызовы с тем же
        // `name` до flush только заменяют сохраняемое действие. Сериализация JSON
        // выполняется при flush на главном потоке.
        private readonly Dictionary<string, Action> _deferredSaves = new ();

        /// <summary>
        /// Debounces per name. The first call schedules one flush for the next frame and counts one
        /// pending write. Later calls before that frame only swap the closure, so only the latest
        /// obj is saved, once, with its beforeSave run immediately before serialization.
        /// </summary>
        public void SaveDeferred<T>(string name, T obj, Action beforeSave = null) where T : class
        {
            var alreadyPending = _deferredSaves.ContainsKey(name);
            _deferredSaves[name] = () =>
            {
                beforeSave?.Invoke();
                Save(name, obj);
            };

            // Таймер на последующие вызовы не запускаем — он уже крутится
            // с момента первого вызова, FlushDeferred подхватит апдейт в
            // том же лямбде.
            if (alreadyPending)
                return;

            // Counted before scheduling so a quit request in the same frame already sees the
            // pending save; FlushDeferredNextFrame's finally block balances it.
            Interlocked.Increment(ref _pendingWrites);
            FlushDeferredNextFrame(name).Forget();
        }

        private async UniTaskVoid FlushDeferredNextFrame(string name)
        {
            try
            {
                // The finally block decrements even if the await is cancelled or the flush throws,
                // so the quit hook cannot wait on a stale count.
                await UniTask.NextFrame();
                FlushDeferred(name);
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWrites);
            }
        }

        private void FlushDeferred(string name)
        {
            // Returns quietly when the entry was already flushed, for example by FlushAllDeferred
            // at quit, which makes the next-frame call a no-op.
            if (!_deferredSaves.Remove(name, out var action))
                return;

            using (SaveProfilerMarkers.DeferredWrite.Auto())
            {
                try
                {
                    // Save starts its own WriteBytesAsync, which increments _pendingWrites again
                    // before this deferred entry's count is released.
                    action();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Принудительный flush — вызывается при выходе из игры, чтобы
        // дебаунс-таймер не потерял последнее состояние. Таймер дополнительный
        // не инкрементит, поэтому флаг _pendingWrites уже отслеживает
        // таймер-кадр.
        private void FlushAllDeferred()
        {
            // The keys are copied first because FlushDeferred removes entries while the loop runs.
            foreach (var name in _deferredSaves.Keys.ToList())
            {
                FlushDeferred(name);
            }
        }

        //retrocycle_save_LastStand_0027 nowdate format yyMMddHHmmss
        public void Backup(string name, string comment = null)
        {
            // The name is matched as a substring of the full path, and the order follows
            // Directory.GetFiles.
            var oldSaveFile = GetSaveFiles(name).FirstOrDefault();
            if (!string.IsNullOrEmpty(oldSaveFile))
            {
                try
                {
                    var backupFileName = oldSaveFile.Replace(".json", $"_backup_{DateTime.Now:yyMMddHHmmss}.json");
                    var content = File.ReadAllText(oldSaveFile);
                    if (!string.IsNullOrEmpty(comment))
                    {
                        comment = comment.Replace("Rethrow as Exception:\n", string.Empty).Replace("\n", " <--\n// ");
                        content = "// " + comment + "\n\n" + content;
                    }
                    File.WriteAllText(backupFileName, content);
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Failed to backup save file: " + name, e));
                    return;
                }
            }
            else
            {
                Debug.LogError("Save file not found: " + name);
            }
        }

        /// <summary>
        /// Lazy: files are read only when the result is enumerated. Paths containing "backup" are
        /// skipped, and Name keeps the .json extension.
        /// </summary>
        public IEnumerable<SaveFile> LoadAllSaves(string filter = "")
        {
            return GetSaveFiles(filter)
                .Where(path => !path.Contains("backup"))
                .Select(path => new SaveFile
                {
                    Name = Path.GetFileName(path),
                    Data = File.ReadAllText(path)
                });
        }

        /// <summary>
        /// Searches every subfolder of Saves, and filter is a substring test on the full path; an
        /// empty or null filter returns all files.
        /// </summary>
        private static IEnumerable<string> GetSaveFiles(string filter = "")
        {
            return Directory
                .GetFiles(_folders[FolderType.Saves], "*.json", SearchOption.AllDirectories)
                .Where(path => filter.IsNullOrEmpty() || path.Contains(filter));
        }

        /// <summary>
        /// The sprite is cached at once, so TryLoadScreenshot succeeds before the PNG exists.
        /// Dictionary.Add throws if fileName is already cached, and the returned task completes
        /// after the write and cloud push, with errors logged rather than thrown.
        /// </summary>
        public UniTask SaveScreenshot(string fileName, Texture2D screenshot)
        {
            var sprite = CreateSprite(screenshot);
            _cachedScreenshots.Add(fileName, sprite);
            // Снапшот пикселей на главном потоке до переключения на thread pool —
            // кодирование в PNG идёт уже по этой копии.
            var raw = screenshot.GetRawTextureData();
            var width = (uint)screenshot.width;
            var height = (uint)screenshot.height;
            var format = screenshot.graphicsFormat;
            return EncodeAndWriteAsync(FolderType.Saves, fileName, SCREENSHOT_EXTENSION,
                () => ImageConversion.EncodeArrayToPNG(raw, format, width, height));
        }

        public bool TryLoadScreenshot(SavedGame savedGame, out Sprite screenshot) =>
            TryLoadScreenshot(savedGame.ScreenshotName, out screenshot);

        public bool TryLoadScreenshot(string fileName, out Sprite screenshot)
        {
            // On a cache miss TryGetValue leaves screenshot null, so a failed decode below still
            // returns false.
            if (_cachedScreenshots.TryGetValue(fileName, out screenshot))
                return true;

            var path = Path.Combine(SavesPath, fileName + ".png");

            if (!File.Exists(path))
                return false;

            var data = File.ReadAllBytes(path);
            // This 2x2 texture is a placeholder that LoadImage resizes to the decoded image.
            var texture = new Texture2D(2, 2);
            if (ImageConversion.LoadImage(texture, data))
            {
                screenshot = CreateSprite(texture);
                _cachedScreenshots.Add(fileName, screenshot);
            }

            return screenshot != null;
        }

        /// <summary>
        /// Кодирует RGBA32-буфер в PNG на thread pool и пишет на диск.
        /// </summary>
        /// <param name="fileName">Имя без расширения — суффикс <c>_minimap_progress</c> добавится внутри.</param>
        /// <param name="rawRgba32">Сырой RGBA32 буфер (вызывающий отвечает за <c>.Dispose()</c>).</param>
        public UniTask SaveMinimapRaw(string fileName, NativeArray<byte> rawRgba32, int width, int height)
        {
            // Encoding runs later on the thread pool inside the lock, so rawRgba32 must stay
            // allocated until the returned task completes.
            return EncodeAndWriteAsync(FolderType.Saves, fileName + "_minimap_progress", SCREENSHOT_EXTENSION,
                () =>
                {
                    using var encoded = ImageConversion.EncodeNativeArrayToPNG(
                        rawRgba32, GraphicsFormat.R8G8B8A8_UNorm, (uint)width, (uint)height);
                    // Copied to a managed array because the encoded NativeArray is disposed when
                    // the lambda ends.
                    return encoded.ToArray();
                });
        }

        public bool TryLoadMinimapTexture(SavedGame savedGame, out Texture2D screenshot) =>
            TryLoadMinimapTexture(savedGame.ScreenshotName, out screenshot);

        /// <summary>
        /// Nothing is cached, so every successful call creates a new linear RGBA32 texture without
        /// mipmaps, owned by the caller. On any failure returnTexture stays null.
        /// </summary>
        public bool TryLoadMinimapTexture(string fileName, out Texture2D returnTexture)
        {
            returnTexture = null;
            var path = Path.Combine(SavesPath, fileName + "_minimap_progress.png");
            if (!File.Exists(path)) return false;
            var data = File.ReadAllBytes(path);
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
            if (!ImageConversion.LoadImage(texture, data))
                return false;
            texture.filterMode = FilterMode.Point;
            // Clamp (не Repeat) — иначе видно, как соседняя плитка «прислоняется»
            // к этой из-за бликования на границе UV.
            texture.wrapMode = TextureWrapMode.Clamp;
            returnTexture = texture;
            return true;
        }

        private static Sprite CreateSprite(Texture2D texture)
        {
            // Covers the whole texture with a centred pivot.
            var rect = new Rect(0, 0, texture.width, texture.height);
            var pivot = new Vector2(0.5f, 0.5f);

            return Sprite.Create(texture, rect, pivot);
        }

        public void TryDeleteMinimapTexture(string fileName)
        {
            // No warning is logged when the minimap is absent. The cloud delete still runs after
            // the local attempt.
            DeleteFileAsync(FolderType.Saves, fileName + "_minimap_progress", SCREENSHOT_EXTENSION, warnIfMissing: false).Forget();
        }

        public void TryDeleteScreenshot(string fileName)
        {
            if (_cachedScreenshots.TryGetValue(fileName, out var sprite))
            {
                // The texture is destroyed along with the sprite because this service created both
                // in CreateSprite.
                Object.Destroy(sprite.texture);
                Object.Destroy(sprite);
                _cachedScreenshots.Remove(fileName);
            }

            DeleteFileAsync(FolderType.Saves, fileName, SCREENSHOT_EXTENSION, warnIfMissing: true).Forget();
        }

        public void SaveTextureAsPNG(Texture2D texture, string path)
        {
            if (texture == null)
            {
                Debug.LogError("Texture is null!");
                return;
            }

            // Goes through GetPixels, so the source must be CPU-readable. The synchronous write
            // uses path exactly as given and bypasses the lock and the cloud.
            var cachedTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
            var pixels = texture.GetPixels();
            cachedTexture.SetPixels(pixels);
            cachedTexture.Apply();
            var bytes = cachedTexture.EncodeToPNG();
            if (bytes != null) File.WriteAllBytes(path, bytes);
        }

        public void SaveSpriteAsPNG(Sprite sprite, string path)
        {
            if (sprite == null)
            {
                Debug.LogError("Sprite is null!");
                return;
            }

            var texture = sprite.texture;
            var newTexture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
            // Reads only the sprite's textureRect region, so a sprite packed in an atlas is
            // cropped out of the shared texture.
            var pixels = texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y,
                (int)sprite.textureRect.width, (int)sprite.textureRect.height);
            newTexture.SetPixels(pixels);
            newTexture.Apply();
            SaveTextureAsPNG(newTexture, path);
        }

        /// <summary>
        /// Returns false with an empty string both when the file is missing and when reading fails.
        /// </summary>
        public bool TryReadLogs(out string logs)
        {
            var path = Path.Combine(LogsPath, "logs.txt");
            if (File.Exists(path))
            {
                try
                {
                    logs = File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    logs = string.Empty;
                    return false;
                }

                return true;
            }

            logs = string.Empty;
            return false;
        }

        public void WriteLogs(string logs)
        {
            var path = Path.Combine(LogsPath, "logs.txt");
            try
            {
                // Replaces the whole file each time. The Logs folder was created in CheckFolders.
                File.WriteAllText(path, logs);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private static void OpenFolder(string path, bool createIfNotExists)
        {
            if (createIfNotExists)
                CheckFolderExistence(path);

            OpenPath(path);
        }

        private static void OpenPath(string path)
        {
            Application.OpenURL("file://" + path);
        }

        private static void CheckFolderExistence(string path)
        {
            if (path.IsNullOrEmpty())
                return;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Текстовая запись: текст кодируется в UTF-8 на главном потоке,
        /// сама запись — на threadpool через `File.WriteAllBytes`. Fire-and-forget —
        /// ошибки логаются внутри `WriteBytesAsync`; вызывающий код
        /// не ожидает завершения.
        /// </summary>
        private void TryWrite(FolderType folderType, string name, string text)
        {
            byte[] bytes;
            using (SaveProfilerMarkers.GetBytes.Auto())
                bytes = System.Text.Encoding.UTF8.GetBytes(text);
            WriteBytesAsync(folderType, name, bytes, DATA_EXTENSION).Forget();
        }

        // File.WriteAllBytes — синхронный вызов, поэтому запись вынесена на
        // thread pool; _writeLock сериализует все записи на диск.
        private async UniTaskVoid WriteBytesAsync(FolderType folderType, string name, byte[] bytes, string extension)
        {
            // Counted before waiting on the lock, so writes still queued behind another write also
            // hold the quit back.
            var path = GetFilePath(folderType, name, extension);
            Interlocked.Increment(ref _pendingWrites);
            try
            {
                await _writeLock.WaitAsync();
                try
                {
                    // The byte array is shared with the later cloud push, which reads it only
                    // after this write completes.
                    await UniTask.RunOnThreadPool(() => File.WriteAllBytes(path, bytes));
                }
                finally
                {
                    _writeLock.Release();
                }

                // The cloud push runs back on the main thread. If the disk write threw, the catch
                // block skips the push.
                await UniTask.SwitchToMainThread();
                PushToCloud(folderType, name, extension, bytes);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWrites);
            }
        }

        private async UniTaskVoid DeleteFileAsync(FolderType folderType, string name, string extension, bool warnIfMissing)
        {
            var path = GetFilePath(folderType, name, extension);
            Interlocked.Increment(ref _pendingWrites);
            try
            {
                await _writeLock.WaitAsync();
                try
                {
                    // The lambda checks existence and deletes on the thread pool. A missing file
                    // logs a warning only when warnIfMissing is set.
                    await UniTask.RunOnThreadPool(() =>
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                        else if (warnIfMissing)
                            Debug.LogWarning("Screenshot not found: " + path);
                    });
                }
                finally
                {
                    _writeLock.Release();
                }

                await UniTask.SwitchToMainThread();
                // Attempted even when no local file existed, so a cloud-only copy is still
                // removed.
                DeleteFromCloud(name, extension);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWrites);
            }
        }

        /// <summary>
        /// Кодирует произвольный <paramref name="encode"/> (на thread pool) и
        /// пишет сырые байты. `encode` захватывает копию пикселей в main thread
        /// заранее, поэтому обращение к Unity-текстуре из worker-потока не
        /// требуется. Ошибки логаются.
        /// </summary>
        private async UniTask EncodeAndWriteAsync(FolderType folderType, string name, string extension, Func<byte[]> encode)
        {
            var path = GetFilePath(folderType, name, extension);
            Interlocked.Increment(ref _pendingWrites);
            try
            {
                byte[] png = null;
                await _writeLock.WaitAsync();
                try
                {
                    await UniTask.RunOnThreadPool(() =>
                    {
                        png = encode();
                        File.WriteAllBytes(path, png);
                    });
                }
                finally
                {
                    _writeLock.Release();
                }

                await UniTask.SwitchToMainThread();
                PushToCloud(folderType, name, extension, png);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                Interlocked.Decrement(ref _pendingWrites);
            }
        }

        /// <summary>
        /// Returning false cancels this quit request. Deferred saves are flushed first, which
        /// starts writes and raises the counter; if nothing is pending, quitting proceeds at once.
        /// </summary>
        private static bool FlushBeforeQuit()
        {
            if (_isQuitting)
                return true;

            _instance?.FlushAllDeferred();
            if (_pendingWrites <= 0)
                return true;

            _isQuitting = true;
            WaitForWritesAndQuit().Forget();
            return false;
        }

        private static async UniTaskVoid WaitForWritesAndQuit()
        {
            // Uses unscaled real time, so a paused or slowed timeScale does not stretch the
            // five-second limit.
            var deadline = Time.realtimeSinceStartup + FLUSH_TIMEOUT;
            while (_pendingWrites > 0 && Time.realtimeSinceStartup < deadline)
                await UniTask.Yield();

            if (_pendingWrites > 0)
                Debug.LogWarning($"Quit flush timed out with {_pendingWrites} pending writes");

            // Re-raises wantsToQuit, and FlushBeforeQuit now returns true because _isQuitting is
            // set.
            Application.Quit();
        }

        /// <summary>
        /// Читает сериализованный контент по имени файла (без расширения).
        /// Синхронный.
        /// </summary>
        private bool TryRead(FolderType folderType, string name, out string text)
        {
            var path = GetFilePath(folderType, name, DATA_EXTENSION);
            if (File.Exists(path))
            {
                try
                {
                    text = File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    text = string.Empty;
                }
            }
            else
            {
                text = string.Empty;
            }

            return !text.IsNullOrEmpty();
        }

        /// <summary>
        /// The empty initializer is replaced by InitPaths in the static constructor.
        /// </summary>
        private static Dictionary<FolderType, string> _folders = new ();

        /// <summary>
        /// For example, (Saves, "slot1", "json") gives &lt;persistent&gt;/Saves/slot1.json.
        /// FolderType.None has no entry and throws KeyNotFoundException.
        /// </summary>
        private static string GetFilePath(FolderType folderType, string fileName, string extension)
        {
            return Path.Combine(_folders[folderType], fileName + "." + extension);
        }

        private static void InitPaths()
        {
            // In the editor Application.dataPath is the Assets folder, so files go to a "Player"
            // folder in the project root instead of the persistent data path.
            var persistentDataPath = Application.isEditor
                ? Path.Combine(Path.GetDirectoryName(Application.dataPath), "Player")
                : Application.persistentDataPath;
            _folders = new Dictionary<FolderType, string>
            {
                { FolderType.Root, persistentDataPath },
                { FolderType.Saves, Path.Combine(persistentDataPath, "Saves") },
                { FolderType.Decals, Path.Combine(persistentDataPath, "Decals") },
                { FolderType.Logs, Path.Combine(persistentDataPath, "Logs") }
            };
        }

        public enum FolderType
        {
            /// <summary>
            /// Not mapped in _folders, so only OpenFolder tolerates it.
            /// </summary>
            None,
            Root,
            Saves,
            Decals,
            Logs
        }
    }
}
