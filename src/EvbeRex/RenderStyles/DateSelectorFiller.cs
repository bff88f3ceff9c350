/*
 * Draws one 30-unit-high touch-list row for a date element. The row has a dark reddish background,
 * the element's "id" attribute in bold white text, and a one-pixel gray separator along its bottom
 * edge.
 */
using System.Xml.Linq;
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using EvbeRex.XmlData;

namespace EvbeRex.RenderStyles
{
    public class DateSelectorFiller : TouchListFillerBase
    {
        private XElement date;

        public DateSelectorFiller(XElement date)
        {
            this.date = date;
        }

        public override int CalculateHeight(int width)
        {
            return 30.Scale();
        }

        public override void Draw()
        {
            // The fill stops one pixel short of the bottom, so the separator line drawn below owns
            // the row's last pixel row.
            Graphics.FillRectangle(ResourceManager.Instance.GetBrush(System.Drawing.Color.FromArgb(45, 30, 30)), Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height - 1);
            Graphics.AdvancedDrawString().FontSize(10).Bold(true).Color(System.Drawing.Color.White).MoveTo(Bounds.X + 5.Scale(), Bounds.Y + 5.Scale()).Text(date.StrAttr("id"));
            Graphics.DrawLine(ResourceManager.Instance.GetPen(System.Drawing.Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
