/*
 * The root object of the custom language JSON: metadata plus the list of token entries.
 */
using System;
using System.Collections.Generic;

namespace Localization;

[Serializable]
public class CustomLanguageFile
{
    public CustomLanguageMeta meta;

    public List<CustomLanguageEntry> tokens;
}
