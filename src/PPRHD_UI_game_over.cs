/*
 * Game-over screen. Start hides it and sets its alpha to 0, ShowUI shows it at full alpha, and
 * RestartScene asks the global game service to restart the level.
 */
using Zenject;
using Zenject;

using UnityEngine;

public class PPRHD_UI_game_over : MonoBehaviour
{
	[Inject] private IGameGlobal _gameGlobal;
	
	CanvasGroup myCanvasGroup;

	void Start()
	{
		myCanvasGroup = GetComponent<CanvasGroup>();
		myCanvasGroup.alpha = 0f;
		gameObject.SetActive(false);
	}

	public void ShowUI()
	{
		gameObject.SetActive(true);
		myCanvasGroup.alpha = 1f;
	}


	public void RestartScene()
	{
		_gameGlobal.RestartLevel();
	}
}
