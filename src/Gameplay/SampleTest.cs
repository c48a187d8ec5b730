/*
 * Declares a MonoBehaviour component with no members or behaviour.
 */
using UnityEngine;

namespace Gameplay
{
    public class SampleTest : MonoBehaviour
    {
        
    }
}
