using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace EvbeRex.XmlData
{
    /// <summary>
    /// matches.xml, read on first use and kept until Reload. Dates and weekdays are in
    /// Portuguese whatever the machine's culture.
    /// </summary>
    public static class Matches
    {
        static readonly CultureInfo PtBr = new CultureInfo("pt-BR");
        static XElement x;
        static XElement matchesByDate;

        public static XElement X
        {
            get
            {
                if (x == null)
                    x = XmlHelper.LoadFile("matches.xml");
                return x;
            }
        }

        /// <summary>
        /// One date element per match day in date order, with an id such as
        /// "12/06 - quinta-feira", holding that day's matches by kick-off time.
        /// </summary>
        public static XElement MatchesByDate
        {
            get
            {
                if (matchesByDate == null)
                {
                    matchesByDate = new XElement("dates",
                        X.Elements("match").OrderBy(m => KickOff(m)).GroupBy(m => KickOff(m).Date)
                            .Select(day => new XElement("date", new XAttribute("id", day.Key.ToString("dd/MM - dddd", PtBr)), day)));
                }
                return matchesByDate;
            }
        }

        public static XElement ById(int id)
        {
            return X.Elements("match").First(m => (int)m.Attribute("id") == id);
        }

        public static string MatchWeekDay(XElement match)
        {
            return KickOff(match).ToString("ddd", PtBr);
        }

        public static string MatchDate(XElement match)
        {
            return KickOff(match).ToString("dd/MM", PtBr);
        }

        public static string MatchTime(XElement match)
        {
            return KickOff(match).ToString("HH:mm", PtBr);
        }

        /// <summary>
        /// Drops the cached data, so the next read loads the files an update has replaced.
        /// </summary>
        public static void Reload()
        {
            x = null;
            matchesByDate = null;
        }

        static DateTime KickOff(XElement match)
        {
            return DateTime.ParseExact(match.StrAttr("date") + " " + match.StrAttr("time"), "dd/MM/yyyy HH:mm", PtBr);
        }
    }
}
