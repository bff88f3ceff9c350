using System;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;

namespace MelvaVex.Community.UI.Controls.TouchList
{
	/// <summary>
	/// Measures and draws one list item at Bounds on Graphics. This base draws ItemData as text.
	/// </summary>
	public class TouchListFillerBase
	{
		public object ItemData { get; set; }
		public int Index { get; set; }
		public bool IsSelected { get; set; }
		public Graphics Graphics { get; set; }
		public Rectangle Bounds { get; set; }

		public void CalculateBounds(int y, int width)
		{
			Bounds = new Rectangle(0, y, width, CalculateHeight(width));
		}

		public virtual int CalculateHeight(int width)
		{
			return 30.Scale();
		}

		public virtual void Draw()
		{
			Graphics.AdvancedDrawString().FontSize(10).Color(Color.White).MoveTo(Bounds.X + 5.Scale(), Bounds.Y + 5.Scale()).Text(Convert.ToString(ItemData));
		}
	}
}
