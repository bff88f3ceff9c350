/*
 * Checks the localized texts and the shipped match and group data. The constructor runs before
 * each test: it invokes the program's private SetLanguage by reflection and reloads Matches. The
 * last test builds a small RSS feed and picture in the temporary XML folder and runs NewsUpdater
 * twice, handing the first run's stored version entry to the second.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EvbeRex;
using EvbeRex.Updater;
using EvbeRex.XmlData;
using WorldCup.Localization;
using Xunit;

public class DataTests
{
    public DataTests()
    {
        // SetLanguage is non-public and static, so it is found with those binding flags and
        // invoked with no target and no arguments.
        typeof(Program).GetMethod("SetLanguage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        // The match data lives in static state, so it is reloaded for each test.
        Matches.Reload();
    }

    [Fact]
    public void MapStageAndMapStatusGiveTheLanguageTexts()
    {
        Assert.Equal("Oitavas de Final", WCStrings.MapStage("Round of 16"));
        Assert.Equal("3º/4º Lugares", WCStrings.MapStage("Third Place"));
        // The text after "Group " fills the placeholder in GroupX.
        Assert.Equal("Grupo C", WCStrings.MapStage("Group C"));
        Assert.Equal("Não iniciado", WCStrings.MapStatus("NotStarted"));
        Assert.Equal("Terminado", WCStrings.MapStatus("Finished"));
    }

    [Fact]
    public void MapStageAndMapStatusHandUnknownWordsBack()
    {
        Assert.Equal("Friendly", WCStrings.MapStage("Friendly"));
        // MapStage hands a null stage back as null.
        Assert.Null(WCStrings.MapStage(null));
        Assert.Equal("Postponed", WCStrings.MapStatus("Postponed"));
    }

    [Fact]
    public void ShippedMatchesGiveTheFinalByIdAndTheHeaderTexts()
    {
        // Match id 64 is the final in the shipped data.
        var final = Matches.ById(64);

        Assert.Equal("Final", final.StrAttr("stage"));
        Assert.Equal("W61", final.StrAttr("team1"));
        // Weekday, date and time come from three separate calls and are joined here as a header
        // shows them.
        Assert.Equal("dom, 13/07 16:00", string.Format("{0}, {1} {2}", Matches.MatchWeekDay(final), Matches.MatchDate(final), Matches.MatchTime(final)));
        // The shipped data holds 64 match elements.
        Assert.Equal(64, Matches.X.Elements("match").Count());
    }

    [Fact]
    public void MatchesByDateHoldsEachMatchDayAsShowCalendarDetailsFindsIt()
    {
        // Picks a date element by comparing the first five characters of its id, the day and month
        // part, with the date's ToddMMString.
        Func<DateTime, XElement> find = day => Matches.MatchesByDate.Elements("date")
            .Where(dt => dt.Attribute("id").Value.Substring(0, 5) == day.ToddMMString()).First();

        var opening = find(new DateTime(2014, 6, 12));
        Assert.Equal("12/06 - quinta-feira", opening.StrAttr("id"));
        Assert.Equal(new[] { "1" }, opening.Elements("match").Select(m => m.StrAttr("id")));
        // A day's matches come in kick-off order, not id order.
        Assert.Equal(new[] { "5", "7", "8", "6" }, find(new DateTime(2014, 6, 14)).Elements("match").Select(m => m.StrAttr("id")));
        // Across all dates there are 64 matches, the same count as in Matches.X.
        Assert.Equal(64, Matches.MatchesByDate.Elements("date").Elements("match").Count());
    }

    [Fact]
    public void ShippedGroupsHoldFourNamedTeamsEach()
    {
        var groups = XmlHelper.LoadFile("groups.xml").Elements("group").ToList();

        // Eight groups, named A to H in that order.
        Assert.Equal("ABCDEFGH", string.Concat(groups.Select(g => g.StrAttr("name"))));
        Assert.All(groups, g => Assert.Equal(4, g.Element("positions").Elements("position").Count()));
        // TeamNameAttr must turn every team code into a different text, its name.
        Assert.All(groups.Descendants("position"), p => Assert.NotEqual(p.StrAttr("team"), p.TeamNameAttr("team")));
        Assert.Equal("Brasil", XmlHelper.NameFor("BRA"));
    }

    [Fact]
    public void NewsUpdaterHandsTheFeedVersionOnSoAnUnchangedFeedIsNoChange()
    {
        // Starts from an empty temporary folder, so files left by earlier runs cannot affect the
        // files list.
        if (Directory.Exists(XmlHelper.TempXmlsPath))
            Directory.Delete(XmlHelper.TempXmlsPath, true);
        Directory.CreateDirectory(XmlHelper.TempXmlsPath);
        var picture = Path.Combine(XmlHelper.TempXmlsPath, "picture.jpg");
        // A 16 by 16 JPEG serves as the item's enclosure, at a local path that the copy action can
        // read.
        using (var bitmap = new Bitmap(16, 16))
            bitmap.Save(picture, ImageFormat.Jpeg);
        var feed = Path.Combine(XmlHelper.TempXmlsPath, "feed.xml");
        new XElement("rss", new XElement("channel",
            new XElement("lastBuildDate", "Thu, 12 Jun 2014 10:00:00 GMT"),
            new XElement("item",
                new XElement("pubDate", "Thu, 12 Jun 2014 09:00:00 GMT"),
                new XElement("title", "<b>Brasil &amp; Croácia</b>"),
                new XElement("description", "Abertura"),
                new XElement("link", "http://example.com/1"),
                new XElement("enclosure", new XAttribute("url", picture))))).Save(feed);
        // Copies the source path over the target, so the updater reads local files.
        Action<string, string> copy = (source, target) => File.Copy(source, target, true);

        var versions = new XElement("versions");
        var files = new List<string>();
        // The third argument, null here, is where a later run passes the stored version entry.
        var first = new NewsUpdater(feed, s => { }, null, files, versions, copy);
        // If ReadData fails, ErrorMessage becomes the assertion message.
        Assert.True(first.ReadData(), first.ErrorMessage);
        var stored = versions.Element("fileversion");
        Assert.Equal("news.xml", stored.StrAttr("filename"));
        // The stored version is the channel's lastBuildDate text.
        Assert.Equal("Thu, 12 Jun 2014 10:00:00 GMT", stored.StrAttr("version"));
        Assert.Contains("news.xml", files);
        // The saved title had a tag and an HTML entity. The expected title has the tag gone and
        // the entity decoded.
        Assert.Equal("Brasil & Croácia", XElement.Load(Path.Combine(XmlHelper.TempXmlsPath, "news.xml")).Element("item").StrAttr("title"));

        // The next run is handed the stored entry; the unchanged feed keeps its version in the new list.
        var nextVersions = new XElement("versions");
        // Given the stored entry and the same feed, ReadData returns false, meaning no change.
        Assert.False(new NewsUpdater(feed, s => { }, stored, new List<string>(), nextVersions, copy).ReadData());
        // The unchanged version is still written into the new versions list.
        Assert.Equal(stored.StrAttr("version"), nextVersions.Element("fileversion").StrAttr("version"));
    }
}
