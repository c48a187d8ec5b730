/*
 * Guards Steam remote storage calls behind IsAvailable, which needs a connected Steam and cloud
 * storage enabled. Unavailability, bad arguments and failures turn into false, zero, default or
 * empty results, and most members catch and log Steamworks exceptions so callers see no throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using Zenject;

public class SteamCloud : ISteamCloud
{
	[Inject] private ISteam _steam;

	public bool IsAvailable
	{
		get
		{
			try
			{
				// Checked before each storage call; an exception here counts as unavailable.
				return _steam != null && _steam.IsConnected.Value && SteamRemoteStorage.IsCloudEnabled;
			}
			catch
			{
				return false;
			}
		}
	}

	/// <summary>
	/// The getter and setter need only a connection, not IsAvailable.
	/// </summary>
	public bool CloudEnabledForApp
	{
		get
		{
			try
			{
				return _steam != null && _steam.IsConnected.Value && SteamRemoteStorage.IsCloudEnabledForApp;
			}
			catch
			{
				return false;
			}
		}
		set
		{
			try
			{
				if (_steam != null && _steam.IsConnected.Value)
				{
					SteamRemoteStorage.IsCloudEnabledForApp = value;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public IEnumerable<string> Files
	{
		get
		{
			if (!IsAvailable)
			{
				return Enumerable.Empty<string>();
			}

			try
			{
				// ToList enumerates inside the try, so an error while listing is caught here
				// rather than in the caller.
				return SteamRemoteStorage.Files.ToList();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return Enumerable.Empty<string>();
			}
		}
	}

	public ulong QuotaBytes
	{
		get
		{
			if (!IsAvailable)
			{
				return 0;
			}

			return SteamRemoteStorage.QuotaBytes;
		}
	}

	public ulong QuotaUsedBytes
	{
		get
		{
			if (!IsAvailable)
			{
				return 0;
			}

			return SteamRemoteStorage.QuotaUsedBytes;
		}
	}

	public bool Exists(string fileName)
	{
		if (!IsAvailable || string.IsNullOrEmpty(fileName))
		{
			return false;
		}

		try
		{
			return SteamRemoteStorage.FileExists(fileName);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	public DateTime FileTime(string fileName)
	{
		if (!IsAvailable || string.IsNullOrEmpty(fileName))
		{
			// default is DateTime.MinValue, returned for unavailable or missing files.
			return default;
		}

		try
		{
			if (!SteamRemoteStorage.FileExists(fileName))
			{
				return default;
			}

			return SteamRemoteStorage.FileTime(fileName);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return default;
		}
	}

	public bool TryWrite(string fileName, byte[] data)
	{
		if (!IsAvailable || string.IsNullOrEmpty(fileName) || data == null)
		{
			return false;
		}

		try
		{
			return SteamRemoteStorage.FileWrite(fileName, data);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	public bool TryRead(string fileName, out byte[] data)
	{
		data = null;
		if (!IsAvailable || string.IsNullOrEmpty(fileName))
		{
			return false;
		}

		try
		{
			if (!SteamRemoteStorage.FileExists(fileName))
			{
				return false;
			}

			data = SteamRemoteStorage.FileRead(fileName);
			// An empty file counts as a failed read, even though data is then set to the empty
			// array.
			return data != null && data.Length > 0;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	public void Delete(string fileName)
	{
		if (!IsAvailable || string.IsNullOrEmpty(fileName))
		{
			return;
		}

		try
		{
			// Deleting a file that is absent does nothing.
			if (SteamRemoteStorage.FileExists(fileName))
			{
				SteamRemoteStorage.FileDelete(fileName);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
}
