/*
 * A panorama section draws its title, hands taps to HandleGesture and can stop its animations.
 */
using System;
using System.Drawing;

namespace MelvaVex.Controls.Panorama
{
	public interface IPanoramaSection
	{
		Action<object> HandleGesture { get; set; }
		void DrawTitle(Graphics gr, int x, int y);
		void StopAnimations();
	}
}
