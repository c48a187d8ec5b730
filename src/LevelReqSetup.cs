/*
 * Empty MonoBehaviour; adding it to an object adds no behavior.
 */
using UnityEngine;

public class LevelReqSetup:MonoBehaviour
{
}
