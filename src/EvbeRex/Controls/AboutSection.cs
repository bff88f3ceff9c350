/*
 * Renders a credits panel into the section's off-screen bitmap and makes its lower part a tap
 * target that opens a web page. The constructor passes the localized credits text up as the
 * section title. The base Bounds setter sizes the bitmap from CalculateContentHeight and then
 * calls DrawContent. DrawContent lays out centered gray text rows at a growing y offset under tan
 * headings, and registers one clickable region whose tag is an Action.
 */
using System;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Panorama;
using WorldCup.Localization;
using System.Diagnostics;
using System.Drawing;

namespace EvbeRex.Controls
{
    public class AboutSection : TouchAwareSection
    {
        public AboutSection()
            : base(WCStrings.Current.Credits)
        {
        }

        /// <summary>
        /// This fixed height must cover the last row DrawContent places: y climbs 20, 70, 90, 130,
        /// 150, 170 and reaches 200 scaled units, leaving 20 for the final line.
        /// </summary>
        public override int CalculateContentHeight()
        {
            return 220.Scale();
        }

        public override void DrawContent()
        {
            DrawTitle(WCStrings.Current.Development, 0);

            var y = 20.Scale();
            offGr.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.Gray)
                .MoveY(y).Color(Color.Gray).TextCenter("Sam Doe", offBmp.Width)
                .MoveY(y + 20.Scale()).TextCenter("www.sampledev.example", offBmp.Width);

            y += 50.Scale();
            DrawTitle(WCStrings.Current.News, y);

            y += 20.Scale();
            offGr.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.Gray)
                .MoveY(y).Color(Color.Gray).TextCenter(WCStrings.Current.FeedName, offBmp.Width);

            y += 40.Scale();

            // Everything from this heading down to the bitmap's bottom becomes one tap target; at
            // a scale of 1 that is y 130 to 220, a 90-unit band.
            var clickableY = y;

            DrawTitle(WCStrings.Current.WorldCupVer, y);
            
            y += 20.Scale();

            offGr.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.Gray)
                .MoveY(y).Color(Color.Gray).TextCenter(WCStrings.Current.DonateLine1, offBmp.Width);
            
            y += 20.Scale();

            offGr.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.Gray)
                .MoveY(y).Color(Color.Gray).TextCenter(WCStrings.Current.DonateLine2, offBmp.Width);

            y += 30.Scale();

            offGr.AdvancedDrawString().FontSize(9).Bold(false).Color(Color.Gray)
                .MoveY(y).Color(Color.LightGray).TextCenter(WCStrings.Current.DonateLine3, offBmp.Width);

            // The base Click hands this Action tag to HandleGesture, so the assigned gesture
            // handler decides whether it runs.
            AddClickableArea(0, clickableY, offBmp.Width, offBmp.Height - clickableY, new Action(OpenMelvaVex));
            
            base.DrawContent();
        }

        private void DrawTitle(string title, int y)
        {
            offGr.AdvancedDrawString().Color(Color.Tan).FontSize(9).Bold(false).MoveTo(0, y).TextCenter(title, offBmp.Width);
        }

        /// <summary>
        /// Hands the donate page address to Process.Start with empty arguments, so the system opens
        /// it with its registered handler.
        /// </summary>
        private void OpenMelvaVex()
        {
            Process.Start("http://www.sampledev.example/worldcupdonate.htm", "");
        }
    }
}
