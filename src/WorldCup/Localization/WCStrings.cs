/*
 * Holds one language's user-interface texts as settable properties, with a static Current instance
 * that the rest of the program reads. MapStage and MapStatus turn the fixed English stage and
 * status words found in match data into Current's texts. Words they do not know pass through
 * unchanged, so Current must be set before either is called with a known word. WorldCupVer is
 * computed from the executing assembly's version rather than stored.
 */
using System.Reflection;

namespace WorldCup.Localization
{
    /// <summary>
    /// The texts of one language; Program.SetLanguage fills Current at start-up.
    /// </summary>
    public class WCStrings
    {
        /// <summary>
        /// Static and shared by all callers. MapStage and MapStatus read it for any known word and
        /// for any "Group " stage, so those calls throw NullReferenceException while it is null.
        /// </summary>
        public static WCStrings Current { get; set; }

        public string LanguageId { get; set; }
        public string LanguageName { get; set; }
        public string Today { get; set; }
        public string Credits { get; set; }
        public string Development { get; set; }
        public string News { get; set; }
        public string FeedName { get; set; }
        public string FeedUrl { get; set; }
        public string DonateLine1 { get; set; }
        public string DonateLine2 { get; set; }
        public string DonateLine3 { get; set; }
        public string June { get; set; }
        public string July { get; set; }
        public string PlayOffs { get; set; }
        public string RoundOf16 { get; set; }
        public string QuarterFinals { get; set; }
        public string SemiFinals { get; set; }
        public string ThirdPlace { get; set; }
        public string Final { get; set; }
        public string Match { get; set; }
        /// <summary>
        /// A format string whose first placeholder MapStage fills with the text after "Group ".
        /// </summary>
        public string GroupX { get; set; }
        public string GroupXMatches { get; set; }
        public string NewsFrom { get; set; }
        public string Matches { get; set; }
        public string MP { get; set; }
        public string W { get; set; }
        public string D { get; set; }
        public string L { get; set; }
        public string GF { get; set; }
        public string GA { get; set; }
        public string Pts { get; set; }
        public string WhatsNew { get; set; }
        public string Groups { get; set; }
        public string Calendar { get; set; }
        public string Update { get; set; }
        public string Exit { get; set; }
        public string ReadMore { get; set; }
        public string InYourBrowser { get; set; }
        public string ContactingServer { get; set; }
        public string CheckingForUpdates { get; set; }
        public string ApplyingChanges { get; set; }
        public string YourDataIsNowUpdated { get; set; }
        public string PressStart1 { get; set; }
        public string PressStart2 { get; set; }
        public string DownloadingX { get; set; }
        public string DownloadingCompleted { get; set; }
        public string NoChangesFound { get; set; }
        public string OopsTitle { get; set; }
        public string OopsSubTitle { get; set; }
        public string OopsText { get; set; }
        public string Cancelling { get; set; }
        public string StoppingUpdate { get; set; }
        public string NotUpdated { get; set; }
        public string ProcessCancelled { get; set; }
        public string RecoveringProcess { get; set; }
        public string Updating { get; set; }
        public string Cancel { get; set; }
        public string ProcessCompleted { get; set; }
        public string ProcessFailed { get; set; }
        public string Start { get; set; }
        public string Back { get; set; }
        public string NotStarted { get; set; }
        public string InProgress { get; set; }
        public string Finished { get; set; }

        /// <summary>
        /// Not set by SetLanguage: the program's name and version, e.g. "WorldCup 1.0.0".
        /// </summary>
        public string WorldCupVer
        {
            // ToString(3) keeps major.minor.build and drops the revision part.
            get { return "WorldCup " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3); }
        }

        /// <summary>
        /// Turns a match's stage word into its text; "Group A" gives GroupX filled with "A". Unknown
        /// words come back as they are.
        /// </summary>
        public static string MapStage(string stage)
        {
            // Matches the English words exactly and case-sensitively. A null or unmatched stage
            // falls through to the group check below.
            switch (stage)
            {
                case "Round of 16": return Current.RoundOf16;
                case "Quarter-finals": return Current.QuarterFinals;
                case "Semi-finals": return Current.SemiFinals;
                case "Third Place": return Current.ThirdPlace;
                case "Final": return Current.Final;
            }
            // The null check is needed because a null stage skips every case above. The 6 is the
            // length of "Group ", so "Group C" yields "C".
            if (stage != null && stage.StartsWith("Group "))
                return string.Format(Current.GroupX, stage.Substring(6));
            // Null comes back as null.
            return stage;
        }

        /// <summary>
        /// Turns a match's status word into its text. Unknown words come back as they are.
        /// </summary>
        public static string MapStatus(string status)
        {
            // A null status matches no case and is returned as null by default.
            switch (status)
            {
                case "NotStarted": return Current.NotStarted;
                case "InProgress": return Current.InProgress;
                case "Finished": return Current.Finished;
                default: return status;
            }
        }
    }
}
