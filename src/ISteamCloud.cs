/*
 * Contract for Steam Cloud file storage: availability, a per-app enable flag, file listing,
 * existence checks, timestamps, byte-array reads and writes, deletion and quota.
 */
using System;
using System.Collections.Generic;


public interface ISteamCloud
    {
        bool IsAvailable { get; }

        bool CloudEnabledForApp { get; set; }

        IEnumerable<string> Files { get; }

        bool Exists(string fileName);

        DateTime FileTime(string fileName);

        /// <summary>
        /// Reads and writes report success as a bool, so callers must check the result.
        /// </summary>
        bool TryWrite(string fileName, byte[] data);

        bool TryRead(string fileName, out byte[] data);

        void Delete(string fileName);

        ulong QuotaUsedBytes { get; }

        ulong QuotaBytes { get; }
    }
