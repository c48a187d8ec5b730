using System;

public static class EnumUtils
{
	// Método genérico para obtener los valores de un enumerador
	public static T[] GetValues<T>() where T : Enum
	{
		// Enum.GetValues returns an array of the enum type, so this cast holds.
		return (T[])Enum.GetValues(typeof(T));
	}
}
