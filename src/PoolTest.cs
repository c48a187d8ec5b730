/*
 * At Start, prespawns ten instances each of two prefabs through the injected Pool; SpawnA and
 * SpawnB each take one instance.
 */
using Zenject;

public class PoolTest : BaseBehaviour
{
    [Inject]
    private Pool _pool;

    public UnityEngine.GameObject prefabA;
    public UnityEngine.MonoBehaviour prefabB;

    private void Start()
    {
        _pool.Prespawn(prefabA, 10);
        _pool.Prespawn(prefabB, 10);
    }

    private void SpawnA()
    {
        _pool.Spawn(prefabA);
    }

    private void SpawnB()
    {
        _pool.Spawn(prefabB);
    }
}
