// Stand-in for DOTween's enums (DG.Tweening): the values the game uses, numbered as in DOTween.
namespace DG.Tweening
{
    /// <summary>Values keep DOTween's numbers, so serialized eases read the same.</summary>
    public enum Ease
    {
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        OutQuart = 12,
        InExpo = 17,
        InCirc = 20,
        InBack = 26,
        OutBack = 27,
        OutBounce = 30
    }

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1
    }

    public enum UpdateType
    {
        Normal = 0,
        Manual = 3
    }

    public enum LinkBehaviour
    {
        PauseOnDisablePlayOnEnable = 1,
        KillOnDestroy = 6
    }

    public enum RotateMode
    {
        Fast = 0
    }

    public enum PathType
    {
        CatmullRom = 1
    }

    public enum PathMode
    {
        Full3D = 1
    }

    public enum ShakeRandomnessMode
    {
        Full = 0
    }

    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
