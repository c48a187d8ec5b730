/*
 * Full-screen fade with fade in, fade out, and a combined in-then-out with mid and end callbacks;
 * durations default to half a second.
 */
using System;

namespace UI
{
    public interface IFadePanelWholeGame
    {
        //panel in front of everything including Service UI
        void FadeIn(float duration = 0.5f, Action callback = null);
        void FadeOut(float duration = 0.5f, Action callback = null);
        void FadeInOut(Action callbackMid = null, Action callbackEnd = null, float durationIn = 0.5f,
            float durationOut = 0.5f);
        void Close();
    }
}
