/*
 * Empty MonoBehaviour component with no fields, methods or behaviour.
 */
using UnityEngine;

namespace Saves
{
    public class AutoSaveTrigger : MonoBehaviour
    {
    }
}
