/*
 * Fills one tall news entry in a touch list from an XML item: date, title and description text on
 * the left and a square picture to their right. CalculateHeight stores the square side in a field
 * that Draw then uses for both the picture size and the row height.
 */
using System.Reflection;
using MelvaVex.Community.UI.Controls.TouchList;
using System.Drawing;
using System;
using MelvaVex.Community.UI.Controls.Utils;
using EvbeRex.XmlData;
using System.IO;

namespace EvbeRex.RenderStyles
{
    public class NewsLargeSelectorFiller : TouchListFillerBase
    {
        private System.Xml.Linq.XElement item;
        /// <summary>
        /// Set by CalculateHeight and read by Draw as both the width and height of the picture.
        /// </summary>
        private int sideLength;

        public NewsLargeSelectorFiller(System.Xml.Linq.XElement item)
        {
            this.item = item;
        }

        public override int CalculateHeight(int width)
        {
            sideLength = width;
            // The minimum is 40 scaled pixels plus the wrapped heights of the title (12pt bold)
            // and description (10pt) in a 180-scaled-pixel column. If it exceeds width, the row
            // grows past a square of the given width.
            int minrequired = DpiHelper.Scale(40) + Graphics.AdvancedDrawString().Bold(true).FontSize(12).TryCalculateHeight(XmlHelper.StrAttr(item, "title"), DpiHelper.Scale(180)) +
                    Graphics.AdvancedDrawString().Bold(false).FontSize(10).TryCalculateHeight(XmlHelper.StrAttr(item, "description"), DpiHelper.Scale(180));
            sideLength = Math.Max(width, minrequired);
            return sideLength;
        }

        public override void Draw()
        {
            // With no image attribute, the embedded worldcup.png is drawn instead; that bitmap is
            // not disposed here.
            if (XmlHelper.StrAttrOrEmpty(item, "image") == string.Empty)
            {
                Bitmap bmp = ResourceManager.Instance.GetBitmapFromEmbeddedResource("worldcup.png", Assembly.GetExecutingAssembly());
                Graphics.DrawImage(bmp, new Rectangle(Bounds.Left + DpiHelper.Scale(70), Bounds.Top, sideLength, sideLength), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
            }
            else
            {
                // The file is opened from XmlHelper.ImagesPath and disposed after drawing.
                using (Bitmap bmp = new Bitmap(Path.Combine(XmlHelper.ImagesPath, XmlHelper.StrAttr(item, "image"))))
                {
                    Graphics.DrawImage(bmp, new Rectangle(Bounds.Left + DpiHelper.Scale(70), Bounds.Top, sideLength, sideLength), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                }
            }

            // The date sits 5 scaled pixels below the top. The title wraps from 25 scaled pixels
            // down, and the description follows, limited to the bound height less those 25 pixels.
            Graphics.AdvancedDrawString().MoveTo(Bounds.Left, Bounds.Top + DpiHelper.Scale(5)).FontSize(6).Color(Color.Tan).Bold(true).Text(XmlHelper.DateUTCAttr(item, "date")).Bold(true).FontSize(12).Color(Color.White).MoveTo(Bounds.Left, Bounds.Y + DpiHelper.Scale(25))
                .MultilineText(XmlHelper.StrAttr(item, "title"), DpiHelper.Scale(180)).Bold(false).FontSize(10).Color(Color.DarkGray).MultilineText(XmlHelper.StrAttr(item, "description"), DpiHelper.Scale(180), Bounds.Height - DpiHelper.Scale(25));

            // A one-pixel separator on the last pixel row of the bounds.
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
