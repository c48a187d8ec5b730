/*
 * Serializable wrapper that stores an Sfx enum value together with its name, so a reference keeps
 * pointing at the same sound after the enum's numbers shift.
 */
using System;
using Extensions;
using UnityEngine;

[Serializable]
public class SfxReference : ISerializationCallbackReceiver
{
    [SerializeField] [HideInInspector] private string _lastSerialized;
    [SerializeField] private Sfx _sfx;

    public Sfx Sfx => _sfx;

    public void OnBeforeSerialize()
    {
        if (_lastSerialized.IsNullOrEmpty() || _lastSerialized != _sfx.ToString() && !IsLost())
        {
            _lastSerialized = _sfx.ToString();
            return;
        }

        if (IsLost())
        {
            _sfx = Sfx.None;
        }
    }


    private void OnValueChanged()
    {
        _lastSerialized = _sfx.ToString();
    }

    public void OnAfterDeserialize()
    {
        // If the stored number's name no longer matches the saved name, the value is looked up
        // again by name. Example: if 5 was Player_Jump and is now Player_Land, the field moves to
        // Player_Jump's new value. A name that has vanished gives None.
        if (_sfx.ToString() != _lastSerialized)
        {
            if (Enum.TryParse(typeof(Sfx), _lastSerialized, out var sfx) && sfx is Sfx newType)
            {
                _sfx = newType;
            }
            else
            {
                _sfx = Sfx.None;
            }
        }
    }

    private bool IsLost()
    {
        return !_lastSerialized.IsNullOrEmpty() && !Enum.TryParse(typeof(Sfx), _lastSerialized, out _);
    }

    private string GetLostMessage()
        => $"Can't find {_lastSerialized} in new version of {typeof(Sfx).Name} enum";


    private bool ShowInlineButton()
    {
        return !(IsLost());
    }

    private void YourButtonMethod()
    {
        Debug.Log("Lol");
    }
}
