using System;
using System.Drawing;
using System.Windows.Forms;
using MelvaVex.Controls.Animations;

namespace MelvaVex.Controls.List
{
    /// <summary>
    /// A control that paints a TouchScrollableListLogic over its whole client area and hands it the
    /// mouse; a tapped item goes to HandleClick.
    /// </summary>
    public class ListControl : Control
    {
        public Action<object> HandleClick;

        public ListControl()
        {
            ListLogic = new TouchScrollableListLogic();
            ListLogic.DrawBackground = DrawBackground;
            // The list raises ItemClicked with the item as sender, or null when no item was hit.
            ListLogic.ItemClicked += delegate(object item, EventArgs e)
            {
                if (item != null)
                    HandleClick(item);
            };
        }

        public TouchScrollableListLogic ListLogic { get; private set; }

        /// <summary>
        /// When set, the list background takes this control's colour instead of its own.
        /// </summary>
        public Control BackgroundControl { get; set; }

        public void AnimateHidePage()
        {
            AnimatePage(0, -Width);
        }

        public void AnimateShowPage()
        {
            AnimatePage(Width, 0);
        }

        /// <summary>
        /// Slides the current page horizontally from x to toX.
        /// </summary>
        private void AnimatePage(int x, int toX)
        {
            using (var gr = CreateGraphics())
            using (var pageBmp = new Bitmap(Width, Height))
            using (var pageGr = Graphics.FromImage(pageBmp))
            using (var frameBmp = new Bitmap(Width, Height))
            using (var frameGr = Graphics.FromImage(frameBmp))
            {
                ListLogic.Draw(new PaintEventArgs(pageGr, ClientRectangle));
                StoryBoard.Play(new TimeBoxedAnimation
                {
                    InitialValue = x, TargetValue = toX, CalculateDeAcceleration = true,
                    OnAnimation = delegate(int v)
                    {
                        DrawBackground(new PaintEventArgs(frameGr, ClientRectangle));
                        frameGr.DrawImage(pageBmp, v, 0);
                        gr.DrawImage(frameBmp, 0, 0);
                    }
                });
            }
        }

        private void DrawBackground(PaintEventArgs e)
        {
            e.Graphics.Clear((BackgroundControl ?? this).BackColor);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ListLogic.Draw(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The list paints every pixel itself.
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ListLogic.RealTimeControlSetup(this, CreateGraphics());
            ListLogic.Bounds = ClientRectangle;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            ListLogic.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // A mouse moves with no button pressed; a finger only moves while it touches.
            if (e.Button != MouseButtons.None)
                ListLogic.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            ListLogic.OnMouseUp(e);
        }
    }
}
