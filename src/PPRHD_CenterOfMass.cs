/*
 * Defines a component whose Start and Update are empty, so it adds no behaviour.
 */
using UnityEngine;
 
public class PPRHD_CenterOfMass : MonoBehaviour {
    void Start()
    {
        
    }
 
    void Update() {

    }
}
