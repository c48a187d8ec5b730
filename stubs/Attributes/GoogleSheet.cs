// Stand-in for the Google Sheets localization importer's setup (editor tooling): the game only keeps
// one in a serialized field of its LocalizationContainer; nothing is imported.
using System;

namespace GoogleSheet
{
    [Serializable]
    public class GoogleSheetSetup
    {
    }
}
