namespace Characters
{
	public partial class CharactersService
	{
		/// <summary>
		/// Brings the roster in line with the configs: characters no longer offered go, offered
		/// ones that are missing are added, each is injected, and the campaign character becomes
		/// current.
		/// </summary>
		private void InitializeCharactersInternal()
		{
			AvailableCharacters.RemoveAll(IsNotInAvailableCharacters);
			AddMissingCharacters(_charactersConfigs.AvailableCampaignCharacters, GameMode.Campaign);
			AddMissingCharacters(_charactersConfigs.AvailableSurvivalCharacters, GameMode.Survival);
			foreach (Character character in AvailableCharacters)
			{
				_diContainer.Inject(character);
			}

			SetCampaignCharacter();
		}
	}
}
