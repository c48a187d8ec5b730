/*
 * Keeps one shared pool that gives each prefab its own PoolEntriesContainer object, created the
 * first time that prefab is spawned, prespawned or despawned. The spawn and prespawn overloads
 * resolve the container by prefab and forward to it. Despawn finds the container through the
 * object's PoolEntry. Objects without a PoolEntry are logged and destroyed. A debug listing over
 * the containers supports a name filter and a watched-only mode.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Pool : BaseBehaviour, IDisposable
{
	/// <summary>
	/// Set by the constructor and cleared by Dispose; PoolEntry.Despawn and MELDEVO_ParticlePool
	/// reach the pool through it.
	/// </summary>
	public static Pool Instance { get; private set; }

	[SerializeField] private List<PoolEntriesContainer> _containers = new();

	/// <summary>
	/// A cached container that has been destroyed compares equal to null, so GetOrCreateContainer
	/// replaces it.
	/// </summary>
	private readonly Dictionary<GameObject, PoolEntriesContainer> _containersByPrefab = new();
	private bool _statsWatchedOnly;
	private string _statsFilter = "";

	/// <summary>
	/// Marks as watched every container that the current Stats listing includes, so the name filter
	/// limits what gets marked.
	/// </summary>
	private void WatchShown()
	{
		foreach (ContainerStats container in Stats)
		{
			container.Watch = true;
		}
	}

	/// <summary>
	/// Unmarks all live containers and leaves watched-only mode.
	/// </summary>
	private void ClearWatched()
	{
		foreach (PoolEntriesContainer container in _containers)
		{
			if (container)
			{
				container.Watched = false;
			}
		}

		_statsWatchedOnly = false;
	}

	/// <summary>
	/// Rebuilt on every read: it skips destroyed containers and, in watched-only mode, unwatched
	/// ones; a non-empty filter keeps only prefabs whose names contain it, ignoring case, and drops
	/// containers without a prefab; the result is sorted by Created, largest first.
	/// </summary>
	private List<ContainerStats> Stats
	{
		get
		{
			List<ContainerStats> stats = new(_containers.Count);

			foreach (PoolEntriesContainer container in _containers)
			{
				if (!container || _statsWatchedOnly && !container.Watched)
				{
					continue;
				}

				if (!string.IsNullOrEmpty(_statsFilter) &&
				    (!container.Prefab || container.Prefab.name.IndexOf(_statsFilter, StringComparison.OrdinalIgnoreCase) < 0))
				{
					continue;
				}

				stats.Add(new ContainerStats(container));
			}

			stats.Sort((a, b) => b.Created.CompareTo(a.Created));
			return stats;
		}
	}

	/// <summary>
	/// Reads the container's values live on each access instead of keeping a snapshot.
	/// </summary>
	private class ContainerStats
	{
		private readonly PoolEntriesContainer _container;

		public ContainerStats(PoolEntriesContainer container)
		{
			_container = container;
		}

		public bool Watch
		{
			get => _container.Watched;
			set => _container.Watched = value;
		}

		public string Prefab => !_container.Prefab ? "null" : _container.Prefab.name;
		public int Out => _container.Out;
		public int Free => _container.Free;
		public int Created => _container.Created;
		public int PeakOut => _container.PeakOut;
		public int Spawns => _container.Spawns;
	}
	
	private Pool()
	{
		Instance = this;
	}

	public void Dispose()
	{
		Instance = null;
	}

	public void Prespawn(Component component, int amount)
	{
		Prespawn(component.gameObject, amount);
	}

	public void Prespawn(GameObject prefab, int amount)
	{
		GetOrCreateContainer(prefab).Prespawn(amount);
	}

	/// <summary>
	/// The instance is spawned without a parent, then placed at the world position and rotation.
	/// </summary>
	public T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, bool activate = true) where T : Component
	{
		T instance = Spawn(prefab.gameObject, null, activate).GetComponent<T>();
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		return instance;
	}

	public T Spawn<T>(T prefab, Transform parent = null, bool activate = true) where T : Component
	{
		return Spawn(prefab.gameObject, parent, activate).GetComponent<T>();
	}

	public GameObject Spawn(GameObject prefab, Transform parent = null, bool activate = true)
	{
		return GetOrCreateContainer(prefab).Spawn(parent, activate);
	}

	public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, bool activate = true)
	{
		GameObject instance = GetOrCreateContainer(prefab).Spawn(null, activate);
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		return instance;
	}

	public void Despawn(Component component)
	{
		Despawn(component.gameObject);
	}

	/// <summary>
	/// An entry whose Container is unset is handed to the container for its recorded Prefab, which
	/// is created if none exists yet.
	/// </summary>
	public void Despawn(GameObject obj)
	{
		if (!obj.TryGetComponent(out PoolEntry entry))
		{
			Debug.LogError($"{obj.name} is not a pool entry, so it will be destroyed.");
			Destroy(obj);
			return;
		}

		(entry.Container ? entry.Container : GetOrCreateContainer(entry.Prefab)).Despawn(entry);
	}

	/// <summary>
	/// Unity's null check also catches a destroyed container, which is rebuilt under this pool and
	/// stored again for the same prefab.
	/// </summary>
	private PoolEntriesContainer GetOrCreateContainer(GameObject prefab)
	{
		if (!_containersByPrefab.TryGetValue(prefab, out PoolEntriesContainer container) ||
		    container == null)
		{
			container = new GameObject()
				.AddComponent<PoolEntriesContainer>()
				.Setup(prefab, this)
				.AddTo(_containers);

			_containersByPrefab[prefab] = container;
		}

		return container;
	}

	/// <summary>
	/// True only for objects with a PoolEntry that currently has a container.
	/// </summary>
	public bool IsPooled(GameObject obj)
	{
		return obj != null && obj.TryGetComponent(out PoolEntry entry) && entry.Container;
	}
}
