using MelvaVex.Community.UI.Controls.TouchList;

namespace EvbeRex.RenderStyles
{
    /// <summary>
    /// One shared filler for every string item of a page: the item's text as a title row, drawn
    /// by RedTitleFiller.
    /// </summary>
    public class TitlePageFiller : TouchListFillerBase
    {
        public override int CalculateHeight(int width)
        {
            return TitleRow().CalculateHeight(width);
        }

        public override void Draw()
        {
            TitleRow().Draw();
        }

        private RedTitleFiller TitleRow()
        {
            return new RedTitleFiller((string)this.ItemData) { Graphics = this.Graphics, Bounds = this.Bounds };
        }
    }
}
