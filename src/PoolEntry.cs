/*
 * Records an instance's prefab, owning container and free flag; Despawn returns it through
 * Pool.Instance if present.
 */
using UnityEngine;

public class PoolEntry : BaseBehaviour
{
	[SerializeField] private GameObject _prefab;

	public GameObject Prefab { get => _prefab; set => _prefab = value; }
	public PoolEntriesContainer Container { get; set; }
	public bool IsFree { get; set; }

	public void Despawn()
	{
		Pool.Instance?.Despawn(this);
	}
}
