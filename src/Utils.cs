/*
 * Static helpers that create random identifiers.
 */
using System;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class Utils
{
    public static string GenerateGuid()
    {
        return Guid.NewGuid().ToString();
    }

    public static int GenerateSimpleId()
    {
        // The integer upper bound of Range is exclusive, so IDs run from 10000 to 99998.
        return UnityEngine.Random.Range(10000, 99999);
    }
}
