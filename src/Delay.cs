/*
 * Raises OnDelayed once after time seconds of game time, using a timer tied to this component that
 * CancelDelay can stop.
 */
using GarleRix.Scripting;
using UnityEngine;
using UnityEngine.Events;
using UnityTimer;

public class Delay : MELDEVO_ScriptingEntity_base
{
    public float time = 1;
    public UnityEvent OnDelayed;

    private Timer _timer;

    public void DelayEvent()
    {
        // Only the most recent timer is kept, so CancelDelay stops just that one.
        _timer = Timer.Register(time, () =>
        {
            OnDelayed?.Invoke();
        }, useRealTime: false, autoDestroyOwner: this);
    }

    public void CancelDelay()
    {
        _timer?.Cancel();
    }
}
