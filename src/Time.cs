/*
 * Hides Unity's Time.timeScale so that assigning a value equal to the current one skips the engine
 * write.
 */
using Extensions;
using UnityEngine;

class Time : UnityEngine.Time
{
    public static new float timeScale
    {
        get => UnityEngine.Time.timeScale;
        set
        {
            if (value.EqualsTo(timeScale))
            {
                return;
            }

            UnityEngine.Time.timeScale = value;
        }
    }
}
