/*
 * Draws the fixed two-line row that offers to open a news item's link in the browser.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing;
using System.Xml.Linq;
using WorldCup.Localization;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// The "read more in your browser" row under a news item; GenericForm opens NewsElement's link
    /// when it is tapped.
    /// </summary>
    public class NewsLinkFiller : TouchListFillerBase
    {
        public XElement NewsElement;

        public NewsLinkFiller(XElement item)
        {
            this.NewsElement = item;
        }

        public override int CalculateHeight(int width)
        {
            // Fixed at 50 scaled pixels, room for the caption at 5 and the smaller hint at 27 from
            // the top.
            return DpiHelper.Scale(50);
        }

        public override void Draw()
        {
            // MoveTo resets both coordinates for the second line, since Text only advances x.
            Graphics.AdvancedDrawString().MoveTo(Bounds.Left + DpiHelper.Scale(5), Bounds.Top + DpiHelper.Scale(5)).FontSize(10).Bold(true).Color(Color.White).Text(WCStrings.Current.ReadMore)
                .MoveTo(Bounds.Left + DpiHelper.Scale(5), Bounds.Top + DpiHelper.Scale(27)).FontSize(8).Bold(false).Color(Color.Gray).Text(WCStrings.Current.InYourBrowser);
            // Separator on the row's last pixel line, as in the other list rows.
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
