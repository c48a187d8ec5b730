/*
 * Group header that shows the group name, localized through its first text child.
 */
using Localization;
using TMPro;
using UnityEngine;

namespace Options.UI.Tabs.Controls
{
	public class GameKeyMapGroupView : MonoBehaviour
	{
		public void Init(string group)
		{
			LocalizationService.AutoLocalize(GetComponentInChildren<TextMeshProUGUI>(true), group);
		}
	}
}
