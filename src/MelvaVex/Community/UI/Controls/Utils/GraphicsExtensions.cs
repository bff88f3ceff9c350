using System.Drawing;
using System.Reflection;

namespace MelvaVex.Community.UI.Controls.Utils
{
	public static class GraphicsExtensions
	{
		public static AdvancedDrawStringBuilder AdvancedDrawString(this Graphics gr)
		{
			return new AdvancedDrawStringBuilder(gr);
		}

		/// <summary>
		/// Stretches the embedded image named name (e.g. "BRA.gif") over rect.
		/// </summary>
		public static void DrawEmbeddedImage(this Graphics gr, string name, Rectangle rect)
		{
			Bitmap bmp = ResourceManager.Instance.GetBitmapFromEmbeddedResource(name, Assembly.GetExecutingAssembly());
			gr.DrawImage(bmp, rect, new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
		}

		/// <summary>
		/// GDI+ blends the PNG's alpha channel itself, so this is DrawEmbeddedImage.
		/// </summary>
		public static void DrawPng(this Graphics gr, string name, Rectangle rect)
		{
			gr.DrawEmbeddedImage(name, rect);
		}
	}
}
