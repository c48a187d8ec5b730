/*
 * Empty component marked obsolete, with no fields or behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Controls.UI;
using Extensions;
using Zenject;

namespace Localization.UI
{
    [Obsolete]
    public class LanguageOption : UnityEngine.MonoBehaviour { }
}
