namespace Characters
{
	public partial class CharactersService
	{
		/// <summary>
		/// Brings the roster in line with the configs: characters no longer offered go, offered
		/// ones that are missing are added, the campaign character becomes current, and then each
		/// is injected, so that an inventory's max amount reads the stats of a current character.
		/// </summary>
		private void InitializeCharactersInternal()
		{
			AvailableCharacters.RemoveAll(IsNotInAvailableCharacters);
			AddMissingCharacters(_charactersConfigs.AvailableCampaignCharacters, GameMode.Campaign);
			AddMissingCharacters(_charactersConfigs.AvailableSurvivalCharacters, GameMode.Survival);
			SetCampaignCharacter();
			foreach (Character character in AvailableCharacters)
			{
				_diContainer.Inject(character);
			}
		}
	}
}
