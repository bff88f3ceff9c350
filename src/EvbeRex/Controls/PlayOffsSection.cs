/*
 * Draws a knockout bracket into the section's off-screen graphics and registers a clickable area
 * for each stage, tagged with a "stage|..." string. CalculateContentHeight derives the cell sizes
 * from the section width and stores them in fields. DrawContent and DrawBox then use those fields
 * to place boxes and connecting lines, so the height must be calculated before drawing.
 * DrawContent works down the bitmap one stage row at a time. Each box shows a match looked up by
 * id from XmlData.Matches.
 */
using MelvaVex.Controls.Panorama;
using System.Drawing;
using MelvaVex.Community.UI.Controls.Utils;
using EvbeRex.XmlData;

namespace EvbeRex.Controls
{
    public class PlayOffsSection : TouchAwareSection
    {
        /// <summary>
        /// Set only by CalculateContentHeight; DrawContent and DrawBox read them, so they stay zero
        /// until a height has been calculated.
        /// </summary>
        private int cell;
        private int cellPad;
        private int cellHeight;

        public PlayOffsSection()
            : base(WorldCup.Localization.WCStrings.Current.PlayOffs)
        {
        }

        public override int CalculateContentHeight()
        {
            // Example: a width of 530 gives cell 100, cellPad 10 and cellHeight 66 (integer
            // division, so 200/3 rounds down).
            cell = (int)(realBounds.Width / 5.3);
            cellPad = cell / 10;
            cellHeight = cell * 2 / 3;
            // Sums the stage rows (round of 16 at two cell heights, quarter-finals, semi-finals,
            // third place and final), three scaled 50s and five pads. With the example sizes that
            // is 396 + 50 plus the scaled 150.
            return cellHeight * 2 + DpiHelper.Scale(50) + cellHeight + DpiHelper.Scale(50) + cellHeight +
                   DpiHelper.Scale(50) + cellHeight * 2 + cellPad*5;
        }

        public override void DrawContent()
        {
            // One pen is shared by every connector line in the bracket.
            Pen pen = ResourceManager.Instance.GetPen(Color.FromArgb(35, 20, 20), DpiHelper.Scale(4));

            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, 0).Text(WorldCup.Localization.WCStrings.Current.RoundOf16);

            // rowTop moves down as each row is drawn.
            int rowTop = cellHeight * 2 + DpiHelper.Scale(50);
            // The round of 16 area covers both staggered box rows, so it uses the full rowTop as
            // its height.
            AddStageArea(0, 0, realBounds.Width, rowTop, "stage|Round of 16", true);
            AddStageArea(0, rowTop, realBounds.Width, cellHeight + DpiHelper.Scale(50), "stage|Quarter-finals", false);

            // Each pass places two staggered boxes, cell + 2*cellPad apart per pass. With the
            // example sizes the last pass puts its boxes at x 360 and 420, and the second ends at
            // 520, inside the 530 width.
            for (int i = 0; i < 4; i++)
            {
                int baseX = i * (cell + cellPad * 2);
                // The lines are drawn before the boxes, so the filled rectangles paint over the
                // part of each line inside a box.
                offGr.DrawLine(pen, baseX + cell / 2, DpiHelper.Scale(30), baseX + cell / 2, rowTop + DpiHelper.Scale(30));
                offGr.DrawLine(pen, baseX + cell / 2 + cellPad * 2, cellHeight + DpiHelper.Scale(35), baseX + cell / 2 + cellPad * 2, rowTop + DpiHelper.Scale(30));
                // For i = 0..3 this asks MatchIdMapper for ids 49, 51, 53, 55 and 50, 52, 54, 56.
                // The mapper turns 51 into 53, 53 into 52, 52 into 54 and 54 into 51.
                DrawBox(baseX, DpiHelper.Scale(30), XmlData.Matches.ById(MatchIdMapper(i * 2 + 49)));
                DrawBox(cell / 2 + cellPad + baseX, cellHeight + DpiHelper.Scale(35), XmlData.Matches.ById(MatchIdMapper(i * 2 + 50)));
            }

            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, rowTop).Text(WorldCup.Localization.WCStrings.Current.QuarterFinals);

            // The four quarter-final boxes step by cell + 2*cellPad from cellPad. They are not
            // drawn in id order.
            DrawBox(cellPad, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(58));
            DrawBox(cellPad * 3 + cell, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(57));
            DrawBox(cellPad * 5 + cell * 2, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(59));
            DrawBox(cellPad * 7 + cell * 3, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(60));

            // These are taken from the quarter-final row before rowTop moves on. They give the
            // bottom of the quarter-final boxes, a joining level 10 scaled pixels below, and the
            // level just under the semi-final boxes.
            int secondLinesStart = rowTop + DpiHelper.Scale(30) + cellHeight;
            int semifinalsLinesStart = rowTop + DpiHelper.Scale(40) + cellHeight;
            int finalStartLine = rowTop + cellHeight + DpiHelper.Scale(90) + cellHeight;

            rowTop += cellHeight + DpiHelper.Scale(50);
            AddStageArea(0, rowTop, realBounds.Width, cellHeight + DpiHelper.Scale(50), "stage|Semi-finals", true);

            offGr.DrawLine(pen, cellPad + cell / 2, secondLinesStart, cellPad + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad * 3 + cell + cell / 2, secondLinesStart, cellPad * 3 + cell + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad + cell / 2, semifinalsLinesStart, cellPad * 3 + cell + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad + cell, semifinalsLinesStart, cellPad + cell, finalStartLine);
            offGr.DrawLine(pen, cellPad * 5 + cell * 2 + cell / 2, secondLinesStart, cellPad * 5 + cell * 2 + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad * 7 + cell * 3 + cell / 2, secondLinesStart, cellPad * 7 + cell * 3 + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad * 5 + cell * 2 + cell / 2, semifinalsLinesStart, cellPad * 7 + cell * 3 + cell / 2, semifinalsLinesStart);
            offGr.DrawLine(pen, cellPad * 5 + cell * 2 + cell, semifinalsLinesStart, cellPad * 5 + cell * 2 + cell, finalStartLine);
            // Joins the two semi-final drops at finalStartLine, where the line down to the final
            // begins.
            offGr.DrawLine(pen, cellPad + cell, finalStartLine, cellPad * 5 + cell * 2 + cell, finalStartLine);

            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, rowTop).Text(WorldCup.Localization.WCStrings.Current.SemiFinals);

            AddStageArea(0, rowTop + cellHeight + DpiHelper.Scale(50), realBounds.Width, cellHeight + cellPad * 4, "stage|Third Place", false);

            // The semi-final boxes sit at 2*cellPad + cell/2 and 6*cellPad + 5*cell/2. Each one
            // spans its pair's joining vertical.
            DrawBox(cellPad * 2 + cell / 2, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(61));
            DrawBox(cellPad * 6 + cell * 5 / 2, rowTop + DpiHelper.Scale(30), XmlData.Matches.ById(62));

            rowTop += cellHeight + DpiHelper.Scale(50);
            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, rowTop).Text(WorldCup.Localization.WCStrings.Current.ThirdPlace);
            // A short horizontal at mid-box height runs from x = 6*cellPad + 2*cell to the left
            // edge of the third-place box.
            offGr.DrawLine(pen, cellPad * 6 + cell * 2, rowTop + cellHeight / 2, cellPad * 6 + cell * 5 / 2, rowTop + cellHeight / 2);
            DrawBox(cellPad * 6 + cell * 5 / 2, rowTop, XmlData.Matches.ById(63));

            rowTop += cellHeight + cellPad * 4;
            // The final area reaches the bottom of the off-screen bitmap, not a fixed row height.
            AddStageArea(0, rowTop, realBounds.Width, offBmp.Height - rowTop, "stage|Final", true);
            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, rowTop).Text(WorldCup.Localization.WCStrings.Current.Final);
            DrawBox(cellPad*6 + cell*3/2, rowTop, XmlData.Matches.ById(64));
            // Drops from finalStartLine to the top of the final box, at an x inside that box's
            // width.
            offGr.DrawLine(pen, cellPad * 6 + cell * 2, finalStartLine, cellPad * 6 + cell * 2, rowTop);
        }

        /// <summary>
        /// Only registers the rectangle as clickable with the stage tag; fill is not read.
        /// </summary>
        private void AddStageArea(int x, int y, int w, int h, string stage, bool fill)
        {
            AddClickableArea(x, y, w, h, stage);
        }

        /// <summary>
        /// Fills a cell by cellHeight rectangle, puts team1 in the lower-left half and team2 in the
        /// lower-right half, then centres the match id across the top.
        /// </summary>
        private void DrawBox(int x, int y, System.Xml.Linq.XElement match)
        {
            offGr.FillRectangle(ResourceManager.Instance.GetBrush(Color.FromArgb(50, 30, 30)), x, y, cell, cellHeight);
            string team1 = XmlHelper.TeamNameAttr(match, "team1");
            string team2 = XmlHelper.TeamNameAttr(match, "team2");

            // Uses a flag image when the resolved team name differs from the raw attribute, or
            // when it equals "USA". The image is named from the raw attribute plus ".gif".
            // Otherwise the raw attribute is drawn as text.
            if (team1 != XmlHelper.StrAttr(match, "team1") || team1 == "USA")
            {//if we use the abbreviation
                offGr.DrawEmbeddedImage(XmlHelper.StrAttr(match, "team1") + ".gif", new Rectangle(x, y + cellHeight / 2, cell / 2, cellHeight / 2));
            }
            else
            {
                offGr.AdvancedDrawString().FontSize(7).Bold(false).Color(Color.White).MoveTo(x, y + cellHeight / 2).TextCenter(XmlHelper.StrAttr(match, "team1"), cell / 2);
            }

            if (team2 != XmlHelper.StrAttr(match, "team2") || team2 == "USA")
            {//if we use the abbreviation
                offGr.DrawEmbeddedImage(XmlHelper.StrAttr(match, "team2") + ".gif", new Rectangle(x + cell / 2, y + cellHeight / 2, cell / 2, cellHeight / 2));
            }
            else
            {
                offGr.AdvancedDrawString().FontSize(7).Bold(false).Color(Color.White).MoveTo(x + cell / 2, y + cellHeight / 2).TextCenter(XmlHelper.StrAttr(match, "team2"), cell / 2);
            }

            offGr.AdvancedDrawString().FontSize(8).Bold(true).Color(Color.FromArgb(100, 50, 50)).MoveTo(x, y).TextCenter(XmlHelper.StrAttr(match, "id"), cell);
        }

        /// <summary>
        /// Swaps ids 51 through 54 among themselves; any other id is returned unchanged.
        /// </summary>
        private int MatchIdMapper(int sourceId)
        {
            switch (sourceId)
            {
                case 51: return 53;
                case 53: return 52;
                case 52: return 54;
                case 54: return 51;
                default: return sourceId;
            }
        }
    }
}
