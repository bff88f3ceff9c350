/*
 * Decodes HTML character entities by handing the text to WebUtility.HtmlDecode.
 */
namespace WorldCup.Updater
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string text)
        {
            return System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
