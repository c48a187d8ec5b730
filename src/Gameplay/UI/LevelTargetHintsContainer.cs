/*
 * Declares a MonoBehaviour component with no members or behaviour of its own.
 */
using Extensions;
using UnityEngine;

namespace Gameplay.UI
{
    public class LevelTargetHintsContainer : MonoBehaviour
    {
    }
}
