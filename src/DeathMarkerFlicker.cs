/*
 * Both Start and Update are empty, so it does nothing.
 */
using UnityEngine;

public class DeathMarkerFlicker : MonoBehaviour
{
    void Start()
    {
      
    }

    void Update()
    {
   
    }
}
