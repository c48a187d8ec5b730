/*
 * Hides a game object when it is constructed and lets level scripts show or hide it again with a
 * sound, saving whether it was activated. Construct deactivates the object when DeactivateAuto is
 * set. Activate and Deactivate set state.Activated, toggle the object and play the matching
 * one-shot sound. Load re-enables the object only when the saved state was activated.
 */
using System;
using FMODUnity;
using GarleRix.Scripting;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(Saves.ToBeSaved))]
public class DeactivatorOnStart : BaseBehaviour, Saves.ISavable
{
    [Inject] private ILevelInfo _levelInfo;
    public bool DeactivateAuto = true;
    [SerializeField] private State state;
    
    [EventRef]
    public string SoundEffectOnActivation;
    [EventRef]
    public string SoundEffectOnDeactivation;

    protected override void Construct()
    {
        if(DeactivateAuto)
            gameObject.SetActive(false);
    }

    [SLevelScript(Category = "Activation")]
    public void Activate()
    {
        state.Activated = true;
        gameObject.SetActive(true);
        GameSounds.Instance.PlayOneShot(SoundEffectOnActivation, transform.position, false);
    }
    [SLevelScript(Category = "Activation")]
    public void Deactivate()
    {
        state.Activated = false;
        gameObject.SetActive(false);
        GameSounds.Instance.PlayOneShot(SoundEffectOnDeactivation, transform.position, false);
    }

    public Type SavedDataType => typeof(State);
    /// <summary>
    /// After Deactivate clears Activated, DontSave is true again, the same as before the first
    /// activation.
    /// </summary>
    public bool DontSave => state.NotTriggered;
    public object Save() => state;
    public void Load(object data)
    {
        // Load never deactivates the object. A false Activated leaves the object as Construct left
        // it.
        state = (State)data;
        if(state.Activated)
            gameObject.SetActive(true);
    }

    [Serializable]
    public class State
    {
        public bool Activated = false;
        public bool NotTriggered => !Activated;
    }
}
