/*
 * An empty component: its Start method does nothing.
 */
using UnityEngine;

public class MELDEVO_UI_ElementAnimation : MonoBehaviour
{
    void Start()
    {
            
    }
}
