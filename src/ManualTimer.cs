/*
 * Counts time forward or backward between zero and TotalDuration, but only when Update is called.
 * Elapsed time and a finished flag are exposed as reactive properties.
 */
using Controls;
using UnityEngine;
using UniRx;

public class ManualTimer
{
    public float TotalDuration { get; set; }
    public IReadOnlyReactiveProperty<float> CurrentTime => _currentTime;
    public IReadOnlyReactiveProperty<bool> IsFinished => _isFinished;

    public bool AutoRestart;

    private readonly ReactiveProperty<float> _currentTime = new ReactiveProperty<float>();
    private readonly ReactiveProperty<bool> _isFinished = new ReactiveProperty<bool>();

    public ManualTimer(float duration, bool autoRestart = false)
    {
        TotalDuration = duration;
        AutoRestart = autoRestart;
    }

    public void Restart()
    {
        _currentTime.Value = 0.0f;
        _isFinished.Value = false;
    }

    /// <summary>
    /// deltaTime defaults to Unity's frame delta. Stepping backward always clears the finished
    /// flag. Stepping forward after finishing does nothing unless AutoRestart is set, which first
    /// resets to zero. Example: with duration 2 at 1.5, a forward step of 1 clamps to 2 and sets
    /// finished.
    /// </summary>
    public void Update(bool forward = true, float? deltaTime = null)
    {
        var time = deltaTime ?? Time.deltaTime;

        if (!forward)
        {
            _isFinished.Value = false;
        }
        
        if (_isFinished.Value && forward)
        {
            if (!AutoRestart)
            {
                return;
            }
            else
            {
                _currentTime.Value = 0.0f;
                _isFinished.Value = false;
            }
        }

        var toTime = forward ? _currentTime.Value + time : _currentTime.Value - time;
        toTime = Mathf.Clamp(toTime, 0f, TotalDuration);

        _currentTime.Value = toTime;

        if (_currentTime.Value >= TotalDuration)
        {
            _isFinished.Value = true;
        }
        else if (_currentTime.Value <= 0)
        {
            _isFinished.Value = false;
        }
    }

    public bool OnProgressFinished(float percent)
    {
        return (_currentTime.Value / TotalDuration) >= percent;
    }

    /// <summary>
    /// Progress is elapsed time divided by duration, so 0.5 means halfway.
    /// </summary>
    public float GetProgress()
    {
        return _currentTime.Value / TotalDuration;
    }

    /// <summary>
    /// Subscribers first see finished become true, then Restart clears it and resets the time to
    /// zero.
    /// </summary>
    public void Finish()
    {
        _isFinished.Value = true;
        Restart();
    }
}
