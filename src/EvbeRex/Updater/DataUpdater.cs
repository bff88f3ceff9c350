/*
 * Downloads changed data files from the server into a temporary folder and later moves them into
 * the live data folder. Update loads the server's versions.xml and compares each entry's version
 * string with the local copy. It downloads every entry whose version differs or has no local copy,
 * and records its name in fileNames. It then hands that list and the local news entry to
 * NewsUpdater. ApplyChanges must follow a successful Update, because it copies the recorded files
 * and saves the server list kept in newVersions. Cancel can interrupt Update between files, and
 * msgAction must be set before either call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using EvbeRex.XmlData;
using WorldCup.Localization;

namespace EvbeRex.Updater
{
    public class DataUpdater
    {
        /// <summary>
        /// Update returns Cancelled whenever cancel is set, even after an error. ErrorsFound means
        /// an exception ended the run.
        /// </summary>
        public enum UpdateResult
        {
            Cancelled,
            ChangesFound,
            NoChangesFound,
            ErrorsFound
        }

        string baseAddress = "http://worldcupdata.example/xmldata/";

        /// <summary>
        /// Receives each progress or error text. Update and ApplyChanges call it without a null
        /// check.
        /// </summary>
        public System.Action<string> msgAction { get; set; }

        /// <summary>
        /// The server's version list, kept from Update so ApplyChanges can save it as the new local
        /// list.
        /// </summary>
        XElement newVersions;
        /// <summary>
        /// Set by Cancel. It is checked before each file download and again when Update returns.
        /// </summary>
        bool cancel;
        object cancelLocker = new object();
        /// <summary>
        /// Names, relative to the data folders, of the files downloaded in this run. It is also
        /// passed to NewsUpdater.
        /// </summary>
        List<string> fileNames = new List<string>();

        public UpdateResult Update(Action startProgressIndicator)
        {
            UpdateResult updateResult = UpdateResult.NoChangesFound;
            try
            {
                // Only this run's downloads are applied by ApplyChanges, and only a cancel of this
                // run stops it.
                fileNames.Clear();
                cancel = false;
                CreateTemporaryDirectories();
                msgAction(WCStrings.Current.ContactingServer);
                startProgressIndicator();

                // A failure to load this list ends the run in the outer catch with ErrorsFound.
                newVersions = XElement.Load(baseAddress + "versions.xml");
                XElement currentVersions;
                // A missing or unreadable local list counts as empty, so every server entry is
                // treated as changed and downloaded.
                try
                {
                    currentVersions = XmlData.XmlHelper.LoadFile("versions.xml");
                }
                catch (Exception)
                {
                    currentVersions = new XElement("versions");
                }
                msgAction(WCStrings.Current.CheckingForUpdates);

                foreach (var newFile in newVersions.Elements("fileversion"))
                {
                    if (cancel)
                        break;

                    var filename = newFile.StrAttr("filename");
                    var currentFile = currentVersions.Elements("fileversion").Where(x => x.StrAttr("filename") == filename).FirstOrDefault();

                    // Versions are compared as plain strings, so "10" and "010" count as different
                    // and trigger a download.
                    if (currentFile == null || currentFile.StrAttr("version") != newFile.StrAttr("version"))
                    {
                        updateResult = UpdateResult.ChangesFound;
                        msgAction(String.Format(WCStrings.Current.DownloadingX, filename));
                        // CombineInsideFolder rejects a file name that would land outside the
                        // temporary folder.
                        DownloadFile(baseAddress + filename, CombineInsideFolder(XmlData.XmlHelper.TempXmlsPath, filename));
                        fileNames.Add(filename);
                    }
                }

                msgAction(String.Format(WCStrings.Current.DownloadingX, WCStrings.Current.FeedName));
                // Passes the local news.xml entry, or null when there is none.
                NewsUpdater upd = new NewsUpdater(WCStrings.Current.FeedUrl, msgAction, currentVersions.Elements("fileversion").Where(x => x.StrAttr("filename") == "news.xml").FirstOrDefault(), fileNames, newVersions, DownloadFile);
                if (upd.ReadData())
                    updateResult = UpdateResult.ChangesFound;

                msgAction(updateResult == UpdateResult.ChangesFound ? WCStrings.Current.DownloadingCompleted : WCStrings.Current.NoChangesFound);

            }
            catch (Exception ex)
            {
                // Files already downloaded stay in fileNames even though the run reports
                // ErrorsFound.
                msgAction(ex.Message);
                updateResult = UpdateResult.ErrorsFound;
            }
            return cancel ? UpdateResult.Cancelled : updateResult;
        }

        static void CopyFile(string srcFile, string dstFile)
        {
            File.Copy(srcFile, dstFile, true);
        }

        /// <summary>
        /// Joins a server-supplied name onto a folder. It throws on an empty or rooted name or on
        /// any ".." segment. For example, "teams.xml" becomes folder/teams.xml, while "a/../b.xml"
        /// throws.
        /// </summary>
        static string CombineInsideFolder(string folder, string fileName)
        {
            if (String.IsNullOrEmpty(fileName) || Path.IsPathRooted(fileName))
                throw new ArgumentException("Invalid data file name: " + fileName);
            foreach (string segment in fileName.Split('\\', '/'))
            {
                if (segment.Trim() == "..")
                    throw new ArgumentException("Invalid data file name: " + fileName);
            }
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing for folders that already exist, so this is safe
        /// to repeat on each run.
        /// </summary>
        static void CreateTemporaryDirectories()
        {
            Directory.CreateDirectory(XmlData.XmlHelper.TempXmlsPath);
            Directory.CreateDirectory(XmlData.XmlHelper.TempImagesPath);
            Directory.CreateDirectory(XmlData.XmlHelper.ImagesPath);
        }

        /// <summary>
        /// Overwrites each live file with its downloaded copy and then saves the server list. The
        /// next Update therefore sees these versions as current. Exceptions are not caught here,
        /// and the method returns true whenever it finishes.
        /// </summary>
        public bool ApplyChanges()
        {
            msgAction(WCStrings.Current.ApplyingChanges);
            foreach (string fileName in fileNames)
            {
                CopyFile(CombineInsideFolder(XmlData.XmlHelper.TempXmlsPath, fileName), CombineInsideFolder(XmlData.XmlHelper.XmlsPath, fileName));
            }
            newVersions.Save(Path.Combine(XmlData.XmlHelper.XmlsPath, "versions.xml"));

            msgAction(WCStrings.Current.YourDataIsNowUpdated);
            return true;
        }

        internal void DownloadFile(string fileUrl, string targetPath)
        {
            // The URL is normalised to forward slashes and lower case, so "Images\Team.gif" is
            // requested as "images/team.gif".
            var fileUri = fileUrl.Replace("\\", "/").ToLower();
            var syncRequest = WebRequest.Create(fileUri);
            using (var syncResponse = syncRequest.GetResponse())
            {
                try
                {
                    // Copies the response in 32 KB chunks until Read returns 0. The last pass
                    // writes zero bytes.
                    byte[] buffer = new byte[1024 * 32];

                    using (Stream resStream = syncResponse.GetResponseStream())
                    {
                        // FileMode.Create replaces any earlier download of the same file.
                        using (FileStream outsStream = new FileStream(targetPath, FileMode.Create))
                        {
                            int count = 0;
                            do
                            {
                                count = resStream.Read(buffer, 0, buffer.Length);
                                outsStream.Write(buffer, 0, count);
                            }
                            while (count > 0);
                            outsStream.Close();
                        }
                        resStream.Close();
                    }
                }
                finally
                {
                    syncResponse.Close();
                }
            }
        }

        /// <summary>
        /// Replaces the message callback with a no-op first, then sets the flag. A download already
        /// in progress still completes, but no further file starts.
        /// </summary>
        internal void Cancel()
        {
            msgAction = s => { };
            cancel = true;
        }
    }
}
