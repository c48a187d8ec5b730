/*
 * A MonoBehaviour whose only callback, Start, is empty, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class level_intro_screen_logic : MonoBehaviour
{
    void Start()
    {
        
    }

    
}
