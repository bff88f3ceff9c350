using System;
using System.Collections.Generic;
using System.Drawing;

namespace MelvaVex.Community.UI.Controls.Utils
{
	/// <summary>
	/// Chained text drawing at a pen position (x, y), the top left of the next text. Null text
	/// draws nothing (DrawString ignores it) and measures empty.
	/// </summary>
	public class AdvancedDrawStringBuilder
	{
		private const int SingleLineWidth = 10000;
		private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		private Graphics gr;
		private int fontSize = 10;
		private bool bold;
		private System.Drawing.Color color = System.Drawing.Color.White;
		private int x, y;

		public AdvancedDrawStringBuilder(Graphics gr)
		{
			this.gr = gr;
		}

		public AdvancedDrawStringBuilder FontSize(int size)
		{
			this.fontSize = size;
			return this;
		}

		public AdvancedDrawStringBuilder Bold(bool bold)
		{
			this.bold = bold;
			return this;
		}

		public AdvancedDrawStringBuilder Bold()
		{
			return Bold(true);
		}

		public AdvancedDrawStringBuilder Color(System.Drawing.Color color)
		{
			this.color = color;
			return this;
		}

		public AdvancedDrawStringBuilder MoveTo(int x, int y)
		{
			this.x = x;
			this.y = y;
			return this;
		}

		public AdvancedDrawStringBuilder MoveX(int x)
		{
			this.x = x;
			return this;
		}

		public AdvancedDrawStringBuilder MoveY(int y)
		{
			this.y = y;
			return this;
		}

		/// <summary>
		/// Draws one line and moves x past it.
		/// </summary>
		public AdvancedDrawStringBuilder Text(string text)
		{
			gr.DrawString(text, Font, Brush, x, y);
			x += Measure(text, SingleLineWidth).Width;
			return this;
		}

		public AdvancedDrawStringBuilder TextCenter(string text, int width)
		{
			gr.DrawString(text, Font, Brush, x + (width - Measure(text, SingleLineWidth).Width) / 2, y);
			return this;
		}

		/// <summary>
		/// Draws one line ending at x.
		/// </summary>
		public AdvancedDrawStringBuilder TextRight(string text)
		{
			gr.DrawString(text, Font, Brush, x - Measure(text, SingleLineWidth).Width, y);
			return this;
		}

		/// <summary>
		/// Draws the text wrapped at width, at most maxHeight high, and moves y below it.
		/// </summary>
		public AdvancedDrawStringBuilder MultilineText(string text, int width, int maxHeight = int.MaxValue)
		{
			int height = Math.Min(Measure(text, width).Height, maxHeight);
			gr.DrawString(text, Font, Brush, new RectangleF(x, y, width, height));
			y += height;
			return this;
		}

		public int TryCalculateHeight(string text, int width)
		{
			return Measure(text, width).Height;
		}

		private Size Measure(string text, int width)
		{
			if (text == null)
				return Size.Empty;
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return CFMeasureString.MeasureString(gr, Font, text, width);
			SizeF size = gr.MeasureString(text, Font, width);
			return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
		}

		private Brush Brush
		{
			get { return ResourceManager.Instance.GetBrush(color); }
		}

		private Font Font
		{
			get
			{
				// Points at 96 DPI times the DpiHelper factor, so text scales with the layout.
				float pixels = (float)DpiHelper.Scale(fontSize * 96 / 72.0);
				string key = pixels + (bold ? "b" : "");
				lock (fonts)
				{
					Font font;
					if (!fonts.TryGetValue(key, out font))
						fonts[key] = font = new Font(FontFamily.GenericSansSerif, pixels, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
					return font;
				}
			}
		}
	}
}
