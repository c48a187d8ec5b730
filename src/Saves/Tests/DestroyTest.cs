/*
 * Test component that destroys its assigned target through the private DestroyTarget method.
 */
using UnityEngine;

namespace Saves.Tests
{
    public class DestroyTest : MonoBehaviour
    {
        [SerializeField] private GameObject target;

        private void DestroyTarget()
        {
            Destroy(target);
        }
    }
}
