using System.Text.RegularExpressions;

namespace WorldCup.Updater
{
    public static class ServerHelpers
    {
        /// <summary>
        /// Drops every "&lt;...&gt;" tag and keeps the text between them.
        /// </summary>
        public static string RemoveHtmlTags(string html)
        {
            return Regex.Replace(html, "<[^>]*>", string.Empty);
        }
    }
}
