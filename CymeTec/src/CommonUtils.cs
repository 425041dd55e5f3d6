/*
 * Defines platform and product enumerations, each starting with None as its zero default value.
 */
namespace CymeTec
{
	using System.Windows;
	using System.Drawing.Printing;

	public enum PlatformType
	{
		None,

		Mac,

		Win
	}

	/// <summary>
	/// ZalsaTor product codes.
	/// </summary>
	public enum ProductCode
	{
		None,

		ZalsaTor,

		CrystalDiffract,

		SingleCrystal,

		ZalsaTorPro
	}
}
