/*
 * Receives trigger-enter events, but its handler performs no action.
 */
using AI.Agents;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class StatusEffectOnCollisionApplier : MonoBehaviour
{
 
    private void OnTriggerEnter(Collider other)
    {
    }

 
    
}
