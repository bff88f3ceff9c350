/*
 * Draws into in-memory bitmaps and checks the results by sampling pixels. One test lays out and
 * draws a title row filler, then checks its bounds, its colours and where the title ink lands.
 * Another drives the chained text-drawing helper through MoveTo, Text and TextRight, and measures
 * wrapped height. The last checks that absent art neither throws nor yields a null image.
 * InkColumns reads the drawn pixels back, which works because the drawing tests clear the bitmap
 * to black first.
 */
using System.Drawing;
using System.Linq;
using EvbeRex.RenderStyles;
using MelvaVex.Community.UI.Controls.Utils;
using Xunit;

namespace WorldCup.BR.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void FillerDrawsItsRowInItsBounds()
        {
            using (var bmp = new Bitmap(200, 120))
            using (var gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.Black);
                // The helper's static Graphics is pointed at this bitmap's Graphics before any
                // drawing, and each drawing test sets it again.
                DpiHelper.Graphics = gr;
                var filler = new RedTitleFiller("Grupo A") { Graphics = gr };
                // The filler gets its top (40) and width (200), and picks its own height, asserted
                // below as 50.
                filler.CalculateBounds(40, 200);
                filler.Draw();

                Assert.Equal(new Rectangle(0, 40, 200, 50), filler.Bounds);
                // No light ink in rows 0 to 39 shows that nothing was drawn above the row's top.
                Assert.Empty(InkColumns(bmp, 0, 40));
                // pagebackground.png under the row, the separator on its last line, the title at (5, 50).
                Assert.Equal(Color.FromArgb(90, 20, 20).ToArgb(), bmp.GetPixel(150, 60).ToArgb());
                // Row 89 is the row's last line: 40 + 50 - 1.
                Assert.Equal(Color.FromArgb(50, 50, 50).ToArgb(), bmp.GetPixel(100, 89).ToArgb());
                // The band 50 to 74 covers the title drawn from y 50.
                var title = InkColumns(bmp, 50, 75);
                Assert.InRange(title.Length, 20, 100);
                // The first inked column sits at or just right of the title's x of 5.
                Assert.InRange(title.Min(), 5, 12);
            }
        }

        [Fact]
        public void TextMovesOnTextRightEndsAtXAndWrappedHeightGrows()
        {
            using (var bmp = new Bitmap(300, 60))
            using (var gr = Graphics.FromImage(bmp))
            {
                gr.Clear(Color.Black);
                DpiHelper.Graphics = gr;
                // A lone "88" on the top band gives the reference width.
                gr.AdvancedDrawString().MoveTo(10, 0).Text("88");
                // Each chained Text continues where the previous one ended, and the null call must
                // add no ink.
                gr.AdvancedDrawString().MoveTo(10, 20).Text("88").Text("88").Text(null);
                // TextRight ends the text at x 150, so its ink must stop short of that column, as
                // checked below.
                gr.AdvancedDrawString().MoveTo(150, 40).TextRight("88");
                var once = InkColumns(bmp, 0, 20);
                var twice = InkColumns(bmp, 20, 40);

                // The second "88" lies wholly right of the first one.
                Assert.Equal(once, twice.Where(c => c <= once.Max()).ToArray());
                // Exactly twice the columns means the two copies do not overlap and the null added
                // nothing.
                Assert.Equal(2 * once.Length, twice.Length);
                Assert.InRange(InkColumns(bmp, 40, 60).Max(), 140, 149);

                var text = gr.AdvancedDrawString().FontSize(10);
                // A long sentence in 100 pixels must wrap to at least two lines, so its height is
                // at least twice a single word's height.
                Assert.True(text.TryCalculateHeight("Brasil vence a Croácia na abertura da Copa", 100) >= 2 * text.TryCalculateHeight("Brasil", 100));
            }
        }

        [Fact]
        public void MissingArtIsABlankPicture()
        {
            using (var bmp = new Bitmap(60, 40))
            using (var gr = Graphics.FromImage(bmp))
            {
                // This test has no assertion on the drawing; it passes as long as drawing absent
                // embedded art does not throw.
                gr.DrawEmbeddedImage("1A.gif", new Rectangle(0, 0, 47, 31));
                // A path that does not exist still yields a non-null image.
                Assert.NotNull(ResourceManager.Instance.GetImage("/nonexistent/news.jpg"));
            }
        }

        // Columns holding a light pixel between rows top and bottom.
        static int[] InkColumns(Bitmap bmp, int top, int bottom)
        {
            // A pixel counts as ink when its green channel is over 128; on the black background it
            // is 0. Example: top 40 and bottom 60 scan rows 40 to 59, because the range excludes
            // bottom.
            return Enumerable.Range(0, bmp.Width).Where(x => Enumerable.Range(top, bottom - top).Any(y => bmp.GetPixel(x, y).G > 128)).ToArray();
        }
    }
}
