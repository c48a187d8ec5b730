/*
 * Pause menu window that, once set up, starts inactive and shows or hides campaign-only and
 * survival-only objects depending on whether survival mode is enabled. Its buttons go through
 * confirmation dialogs to restart, reload, change character, leave for the main menu, save or open
 * the skill tree. While the window is enabled it listens to keyboard text input and keeps a short
 * rolling buffer of typed letters and digits. On each keystroke it hashes the buffer's tail
 * against every registered cheat's length and hash, then runs the first match. Cheats must be
 * registered in SetUpWindow, because registering also sets the buffer's size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Characters;
using Characters.UI;
using Cysharp.Threading.Tasks;
using FMODUnity;
using Inventory;
using Lore.UI;
using Progress;
using Survival;
using UI;
using UI.Base;
using UI.Dialogs;
using UI.Skills;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

public class PPRHD_UI_PauseGameWindow : BaseWindow<PPRHD_UI_PauseGameWindow>
{
	[Inject] private IGameGlobal _gameGlobal;
	[Inject] private IGameProgress _gameProgress;
	[Inject] private IGameProfile _gameProfile;
	[Inject] private ISurvivalMode _survivalMode;
	[Inject] private DialogPopup _dialogPopup;
	[Inject] private CharacterSelectionPopup _characterSelection;
	[Inject] private SkillTree _skillTree;
	[Inject] private IUINotification _uiNotification;
	[Inject] private IFadePanelWholeGame _fadePanelWholeGame;

	[SerializeField]
	private GameObject[] _hideInСampaign;

	[SerializeField]
	private GameObject[] _hideInSurvivalMode;

	[SerializeField]
	private GameObject[] _showInSurvivalMode;

	public Toggle debugToggle;

	/// <summary>
	/// Folded with the text length at the start of HashCheat; changing it or the round count
	/// changes every hash, so the stored hash given to RegisterCheat would no longer match.
	/// </summary>
	private const ulong CheatSalt = 6491869450247567801UL;
	private const int CheatHashRounds = 2048;

	private readonly List<Cheat> _cheats = new List<Cheat>();
	private readonly StringBuilder _cheatInput = new StringBuilder();
	/// <summary>
	/// Length of the longest registered code; the typed buffer is trimmed to this many characters,
	/// so it stays empty until a cheat is registered.
	/// </summary>
	private int _maxCheatLength;

	public void SetUpWindow()
	{
		gameObject.SetActive(false);

		if (debugToggle != null) debugToggle.gameObject.SetActive(false);

		// Hidden cheat code, kept obfuscated in memory. Toggles debug mode.
		RegisterCheat(length: 11, hash: 4950881532425235625UL, action: () =>
		{
			SwitchDebug(!PPRHD_Game.Instance.DEBUG_MODE);
		});
		RegisterCheat("limitless", UnlockSpeedrunner);

		// Visibility follows the survival flag as read here; later changes to survival mode don't
		// reach these objects until SetUpWindow runs again.
		foreach (var go in _hideInSurvivalMode) go.SetActive(!_survivalMode.IsEnabled);

		foreach (var go in _showInSurvivalMode) go.SetActive(_survivalMode.IsEnabled);

		// Objects hidden in campaign are shown only in survival mode.
		foreach (var go in _hideInСampaign) go.SetActive(_survivalMode.IsEnabled);

		if (_survivalMode.IsEnabled)
		{
			// The true argument includes inactive children, so lore-map buttons that start hidden
			// are found too and kept off in survival mode.
			var menus = GetComponentsInChildren<LoreMapMenuButton>(true);
			foreach (var menu in menus)
				menu.gameObject.SetActive(false);
		}
	}

	public void RestartLevel()
	{
		_dialogPopup.OpenAreYouSure(() => { _gameGlobal.RestartLevel(); });
	}

	public void LoadLastSave()
	{
		_dialogPopup.OpenAreYouSure(() => { _gameGlobal.LoadLastSave(); });
	}

	public void ChangeCharacter()
	{
		_dialogPopup.Open("ask_restart_for_new_character")
			.AddYes(() =>
			{
				// The profile change and restart sit inside the selection callback, so they run
				// only when the popup reports a chosen character.
				_characterSelection.Open(character => { _gameProfile.CurrentCharacter = character; _gameGlobal.RestartLevel(); }, GameMode.Campaign);
			})
			.AddNo();
	}

	public void Continue()
	{
		Close();
	}


	public void ChangeWindowed()
	{
		Screen.fullScreen = !Screen.fullScreen;
	}

	public void SwitchDebug(bool arg0)
	{
		PPRHD_Game.Instance.DEBUG_MODE = arg0;
		_uiNotification.Show($"DEBUG MODE:{arg0}");
	}

	private void UnlockSpeedrunner()
	{
		if (_gameProfile.IsCharacterUnlocked(CharacterType.Speedrunner))
		{
			_uiNotification.Show("SPEEDRUNNER ALREADY UNLOCKED", FeedbackColor.White);
			return;
		}

		_gameProfile.UnlockCharacter(CharacterType.Speedrunner);
		_uiNotification.Show("SPEEDRUNNER UNLOCKED", FeedbackColor.White);
	}

	private void RegisterCheat(string code, Action action)
	{
		// Lowercased to match OnCheatTextInput, which lowercases every typed character before
		// hashing.
		code = code.ToLowerInvariant();
		RegisterCheat(code.Length, HashCheat(code, 0, code.Length), action);
	}

	private void RegisterCheat(int length, ulong hash, Action action)
	{
		_cheats.Add(new Cheat(length, hash, action));
		// Lets the rolling buffer hold the longest code; registering lengths 11 and 9 leaves it at
		// 11.
		_maxCheatLength = Mathf.Max(_maxCheatLength, length);
	}

	/// Seeded, repeatedly mixed hash so cheat codes never sit in memory as plain text.
	public static ulong HashCheat(string text, int start, int length)
	{
		// Folding the length into the seed means the same characters hashed over different lengths
		// start from different states.
		var hash = CheatSalt ^ (ulong)length;
		for (var round = 0; round < CheatHashRounds; round++)
		{
			// Every round re-mixes each character of the slice, so one call costs length ×
			// CheatHashRounds steps; an 11-character check is 22,528 inner iterations per
			// keystroke.
			for (var i = 0; i < length; i++)
			{
				hash ^= text[start + i];
				hash *= 1099511628211UL;
			}

			hash ^= hash >> 30;
			hash *= 0xbf58476d1ce4e5b9UL;
			hash ^= hash >> 27;
			hash *= 0x94d049bb133111ebUL;
			hash ^= hash >> 31;
		}

		return hash;
	}

	private void OnEnable()
	{
		_cheatInput.Clear();
		// Keyboard.current is null when no keyboard is present, and then no cheat can fire.
		if (Keyboard.current != null) Keyboard.current.onTextInput += OnCheatTextInput;
	}

	private void OnDisable()
	{
		// Unsubscribing stops input handling while hidden and keeps the next OnEnable from adding
		// a second subscription.
		if (Keyboard.current != null) Keyboard.current.onTextInput -= OnCheatTextInput;
	}

	private void OnCheatTextInput(char c)
	{
		// Other characters are skipped rather than resetting the buffer, so typing "lim-itless"
		// still matches.
		if (!char.IsLetterOrDigit(c)) return;

		_cheatInput.Append(char.ToLowerInvariant(c));
		// Keeps only the newest characters: with a maximum of 11, a twelfth character drops the
		// oldest.
		if (_cheatInput.Length > _maxCheatLength)
			_cheatInput.Remove(0, _cheatInput.Length - _maxCheatLength);

		var typed = _cheatInput.ToString();
		foreach (var cheat in _cheats)
		{
			// Only the last cheat.Length characters are hashed, so a code matches wherever it
			// ends; "xxlimitless" triggers the 9-letter code.
			if (typed.Length < cheat.Length
				|| HashCheat(typed, typed.Length - cheat.Length, cheat.Length) != cheat.Hash)
				continue;

			// Cleared before invoking so the same trailing letters can't match again on the next
			// keystroke; the return stops at the first match.
			_cheatInput.Clear();
			cheat.Action?.Invoke();
			return;
		}
	}

	public void OpenSkillTree()
	{
		_skillTree.SetSurvivalMode(false);
		_skillTree.Open();
	}

	public void GoToMainMenu()
	{
		// When these differ it leaves for the main menu at once, with no confirmation and without
		// resetting AutosplitData.
		if (_gameProgress.LevelToLoad != _gameProgress.CurrentLevel)
		{
			Debug.LogError("FIX THIS LOGIC");
			_gameGlobal.GoToMainMenu();
			return;
		}

		_dialogPopup.Open("ask_goto_main_menu")
			.AddYes(() =>
			{
				AutosplitData.isRunning = 0;
				_gameGlobal.GoToMainMenu();
			})
			.AddNo();
	}

	public void Save()
	{
		_gameGlobal.Save(SaveType.Save);
	}

	public override PPRHD_UI_PauseGameWindow Open(params object[] args)
	{
		return base.Open(args);
	}

	/// <summary>
	/// The length is stored beside the hash because OnCheatTextInput needs it to know how many
	/// trailing characters to hash.
	/// </summary>
	private readonly struct Cheat
	{
		public readonly int Length;
		public readonly ulong Hash;
		public readonly Action Action;

		public Cheat(int length, ulong hash, Action action)
		{
			Length = length;
			Hash = hash;
			Action = action;
		}
	}
}
