/*
 * Draws the fixed header of a group's standings: a dark band, seven bold tan captions and a grey
 * rule along the bottom.
 */
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing;
using WorldCup.Localization;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// The header row of a group's table, its columns those of GroupTableItemFiller.
    /// </summary>
    public class GroupTableFiller : TouchListFillerBase
    {
        public override int CalculateHeight(int width)
        {
            // 25 layout pixels at 96 DPI; with a factor of 2 the header is 50 pixels high.
            return DpiHelper.Scale(25);
        }

        public override void Draw()
        {
            // The band stops one pixel short, so the rule drawn last keeps its own row.
            Graphics.FillRectangle(ResourceManager.Instance.GetBrush(Color.FromArgb(25, 20, 20)), Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height - 1);
            // MoveX sets x instead of adding to it, so the captions sit at fixed scaled positions
            // 40 apart, from 40 to 280; only MoveTo's y carries over.
            Graphics.AdvancedDrawString()
                    .MoveTo(Bounds.Left + DpiHelper.Scale(2), Bounds.Top + DpiHelper.Scale(5))
                    .FontSize(8).Bold(true).Color(Color.Tan)
                    .MoveX(DpiHelper.Scale(40)).Text(WCStrings.Current.MP)
                    .MoveX(DpiHelper.Scale(80)).Text(WCStrings.Current.W)
                    .MoveX(DpiHelper.Scale(120)).Text(WCStrings.Current.D)
                    .MoveX(DpiHelper.Scale(160)).Text(WCStrings.Current.L)
                    .MoveX(DpiHelper.Scale(200)).Text(WCStrings.Current.GF)
                    .MoveX(DpiHelper.Scale(240)).Text(WCStrings.Current.GA)
                    .MoveX(DpiHelper.Scale(280)).Text(WCStrings.Current.Pts);
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
