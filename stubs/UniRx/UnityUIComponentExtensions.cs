// Stand-in for UniRx.UnityUIComponentExtensions (UniRx): uGUI events as observables.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        /// <summary>Pushes Unit on each click through Button.onClick; disposing removes the listener.</summary>
        public static IObservable<Unit> OnClickAsObservable(this Button button)
            => new AnonymousObservable<Unit>(observer =>
            {
                UnityAction listener = () => observer.OnNext(Unit.Default);
                button.onClick.AddListener(listener);
                return Disposable.Create(() => button.onClick.RemoveListener(listener));
            });
    }
}
