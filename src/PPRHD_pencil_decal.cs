/*
 * A MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class PPRHD_pencil_decal : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {


    }
}
