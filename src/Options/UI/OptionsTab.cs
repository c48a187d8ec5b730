/*
 * Options tab button whose tab type is set in the inspector; Localize maps a type to its options_
 * key.
 */
using UI.Tabs;
using UnityEngine;

namespace Options.UI
{
	public static class OptionsTabTypeExtensions
	{
		public static string Localize(this OptionsTabType type) => $"options_{type.ToString().ToLower()}";
	}

	public class OptionsTab : Tab<OptionsTabType>
	{
		[SerializeField]
		private OptionsTabType _type;

		public override OptionsTabType Type => _type;
	}
}
