/*
 * Displays pages of mixed items in a touch list and lets the user move between them. Each page is
 * a BindingList<object>: strings are drawn as titles and other items draw themselves when they are
 * list fillers. Clicking a match pushes the current page onto listStack before showing its
 * details, and the Back menu item pops that stack or hides the form. The internal Show* methods
 * replace the current page directly without pushing anything, so Back from their pages returns to
 * whatever was stacked earlier, or hides the form if the stack is empty.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Xml.Linq;

using MelvaVex.Community.UI.Controls;
using MelvaVex.Community.UI.Controls.TouchList;

using EvbeRex.XmlData;

using EvbeRex.RenderStyles;



using WorldCup.Localization;



namespace EvbeRex
{
  public class GenericForm : System.Windows.Forms.Form
  {

    #region Fields

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.MainMenu mainMenu1;
    private MelvaVex.Controls.List.ListControl touchScrollableList1;
    private System.Windows.Forms.MenuItem menuItem1;
    /// <summary>
    /// Earlier pages, most recent on top; only ShowNextList pushes and only menuItem1_Click pops.
    /// </summary>
    private Stack<BindingList<object>> listStack = new Stack<BindingList<object>>();

    #endregion



    #region Constructors

    public GenericForm()
    {
      InitializeComponent();
      this.FillList();
      // Set after FillList, so the seed page exists before any click can arrive.
      this.touchScrollableList1.HandleClick = new Action<object>(this.HandleClick);
    }



    #endregion



    #region Protected Methods



    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.components != null)
        {
          this.components.Dispose();
        }
      }
      base.Dispose(disposing);
    }



    #endregion



    #region Private Methods



    private void InitializeComponent()
    {
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.touchScrollableList1 = new MelvaVex.Controls.List.ListControl();
      this.SuspendLayout();
      // 
      // mainMenu1
      // 
      this.mainMenu1.MenuItems.Add(this.menuItem1);
      // 
      // menuItem1
      // 
      this.menuItem1.Text = WCStrings.Current.Back;
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      // 
      // touchScrollableList1
      // 
      this.touchScrollableList1.Anchor =
        ((System.Windows.Forms.AnchorStyles.Top
          | System.Windows.Forms.AnchorStyles.Bottom)
         | System.Windows.Forms.AnchorStyles.Left)
        | System.Windows.Forms.AnchorStyles.Right;
      this.touchScrollableList1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.touchScrollableList1.BackColor = Color.Black;
      this.touchScrollableList1.BackgroundControl = null;
      this.touchScrollableList1.Location = new System.Drawing.Point(3, 3);
      this.touchScrollableList1.Name = "touchScrollableList1";
      this.touchScrollableList1.Size = new System.Drawing.Size(234, 262);
      this.touchScrollableList1.TabIndex = 0;
      this.touchScrollableList1.Text = "touchScrollableList1";
      // 
      // Form1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.Black;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.touchScrollableList1);
      this.Menu = this.mainMenu1;
      this.Name = "Form1";
      this.Text = "Form1";
      this.ResumeLayout(false);
    }



    /// <summary>
    /// A match opens a details page only when its filler is clickable and it has a non-empty
    /// description. A news link is opened only when it parses as an absolute http or https URI. Any
    /// exception from starting the process is caught and dropped.
    /// </summary>
    private void HandleClick(object clicked)
    {
      if (clicked is MatchSelectorFiller &&
          (clicked as MatchSelectorFiller).IsClickable)
      {
        var match = (clicked as MatchSelectorFiller).Match;
        // A missing attribute (null) and an empty string are both treated as no description, so
        // nothing is pushed.
        if (match.StrAttr("description") != null &&
            match.StrAttr("description") != "")
        {
          this.ShowNextList(() => this.FillMatchDetails(match));
        }
      }

      if (clicked is NewsLinkFiller)
      {
        var newsItem = (clicked as NewsLinkFiller).NewsElement;
        try
        {
          Uri link;
          if (Uri.TryCreate(newsItem.StrAttr("link"), UriKind.Absolute, out link) &&
              (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
          {
            System.Diagnostics.Process.Start(link.AbsoluteUri, string.Empty);
          }
        }
        catch
        {
        }
      }
    }



    /// <summary>
    /// Builds a three-row page: a title string with the match date, a selector row for the match,
    /// and the details filler.
    /// </summary>
    private BindingList<object> FillMatchDetails(XElement match)
    {
      BindingList<object> details = new BindingList<object>();



      string date = Matches.MatchDate(match);
      details.Add(string.Format("{0} {1}", WCStrings.Current.Match, date));



      details.Add(new MatchSelectorFiller(match, false));
      details.Add(new MatchDetailsFiller(match));
      return details;
    }



    /// <summary>
    /// The current page is pushed before it is replaced so that Back can restore it. The new page
    /// is built between the hide and show animations.
    /// </summary>
    private void ShowNextList(Func<BindingList<object>> fillAction)
    {
      this.listStack.Push(
                          this.touchScrollableList1.ListLogic.SourceItems);
      this.touchScrollableList1.AnimateHidePage();
      this.touchScrollableList1.ListLogic.SourceItems = fillAction();
      this.touchScrollableList1.AnimateShowPage();
    }



    /// <summary>
    /// The resolver maps every string to the one shared titleFiller instance. Any other object is
    /// cast with as, so an item that is neither a string nor a TouchListFillerBase resolves to
    /// null.
    /// </summary>
    private void FillList()
    {
      var titleFiller = new TitlePageFiller();
      var groupHeaderFiller = new GroupTableFiller();

      this.touchScrollableList1.ListLogic.FillerResolver = delegate(object o)
      {
        return o is string ?
                 titleFiller :
                 o as TouchListFillerBase;
      };

      // The seed item is a string, so it renders as a title row.
      this.touchScrollableList1.ListLogic.SourceItems.Add(":)");
    }



    #endregion



    #region Protected Methods



    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
    }

    #endregion



    #region Private Methods



    /// <summary>
    /// The hide animation runs in both branches. When the stack is empty, the form is only hidden
    /// and its current page is kept.
    /// </summary>
    private void menuItem1_Click(object sender, EventArgs e)
    {
      this.touchScrollableList1.AnimateHidePage();
      if (this.listStack.Count > 0)
      {
        this.touchScrollableList1.ListLogic.SourceItems = this.listStack.Pop();
        this.touchScrollableList1.AnimateShowPage();
      }
      else
      {
        Hide();
      }
    }



    #endregion






    /// <summary>
    /// Group table rows are bracketed by two GroupTableFiller rows. Matches are chosen by exact
    /// stage text; for example, group name "A" selects stage "Group A".
    /// </summary>
    internal void ShowGroupDetails(GroupSelectorFiller groupSelectorFiller)
    {
      var details = new BindingList<object>();



      var groupName = groupSelectorFiller.XElement.StrAttr("name");
      details.Add(string.Format(WCStrings.Current.GroupX, groupName));
      details.Add(new GroupTableFiller());
      foreach (var item in groupSelectorFiller.XElement.Element("positions").Elements("position"))
      {
        details.Add(new GroupTableItemFiller(item));
      }
      details.Add(new GroupTableFiller());



      details.Add(string.Format(WCStrings.Current.GroupXMatches, groupName));
      foreach (var item in Matches.X.Elements("match").Where(x => (string)x.Attribute("stage") == string.Format("Group {0}", groupName)))
      {
        details.Add(new MatchSelectorFiller(item));
      }



      this.touchScrollableList1.ListLogic.SourceItems = details;
    }



    /// <summary>
    /// Builds a header naming the item's source, followed by a large view row and a link row for
    /// the same item.
    /// </summary>
    internal void ShowNewsDetails(NewsSelectorFiller newsFiller)
    {
      var details = new BindingList<object>();

      details.Add(string.Format(WCStrings.Current.NewsFrom,
                                newsFiller.item.StrAttr("source")));
      details.Add(new NewsLargeSelectorFiller(newsFiller.item));
      details.Add(new NewsLinkFiller(newsFiller.item));

      this.touchScrollableList1.ListLogic.SourceItems = details;
    }



    /// <summary>
    /// Date ids are matched on their first five characters against ToddMMString. First() throws
    /// InvalidOperationException when no date matches.
    /// </summary>
    internal void ShowCalendarDetails(DateTime dateTime)
    {
      var details = new BindingList<object>();



      details.Add(string.Format("{0} {1}",
                                WCStrings.Current.Matches,
                                dateTime.ToString("ddd, dd MMM yyyy")));



      foreach (var item in Matches.MatchesByDate.Elements("date")
         .Where(dt => dt.Attribute("id").Value.Substring(0, 5) == dateTime.ToddMMString()).First().Elements("match"))
      {
        details.Add(new MatchSelectorFiller(item));
      }



      this.touchScrollableList1.ListLogic.SourceItems = details;
    }



    internal void ShowMatch(XElement match)
    {
      var details = new BindingList<object>();



      // The stage attribute goes through MapStage before it is shown in the header.
      details.Add(string.Format("{0} - {1}",
                                WCStrings.Current.Match,
                                WCStrings.MapStage(match.StrAttr("stage"))));
      details.Add(new MatchSelectorFiller(match));
      this.touchScrollableList1.ListLogic.SourceItems = details;
    }



    /// <summary>
    /// The stage argument must contain '|'; the text after the first '|' is used. For example,
    /// "x|Final" gives "Final".
    /// </summary>
    internal void ShowMatchesForStage(string stage)
    {
      var details = new BindingList<object>();



      var stageName = stage.Split('|')[1];
      details.Add(string.Format("{0} {1}",
                                WCStrings.Current.Matches,
                                WCStrings.MapStage(stageName)));
      foreach (var item in
               Matches.X.Elements("match").Where(x => (string)x.Attribute("stage") == stageName))
      {
        details.Add(new MatchSelectorFiller(item));
      }



      this.touchScrollableList1.ListLogic.SourceItems = details;
    }
  }
}
