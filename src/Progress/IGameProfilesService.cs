/*
 * Declares access to the current profile and all profiles, saving a given profile with an optional
 * callback before the save, and backing a profile up with an optional exception attached.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Storage;

namespace Progress
{
    public interface IGameProfilesService
    {
        IGameProfile Current { get; }
        IEnumerable<IGameProfile> GameProfiles { get; }
        void Save(IGameProfile profile, Action beforeSave = null);
        void BackupProfile(IGameProfile profile, Exception exception = null);
    }
}
