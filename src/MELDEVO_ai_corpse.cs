/*
 * Empty MonoBehaviour; on its own it only marks the GameObject that carries it.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class MELDEVO_ai_corpse : MonoBehaviour
{
}
