/*
 * Empty component marked obsolete, with no fields or behaviour.
 */
using TMPro;
using UnityEngine;

namespace Localization.UI
{
    [System.Obsolete]
    public class AutoApplyFont : MonoBehaviour { }
}
