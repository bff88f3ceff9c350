/*
 * Resolves the program's data folders relative to the executable's directory and loads XML files
 * from the data folder. It also supplies attribute-reading extension methods for XElement. Team
 * ids map to display names through teams.xml, which is loaded once on first use and then cached.
 * News dates in a fixed text layout are parsed as UTC and formatted in local time. The remaining
 * helpers draw image files scaled into a rectangle and return the section sequence, either from
 * sequence.xml or from a built-in default order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using WorldCup.Localization;
using MelvaVex.Community.UI.Controls.Utils;

namespace EvbeRex.XmlData
{
    public static class XmlHelper
    {
        /// <summary>
        /// Computed on the first AppPath read and reused afterwards.
        /// </summary>
        static string _appPath = null;
        /// <summary>
        /// Filled from teams.xml on the first NameFor call.
        /// </summary>
        static Dictionary<string, string> Teams;

        /// <summary>
        /// Maps English three-letter month abbreviations, case-sensitively, to month numbers for
        /// ParseNewsDate.
        /// </summary>
        static Dictionary<string, int> Month = new Dictionary<string, int>()
        {
            {"Jan", 1},
            {"Feb", 2},
            {"Mar", 3},
            {"Apr", 4},
            {"May", 5},
            {"Jun", 6},
            {"Jul", 7},
            {"Aug", 8},
            {"Sep", 9},
            {"Oct", 10},
            {"Nov", 11},
            {"Dec", 12}
        };

        /// <summary>
        /// fileName is resolved relative to XmlsPath. Path.Combine returns the second path
        /// unchanged when it is rooted, so a full path passed in also works.
        /// </summary>
        public static XElement LoadFile(string fileName)
        {
            XElement result = null;
            using (StreamReader reader = File.OpenText(Path.Combine(XmlsPath, fileName)))
            {
                result = XElement.Parse(reader.ReadToEnd());
                reader.Close();
            }
            return result;
        }

        public static string AppPath
        {
            get
            {
                if (_appPath == null)
                    _appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                return _appPath;
            }
        }

        public static string XmlsPath
        {
            get
            {
                return Path.Combine(AppPath, "XmlData");
            }
        }

        public static string LocalizedXmlsPath
        {
            get
            {
                return Path.Combine(AppPath, String.Format("{0}.{1}", "XmlData", WCStrings.Current.LanguageId));
            }
        }

        public static string ImagesPath
        {
            get
            {
                return Path.Combine(AppPath, "XmlData/Images");
            }
        }

        public static string TempXmlsPath
        {
            get
            {
                // The trailing slash has no effect on the folder Path.Combine produces for
                // downloads.
                return Path.Combine(AppPath, "TempData/");
            }
        }

        public static string TempImagesPath
        {
            get
            {
                return Path.Combine(AppPath, "TempData/Images");
            }
        }

        /// <summary>
        /// Returns the display name for a team id, or the id itself when teams.xml has no entry for
        /// it. A duplicate id in teams.xml makes Dictionary.Add throw.
        /// </summary>
        public static string NameFor(string shortName)
        {
            if (Teams == null)
            {
                Teams = new Dictionary<string, string>();
                XElement teamsFile = LoadFile("teams.xml");
                foreach (XElement team in teamsFile.Elements("team"))
                {
                    Teams.Add((string)team.Attribute("id"), (string)team.Attribute("name"));
                }
            }
            if (Teams.ContainsKey(shortName))
                return Teams[shortName];
            else
                return shortName;
        }

        public static string StrAttr(this XElement element, string name)
        {
            return (string)element.Attribute(name);
        }

        /// <summary>
        /// Gives String.Empty instead of null when the attribute is absent.
        /// </summary>
        public static string StrAttrOrEmpty(this XElement element, string name)
        {
            if (element.Attribute(name) == null)
                return String.Empty;
            else
                return (string)element.Attribute(name);
        }

        public static string StrAttr(this XElement element, string name, string deflt)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute != null)
                return (string)attribute;
            else
                return deflt;
        }

        /// <summary>
        /// Drops "GMT", reads the remainder as a UTC time and returns it in local time as day name,
        /// day, month abbreviation, year, hours and minutes.
        /// </summary>
        public static string DateUTCAttr(this XElement element, string name)
        {
            string text = element.StrAttr(name).Replace("GMT", "").Trim();
            DateTime date = ParseNewsDate(text);
            return date.ToLocalTime().ToString("ddd, dd MMM yyy HH:mm");
        }

        /// <summary>
        /// Expects the fixed layout "ddd, dd MMM yyyy HH:mm". The day is read at index 5, the month
        /// at 8, the year at 12, the hour at 17 and the minutes at 20, and anything after the
        /// minutes is ignored.
        /// </summary>
        public static DateTime ParseNewsDate(string text)
        {
            var day = short.Parse(text.Substring(5, 2));
            // An abbreviation missing from Month, or in other casing, throws KeyNotFoundException.
            var month = Month[text.Substring(8, 3)];
            var year = short.Parse(text.Substring(12, 4));
            var hour = short.Parse(text.Substring(17, 2));
            var min = short.Parse(text.Substring(20, 2));
            // Seconds are always 0. The UTC kind lets ToLocalTime shift the value to local time.
            return new DateTime(year, month, day, hour, min, 0, DateTimeKind.Utc);
        }

        public static string TeamNameAttr(this XElement element, string name)
        {
            return NameFor((string)element.Attribute(name));
        }

        public static void DrawImageFile(this Graphics gr, string name, Rectangle destRect)
        {
            // The whole bitmap is scaled to fill destRect.
            var bitmap = MelvaVex.Community.UI.Controls.Utils.ResourceManager.Instance.GetImage(Path.Combine(ImagesPath, name));
            gr.DrawImage(bitmap, destRect, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
        }


        internal static XElement GetSectionsSequence()
        {
            XElement panorama;
            // The full path passed to LoadFile is accepted because Path.Combine keeps a rooted
            // second argument.
            if (File.Exists(Path.Combine(XmlsPath, "sequence.xml")))
            {
                panorama = LoadFile(Path.Combine(XmlsPath, "sequence.xml"));
            }
            else
            {
                // Default order of the six sections when sequence.xml is absent.
                panorama = new XElement("panorama");
                panorama.Add(new XElement("news"));
                panorama.Add(new XElement("groups"));
                panorama.Add(new XElement("today"));
                panorama.Add(new XElement("calendar"));
                panorama.Add(new XElement("playoffs"));
                panorama.Add(new XElement("credits"));
            }
            return panorama;
        }

        /// <summary>
        /// Day first, then month, each padded to two digits: day 5 of month 3 gives "05/03".
        /// </summary>
        internal static string ToddMMString(this DateTime date)
        {
            return String.Format("{0:00}/{1:00}", date.Day, date.Month);
        }
    }
}
