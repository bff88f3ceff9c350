using MelvaVex.Community.UI.Controls.TouchList;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// One shared filler for every string item of a page: the item's text as a title row, drawn
    /// like RedTitleFiller.
    /// </summary>
    public class TitlePageFiller : TouchListFillerBase
    {
        public override int CalculateHeight(int width)
        {
            return DpiHelper.Scale(50);
        }

        public override void Draw()
        {
            this.Graphics.DrawEmbeddedImage("pagebackground.png", this.Bounds);
            this.Graphics.AdvancedDrawString().FontSize(10).Bold(true).Color(Color.White).MoveTo(Bounds.X + DpiHelper.Scale(5), Bounds.Y + DpiHelper.Scale(10)).Text((string)this.ItemData);
            this.Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), this.Bounds.Left, this.Bounds.Bottom - 1, this.Bounds.Right - 1, this.Bounds.Bottom - 1);
        }
    }
}
