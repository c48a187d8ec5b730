/*
 * Holds the designer-set lists of characters offered in campaign and survival modes, plus the
 * per-type character configs, which are found by a linear search on type. Also declares the
 * contract that the characters service implements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Characters
{
	[CreateAssetMenu(fileName = "CharactersConfigs", menuName = "DALDELOR/Data/CharactersConfigs")]
	public class CharactersConfigs : ScriptableObject, ICharactersConfigs
	{
		[SerializeField] private List<CharacterType> _availableCampaignCharacters;
		[SerializeField] private List<CharacterType> _availableSurvivalCharacters;

		public IList<CharacterType> AvailableCampaignCharacters => _availableCampaignCharacters;
		public IList<CharacterType> AvailableSurvivalCharacters => _availableSurvivalCharacters;

		[SerializeField] private List<CharacterConfig> _configs;

		/// <summary>
		/// A missing config yields null for every type, but only a type other than Classic logs an
		/// error; Classic with no entry returns null silently.
		/// </summary>
		public CharacterConfig GetConfig(CharacterType type)
		{
			bool isMainCharacter = type == CharacterType.Classic;
			var config = _configs.Find(c => c.Type == type);
			if (!isMainCharacter && config == null)
			{
				Debug.LogError($"There is no config for character of type \"{type}\", returning empty config",
					this);
				return null;
			}

			return config;
		}

		public bool TryGetConfig(CharacterType type, out CharacterConfig config)
		{
			// Unlike GetConfig, this never logs, and the caller must check the result. With
			// duplicate entries, the first match wins.
			config = _configs.Find(c => c.Type == type);
			return config != null;
		}
	}

	public interface ICharactersService
	{
		/// <summary>
		/// Default interface member that reads the static Character.Current, so implementers need
		/// not provide it.
		/// </summary>
		Character CurrentCharacter => Character.Current;

		void SetCurrentCharacter(CharacterType characterType);
		void SetSurvivalCharacter(CharacterType characterType);
		void SetCampaignCharacter();
		void Unlock(CharacterType characterType);
		bool IsCharacterUnlocked(CharacterType characterType);
		void ClearNewlyUnlockedCharacters();
		IReadOnlyList<CharacterType> ConsumeNewlyUnlockedCharacters();
		
		SerializedCharacters Save();
		void Load(SerializedCharacters source);
		IEnumerable<Character> AvailableCharacters { get; }
	}
}
