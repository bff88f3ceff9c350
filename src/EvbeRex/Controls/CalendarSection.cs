using System;
using System.Drawing;
using System.Linq;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Panorama;
using EvbeRex.XmlData;
using WorldCup.Localization;

namespace EvbeRex.Controls
{
    /// <summary>
    /// June and July 2014 as month grids, weeks starting on Sunday. Each day with matches is
    /// highlighted and registered as a tappable area whose tag is that day's DateTime.
    /// </summary>
    public class CalendarSection : TouchAwareSection
    {
        public CalendarSection()
            : base(WCStrings.Current.Calendar)
        {
        }

        private int CellHeight
        {
            get { return 24.Scale(); }
        }

        public override int CalculateContentHeight()
        {
            // Both months span five weeks, so each takes a title row and five week rows.
            return CellHeight * 12;
        }

        public override void DrawContent()
        {
            // Bounds changes redraw the content, so the areas of an earlier size are dropped.
            clickableAreas.Clear();
            DrawMonth(new DateTime(2014, 6, 1), WCStrings.Current.June, 0);
            DrawMonth(new DateTime(2014, 7, 1), WCStrings.Current.July, CellHeight * 6);
            base.DrawContent();
        }

        private void DrawMonth(DateTime month, string name, int y)
        {
            var cellWidth = offBmp.Width / 7;
            offGr.AdvancedDrawString().FontSize(10).Bold(false).Color(Color.Tan).MoveTo(0, y).Text(name);
            for (var day = month; day.Month == month.Month; day = day.AddDays(1))
            {
                var cell = (int)month.DayOfWeek + day.Day - 1;
                var x = cell % 7 * cellWidth;
                var top = y + (cell / 7 + 1) * CellHeight;
                var hasMatches = Matches.MatchesByDate.Elements("date").Any(d => d.StrAttr("id").StartsWith(day.ToddMMString()));
                if (hasMatches)
                {
                    offGr.FillRectangle(ResourceManager.Instance.GetBrush(Color.FromArgb(50, 30, 30)), x + 1, top + 1, cellWidth - 2, CellHeight - 2);
                    AddClickableArea(x, top, cellWidth, CellHeight, day);
                }
                offGr.AdvancedDrawString().FontSize(9).Bold(hasMatches).Color(hasMatches ? Color.White : Color.Gray)
                    .MoveTo(x, top + 4.Scale()).TextCenter(day.Day.ToString(), cellWidth);
            }
        }
    }
}
