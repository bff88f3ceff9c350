/*
 * A scrollable panorama section that renders its whole content once into an off-screen bitmap,
 * then shows a window of it, offset by currentY, inside realBounds. Setting Bounds rebuilds that
 * bitmap from the virtual CalculateContentHeight and DrawContent. Press, move and release turn
 * into drag scrolling, a decelerating fling, a bounce back when past an edge, or a tap. A tap is
 * hit-tested against the registered clickable areas and its tag is passed to HandleGesture. Drag
 * and animation redraws paint through controlGr, so RealTimeControlSetup must run before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Animations;
using WorldCup.Localization;

namespace MelvaVex.Controls.Panorama
{
    public class TouchAwareSection : IPanoramaSection, IControlLogic, IDisposable
    {
        /// <summary>
        /// Draws the section header at a given position; the string constructor builds one that
        /// writes the title in white at size 14.
        /// </summary>
        private Action<Graphics, int, int> titleDrawAction;
        /// <summary>
        /// sb runs the fling and sbBouncing runs the edge bounce; a new press or a tap cancels
        /// both.
        /// </summary>
        protected StoryBoard sb = new StoryBoard();
        protected StoryBoard sbBouncing = new StoryBoard();
        protected Bitmap offBmp;
        protected Graphics offGr;
        /// <summary>
        /// Vertical scroll offset into offBmp in pixels; drags and flings can push it below 0 or
        /// past the last page, which the bounce then corrects.
        /// </summary>
        protected int currentY;
        protected List<ClickableArea> clickableAreas = new List<ClickableArea>();
        protected Rectangle bounds;
        /// <summary>
        /// Same horizontal extent as bounds, but with Y set to Panorama.SectionContentDelta and the
        /// height shortened by that amount, leaving the band above for the title.
        /// </summary>
        protected Rectangle realBounds;

        protected Control theControl;
        protected Graphics controlGr;

        protected int initialTicks;
        /// <summary>
        /// A value of -1 means no press has been seen, so OnMouseMove only records the position
        /// instead of scrolling.
        /// </summary>
        protected int prevX = -1;
        protected int prevY = -1;
        protected int initialX = -1;
        protected int initialY = -1;

        public virtual int CalculateContentHeight()
        {
            return 10;
        }

        public virtual void DrawContent()
        {
        }

        public TouchAwareSection(string title) : this((gr, x, y) =>
            gr.AdvancedDrawString().Color(Color.White).FontSize(14).MoveTo(x, y).Text(title)
        )
        {
        }

        public TouchAwareSection(Action<Graphics, int, int> titleDrawAction)
        {
            this.titleDrawAction = titleDrawAction;
        }

        public void DrawTitle(Graphics gr, int x, int y)
        {
            titleDrawAction(gr, x, y);
        }

        public void StopAnimations()
        {
            sb.CancelAsyncAnimate();
            sbBouncing.CancelAsyncAnimate();
        }

        public Action<object> HandleGesture { get; set; }

        /// <summary>
        /// Composes each frame in a temporary bitmap: a black fill, then the realBounds-sized slice
        /// of offBmp starting at row currentY, then a top shade once scrolled down. The frame goes
        /// to e.Graphics and, when set, also to OffGr.
        /// </summary>
        public void Draw(PaintEventArgs e)
        {
            using(var bmp = new Bitmap(realBounds.Width, realBounds.Height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                var src = new Rectangle(0, currentY, realBounds.Width, realBounds.Height);

                g.FillRectangle(ResourceManager.Instance.GetBrush(Color.Black), 0, 0, realBounds.Width, realBounds.Height);
                g.DrawImage(offBmp, new Rectangle(0, 0, realBounds.Width, realBounds.Height), src, GraphicsUnit.Pixel);

                if (currentY > 0)
                {
                    g.DrawPng("top.png", new Rectangle(0, 0, realBounds.Width, 20.Scale()));
                }

                e.Graphics.DrawImage(bmp, realBounds.X, realBounds.Y);
                if(OffGr != null)
                {
                    OffGr.DrawImage(bmp, realBounds.X, realBounds.Y);
                }
            }
        }

        public Rectangle Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                if (bounds != value)
                {
                    bounds = value;

                    realBounds = new Rectangle(bounds.X, Panorama.SectionContentDelta, bounds.Width, bounds.Height - Panorama.SectionContentDelta);

                    // The content bitmap is rebuilt and redrawn only when Bounds actually changes; the
                    // old one is released first.
                    Dispose();
                    offBmp = new Bitmap(bounds.Width, CalculateContentHeight());
                    offGr = Graphics.FromImage(offBmp);
                    OffGr = null;

                    DrawContent();
                }
            }
        }

        public void RealTimeControlSetup(Control control, Graphics gr)
        {
            theControl = control;
            controlGr = gr;
        }

        public Action<PaintEventArgs> DrawBackground { get; set; }
        public Graphics OffGr { get; set; }

        protected virtual int ClickTolerance
        {
            get { return 5.Scale(); }
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
            if (prevY != -1)
            {
                // Moving the finger up scrolls the content down: prevY 100 and e.Y 90 add 10 to
                // currentY. Nothing clamps the offset here; release handles overscroll.
                currentY += prevY - e.Y;

                // Draw also copies the frame into OffGr when there is one.
                Draw(new PaintEventArgs(controlGr, Bounds));
            }

            prevY = e.Y;
        }

        public virtual void OnMouseDown(MouseEventArgs e)
        {
            sb.CancelAsyncAnimate();
            sbBouncing.CancelAsyncAnimate();

            prevY = e.Y;
            prevX = e.X;

            initialX = e.X;
            initialY = e.Y;

            initialTicks = Environment.TickCount;
        }

        public virtual void OnMouseUp(MouseEventArgs e)
        {
            // Pixels per millisecond over the whole press, positive when the finger moved up; 60
            // pixels up in 200 ms gives 0.3.
            var velocity = (double)(initialY - e.Y) / (Environment.TickCount - initialTicks);

            // A release within the touch tolerance of the press counts as a tap. The press point
            // is mapped into content coordinates by removing the title band and adding the scroll
            // offset; with a band of 40 and currentY 100, a press at y 150 hits content row 210.
            if (Math.Abs(e.Y - initialY) <= DpiHelper.TouchTollerance)
            {
                sb.CancelAsyncAnimate();
                sbBouncing.CancelAsyncAnimate();

                Click(initialX, initialY - Panorama.SectionContentDelta + currentY);
                return;
            }

            // Released while already past an edge: skip the fling and bounce straight back.
            if (currentY < 0 || currentY > offBmp.Height - realBounds.Height)
            {
                AnimateBouncing();
                return;
            }

            // The fling starts from the offset plus the last unapplied move and decelerates from
            // the release velocity. It may overshoot each edge by at most 15 scaled pixels; if it
            // stops beyond one, the completion callback bounces back.
            var animation = new DeAcceleratedAnimation()
            {
                InitialValue = currentY + prevY - e.Y,
                MinValue = -15.Scale(),
                MaxValue = offBmp.Height - realBounds.Height + 15.Scale(),
                InitialVelocity = velocity,
                OnAnimation = (v) =>
                {
                    currentY = v;
                    Draw(new PaintEventArgs(controlGr, realBounds));
                }
            };

            sb.Clear();
            sb.AddAnimation(animation);
            sb.BeginAnimate(() =>
                            {
                                if(currentY < 0 || currentY > offBmp.Height - realBounds.Height)
                                {
                                    AnimateBouncing();
                                }
                            }
            );
        }

        /// <summary>
        /// The first registered area containing the point wins and a miss does nothing.
        /// HandleGesture is called without a check, so it must be assigned before a tap can land on
        /// an area.
        /// </summary>
        protected virtual void Click(int x, int y)
        {
            var clickedArea = clickableAreas.Where(a => a.Area.Contains(x, y)).FirstOrDefault();
            if (clickedArea != null)
            {
                HandleGesture(clickedArea.Object);
            }
        }

        protected virtual void AddClickableArea(int x, int y, int width, int height, object tag)
        {
            clickableAreas.Add(new ClickableArea() { Area = new Rectangle(x, y, width, height), Object = tag });
        }

        public class ClickableArea
        {
            public Rectangle Area;
            public object Object;
        }

        /// <summary>
        /// Releases the content bitmap and its graphics; the Bounds setter calls this before
        /// building replacements.
        /// </summary>
        public void Dispose()
        {
            if (offBmp != null)
            {
                offGr.Dispose();
                offBmp.Dispose();
            }
        }

        /// <summary>
        /// Chooses the edge to return to. Above the top, or when the content is no taller than the
        /// window, it eases back to 0 with positive acceleration. Otherwise it eases back to the
        /// last full page with negative acceleration: content 500 high in a 300 window gives 200.
        /// Unlike the fling, it is started with AnimateSync.
        /// </summary>
        private void AnimateBouncing()
        {
            Animation animation = currentY < 0 || offBmp.Height <= realBounds.Height ?
                                    new Animation()
                                    {
                                        InitialValue = currentY,
                                        TargetValue = 0,
                                        InitialVelocity = 0,
                                        Acceleration = 0.0045,
                                        OnAnimation = (v) =>
                                                        {
                                                            currentY = v;
                                                            Draw(new PaintEventArgs(controlGr, realBounds));
                                                        }
                                    }
            :
                                    new Animation()
                                    {
                                        InitialValue = currentY,
                                        TargetValue = offBmp.Height - realBounds.Height,
                                        InitialVelocity = 0,
                                        Acceleration = -0.0045,
                                        OnAnimation = (v) =>
                                                        {
                                                            currentY = v;
                                                            Draw(new PaintEventArgs(controlGr, realBounds));
                                                        }
                                    };
            sbBouncing.Clear();
            sbBouncing.AddAnimation(animation);
            sbBouncing.AnimateSync();
        }
    }
}
