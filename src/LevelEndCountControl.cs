/*
 * Counts presses: the first sets Speed to 2, any later one sets Skip; Reset returns to speed 1
 * without skip.
 */
using DG.Tweening;
using UnityEngine.Rendering;

public class LevelEndCountControl
{
	private int _presses;

	public float Speed { get; private set; } = 1f;
	public bool Skip { get; private set; }

	public void Press()
	{
		_presses++;

		if (_presses == 1)
		{
			Speed = 2f;
			return;
		}

		Skip = true;
	}

	public void Reset()
	{
		Speed = 1;
		Skip = false;
		_presses = 0;
	}
}
