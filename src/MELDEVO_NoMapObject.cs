/*
 * Empty component with no fields or methods of its own.
 */
using NodeCanvas.Framework;
using UnityEngine;

public class MELDEVO_NoMapObject : MonoBehaviour
{
}
