/*
 * A paged panorama control: a shared title across the top and a row of sections, one shown at a
 * time, with a thin strip of the next section visible at the right edge. AddSection wires each
 * section to this control. Draw paints the title, the current section, its title and the strip.
 * Mouse presses below SectionContentDelta go to the current section. Presses above it start a
 * horizontal drag, and a release more than 10 px away from the press pages to the neighbouring
 * section. Page changes and show/hide run timed animations that paint into temporary bitmaps, then
 * copy the final frame into the offscreen buffer and onto the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Animations;
using MelvaVex.Community.UI.Controls;

namespace MelvaVex.Controls.Panorama
{
	public class Panorama : DoubleBufferedControl
	{
		/// <summary>
		/// Index into sections of the page shown. The CurrentSectionIndex setter stores any value
		/// without range checks.
		/// </summary>
		int currentSectionIndex;
		string title;
		
		
		/// <summary>
		/// Every section's gestures are forwarded to this delegate by AddSection.
		/// </summary>
		public System.Action<object> HandleGesture;
		
		#region Properties
		
		/// <summary>
		/// Y position at which section titles are drawn, scaled for screen DPI.
		/// </summary>
		static public int SectionTitleDelta
		{
			get { return DpiHelper.Scale(60); }
		}
		
		/// <summary>
		/// Top of the content zone: presses at or below it go to the section, and page transitions
		/// only slide the area below it.
		/// </summary>
		static public int SectionContentDelta
		{
			get { return DpiHelper.Scale(100); }
		}
		
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
				// Setting Title replaces any custom DrawTitleAction with this default. The
				// delegate reads the field when it runs, so it always draws the latest title.
				this.DrawTitleAction = delegate(Graphics gr, int x, int y) {
					gr.AdvancedDrawString().Color(Color.White).FontSize(24).MoveTo(x, y).Text(
						title);
				};
			}
		}
		
		public Action<Graphics, int, int> DrawTitleAction
		{
			get; set;
		}
		
		#endregion





		List<IPanoramaSection> sections = new List<IPanoramaSection>();
		/// <summary>
		/// Mouse handlers do nothing while this is false. AnimateFormTransition sets it at the end
		/// of a show or hide.
		/// </summary>
		public bool IsPanoramaVisible = true;

		public Panorama()
		{
			// Outside Windows CE a placeholder section is added.
			if (Environment.OSVersion.Platform != PlatformID.WinCE) // Avoid designers issues
			{
				AddSection(new ListPanoramaSection("Section Title"));
			}
		}
		
		public int CurrentSectionIndex
		{
			get
			{
				return this.currentSectionIndex;
			}
			set
			{
				currentSectionIndex = value;
			}
		}
		
		public Panorama(IPanoramaSection mainSection)
		{
			AddSection(mainSection);
			this.currentSectionIndex = 0;
		}
		
		
		/// <summary>
		/// Re-run for every section on resize, so each call recomputes the section's bounds from
		/// the current size. The width leaves spyWidth at the right for the preview strip of the
		/// next section.
		/// </summary>
		public void AddSection(IPanoramaSection section)
		{
			section.HandleGesture = delegate(object o)
			{
				// HandleGesture is checked at call time, so it can be assigned after sections are
				// added.
				if (this.HandleGesture != null)
					this.HandleGesture(o);
			};
			((IControlLogic)section).RealTimeControlSetup(this, this.CreateGraphics());

			((IControlLogic) section).DrawBackground = DrawBackground;
			
			((IControlLogic)section).Bounds = new Rectangle(0, 0, this.Width - spyWidth, this.Height);
			sections.Add(section);
			offUpdated = false;
			Invalidate();
		}
		
		public void AnimateShowPage()
		{
			this.AnimateFormTransition(true);
		}

		public void AnimateHidePage()
		{
			this.AnimateFormTransition(false);
		}
		
		/// <summary>
		/// Snapshots the current section, then plays three animations synchronously. Showing slides
		/// the title down from -SectionContentDelta to 0, the section title in from -offBmp.Width
		/// to 0, and the content up from offBmp.Height to SectionContentDelta. Hiding runs each in
		/// reverse. The offscreen buffers are created first if missing, because offBmp's size sets
		/// the ranges.
		/// </summary>
		public void AnimateFormTransition(bool show)
		{
			if (offBmp == null)
				CreateGraphicBuffers();
			sections[currentSectionIndex].StopAnimations();
			
			using (var transitionBmp = new Bitmap(this.Width, this.Height))
			{
				using (var transitionGr = Graphics.FromImage(transitionBmp))
				{
					using (var contentBmp = new Bitmap(this.Width, this.Height))
					using (var contentGr = Graphics.FromImage(contentBmp))
					{
						((IControlLogic)this.sections[this.currentSectionIndex]).Draw(new PaintEventArgs(contentGr, this.ClientRectangle));
						// Only the content zone of the snapshot is copied, so the titles painted
						// in the same frame are not covered.
						var srcRect = new Rectangle(0, SectionContentDelta, this.Width, this.Height - SectionContentDelta);

						Action<int> drawTitleTransition = delegate(int v) {
							transitionGr.Clear(Color.Black);
							this.DrawTitle(transitionGr, v);
						};
						// All three animations paint into the same frame. This one clears it to
						// black, so it has to run before the others paint each frame. Only the
						// content animation copies the frame to the screen, so it is added last.
						var titleAnimation = new TimeBoxedAnimation { InitialValue = show ? -SectionContentDelta : 0,
							TargetValue = show ? 0 : -SectionContentDelta, OnAnimation = drawTitleTransition };
						
						Action<int> drawSectionTitleTransition = delegate(int v) {
							this.sections[currentSectionIndex].DrawTitle(transitionGr, v, SectionTitleDelta);
						};
						var sectionTitleAnimation = new TimeBoxedAnimation { InitialValue = show ? -offBmp.Width : 0,
							TargetValue = show ? 0 : -offBmp.Width, OnAnimation = drawSectionTitleTransition };
						
						
						var contentAnimation = new TimeBoxedAnimation { InitialValue = show ? offBmp.Height : SectionContentDelta,
							TargetValue = show ? SectionContentDelta : offBmp.Height,
							OnAnimation = delegate(int v) { transitionGr.DrawImage(contentBmp, new Rectangle(0, v, this.Width, this.Height - SectionContentDelta), srcRect, GraphicsUnit.Pixel);
								this.controlGr.DrawImage(transitionBmp, 0, 0); }};
						var sb = new StoryBoard();
						sb.AddAnimation(titleAnimation);
						sb.AddAnimation(sectionTitleAnimation);
						sb.AddAnimation(contentAnimation);
						sb.AnimateSync();
					}

					// The next-section strip is added only when showing, so a hidden panorama's
					// final frame has none.
					if (show)
						DrawSpyNextSection(new PaintEventArgs(transitionGr, this.ClientRectangle));
				}
				// The last frame is stored in offBmp as well as shown, so later drags in
				// MoveOffBitmapTo start from it.
				this.offGr.DrawImage(transitionBmp, 0, 0);
				this.controlGr.DrawImage(offBmp, 0, 0);
			}
			this.IsPanoramaVisible = show;
		}
		
		/// <summary>
		/// Nothing is painted while resizing. Layers go background, title, current section, its
		/// title, then the strip. The section gets offGr so it can paint into the offscreen buffer.
		/// </summary>
		protected override void Draw(PaintEventArgs e)
		{
			if (!resizing)
			{
				base.Draw(e);
				if (!this.DesignMode)
				{
					this.DrawTitle(e.Graphics, 0);
					if (sections.Count > 0)
					{
						((IControlLogic)sections[currentSectionIndex]).OffGr = this.offGr;
						((IControlLogic)sections[currentSectionIndex]).Draw(e);
						this.sections[currentSectionIndex].DrawTitle(e.Graphics, 0, SectionTitleDelta);
						this.DrawSpyNextSection(e);
					}
				}
			}
		}
		
		
		
		
		
		
		
		
		
		
		
		#region Internal variables
		int _spyWidth;

		bool mouseDownOnSectionZone;
		int mouseDownX;
		
		
		
		int initialMouseDownX;

		#endregion
		
		/// <summary>
		/// Computed on first use as 10 px scaled for DPI; a stored 0 counts as not yet computed.
		/// </summary>
		int spyWidth
		{
			get
			{
				if (_spyWidth == 0)
				_spyWidth = DpiHelper.Scale(10);
				return _spyWidth;
			}
		}
		/// <summary>
		/// Only runs when a next section exists. The whole next section is rendered into a scratch
		/// bitmap with no offscreen buffer. Its leftmost spyWidth columns of the content zone are
		/// copied to the control's right edge. Its title is drawn just left of that strip,
		/// DpiHelper.Scale(3) further in.
		/// </summary>
		void DrawSpyNextSection(PaintEventArgs e)
		{
			if (this.sections.Count > currentSectionIndex + 1)
			{
				using (var preSectionBmp = new Bitmap(Width, Height))
				using (var preSectionGr = Graphics.FromImage(preSectionBmp))
				{
					this.DrawBackground(new PaintEventArgs(preSectionGr, this.ClientRectangle));
					((IControlLogic)sections[currentSectionIndex + 1]).OffGr = null;
					((IControlLogic)sections[currentSectionIndex + 1]).Draw(
						new PaintEventArgs(preSectionGr, this.ClientRectangle));
					e.Graphics.DrawImage(preSectionBmp, 
					                     new Rectangle(Width - spyWidth, SectionContentDelta, spyWidth, this.Height - SectionContentDelta), 
					                     new Rectangle(0, SectionContentDelta, spyWidth, this.Height - SectionContentDelta), 
					                     GraphicsUnit.Pixel);
					this.sections[currentSectionIndex + 1].DrawTitle(e.Graphics, Width - this.spyWidth - DpiHelper.Scale(3), SectionTitleDelta);
				}
			}
		}
		
		
		/// <summary>
		/// Horizontal offset of the panorama title. It moves by a fixed step per page change to
		/// give a parallax effect.
		/// </summary>
		int titleX;

		void DrawTitle(Graphics gr, int y)
		{
			// With no Title set there is nothing to draw.
			if (DrawTitleAction != null)
				DrawTitleAction(gr, titleX, y);
		}
		
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (this.IsPanoramaVisible)
			{
				// The initial x is kept for the swipe decision on release; mouseDownX moves along
				// with the drag.
				mouseDownX = e.X;
				this.initialMouseDownX = this.mouseDownX;
				if (sections.Count > 0 && e.Y >= SectionContentDelta)
				{
					mouseDownOnSectionZone = true;
					((IControlLogic)sections[currentSectionIndex]).OnMouseDown(e);
				}
				else
				{
					mouseDownOnSectionZone = false;
				}
			}
		}

		/// <summary>
		/// Accumulated horizontal drag offset of the offscreen image; reset to 0 after a page
		/// change.
		/// </summary>
		int currentSectionTitleX;

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// A mouse also moves with no button pressed; only a pressed one drags.
			if (this.IsPanoramaVisible && e.Button != MouseButtons.None)
			{
				if (mouseDownOnSectionZone && sections.Count > 0)
				{
					((IControlLogic)sections[currentSectionIndex]).OnMouseMove(e);
				}
				else
				{
					// Each move adds only the step since the last event, e.g. offset 0, last x 50,
					// now 70 gives 20.
					MoveOffBitmapTo(currentSectionTitleX + e.X - mouseDownX);
				}
				mouseDownX = e.X;
			}
		}
		
		/// <summary>
		/// Always records the new offset, but only repaints when dragging past an end: rightwards
		/// on the first section or leftwards on the last. With one section both apply.
		/// </summary>
		private void MoveOffBitmapTo(int newX)
		{
			currentSectionTitleX = newX;
			if ((CurrentSectionIndex == 0 && newX >= 0) ||
			    (CurrentSectionIndex == sections.Count - 1 && newX <= 0))
			{
				using (var transitionBmp = new Bitmap(this.offBmp.Width, this.offBmp.Height))
				using (var transitionGr = Graphics.FromImage(transitionBmp))
				{
					transitionGr.DrawImage(offBmp, currentSectionTitleX, 0);
					this.controlGr.DrawImage(transitionBmp, 0, 0);
				}
			}
		}
		public int TitleWidth { get; set; }
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (this.IsPanoramaVisible)
			{
				if (mouseDownOnSectionZone && sections.Count > 0)
				{
					((IControlLogic)sections[currentSectionIndex]).OnMouseUp(e);
				}
				else if (!mouseDownOnSectionZone)
				{
					// Swipe direction is decided from the total travel since the press, with a
					// fixed 10 px threshold each way.
					var diff = e.X - this.initialMouseDownX;
					if (diff < -10)
					{
						if (this.currentSectionIndex < this.sections.Count - 1)
						{
							this.AnimateAndShowSection(1);
						}
						else
						{
							// On the last section a left swipe cannot page, so the drag offset
							// eases back to 0.
							var animation = new Animation {
								InitialValue = this.currentSectionTitleX,
								TargetValue = 0, InitialVelocity = 0, Acceleration = 0.0045,
								OnAnimation = delegate(int v) { this.MoveOffBitmapTo(v); }
							};
							StoryBoard.Play(animation);
						}
					}
					if (diff > 10)
					{
						if (this.currentSectionIndex > 0)
						{
							this.AnimateAndShowSection(-1);
						}
						else
						{
							// On the first section a right swipe eases the offset back to 0,
							// mirroring the last-section case with negative acceleration.
							var animation = new Animation
							{
								InitialValue = this.currentSectionTitleX,
								TargetValue = 0, InitialVelocity = 0, Acceleration = -0.0045,
								OnAnimation = delegate(int v) { this.MoveOffBitmapTo(v); }
							};
							StoryBoard.Play(animation);
						}
					}
					((IControlLogic)this.sections[currentSectionIndex]).OffGr = this.offGr;
				}
			}
		}
		
		/// <summary>
		/// d is +1 or -1, and callers only pass a direction whose section exists, so Count is at
		/// least 2 here. Old and new sections are snapshotted before the index changes. The first
		/// animation clears the frame, and the last copies it to the screen, so their order in Play
		/// matters.
		/// </summary>
		void AnimateAndShowSection(int d)
		{
			int newSectionIndex = 0;
			this.sections[currentSectionIndex].StopAnimations();
			
			newSectionIndex = this.currentSectionIndex + d;
			
			using (var panoramaContentBmp = new Bitmap(Width, Height))
			{
				using (var panoramaContentGr = Graphics.FromImage(panoramaContentBmp))
				{
					using (var oldContentBmp = new Bitmap(Width, Height))
					using (var oldContentGr = Graphics.FromImage(oldContentBmp))
					{
						using (var newContentBmp = new Bitmap(Width, Height))
						using (var newContentGr = Graphics.FromImage(newContentBmp))
						{
							((IControlLogic)this.sections[currentSectionIndex]).Draw(new PaintEventArgs(oldContentGr, this.ClientRectangle));
							((IControlLogic)this.sections[newSectionIndex]).Draw(new PaintEventArgs(newContentGr, this.ClientRectangle));
							var srcRect = new Rectangle(0, SectionContentDelta, Width, Height - SectionContentDelta);
							var duration = 450;
							// With integer math 450*3/5 is 270, so the content slide ends at 270
							// ms while the others run the full 450 ms.
							var stopAt = duration * 3/5;
							Action<int> drawTransition = delegate(int newContentX) {
								// The old page stays one width away from the new one: with Width
								// 480 and d = 1, the new page goes 480 to 0 and the old one 0 to
								// -480.
								panoramaContentGr.DrawImage(oldContentBmp, new Rectangle(newContentX - this.Width * d, SectionContentDelta, Width, Height - SectionContentDelta), srcRect, GraphicsUnit.Pixel);
								panoramaContentGr.DrawImage(newContentBmp, new Rectangle(newContentX, SectionContentDelta, Width, Height - SectionContentDelta), srcRect, GraphicsUnit.Pixel);
							};

							Action<int> drawTitleTransition = delegate(int newTitleX) {
								panoramaContentGr.Clear(Color.Black);
								this.titleX = newTitleX;
								DrawTitle(panoramaContentGr, 0);
							};
							Action<int> drawSectionTitle = delegate(int newSectionTitleX) {
								sections[newSectionIndex].DrawTitle(panoramaContentGr, newSectionTitleX, SectionTitleDelta);
								sections[currentSectionIndex].DrawTitle(panoramaContentGr, newSectionTitleX - this.Width * d, SectionTitleDelta);
								this.controlGr.DrawImage(panoramaContentBmp, 0, 0);
							};
							
							StoryBoard.Play(
								new TimeBoxedAnimation {
									CalculateDeAcceleration = true,
									InitialValue = this.titleX,
									TargetValue = this.titleX - d * ((TitleWidth-this.offBmp.Width)/(this.sections.Count - 1)), TargetDuration = duration, OnAnimation = drawTitleTransition },
								new TimeBoxedAnimation {
									CalculateDeAcceleration = true,
									InitialValue = this.Width * d,
									TargetDuration = duration, StopsAt = stopAt,
									TargetValue = 0, OnAnimation = drawTransition },
									
								new TimeBoxedAnimation {
									CalculateDeAcceleration = true,
									InitialValue = this.Width * d, TargetDuration = duration,
									TargetValue = 0, OnAnimation = drawSectionTitle}
							);
						}
					}
					// The index is updated only after the animation, so the strip drawn next shows
					// the new page's neighbour.
					this.currentSectionIndex = newSectionIndex;
					DrawSpyNextSection(new PaintEventArgs(panoramaContentGr, this.ClientRectangle));
				}
				
				this.offGr.DrawImage(panoramaContentBmp, 0, 0);
				this.controlGr.DrawImage(offBmp, 0, 0);
			}		
		    currentSectionTitleX = 0;
		}
		
		/// <summary>
		/// The sections added next start over at the first one, with the title at its start.
		/// </summary>
		public void ClearSections()
		{
			// Nothing is repainted here; the next AddSection calls Invalidate.
			this.sections.Clear();
			this.currentSectionIndex = 0;
			this.titleX = 0;
		}
		
		/// <summary>
		/// Stops the current section's animations, then re-adds every section in its original order
		/// so AddSection recomputes bounds for the new size. currentSectionIndex is left unchanged.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (sections.Count > 0)
			{
				this.sections[this.currentSectionIndex].StopAnimations();
				var allSections = new List<IPanoramaSection>(this.sections);
				sections.Clear();
				foreach (var section in allSections)
				{
					this.AddSection(section);
				}
			}
			base.OnResize(e);
		}
	}
}
