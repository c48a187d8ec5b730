/*
 * Global click-blocking object that survives scene loads and starts hidden. Open and Close just
 * toggle its GameObject.
 */
using UnityEngine;

namespace UI
{
	public class ClickBlocker : MonoBehaviour, IClickBlocker
	{
		public static IClickBlocker Instance { get; private set; }

		private void Awake()
		{
			// The most recent Awake owns Instance, and OnDestroy clears it.
			Instance = this;
			DontDestroyOnLoad(this);
			Close();
		}

		public void Open() => gameObject.SetActive(true);
		public void Close() => gameObject.SetActive(false);

		private void OnDestroy()
		{
			Instance = null;
		}
	}
}
