/*
 * Shows the ISavable pattern: Save wraps the int in Saved, Load casts back and restores it, and
 * DontSave holds while the value still equals its start of 10.
 */
using System;
using UnityEngine;
using Saves;

public class SaveExplanation : MonoBehaviour, ISavable
{
	private const int START_POOP = 10;

	public Type SavedDataType => typeof(Saved);
	public bool DontSave => SomeRuntimeValue == START_POOP;

	public object Save()
	{
		return new Saved() 
		{
			SomeSavedValue = SomeRuntimeValue
		};
	}

	public void Load(object data)
	{
		Saved savedData = (Saved)data;
		SomeRuntimeValue = savedData.SomeSavedValue;
	}

	public int SomeRuntimeValue = START_POOP;

	[Serializable]
	public class Saved
	{
		public int SomeSavedValue;
	}
}
