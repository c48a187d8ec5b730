/*
 * Keeps a rigidbody stuck in the ground (kinematic, on the debris layer, immortal) until the
 * sliding player enters this trigger. It then frees the body, lifts and flings it, shakes the
 * camera, raises OnUnstuck, makes the body mortal and disables this object. One second later the
 * body moves to the dynamic layer. The unstuck flag is saved through ISavable. Load frees the body
 * at once, with no delay, fling or event.
 */
using System;
using Saves;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;
using DALDELOR.Scripts;
using DALDELOR.Scripts.ToolsEngine;

public class PPRHD_GroundStuck : MonoBehaviour, ISavable
{
    public UnityEvent OnUnstuck;
    public Rigidbody StuckRb;

    [Serializable] public class State { public bool IsUnstucked; }
    
    [SerializeField] private State _state = new();
    
    private void Start()
    {
        StuckRb.isKinematic = true;
        StuckRb.gameObject.layer = LayerMask.NameToLayer("PPRHD_Debris");
        if (StuckRb.TryGetComponent<PPRHD_Health_Base>(out var health))
        {
            health.Immortal = true;
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // Also returns on every entry after the first unstuck, including after Load.
        if(_state.IsUnstucked || other.gameObject.layer != LayerMask.NameToLayer("PPRHD_Player"))
            return;
        
        if(!Singleton<PPRHD_player_locomotion_rb>.Instance.IsSliding)
            return;
        
        if(!StuckRb)
            return;

        // Set before the effects, so a second trigger entry returns early.
        _state.IsUnstucked = true;
        
        UnstuckRb(true);
        
        Singleton<PPRHD_player_feedback>.Instance.ShakeMid();
        // Lifted 2 units before the upward push so it clears the ground.
        StuckRb.transform.position += Vector3.up * 2; 
        StuckRb.AddForce(Vector3.up * 20, ForceMode.VelocityChange);
        // Spins the body about the player's right axis.
        StuckRb.AddTorque(other.transform.right * 20 * 1.5f, ForceMode.VelocityChange);
        gameObject.SetActive(false);
        OnUnstuck?.Invoke();

        PPRHD_Health_Base health = StuckRb.GetComponent<PPRHD_Health_Base>();

        if (health)
        {
            health.Immortal = false;
        }
    }

    private void UnstuckRb(bool changeLayerDelayed)
    {
        StuckRb.isKinematic = false;
        // Detached so the body moves on its own and no longer follows the former parent.
        StuckRb.transform.parent = null;
        if(changeLayerDelayed)
        {
            ChangeLayerDelayed();

        }
        else
        {
            ChangeRbLayer();
        }
    }


    private void ChangeLayerDelayed()
    {
        // Calls ChangeRbLayer after 1 second.
        Timer.Register(1, ChangeRbLayer);
    }
    
    private void ChangeRbLayer()
    {
        StuckRb.gameObject.layer = LayerMask.NameToLayer("PPRHD_Dynamic");
    }

    public Type SavedDataType => typeof(State);
    /// <summary>
    /// Nothing is saved until the body has been freed.
    /// </summary>
    public bool DontSave => !_state.IsUnstucked;
    
    public object Save()
    {
        // Returns the live state object, not a copy.
        return _state;
    }

    public void Load(object data)
    {
        // Replaces the whole state with the loaded object; a freed body is released right away.
        _state = (State)data;

        if (_state.IsUnstucked)
        {
            UnstuckRb(false);
        }
    }
}
