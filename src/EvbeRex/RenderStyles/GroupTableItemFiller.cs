/*
 * Draws one row of a football group table: a team's flag with a shadow overlay, the team name, and
 * its statistics, all read from the attributes of one XML element. The touch-list base calls
 * CalculateHeight for the fixed row height and Draw to paint into Bounds with its Graphics. There
 * are two statistic layouts: one when the current language id is "DE", and one for every other
 * language. Each row ends with a dark separator line at its bottom edge.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using System.Xml.Linq;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing;
using WorldCup.Localization;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// One instance per table row; it keeps only the team element and reads every value from it
    /// again on each Draw.
    /// </summary>
    public class GroupTableItemFiller : TouchListFillerBase
    {
        /// <summary>
        /// Must carry a "team" attribute, because the flag resource name is built from it and Draw
        /// does no null check.
        /// </summary>
        private XElement team = null;

        public GroupTableItemFiller(XElement team)
        {
            this.team = team;
        }

        /// <summary>
        /// The height is the same for every width: 50 units scaled for the device DPI.
        /// </summary>
        public override int CalculateHeight(int width)
        {
            return DpiHelper.Scale(50);
        }

        public override void Draw()
        {
            // The bitmap is loaded only to read its width and height; the flag that appears on
            // screen is drawn by DrawEmbeddedImage under the same "<team>.gif" name.
            var flag = ResourceManager.Instance.GetBitmapFromEmbeddedResource(string.Format("{0}.gif", EvbeRex.XmlData.XmlHelper.StrAttr(team, "team")), System.Reflection.Assembly.GetExecutingAssembly());
            // Scales the flag to the row height and keeps its aspect ratio, using integer
            // division. For example, a 60x40 flag in a 50-high row gives (50*60)/40 = 75 wide.
            Rectangle flagPicBounds = new Rectangle(Bounds.Left, Bounds.Top, (Bounds.Height * flag.Width) / flag.Height, Bounds.Height);
            Graphics.DrawEmbeddedImage(EvbeRex.XmlData.XmlHelper.StrAttr(team, "team") + ".gif", flagPicBounds);
            // Drawn after the flag into the same rectangle, so the shadow lies on top of it;
            // swapping these calls would hide the shadow.
            Graphics.DrawPng(@"diagonalshadow.png", flagPicBounds);

            if (WCStrings.Current.LanguageId == "DE")
            {
                // This layout starts the columns at offset 60 and joins goals for and against into
                // one "for:against" column. "0" is passed as the fallback for every statistic.
                Graphics.AdvancedDrawString()
                        .MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(3))
                        .FontSize(9).Bold(true)
                        .Color(Color.White)
                        .Text(EvbeRex.XmlData.XmlHelper.TeamNameAttr(team, "team"))
                        .MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(26))
                        .FontSize(9).Color(Color.LightGray).Bold(false)
                        .MoveX(DpiHelper.Scale(60))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "played", "0"))
                        .MoveX(DpiHelper.Scale(100))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "won", "0"))
                        .MoveX(DpiHelper.Scale(140))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "draw", "0"))
                        .MoveX(DpiHelper.Scale(180))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "lost", "0"))
                        .MoveX(DpiHelper.Scale(220))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "goalsfor", "0")).Text(":").Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "goalsagainst", "0"))
                        .MoveX(DpiHelper.Scale(280))
                        .Bold(true)
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "points", "0"));
            }
            else
            {
                // Same text as above, but the columns start at 40 and goals for and against sit in
                // separate columns. Points are at 280 in both layouts.
                Graphics.AdvancedDrawString()
                        .MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(3))
                        .FontSize(9).Bold(true)
                        .Color(Color.White)
                        .Text(EvbeRex.XmlData.XmlHelper.TeamNameAttr(team, "team"))
                        .MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(26))
                        .FontSize(9).Color(Color.LightGray).Bold(false)
                        .MoveX(DpiHelper.Scale(40))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "played", "0"))
                        .MoveX(DpiHelper.Scale(80))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "won", "0"))
                        .MoveX(DpiHelper.Scale(120))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "draw", "0"))
                        .MoveX(DpiHelper.Scale(160))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "lost", "0"))
                        .MoveX(DpiHelper.Scale(200))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "goalsfor", "0"))
                        .MoveX(DpiHelper.Scale(240))
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "goalsagainst", "0"))
                        .MoveX(DpiHelper.Scale(280))
                        .Bold(true)
                        .Text(EvbeRex.XmlData.XmlHelper.StrAttr(team, "points", "0"));
            }
            // Rectangle.Bottom and Right lie one pixel outside the rectangle, so the -1 keeps the
            // 1-pixel separator inside this row's bounds.
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
