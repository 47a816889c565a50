/*
 * Abstract base whose subclasses supply the default font family.
 */
using System.Windows.Media;

namespace BribeRen
{
	public abstract class Fonts
	{
		public abstract System.Windows.Media.FontFamily DefaultFontFamily { get; }
	}
}
