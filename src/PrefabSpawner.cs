/*
 * Spawns ObjectToSpawn around this object once TimeBetweenSpawns seconds have passed, then again
 * after each later interval.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{

    public float TimeBetweenSpawns = 1;
    public float SpawnRadius = 10;
    public GameObject ObjectToSpawn;
    private float nextSpawnTime;

    // Use this for initialization
    void Start()
    {
        nextSpawnTime = Time.time + TimeBetweenSpawns;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (Time.time > nextSpawnTime)
        {
            var offset = Random.insideUnitSphere;
            // Zeroing y flattens the unit-sphere point onto the XZ plane, so spawns land within
            // SpawnRadius at this object's height.
            offset.y = 0;
            Instantiate(ObjectToSpawn,
                transform.position + (offset * SpawnRadius),
                Quaternion.identity);
            nextSpawnTime = Time.time + TimeBetweenSpawns;
        }
    }
}
