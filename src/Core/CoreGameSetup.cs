/*
 * Holds the profile name; SetProfileName returns the same instance so calls can be chained.
 */
namespace Core
{
    public class CoreGameSetup : ICoreGameSetup
    {
        public string ProfileName { get; private set; }

        public CoreGameSetup SetProfileName(string profileName)
        {
            ProfileName = profileName;
            return this;
        }
    }
}
