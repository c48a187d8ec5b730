namespace JetBrains.Annotations
{
	using System;

	/// <summary>
	/// Marks a symbol as implicitly used so that ReSharper usage inspections don't flag it as unused
	/// </summary>
	[MeansImplicitUse, AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public class OAttribute : System.Attribute
	{
		/// <summary>
		/// Because of Conditional, uses of this attribute are left out of builds compiled without
		/// UNITY_EDITOR.
		/// </summary>
		public OAttribute() {}
	}
}
