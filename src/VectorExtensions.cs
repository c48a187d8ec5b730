using UnityEngine;

/// <summary>
/// This provides easier language for general applications of vectors
/// </summary>
public static class VectorExtensions
{

	#region SuperBrain
	/// <summary>
	/// Returns zero when both positions coincide, since the difference is zero.
	/// </summary>
	public static Vector3 DirectionTo(this Vector3 fromPosition, Vector3 toPosition)
	{
		return (toPosition - fromPosition).normalized;
	}
	#endregion
}
