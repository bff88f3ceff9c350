using System.Drawing;

namespace MelvaVex.Community.UI.Controls.Utils
{
	/// <summary>
	/// Scales layout pixels designed for 96 DPI to the DPI of the last Graphics set.
	/// </summary>
	public static class DpiHelper
	{
		private static Graphics graphics;
		private static float factor = 1;

		public static Graphics Graphics
		{
			get { return graphics; }
			set
			{
				// The lists set it from their page threads, so DpiX is read only when it changes.
				if (value != graphics)
					factor = value == null ? 1 : value.DpiX / 96f;
				graphics = value;
			}
		}

		public static int Scale(this int value)
		{
			return (int)(value * factor);
		}

		public static double Scale(double value)
		{
			return value * factor;
		}

		public static int TouchTollerance
		{
			get { return 10.Scale(); }
		}
	}
}
