using UniRx;

/// <summary>
/// Time.timeScale as a reactive property, read once a frame.
/// </summary>
public static class TimeScaleReactiveStatic
{
    private static readonly ReactiveProperty<float> _timeScale = new ReactiveProperty<float>(UnityEngine.Time.timeScale);

    public static IReadOnlyReactiveProperty<float> TimeScale => _timeScale;

    static TimeScaleReactiveStatic()
    {
        Observable.EveryUpdate().Subscribe(_ => _timeScale.Value = UnityEngine.Time.timeScale);
    }
}
