/*
 * Lets an Sfx value or an SfxReference play itself through the GameSounds singleton's PlayOneShot.
 */
using UnityEngine;

public static class GameSoundsExtensions
{
    public static void PlayOneShot(this Sfx sfx, Vector3 position = default) =>
        GameSounds.Instance.PlayOneShot(sfx, position);

    public static void PlayOneShot(this SfxReference sfx, Vector3 position = default) =>
        GameSounds.Instance.PlayOneShot(sfx.Sfx, position);
}
