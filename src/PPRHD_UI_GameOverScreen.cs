/*
 * Game-over window for the dead state: each enable shows a random localized death message, sets
 * the level's secret image if a sprite switcher is assigned, and starts a looping heartbeat sound
 * that Close fades out. Buttons reload the last save, or ask for confirmation in a dialog before
 * restarting or going to the main menu.
 */
using System;
using Extensions;
using FMOD.Studio;
using Localization;
using StateMachine.States;
using TMPro;
using UI.Base;
using UI.Dialogs;
using UnityEngine;

public class PPRHD_UI_GameOverScreen : BaseWindow<PPRHD_UI_GameOverScreen>
{
	[Zenject.Inject]
	private DialogPopup _dialogPopup;

	[Zenject.Inject]
	private IGameGlobal _gameGlobal;

	[Zenject.Inject]
	private IGameSounds _gameSounds;

	[Zenject.Inject]
	private Saves.ILevelProgress _levelProgress;

	[Zenject.Inject]
	private Progress.ILevelsConfig _levelsConfig;

	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private UiSpriteSwitcher _spriteSwitcher;

	private EventInstance heartBeatEventLoop;

	public override Type StateToRun => typeof(DeadState);

	private void OnEnable()
	{
		text.text = LocalizationService.Localized(LocalizationContainer.Instance.GetAllTokensWithPrefix("death_message_").GetRandomItem());
		if (_spriteSwitcher != null)
		{
			_spriteSwitcher.SetSecretSprite(_levelsConfig.GetSecretImage(_levelProgress.LevelName));
		}
		// The heartbeat instance is created once and reused on later enables, and is only
		// recreated when the held instance is no longer valid.
		if (!heartBeatEventLoop.isValid())
		{
			heartBeatEventLoop = _gameSounds.CreateInstance("event:/SFX/Player/HeartBeatSensorLoop");
		}
		if (heartBeatEventLoop.isValid())
		{
			heartBeatEventLoop.start();
		}
	}

	public override void Close()
	{
		if (heartBeatEventLoop.isValid())
		{
			heartBeatEventLoop.stop(STOP_MODE.ALLOWFADEOUT);
		}
		base.Close();
	}

	public override bool CanBeClosedByPressedBack => false;

	public void LoadLastSave()
	{
		_gameGlobal.LoadLastSave();
	}

	public void RestartLevel()
	{
		// The restart runs only on Yes; No gets a null callback, so that answer triggers nothing.
		_dialogPopup.Open("save_rewrite").AddYes(() =>
		{
			_gameGlobal.RestartLevel();
		}).AddNo(null);
	}

	public void MainMenu()
	{
		_dialogPopup.Open("ask_are_you_sure").AddYes(() =>
		{
			_gameGlobal.GoToMainMenu();
		}).AddNo(null);
	}
}
