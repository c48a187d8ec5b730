/*
 * One key and translated value pair, read from the custom language JSON.
 */
using System;

namespace Localization;

[Serializable]
public class CustomLanguageEntry
{
    public string key;

    public string value;
}
