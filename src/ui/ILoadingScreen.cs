/*
 * Loading screen contract: open with any arguments, close with optional fade, show a continue
 * prompt with a callback, and take Zenject injection.
 */
using UnityEngine;
using Zenject;

namespace UI
{
    public interface ILoadingScreen
    {
	    bool IsOpened { get; }
        void Open(params object[] args);
        void Close(bool useFade = false);
        void ShowContinue(System.Action onComplete, bool closeOnComplete = false);
        void TryInject(DiContainer container);
        UniRx.IReadOnlyReactiveProperty<bool> IsFinishedBeautifulStuff { get; }
    }
}
