/*
 * Language metadata from the JSON; isTemplate true forces the display name "CUSTOM".
 */
using System;

namespace Localization;

[Serializable]
public class CustomLanguageMeta
{
    public string name;

    public string nativeName;

    public string author;

    public string version;

    public string gameVersion;

    public bool isTemplate;
}
