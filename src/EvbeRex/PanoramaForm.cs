/*
 * Builds the main window's panorama from the section sequence and turns taps on its sections into
 * details shown on one reused form. The constructor sets up the controls first, then the DPI
 * factor, then the tap handler and finally the sections. Taps reach HandleGesture as the tag of
 * the tapped area, and the tag's runtime type picks what to show. The Update menu runs UpdaterForm
 * modally, and after new data arrives Reload drops the cached matches and rebuilds every section.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvbeRex.Controls;
using EvbeRex.RenderStyles;
using EvbeRex.XmlData;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Panorama;
using WorldCup.Localization;

namespace EvbeRex
{
    /// <summary>
    /// The main window: a panorama with the sections in the order XmlHelper.GetSectionsSequence
    /// gives. Taps on them fill the one GenericForm, which is then shown.
    /// </summary>
    public class PanoramaForm : Form
    {
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private Panorama panorama1;
        /// <summary>
        /// Created once with the main form and reused for every tap, so no new details window is
        /// built each time.
        /// </summary>
        private GenericForm genericForm = new GenericForm();

        public PanoramaForm()
        {
            InitializeComponent();
            // Must come before any Scale call: DpiHelper's factor stays 1 until a Graphics is set,
            // so TitleWidth below and every scaled size depend on this line.
            DpiHelper.Graphics = this.CreateGraphics();
            // A little wider than the screen, so the title moves slowly as sections change.
            this.panorama1.TitleWidth = 400.Scale();
            this.panorama1.HandleGesture = this.HandleGesture;
            this.FillSections();
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.menuItem1 = new MenuItem();
            this.menuItem2 = new MenuItem();
            this.panorama1 = new Panorama();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = WCStrings.Current.Update;
            this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = WCStrings.Current.Exit;
            this.menuItem2.Click += new EventHandler(this.menuItem2_Click);
            // 
            // panorama1
            // 
            this.panorama1.Dock = DockStyle.Fill;
            this.panorama1.BackColor = Color.Black;
            this.panorama1.Location = new Point(0, 0);
            this.panorama1.Name = "panorama1";
            this.panorama1.Size = new Size(320, 268);
            this.panorama1.Title = "WorldCup";
            // 
            // PanoramaForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(320, 268);
            this.Controls.Add(this.panorama1);
            this.Menu = this.mainMenu1;
            this.Name = "PanoramaForm";
            this.Text = "WorldCup";
            this.ResumeLayout(false);
        }

        private void FillSections()
        {
            // Drops the panorama's sample section, or on a reload the sections built before.
            this.panorama1.ClearSections();
            // Each child element's name picks a section, in document order; a name the switch does
            // not list adds nothing.
            foreach (var element in XmlHelper.GetSectionsSequence().Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "news":
                        var news = new ListPanoramaSection(WCStrings.Current.WhatsNew);
                        foreach (var item in XmlHelper.LoadFile("news.xml").Elements("item"))
                            news.ListLogic.SourceItems.Add(new NewsSelectorFiller(item));
                        this.panorama1.AddSection(news);
                        break;
                    case "groups":
                        var groups = new ListPanoramaSection(WCStrings.Current.Groups);
                        foreach (var group in XmlHelper.LoadFile("groups.xml").Elements("group"))
                            groups.ListLogic.SourceItems.Add(new GroupSelectorFiller(group));
                        this.panorama1.AddSection(groups);
                        break;
                    case "today":
                        var today = new ListPanoramaSection(WCStrings.Current.Today);
                        // Today's date is found by the prefix of a date id, as CalendarSection
                        // does; with no matches today the section is still added, but empty.
                        var date = Matches.MatchesByDate.Elements("date").FirstOrDefault(d => d.StrAttr("id").StartsWith(DateTime.Today.ToddMMString()));
                        if (date != null)
                        {
                            today.ListLogic.SourceItems.Add(new DateSelectorFiller(date));
                            foreach (var match in date.Elements("match"))
                                today.ListLogic.SourceItems.Add(new TodayMatchSelectorFiller(match, DateTime.Today));
                        }
                        this.panorama1.AddSection(today);
                        break;
                    case "calendar":
                        this.panorama1.AddSection(new CalendarSection());
                        break;
                    case "playoffs":
                        this.panorama1.AddSection(new PlayOffsSection());
                        break;
                    case "credits":
                        this.panorama1.AddSection(new AboutSection());
                        break;
                }
            }
        }

        /// <summary>
        /// Receives the tag of the tapped area: an Action, a list filler, a DateTime from
        /// CalendarSection or a string. The checks run in that order, and only the detail cases
        /// show genericForm.
        /// </summary>
        private void HandleGesture(object tapped)
        {
            if (tapped is Action)
            {
                // AboutSection's action opens a web page. As with GenericForm's news link, a page
                // that cannot be opened (Mono's Process.Start throws) must not end the program.
                try
                {
                    (tapped as Action)();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
                return;
            }

            if (tapped is NewsSelectorFiller)
                this.genericForm.ShowNewsDetails(tapped as NewsSelectorFiller);
            else if (tapped is GroupSelectorFiller)
                this.genericForm.ShowGroupDetails(tapped as GroupSelectorFiller);
            else if (tapped is TodayMatchSelectorFiller)
                this.genericForm.ShowMatch((tapped as TodayMatchSelectorFiller).Match);
            else if (tapped is DateTime)
                this.genericForm.ShowCalendarDetails((DateTime)tapped);
            else if (tapped is string)
                this.genericForm.ShowMatchesForStage(tapped as string);
            else
                return; // the today section's date row opens nothing
            // Like the phone's full-screen forms, the details cover the main window.
            this.genericForm.StartPosition = FormStartPosition.Manual;
            this.genericForm.Bounds = this.Bounds;
            // Show is modeless, so the main window stays usable behind it and a later tap reuses
            // the same form.
            this.genericForm.Show();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // OnDataUpdatedAction hands Reload to the updater; the using block disposes the dialog
            // once ShowDialog returns.
            using (var updater = new UpdaterForm { OnDataUpdatedAction = this.Reload, StartPosition = FormStartPosition.Manual, Bounds = this.Bounds })
            {
                updater.ShowDialog();
            }
        }

        private void Reload()
        {
            // Must run before FillSections: Matches keeps its parsed data until it is reset, so
            // otherwise the today and calendar sections would show the old matches.
            Matches.Reload();
            this.FillSections();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
