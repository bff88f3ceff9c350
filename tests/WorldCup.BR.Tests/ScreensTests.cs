/*
 * Opens the real main panorama window and drives its sections as a user would, then checks what
 * the shared details form lists. It reaches private fields and methods by reflection. The
 * constructor runs the private language setup before building the form, shows the form and pumps
 * messages. Tap finds a section's clickable area by its tag and sends a mouse down and up at its
 * centre. The tests check the section order, the group, calendar, stage and news taps, and the
 * back navigation through the details pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using EvbeRex;
using EvbeRex.Controls;
using EvbeRex.RenderStyles;
using EvbeRex.XmlData;
using MelvaVex.Controls;
using MelvaVex.Controls.Panorama;
using Xunit;

namespace WorldCup.BR.Tests
{
    /// <summary>
    /// The main window's sections hand their taps to the one GenericForm, as the program joins them.
    /// </summary>
    public class ScreensTests : IDisposable
    {
        readonly PanoramaForm main;
        readonly Panorama panorama;
        readonly GenericForm details;

        public ScreensTests()
        {
            // The private static setup runs before the form is constructed, so the form is built
            // after it.
            typeof(Program).GetMethod("SetLanguage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            main = new PanoramaForm();
            main.Show();
            // GetField returns null for an unknown name, so renaming these private fields makes
            // GetValue throw NullReferenceException at run time, not at compile time.
            panorama = Field<Panorama>(main, "panorama1");
            details = Field<GenericForm>(main, "genericForm");
            // Lets the worker-built pages reach the UI thread before any test reads them.
            Pump();
        }

        public void Dispose()
        {
            // Pending Invoke calls from workers run here, before the controls they target are
            // disposed.
            Pump();
            details.Dispose();
            main.Dispose();
        }

        static T Field<T>(object o, string name)
        {
            // Throws InvalidCastException if the field holds another type.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // The lists build their pages on worker threads that Invoke the UI thread.
        static void Pump()
        {
            // Twenty rounds of 10 ms give about 200 ms. Work that takes longer than that is not
            // seen by the assertions.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        List<IPanoramaSection> Sections
        {
            get { return Field<List<IPanoramaSection>>(panorama, "sections"); }
        }

        MelvaVex.Controls.List.ListControl DetailsList
        {
            get { return Field<MelvaVex.Controls.List.ListControl>(details, "touchScrollableList1"); }
        }

        BindingList<object> Items
        {
            // Read afresh on every use, so after navigation it may be a different list; the back
            // test relies on this with Assert.Same.
            get { return DetailsList.ListLogic.SourceItems; }
        }

        // A tap at the centre of the section's clickable area whose tag matches.
        void Tap(TouchAwareSection section, object tag)
        {
            // First throws InvalidOperationException when no area's tag equals the given one. The
            // tags are DateTime or string values.
            var area = Field<List<TouchAwareSection.ClickableArea>>(section, "clickableAreas").First(a => a.Object.Equals(tag)).Area;
            // The y coordinate adds Panorama.SectionContentDelta to the area's centre. Example:
            // area (0, 100, 40, 20) gives x 20 and y 110 plus that delta.
            var e = new MouseEventArgs(MouseButtons.Left, 1, area.X + area.Width / 2, area.Y + area.Height / 2 + Panorama.SectionContentDelta, 0);
            ((IControlLogic)section).OnMouseDown(e);
            ((IControlLogic)section).OnMouseUp(e);
            Pump();
        }

        [Fact]
        public void SectionsFollowTheDefaultSequence()
        {
            // Six sections in all; only indexes 1, 3, 4 and 5 are checked here.
            Assert.Equal(6, Sections.Count);
            Assert.IsType<CalendarSection>(Sections[3]);
            Assert.IsType<PlayOffsSection>(Sections[4]);
            Assert.IsType<AboutSection>(Sections[5]);
            // Section 1 must list eight group selectors.
            Assert.Equal(8, ((ListPanoramaSection)Sections[1]).ListLogic.SourceItems.OfType<GroupSelectorFiller>().Count());
        }

        [Fact]
        public void GroupTapShowsItsTableAndMatches()
        {
            var group = ((ListPanoramaSection)Sections[1]).ListLogic.SourceItems.OfType<GroupSelectorFiller>().First();
            // The selector filler itself is handed over as the gesture, as a tap on it would do.
            panorama.HandleGesture(group);
            Pump();

            Assert.True(details.Visible);
            // Page layout: heading, table header, four team rows at indexes 2 to 5, another table
            // filler at 6, then the matches heading.
            Assert.Equal("Grupo A", Items[0]);
            Assert.IsType<GroupTableFiller>(Items[1]);
            Assert.Equal(4, Items.OfType<GroupTableItemFiller>().Count());
            Assert.IsType<GroupTableFiller>(Items[6]);
            Assert.Equal("Jogos do Grupo A", Items[7]);
            var matches = Items.OfType<MatchSelectorFiller>().Select(m => m.Match).ToList();
            Assert.Equal(6, matches.Count);
            // Every listed match belongs to group A's stage.
            Assert.All(matches, m => Assert.Equal("Group A", m.StrAttr("stage")));
        }

        [Fact]
        public void CalendarDayTapShowsThatDaysMatches()
        {
            var calendar = (CalendarSection)Sections[3];
            // The calendar has one clickable area per date element.
            Assert.Equal(Matches.MatchesByDate.Elements("date").Count(), Field<List<TouchAwareSection.ClickableArea>>(calendar, "clickableAreas").Count);
            // A drag on a section not drawn since its Bounds were set, then back to the start.
            ((IControlLogic)calendar).OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 20, 200, 0));
            ((IControlLogic)calendar).OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, 20, 150, 0));
            ((IControlLogic)calendar).OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, 20, 200, 0));
            // The drag returned to its start, so this tap still lands on the day's area. The tag
            // is a DateTime.
            Tap(calendar, new DateTime(2014, 6, 13));

            var ids = Items.OfType<MatchSelectorFiller>().Select(m => m.Match.StrAttr("id"));
            // Expected ids come from every match whose date attribute equals that day in
            // day/month/year form.
            var expected = Matches.X.Elements("match").Where(m => m.StrAttr("date") == "13/06/2014").Select(m => m.StrAttr("id"));
            Assert.True(details.Visible);
            // Both sides are sorted, so the order of the list is not checked.
            Assert.Equal(expected.OrderBy(i => i), ids.OrderBy(i => i));
            Assert.NotEmpty(ids);
        }

        [Fact]
        public void StageTapShowsThatStagesMatches()
        {
            // Stage areas carry "stage|" plus the stage name as their tag.
            Tap((PlayOffsSection)Sections[4], "stage|Quarter-finals");

            Assert.True(details.Visible);
            Assert.Equal("Jogos Quartas de Final", Items[0]);
            // The ids are sorted as strings, which for these four values is also numeric order.
            Assert.Equal(new[] { "57", "58", "59", "60" }, Items.OfType<MatchSelectorFiller>().Select(m => m.Match.StrAttr("id")).OrderBy(i => i));
        }

        [Fact]
        public void NewsTapShowsTheItemAndItsLink()
        {
            var item = XElement.Parse("<item date=\"Thu, 12 Jun 2014 20:00:00 GMT\" title=\"Brasil estreia\" description=\"Vitória na abertura\" image=\"\" source=\"FIFA.com News\" link=\"http://pt.fifa.com/news/1\"/>");
            panorama.HandleGesture(new NewsSelectorFiller(item));
            Pump();

            Assert.True(details.Visible);
            // The heading puts "de " before the item's source.
            Assert.Equal("de FIFA.com News", Items[0]);
            Assert.IsType<NewsLargeSelectorFiller>(Items[1]);
            // The link filler keeps the very XElement that was tapped.
            Assert.Same(item, ((NewsLinkFiller)Items[2]).NewsElement);
        }

        [Fact]
        public void MatchWithDescriptionPushesDetailsAndBackPopsThenHides()
        {
            panorama.HandleGesture(new TodayMatchSelectorFiller(Matches.ById(2), DateTime.Today));
            Pump();
            // Match 2 has no description, so its tap opens nothing.
            DetailsList.HandleClick(Items[1]);
            // The list still holds only its two items.
            Assert.Equal(2, Items.Count);

            panorama.HandleGesture(new TodayMatchSelectorFiller(Matches.ById(1), DateTime.Today));
            Pump();
            // Keeps this list instance so the first back can be shown to restore it.
            var matchPage = Items;
            Assert.Equal(Matches.ById(1), ((MatchSelectorFiller)matchPage[1]).Match);
            DetailsList.HandleClick(matchPage[1]);
            Pump();
            Assert.IsType<MatchDetailsFiller>(Items[2]);

            // Back is the form's private menu handler, invoked with a null sender.
            var back = typeof(GenericForm).GetMethod("menuItem1_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            back.Invoke(details, new object[] { null, EventArgs.Empty });
            Pump();
            // The first back pops to the match page and the form stays visible; the second has
            // nothing left to pop and hides the form.
            Assert.Same(matchPage, Items);
            Assert.True(details.Visible);
            back.Invoke(details, new object[] { null, EventArgs.Empty });
            Pump();
            Assert.False(details.Visible);
        }
    }
}
