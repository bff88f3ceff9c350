using System;
using MelvaVex.Community.UI.Controls.TouchList;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing.Text;
using System.Xml.Linq;
using EvbeRex.XmlData;

namespace EvbeRex.RenderStyles
{
    public class TodayMatchSelectorFiller : TouchListFillerBase
    {
        public XElement Match;
        public DateTime Today;

        public TodayMatchSelectorFiller(XElement match, DateTime today)
        {
            Match = match;
            Today = today;
        }
        public override int CalculateHeight(int width)
        {
            return DpiHelper.Scale(50);
        }
        public override void Draw()
        {
            var matchTeam1 = XmlHelper.TeamNameAttr(Match, "team1");
            var matchTeam2 = XmlHelper.TeamNameAttr(Match, "team2");

            // The centring span starts at x 50 and runs to Right minus 63. For example, with Right
            // at 480 and a scale of 1, the span is 367 wide and covers 50–417, which clears the
            // right flag starting at 420.
            var textWidth = Bounds.Right - DpiHelper.Scale(113);
            Graphics.AdvancedDrawString().Color(Color.White).FontSize(10).Bold(false).MoveTo(DpiHelper.Scale(50), Bounds.Top + DpiHelper.Scale(15)).TextCenter(string.Format("{0} : {1}", XmlHelper.StrAttrOrEmpty(Match, "score1"), XmlHelper.StrAttrOrEmpty(Match, "score2")), textWidth);
            // This uses the same flag rule as the taller row, but the names printed here are the
            // raw team attributes rather than TeamNameAttr.
            if (matchTeam1 != XmlHelper.StrAttr(Match, "team1") || matchTeam1 == "USA")
            {
                Graphics.DrawEmbeddedImage(XmlHelper.StrAttr(Match, "team1") + ".gif", new Rectangle(0,  Bounds.Top + DpiHelper.Scale(15), DpiHelper.Scale(38), DpiHelper.Scale(25)));
            }
            Graphics.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.LightGray).MoveTo(DpiHelper.Scale(48), Bounds.Top + DpiHelper.Scale(15)).Text(XmlHelper.StrAttr(Match, "team1"));
            if (matchTeam2 != XmlHelper.StrAttr(Match, "team2") || matchTeam2 == "USA")
            {
                // The flag spans Right−60 to Right−22, and the team 2 name is right-aligned at
                // Right−70, just left of it.
                Graphics.DrawEmbeddedImage(XmlHelper.StrAttr(Match, "team2") + ".gif", new Rectangle(Bounds.Right - DpiHelper.Scale(60), Bounds.Top + DpiHelper.Scale(15), DpiHelper.Scale(38), DpiHelper.Scale(25)));
            }
            Graphics.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.LightGray).MoveTo(Bounds.Right - DpiHelper.Scale(70), Bounds.Top + DpiHelper.Scale(15)).TextRight(XmlHelper.StrAttr(Match, "team2"));
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right -1, Bounds.Bottom - 1);
        }
    }
}
