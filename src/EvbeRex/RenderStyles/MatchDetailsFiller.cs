/*
 * Draws a match's description as a wrapped text row sized to fit it.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing;
using System.Xml.Linq;
using EvbeRex.XmlData;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// The match's description, wrapped to the row width; the row is as high as the wrapped text.
    /// </summary>
    public class MatchDetailsFiller : TouchListFillerBase
    {
        private XElement match;

        public MatchDetailsFiller(XElement match)
        {
            this.match = match;
        }

        public override int CalculateHeight(int width)
        {
            // Measured with the same font size, weight and width as Draw, so the text fits, plus 5
            // scaled pixels of margin above and below; Graphics must already be set when this
            // runs.
            return Graphics.AdvancedDrawString().FontSize(9).Bold(false).TryCalculateHeight(match.StrAttr("description"), width - DpiHelper.Scale(10)) + DpiHelper.Scale(10);
        }

        public override void Draw()
        {
            Graphics.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.LightGray).MoveTo(Bounds.Left + DpiHelper.Scale(5), Bounds.Top + DpiHelper.Scale(5))
                .MultilineText(match.StrAttr("description"), Bounds.Width - DpiHelper.Scale(10));
        }
    }
}
