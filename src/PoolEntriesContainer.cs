/*
 * Holds the free instances of one prefab as inactive children of its own object and counts how
 * many were created, spawned and out at once. Spawn hands out a free entry, copying the prefab
 * when none is left. Despawn parks an entry again, adopting entries that belong to another
 * container.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

public class PoolEntriesContainer : BaseBehaviour
{
	[SerializeField] private GameObject _prefab;
	[SerializeField] private List<PoolEntry> _entries = new();
	private int _created;
	private int _spawns;
	private int _peakOut;

	[System.NonSerialized] public bool Watched;

	public Object Prefab => _prefab;
	public int Created => _created;
	public int Free => _entries.Count;
	/// <summary>
	/// Instances handed out are whatever was created minus what is free, e.g. Created 10 and Free 7
	/// give Out 3.
	/// </summary>
	public int Out => _created - _entries.Count;
	public int PeakOut => _peakOut;
	public int Spawns => _spawns;

	public PoolEntriesContainer Setup(GameObject prefab, Pool pool)
	{
		transform.SetParent(pool.transform);
		transform.localPosition = Vector3.zero;
		_prefab = prefab;

		name = prefab.name + "'s entries";
		return this;
	}

	public GameObject Spawn(Transform parent = null, bool activate = true)
	{
		PoolEntry entry = null;

		while (!entry && _entries.Count > 0) entry = _entries.PeekLast();

		if (!entry)
		{
			SpawnCopy();
			entry = _entries.PeekLast();
		}

		entry.IsFree = false;

		GameObject instance = entry.gameObject;
		instance.transform.SetParent(parent);
		// Scale is reset to the prefab's local scale after reparenting, so the new parent does not
		// leave a previous scale on a reused instance.
		instance.transform.localScale = _prefab.transform.localScale;
		instance.SetActive(activate);

		_spawns++;
		// PeakOut records the highest Out value seen at any spawn.
		_peakOut = Mathf.Max(_peakOut, Out);

		return instance;
	}

	public void Prespawn(int amount)
	{
		// A zero or negative amount creates nothing.
		while (--amount >= 0)
		{
			SpawnCopy();
		}
	}

	private GameObject SpawnCopy()
	{
		// The prefab is inactive while it is copied, and its previous active state is restored
		// afterwards.
		bool wasActive = _prefab.activeSelf;
		_prefab.SetActive(false);

		GameObject copy = _prefab.Copy(transform, false);
		copy.name = _prefab.name + " (copy)";

		// A PoolEntry already on the prefab is reused; otherwise one is added to the copy.
		if (!copy.TryGetComponent(out PoolEntry entry))
		{
			entry = copy.AddComponent<PoolEntry>();
		}

		entry.Prefab = _prefab;
		entry.Container = this;
		entry.IsFree = true;
		_entries.Add(entry);
		_created++;

		_prefab.SetActive(wasActive);
		return copy;
	}

	public void Despawn(PoolEntry entry)
	{
		// Despawning an entry that is already free does nothing, so it is never listed twice.
		if (entry.IsFree)
		{
			return;
		}

		// An entry from another container is adopted and counted as created here, which keeps Out
		// consistent.
		if (entry.Container != this)
		{
			entry.Container = this;
			_created++;
		}

		entry.IsFree = true;

		GameObject instance = entry.gameObject;
		instance.transform.SetParent(transform);
		// Returned entries are parked inactive at the world origin under the container.
		instance.transform.position = Vector3.zero;
		instance.SetActive(false);
		_entries.Add(entry);
	}

	[Conditional("UNITY_EDITOR")]
	private void UpdateDebugName()
	{
	}
}
