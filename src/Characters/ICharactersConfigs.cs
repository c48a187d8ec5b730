/*
 * Lists character types available in campaign and survival modes, and returns the configuration
 * for a given type.
 */
using System.Collections.Generic;

namespace Characters
{
    public interface ICharactersConfigs
    {
        IList<CharacterType> AvailableCampaignCharacters { get; }
        IList<CharacterType> AvailableSurvivalCharacters { get; }
        CharacterConfig GetConfig(CharacterType type);
    }
}
