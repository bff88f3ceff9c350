using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using System.Drawing;
using System.Xml.Linq;
using EvbeRex.XmlData;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// News row: the picture on the left, the date and the title, wrapped, beside it.
    /// </summary>
    public class NewsSelectorFiller : TouchListFillerBase
    {
        public XElement item;

        public NewsSelectorFiller(XElement item)
        {
            this.item = item;
        }

        public override int CalculateHeight(int width)
        {
            return DpiHelper.Scale(70);
        }

        public override void Draw()
        {
            var picture = new Rectangle(Bounds.Left, Bounds.Top + DpiHelper.Scale(5), DpiHelper.Scale(60), DpiHelper.Scale(60));
            // As in NewsLargeSelectorFiller, an item without an image shows the embedded picture.
            if (item.StrAttrOrEmpty("image") == string.Empty)
                Graphics.DrawEmbeddedImage("worldcup.png", picture);
            else
                Graphics.DrawImageFile(item.StrAttr("image"), picture);
            // The title is clipped to the row below the date line.
            Graphics.AdvancedDrawString().MoveTo(Bounds.Left + DpiHelper.Scale(65), Bounds.Top + DpiHelper.Scale(3)).FontSize(6).Bold(true).Color(Color.Tan).Text(item.DateUTCAttr("date"))
                .MoveTo(Bounds.Left + DpiHelper.Scale(65), Bounds.Top + DpiHelper.Scale(17)).FontSize(9).Color(Color.White)
                .MultilineText(item.StrAttr("title"), Bounds.Width - DpiHelper.Scale(65), Bounds.Height - DpiHelper.Scale(20));
            Graphics.DrawLine(ResourceManager.Instance.GetPen(Color.FromArgb(50, 50, 50), 1), Bounds.Left, Bounds.Bottom - 1, Bounds.Right - 1, Bounds.Bottom - 1);
        }
    }
}
