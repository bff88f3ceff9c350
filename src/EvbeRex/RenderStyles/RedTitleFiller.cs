/*
 * Draws a fixed-height list title row: a background image filling the row, the text in bold white
 * near its top-left, then a dark separator line along the bottom.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;

namespace EvbeRex.RenderStyles
{
    public class RedTitleFiller : TouchListFillerBase
    {
        private bool rightAligned;
        private string text;
        public RedTitleFiller(string text) : this(text, false)
        {
            
        }

        public RedTitleFiller(string text, bool rightAligned)
        {
            this.text = text;
            this.rightAligned = rightAligned;
        }

        public override int CalculateHeight(int width)
        {
            // The height does not depend on the width: 50 units, scaled for the screen's DPI.
            return DpiHelper.Scale(50);
        }

        public override void Draw()
        {
            this.Graphics.DrawEmbeddedImage("pagebackground.png", this.Bounds);
            this.Graphics.AdvancedDrawString().FontSize(10).Bold(true).Color(Color.White).MoveTo(Bounds.X + DpiHelper.Scale(5), Bounds.Y + DpiHelper.Scale(10)).Text(text);
            // Bottom-1 and Right-1 keep the one-pixel line inside the row's own bounds.
            this.Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50,50,50),1),this.Bounds.Left,this.Bounds.Bottom-1,this.Bounds.Right-1, this.Bounds.Bottom-1);
        }
        
    }
}
