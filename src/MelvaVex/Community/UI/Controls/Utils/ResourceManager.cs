using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace MelvaVex.Community.UI.Controls.Utils
{
	/// <summary>
	/// Shared brushes, pens and embedded images. A missing image gives a blank bitmap.
	/// </summary>
	public class ResourceManager
	{
		public static readonly ResourceManager Instance = new ResourceManager();

		private Dictionary<Color, Brush> brushes = new Dictionary<Color, Brush>();
		private Dictionary<string, Pen> pens = new Dictionary<string, Pen>();
		private Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

		public Brush GetBrush(Color color)
		{
			lock (brushes)
			{
				Brush brush;
				if (!brushes.TryGetValue(color, out brush))
					brushes[color] = brush = new SolidBrush(color);
				return brush;
			}
		}

		public Pen GetPen(Color color, int width)
		{
			lock (pens)
			{
				Pen pen;
				string key = color.ToArgb() + "/" + width;
				if (!pens.TryGetValue(key, out pen))
					pens[key] = pen = new Pen(color, width);
				return pen;
			}
		}

		/// <summary>
		/// Not cached: the updater replaces the files in place.
		/// </summary>
		public Bitmap GetImage(string path)
		{
			if (!File.Exists(path))
				return Blank();
			using (FileStream stream = File.OpenRead(path))
				return Copy(stream);
		}

		public Bitmap GetBitmapFromEmbeddedResource(string name, Assembly asm)
		{
			lock (images)
			{
				Bitmap bmp;
				if (!images.TryGetValue(name, out bmp))
				{
					using (Stream stream = asm.GetManifestResourceStream(name))
						images[name] = bmp = stream == null ? Blank() : Copy(stream);
				}
				return bmp;
			}
		}

		private static Bitmap Copy(Stream stream)
		{
			// GDI+ reads a bitmap's stream for as long as the bitmap lives, so a copy is kept instead.
			using (Bitmap bmp = new Bitmap(stream))
				return new Bitmap(bmp);
		}

		private static Bitmap Blank()
		{
			return new Bitmap(47, 31);
		}
	}
}
