using System;
using System.Drawing;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.List;

namespace MelvaVex.Controls.Panorama
{
	/// <summary>
	/// A section showing a TouchScrollableListLogic below the title band; a tapped item goes to
	/// HandleGesture.
	/// </summary>
	public class ListPanoramaSection : IPanoramaSection, IControlLogic
	{
		string title;
		Rectangle bounds;

		public ListPanoramaSection(string title)
		{
			this.title = title;
			ListLogic = new TouchScrollableListLogic();
			// The list raises ItemClicked with the item as sender, or null when no item was hit.
			ListLogic.ItemClicked += delegate(object item, EventArgs e)
			{
				if (item != null)
					HandleGesture(item);
			};
		}

		public TouchScrollableListLogic ListLogic { get; private set; }

		public Action<object> HandleGesture { get; set; }

		public void DrawTitle(Graphics gr, int x, int y)
		{
			gr.AdvancedDrawString().Color(Color.White).FontSize(14).MoveTo(x, y).Text(title);
		}

		public void StopAnimations()
		{
			ListLogic.StopAnimations();
		}

		public void RealTimeControlSetup(Control control, Graphics gr)
		{
			ListLogic.RealTimeControlSetup(control, gr);
		}

		public Action<PaintEventArgs> DrawBackground
		{
			set { ListLogic.DrawBackground = value; }
		}

		public Rectangle Bounds
		{
			get { return bounds; }
			set
			{
				bounds = value;
				// The list sits below the title band, like TouchAwareSection's content.
				ListLogic.Bounds = new Rectangle(bounds.X, Panorama.SectionContentDelta, bounds.Width, bounds.Height - Panorama.SectionContentDelta);
			}
		}

		public Graphics OffGr
		{
			get { return ListLogic.OffGr; }
			set { ListLogic.OffGr = value; }
		}

		public void Draw(PaintEventArgs e)
		{
			ListLogic.Draw(e);
		}

		public void OnMouseDown(MouseEventArgs e)
		{
			ListLogic.OnMouseDown(e);
		}

		public void OnMouseMove(MouseEventArgs e)
		{
			ListLogic.OnMouseMove(e);
		}

		public void OnMouseUp(MouseEventArgs e)
		{
			ListLogic.OnMouseUp(e);
		}
	}
}
