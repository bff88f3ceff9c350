using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelvaVex.Community.UI.Controls
{
	/// <summary>
	/// Paints through Draw into an off-screen bitmap, redrawn only while offUpdated is false, and
	/// copies it to the screen in one step.
	/// </summary>
	public class DoubleBufferedControl : Control
	{
		protected Bitmap offBmp;
		protected Graphics offGr;
		protected Graphics controlGr;
		protected bool offUpdated;
		protected bool resizing;

		/// <summary>
		/// Buffers the size of the control, and a Graphics that draws straight on the screen.
		/// </summary>
		protected void CreateGraphicBuffers()
		{
			if (offBmp != null)
			{
				offGr.Dispose();
				offBmp.Dispose();
				controlGr.Dispose();
			}
			offBmp = new Bitmap(Math.Max(1, this.Width), Math.Max(1, this.Height));
			offGr = Graphics.FromImage(offBmp);
			controlGr = this.CreateGraphics();
			offUpdated = false;
		}

		protected virtual void Draw(PaintEventArgs e)
		{
			DrawBackground(e);
		}

		protected void DrawBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(this.BackColor);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (offBmp == null)
				CreateGraphicBuffers();
			if (!offUpdated)
			{
				Draw(new PaintEventArgs(offGr, this.ClientRectangle));
				offUpdated = true;
			}
			e.Graphics.DrawImage(offBmp, 0, 0);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The buffer covers the whole control, so painting the background would only flicker.
		}

		protected override void OnResize(EventArgs e)
		{
			// Draw skips painting while the buffers do not match the size.
			resizing = true;
			base.OnResize(e);
			CreateGraphicBuffers();
			resizing = false;
			Invalidate();
		}
	}
}
