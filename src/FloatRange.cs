/*
 * Serializable min/max float pair; RandomValue samples between them via Unity's Random.Range.
 */
using System;

[Serializable]
public struct FloatRange {
	public float Min;

	public float Max;

	public float RandomValue => UnityEngine.Random.Range(Min, Max);

	public FloatRange(float min = 0f, float max = 0f) {
		Min = min;
		Max = max;
	}
}
