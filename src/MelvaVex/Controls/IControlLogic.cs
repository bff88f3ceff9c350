using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelvaVex.Controls
{
	/// <summary>
	/// Painting and touch logic that a hosting control hands its paints and mouse input to.
	/// </summary>
	public interface IControlLogic
	{
		void RealTimeControlSetup(Control control, Graphics gr);
		Action<PaintEventArgs> DrawBackground { set; }
		Rectangle Bounds { get; set; }
		Graphics OffGr { get; set; }
		void Draw(PaintEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void OnMouseMove(MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e);
	}
}
