/*
 * Measures the size a string takes when word-wrapped to a given width. It selects the font into
 * the device context of a Graphics and calls the native Windows CE DrawText in calculate-only
 * mode, then restores and frees the native resources.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MelvaVex.Community.UI.Controls.Utils
{
	public class CFMeasureString
	{
		[DllImport("coredll.dll", CharSet = CharSet.Unicode)]
		static private extern int DrawText(IntPtr hdc, string lpStr, int nCount, ref Rect lpRect, int wFormat);

		[DllImport("coredll.dll")]
		static private extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll.dll")]
		static private extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("coredll.dll")]
		static private extern bool DeleteObject(IntPtr hObject);

		private const int DT_CALCRECT = 1024, DT_WORDBREAK = 16, DT_EDITCONTROL = 8192;

		/// <summary>
		/// Matches the layout of the native RECT (left, top, right, bottom as ints), so DrawText
		/// can read and update it by reference.
		/// </summary>
		private struct Rect
		{
			public Rect(Rectangle r)
			{
				Left = r.Left;
				Top = r.Top;
				Bottom = r.Bottom;
				Right = r.Right;
			}
			public int Left, Top, Right, Bottom;
		}

		static public Size MeasureString(Graphics gr, Font font, string text, int width)
		{
			// The rectangle starts at the origin with the wrap width as its right edge. With
			// DT_CALCRECT, DrawText does not draw; it grows Bottom and may adjust Right to fit the
			// wrapped text.
			Rect r = new Rect();
			r.Left = r.Top = 0;
			r.Right = width;
			r.Bottom = 1;

			IntPtr hDC = gr.GetHdc();

			// Measure the wrapped text: DT_CALCRECT | DT_WORDBREAK
			int parms = DT_CALCRECT | DT_WORDBREAK;

			IntPtr hFont = font.ToHfont();
			IntPtr hLastFont = SelectObject(hDC, hFont);
			DrawText(hDC, text, text.Length, ref r, parms);
			// The previous font is restored before the DC is released and the font deleted.
			SelectObject(hDC, hLastFont);
			gr.ReleaseHdc(hDC);
			DeleteObject(hFont);

			// Width and height come from the rectangle DrawText adjusted, e.g. Right 200 and
			// Bottom 45 give 200x45.
			return new Size(r.Right - r.Left, r.Bottom - r.Top);
		}
	}
}
