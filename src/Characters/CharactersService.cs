/*
 * Keeps the character roster and the selected campaign type in serializable base fields, so the
 * service itself can be copied to and from saved data by the JSON serializer. Load overwrites
 * those fields from saved data and then initializes the roster with unlock tracking switched off,
 * so restored unlocks are not reported as new. Unlocks made later are queued until consumed or
 * cleared. Selecting a character writes the static Character.Current. Survival characters are
 * built fresh from config, with saved upgrades applied. Dispose clears the current character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Storage;
using Zenject;
using Inventory;
using Progress;

namespace Characters
{
	/// <summary>
	/// The fields are protected so CharactersService inherits and serializes them; Save hands back
	/// a copy typed as this base.
	/// </summary>
	[Serializable]
	public class SerializedCharacters
	{
		[UnityEngine.SerializeField]
		protected List<Character> AvailableCharacters = new List<Character>();

		[UnityEngine.SerializeField]
		protected CharacterType CurrentCharacterType = CharacterType.Classic;

	}

	[Serializable]
	public partial class CharactersService : SerializedCharacters, ICharactersService, System.IDisposable
	{
		[Zenject.Inject] private IJsonSerializer _jsonSerializer = null;
		[Zenject.Inject] private ICharactersConfigs _charactersConfigs = null;
		[Zenject.Inject] private DiContainer _diContainer = null;
		[Zenject.Inject] private IGameProfile _gameProfile = null;
		
		/// <summary>
		/// Set when Zenject calls Construct, so the most recently constructed service is the one
		/// exposed.
		/// </summary>
		public static ICharactersService Instance { get; private set; }
		
		IEnumerable<Character> ICharactersService.AvailableCharacters => AvailableCharacters;
		
		[Zenject.Inject]
		private void Construct()
		{
			Instance = this;
		}

		[NonSerialized] private readonly List<CharacterType> _newlyUnlockedCharacters = new List<CharacterType>();
		[NonSerialized] private bool _suppressUnlockTracking;

		private void InitializeCharacters()
		{
			// The try/finally turns tracking back on even if initialization throws; otherwise
			// later unlocks would never be queued.
			_suppressUnlockTracking = true;
			try
			{
				InitializeCharactersInternal();
			}
			finally
			{
				_suppressUnlockTracking = false;
			}
		}

		public void SetCurrentCharacter(CharacterType characterType)
		{
			// Unknown types are ignored, and CurrentCharacterType keeps its old value.
			var foundCharacter = AvailableCharacters.Find(c => c.Type == characterType);
			if (foundCharacter != null)
			{
				CurrentCharacterType = characterType;
				SetCurrentCharacter(foundCharacter);
			}
		}

		public void SetSurvivalCharacter(CharacterType characterType)
		{
			var foundCharacter = AvailableCharacters.Find(c => c.Type == characterType);
			// Builds a new survival-mode character from the stored entry's config instead of
			// reusing that entry. It is marked unlocked and injected before upgrades are applied,
			// so the current character never shares state with the roster.
			Character character = new Character(foundCharacter.Config, GameMode.Survival) { IsUnlocked = true };
			_diContainer.Inject(character);
			ApplySurvivalUpgrades(character);
			SetCurrentCharacter(character);
		}

		/// <summary>
		/// Applies persisted survival stat upgrades onto a freshly created survival character.
		/// </summary>
		private void ApplySurvivalUpgrades(Character character)
		{
			Character saved = _gameProfile?.SurvivalUpgrades?.Character;
			if (saved == null)
				return;

			foreach (var savedStat in saved.Stats)
			{
				// Saved stats for which the new character returns no stat are skipped.
				CharacterStat stat = character.GetStat(savedStat.Type, true);
				if (stat != null)
					stat.Load(savedStat);
			}
		}

		private static void SetCurrentCharacter(Character character)
		{
			Character.Current = character;
		}
		

		public void SetCampaignCharacter()
		{
			SetCurrentCharacter(CurrentCharacterType);
		}

		public SerializedCharacters Save()
		{
			// Works on a serializer copy, so blanking survival inventories for saving leaves the
			// live characters untouched.
			CharactersService clone = _jsonSerializer.Copy(this);
			foreach (var availableCharacter in clone.AvailableCharacters)
			{
				if (availableCharacter.GameMode == GameMode.Survival)
					availableCharacter.Inventory = new CharacterInventory();
			}
			return clone;
		}

		public void Load(SerializedCharacters source)
		{
			if (source != null)
				_jsonSerializer.CopyOverwrite(source, this);
			
			InitializeCharacters();
		}

		private bool IsNotInAvailableCharacters(Character c)
		{
			return !_charactersConfigs.AvailableCampaignCharacters.Contains(c.Type) 
			    && !_charactersConfigs.AvailableSurvivalCharacters.Contains(c.Type);
		}

		private void AddMissingCharacters(IList<CharacterType> characterTypes, GameMode gameMode)
		{
			// Only types not already in the roster are added, so repeated calls create no
			// duplicates. The first listed type is then unlocked either way, and an empty list
			// makes First throw.
			foreach (var newCharacter in characterTypes.Where(t => AvailableCharacters.All(c => c.Type != t)))
			{
				var config = _charactersConfigs.GetConfig(newCharacter);
				Character character = new Character(config, gameMode);
				AvailableCharacters.Add(character);
			}

			Unlock(characterTypes.First());
		}

		public void Unlock(CharacterType characterType)
		{
			var character = AvailableCharacters.Find(c => c.Type == characterType);
			if (character == null)
				return;

			bool wasLocked = !character.IsUnlocked;
			character.IsUnlocked = true;

			// A type is queued only on a locked-to-unlocked change outside initialization, and at
			// most once until the queue is cleared.
			if (wasLocked && !_suppressUnlockTracking && !_newlyUnlockedCharacters.Contains(characterType))
				_newlyUnlockedCharacters.Add(characterType);
		}

		public void ClearNewlyUnlockedCharacters()
			=> _newlyUnlockedCharacters.Clear();

		public IReadOnlyList<CharacterType> ConsumeNewlyUnlockedCharacters()
		{
			// The array is taken before clearing, so the caller's result survives the reset.
			CharacterType[] result = _newlyUnlockedCharacters.ToArray();
			_newlyUnlockedCharacters.Clear();

			return result;
		}

		public bool IsCharacterUnlocked(CharacterType characterType)
		{
			var character = AvailableCharacters.Find(c => c.Type == characterType);
			// A type with no roster entry counts as locked.
			return character is { IsUnlocked: true };
		}

		public void Dispose()
		{
			SetCurrentCharacter((Character) null);
		}
	}
}
