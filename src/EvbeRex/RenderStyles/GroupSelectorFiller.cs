/*
 * Builds one row of a group picker from a group's XML element and draws it. The constructor reads
 * the group's name attribute and turns each position's team attribute into a flag image name in
 * document order. Draw writes the localized group heading and the first four flags side by side,
 * then a dark separator along the bottom edge. Draw reads Flags[0] to Flags[3], so the group needs
 * at least four positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using WorldCup.Localization;

namespace EvbeRex.RenderStyles
{
    public class GroupSelectorFiller : TouchListFillerBase
    {
        /// <summary>
        /// Image names built from each team attribute plus ".gif", so team "ABC" becomes "ABC.gif".
        /// </summary>
        private List<string> Flags = new List<string>();
        string Name;
        public System.Xml.Linq.XElement XElement;

        public GroupSelectorFiller(System.Xml.Linq.XElement group)
        {
            this.XElement = group;
            // Parse runs in the constructor, so Name and Flags are filled before any Draw call.
            Parse(group);
        }

        void Parse(System.Xml.Linq.XElement group)
        {
            Name = (string)group.Attribute("name");
            var positions = group.Element("positions");
            foreach (var position in positions.Elements("position"))
            {
                Flags.Add( (string) position.Attribute("team") + ".gif");
            }
        }

        #region TouchListFillerBase Members

        public override int CalculateHeight(int width)
        {
            // The row height is the same for any width.
            return DpiHelper.Scale(80);
        }

        public override void Draw()
        {
            Graphics.AdvancedDrawString().MoveTo(Bounds.Left, Bounds.Top + DpiHelper.Scale(5)).FontSize(10).Bold(true).Color(Color.White).Text(String.Format(WCStrings.Current.GroupX, Name));
            // The flags start at left offset 10 and step by 60 scaled units (10, 70, 130, 190),
            // each 47×31 and 30 units below the top.
            Graphics.DrawEmbeddedImage(Flags[0], new Rectangle(Bounds.Left + DpiHelper.Scale(10), Bounds.Top + DpiHelper.Scale(30), DpiHelper.Scale(47), DpiHelper.Scale(31)));
            Graphics.DrawEmbeddedImage(Flags[1], new Rectangle(Bounds.Left + DpiHelper.Scale(70), Bounds.Top + DpiHelper.Scale(30), DpiHelper.Scale(47), DpiHelper.Scale(31)));
            Graphics.DrawEmbeddedImage(Flags[2], new Rectangle(Bounds.Left + DpiHelper.Scale(130), Bounds.Top + DpiHelper.Scale(30), DpiHelper.Scale(47), DpiHelper.Scale(31)));
            Graphics.DrawEmbeddedImage(Flags[3], new Rectangle(Bounds.Left + DpiHelper.Scale(190), Bounds.Top + DpiHelper.Scale(30), DpiHelper.Scale(47), DpiHelper.Scale(31)));
            
            // The line sits on the last pixel row inside Bounds, so it stays within the row's own
            // area.
            Graphics.DrawLine(MelvaVex.Community.UI.Controls.Utils.ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }

        #endregion
    }
}
