/*
 * Declares a MELDEVO_Trigger subtype that adds no members of its own.
 */
using UnityEngine;
public class PropForceTrigger : MELDEVO_Trigger
{
    
}
