using System;
using System.Drawing;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls.Utils;

namespace EvbeRex.Controls
{
    /// <summary>
    /// What UpdaterForm shows: the title, subtitle and body, large to small, and while busy a row
    /// of squares whose lit square moves on.
    /// </summary>
    public class UpdaterControl : Control
    {
        private Timer busyTimer = new Timer { Interval = 150 };
        private int busyStep = -1;

        public UpdaterControl()
        {
            this.DoubleBuffered = true;
            this.busyTimer.Tick += (s, e) => { this.busyStep++; this.Invalidate(); };
        }

        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// Called from the update's worker thread, so the timer is started on the UI thread.
        /// </summary>
        public void StartBusyAnimation()
        {
            this.RunOnUIThread(() => { this.busyStep = 0; this.busyTimer.Start(); });
        }

        public void StopBusyAnimation()
        {
            this.RunOnUIThread(() => { this.busyTimer.Stop(); this.busyStep = -1; this.Invalidate(); });
        }

        /// <summary>
        /// The form closes right after this, so the screen is simply cleared.
        /// </summary>
        public void AnimateToHide()
        {
            this.busyTimer.Stop();
            this.busyStep = -1;
            using (var gr = this.CreateGraphics())
            {
                gr.Clear(this.BackColor);
            }
        }

        private void RunOnUIThread(Action action)
        {
            // BeginInvoke does not wait, so a worker thread never blocks on a closing form.
            if (this.IsHandleCreated)
                this.BeginInvoke(action);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var width = this.Width - 10.Scale();
            e.Graphics.AdvancedDrawString().MoveTo(5.Scale(), 10.Scale())
                .FontSize(16).Bold(true).Color(Color.White).MultilineText(this.Title, width)
                .FontSize(11).Bold(false).Color(Color.Tan).MultilineText(this.SubTitle, width)
                .FontSize(9).Color(Color.LightGray).MultilineText(this.Body, width);

            if (this.busyStep >= 0)
            {
                var size = 8.Scale();
                for (int i = 0; i < 5; i++)
                {
                    var color = i == this.busyStep % 5 ? Color.White : Color.FromArgb(50, 50, 50);
                    e.Graphics.FillRectangle(ResourceManager.Instance.GetBrush(color), 5.Scale() + i * size * 2, this.Height - size * 3, size, size);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.busyTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
