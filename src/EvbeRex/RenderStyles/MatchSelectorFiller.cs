/*
 * Draws one fixed-height list row for a match held as an XML element. The row has a dark header
 * band with the match number, date, stadium, status and stage, then one row per team with an
 * optional flag, the team name and a score box at the right edge. Every size goes through
 * DpiHelper.Scale, and text is laid out with chained AdvancedDrawString calls on the inherited
 * Graphics and Bounds.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing.Text;
using System.Xml.Linq;
using EvbeRex.XmlData;
using WorldCup.Localization;

namespace EvbeRex.RenderStyles
{
    public class MatchSelectorFiller : TouchListFillerBase
    {
        /// <summary>
        /// Source of every attribute Draw reads; it is a public field, so it can be swapped after
        /// construction.
        /// </summary>
        public XElement Match;
        public bool IsClickable { get; private set; }

        /// <summary>
        /// Defaults IsClickable to true.
        /// </summary>
        public MatchSelectorFiller(XElement match) : this(match, true) { }
        public MatchSelectorFiller(XElement match, bool clickable)
        {
            Match = match;
            this.IsClickable = clickable;
        }
        /// <summary>
        /// The height ignores width, and the layout fits inside it: header band 0–40, first team
        /// row 43–68, second team row 71–96, leaving a few units above the separator.
        /// </summary>
        public override int CalculateHeight(int width)
        {
            return DpiHelper.Scale(100);
        }
        public override void Draw()
        {
            var matchTeam1 = XmlHelper.TeamNameAttr(Match, "team1");
            var matchTeam2 = XmlHelper.TeamNameAttr(Match, "team2");

            Graphics.FillRectangle(ResourceManager.Instance.GetBrush(Color.FromArgb(25, 20, 20)), Bounds.Left, Bounds.Top, Bounds.Width, DpiHelper.Scale(40));
            var scoreTop = Bounds.Top + DpiHelper.Scale(43);
            var scoreBottom = Bounds.Top + DpiHelper.Scale(71);
            var scoreWidth = DpiHelper.Scale(60);
            Graphics.DrawEmbeddedImage("scorebkg.png", new Rectangle(Bounds.Right - scoreWidth, scoreTop, scoreWidth, DpiHelper.Scale(25)));
            Graphics.DrawEmbeddedImage("scorebkg.png", new Rectangle(Bounds.Right - scoreWidth, scoreBottom, scoreWidth, DpiHelper.Scale(25)));
            Graphics.AdvancedDrawString().Color(Color.White).FontSize(10).Bold(false).MoveTo(Bounds.Right - scoreWidth, scoreTop).TextCenter(XmlHelper.StrAttrOrEmpty(Match, "score1"), scoreWidth)
                .MoveTo(Bounds.Right - scoreWidth, scoreBottom).TextCenter(XmlHelper.StrAttrOrEmpty(Match, "score2"), scoreWidth);
            // The flag file name is the raw team1 attribute plus .gif. The flag is drawn only when
            // TeamNameAttr returns something other than that raw attribute, or when the name is
            // USA.
            if (matchTeam1 != XmlHelper.StrAttr(Match, "team1") || matchTeam1 == "USA")
            {
                Graphics.DrawEmbeddedImage(XmlHelper.StrAttr(Match, "team1") + ".gif", new Rectangle(0, scoreTop, DpiHelper.Scale(38), DpiHelper.Scale(25)));
            }
            if (matchTeam2 != XmlHelper.StrAttr(Match, "team2") || matchTeam2 == "USA")
            {
                Graphics.DrawEmbeddedImage(XmlHelper.StrAttr(Match, "team2") + ".gif", new Rectangle(0, scoreBottom, DpiHelper.Scale(38), DpiHelper.Scale(25)));
            }

            // Team names start 45 units in, clear of the 38-wide flags. The second name sets no
            // font or colour, so it follows the chain. The status uses MoveX, which keeps it on
            // the stadium line and right-aligns it 3 units from the edge.
            Graphics.AdvancedDrawString().MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(2)).FontSize(7).Color(Color.Tan).Bold().Text(string.Format("[{0}] {1}, {2} {3} ", XmlHelper.StrAttr(Match, "id"), Matches.MatchWeekDay(Match), Matches.MatchDate(Match), Matches.MatchTime(Match)))
                .MoveTo(Bounds.X + DpiHelper.Scale(45), scoreTop).FontSize(11).Bold(false).Color(Color.White).Text(XmlHelper.TeamNameAttr(Match, "team1"))
                .MoveTo(Bounds.X + DpiHelper.Scale(45), scoreBottom).Text(XmlHelper.TeamNameAttr(Match, "team2"))
                .MoveTo(Bounds.X + DpiHelper.Scale(2), Bounds.Y + DpiHelper.Scale(20)).Bold(false).Color(Color.LightGray).FontSize(8).Text(XmlHelper.StrAttr(Match, "stadium"))
                .MoveX(Bounds.Right - DpiHelper.Scale(3)).Color(Color.Gray).FontSize(7).TextRight(WCStrings.MapStatus(XmlHelper.StrAttr(Match, "status")))
                .MoveTo(Bounds.Right - DpiHelper.Scale(3), Bounds.Top).FontSize(9).Bold().Color(Color.Tan).TextRight(WCStrings.MapStage(XmlHelper.StrAttr(Match, "stage")));

            // One-pixel separator on the row's last pixel line, inside Bounds.
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right -1, Bounds.Bottom - 1);
        }
    }
}
