/*
 * Adds each direct child transform to SpawnPoints on Awake, after any entries set in the
 * inspector.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class PPRHD_Wave : MonoBehaviour
{
    public List<Transform> SpawnPoints = new List<Transform>();

    private void Awake()
    {
        foreach (Transform o in transform)
        {
            SpawnPoints.Add(o);
        }
    }
}
