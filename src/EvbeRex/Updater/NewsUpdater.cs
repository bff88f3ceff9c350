/*
 * Fetches an RSS feed and treats its lastBuildDate as a version string. When that differs from the
 * stored version, it rewrites the first ten items into a local news.xml. Each item's remote
 * picture is mapped to a numbered local .jpg through an imagesmapper.xml cache that survives
 * between runs. The picture is downloaded, given a shadow overlay and saved. Every new file is
 * reported by appending a relative path to the caller's filesToUpdate list, and a fileversion
 * entry goes into the caller's versions element. The constructor loads the cache, ReadData drives
 * the run, and ExtractFirstNews calls GetNewMapFor and PrepareImageFromUrl for each uncached
 * picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using MelvaVex.Community.UI.Controls.Utils;
using EvbeRex.XmlData;
using WorldCup.Updater;

namespace EvbeRex.Updater
{
    public class NewsUpdater
    {
        private string _feedURI = null;
        private XElement extractedNews = null;
        private string newRSSVersion = null;
        private string currentRSSVersion = null;
        private string imagesmapperFileName = "imagesmapper.xml";

        /// <summary>
        /// Holds "image" children, each pairing an originalUri with a local fileName. It is pruned,
        /// extended and saved back during ExtractFirstNews.
        /// </summary>
        private XElement imagesMapper = null;

        /// <summary>
        /// Called as (source URL, local target path); it must finish writing the file before
        /// returning, because the file is opened straight after.
        /// </summary>
        private Action<string, string> downloadFile = null;

        /// <summary>
        /// Owned by the caller and only appended to here, with paths relative to the update root
        /// such as "news.xml" or "Images\3.jpg".
        /// </summary>
        private List<string> filesToUpdate = null;

        private XElement newVersions = null;

        public NewsUpdater(string feedURI,
            Action<string> msgAction,
            XElement rssCurVersion,
            List<string> filesToUpdate,
            XElement versions,
            Action<string, string> downloadAction)
        {
            this.filesToUpdate = filesToUpdate;
            // With no stored record the version starts out empty, so a feed with any non-empty
            // build date counts as changed.
            this.currentRSSVersion = rssCurVersion != null ? XmlHelper.StrAttr(rssCurVersion, "version") : string.Empty;
            this.newVersions = versions;
            this.msgAction = msgAction;
            this.downloadFile = downloadAction;

            this._feedURI = feedURI;

            // On the first run there is no cache, so every picture gets a new name and is
            // downloaded.
            if (!File.Exists(Path.Combine(XmlHelper.TempXmlsPath, imagesmapperFileName)))
            {
                imagesMapper = new XElement("imagesMapper");
            }
            else
            {
                imagesMapper = XElement.Load(Path.Combine(XmlHelper.TempXmlsPath, imagesmapperFileName));
            }
        }

        private Action<string> msgAction = new Action<string>((s) => { });

        /// <summary>
        /// Set only by the catch in ReadData; nothing here resets it between calls.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Returns true only when the feed changed and news.xml was written. It returns false both
        /// for an unchanged feed and for any exception, including a failed picture download, so
        /// callers tell these apart by ErrorMessage.
        /// </summary>
        public bool ReadData()
        {
            try
            {
                XElement xElement = XElement.Load(_feedURI);

                // This is an exact string comparison, so any change in the date text, even to the
                // formatting alone, counts as a new version.
                newRSSVersion = xElement.Element("channel").Element("lastBuildDate").Value;
                if (currentRSSVersion != newRSSVersion)
                {
                    extractedNews = this.ExtractFirstNews(xElement, 10);
                    extractedNews.Save(Path.Combine(XmlHelper.TempXmlsPath, "news.xml"));
                    this.filesToUpdate.Add("news.xml");
                    this.newVersions.Add(new XElement("fileversion", new XAttribute("filename", "news.xml"), new XAttribute("version", newRSSVersion)));
                    return true;
                }
                else
                {
                    // Kept for an unchanged feed too, as a run with other changes saves this list.
                    this.newVersions.Add(new XElement("fileversion", new XAttribute("filename", "news.xml"), new XAttribute("version", newRSSVersion)));
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies items in feed order until count have been taken. A feed of 15 items yields the
        /// first 10; a feed of 3 yields 3. It then resolves each item's picture to a local file
        /// name.
        /// </summary>
        private XElement ExtractFirstNews(XElement xElement, int count)
        {
            var i = 0;
            XElement resX = new XElement("news");

            foreach (var xel in xElement.Element("channel").Elements("item"))
            {
                i++;

                var newxe = new XElement("item");
                newxe.SetAttributeValue("date", xel.Element("pubDate").Value);
                newxe.SetAttributeValue("title", HttpUtility.HtmlDecode(ServerHelpers.RemoveHtmlTags(xel.Element("title").Value)));
                newxe.SetAttributeValue("description", HttpUtility.HtmlDecode(ServerHelpers.RemoveHtmlTags(xel.Element("description").Value)));
                newxe.SetAttributeValue("image", xel.Element("enclosure").Attribute("url").Value);
                newxe.SetAttributeValue("source", "FIFA.com News");
                newxe.SetAttributeValue("link", xel.Element("link").Value);

                resX.Add(newxe);

                if (i == count)
                {
                    break;
                }
            }

            //Remove cache elements
            imagesMapper.Elements("image").Where(x => !resX.Elements("item").Any(news => news.Attribute("image").Value == x.Attribute("originalUri").Value)).Remove();
            foreach (var item in resX.Elements("item"))
            {
                //search the image in the imagesmapper
                var mappedImage = imagesMapper.Elements("image").Where(x => x.Attribute("originalUri").Value == item.Attribute("image").Value).FirstOrDefault();
                if (mappedImage == null)
                {
                    //add imagesmapper
                    mappedImage = GetNewMapFor(item.Attribute("image").Value, imagesMapper);
                    this.PrepareImageFromUrl(item.Attribute("image"), mappedImage.Attribute("fileName").Value);
                    // The map entry is added only once the picture is downloaded, and before the
                    // next call to GetNewMapFor, which then sees this name as taken.
                    imagesMapper.Add(mappedImage);
                }
                else if (!File.Exists(Path.Combine(XmlHelper.ImagesPath, mappedImage.Attribute("fileName").Value)))
                {
                    // Downloaded by an update that was cancelled or not applied: the cached picture
                    // is applied with this one.
                    this.filesToUpdate.Add(Path.Combine("Images", mappedImage.Attribute("fileName").Value));
                }

                // Replaces the remote URL with the local name, so news.xml only refers to files
                // under Images.
                item.SetAttributeValue("image", mappedImage.Attribute("fileName").Value);
            }
            // Saved only after every download has succeeded; an exception before this point leaves
            // the file from the previous run in place.
            imagesMapper.Save(Path.Combine(XmlHelper.TempXmlsPath, imagesmapperFileName));
            return resX;
        }

        /// <summary>
        /// Picks the smallest n, counting from 1, for which "n.jpg" is not yet in the map. For
        /// example, with 1.jpg and 3.jpg taken it returns 2.jpg. It does not add the entry itself.
        /// </summary>
        private XElement GetNewMapFor(string originalUrl, XElement imagesMap)
        {
            string fileName = null;
            XElement xnew = new XElement("image");

            xnew.SetAttributeValue("originalUri", originalUrl);

            var i = 0;
            while (fileName == null)
            {
                i++;
                string potentialName = string.Format("{0}.jpg", i.ToString().Trim());

                if (!(from m in imagesMap.Elements("image") where m.Attribute("fileName").Value == potentialName select m).Any())
                {
                    fileName = potentialName;
                }
            }
            
            xnew.SetAttributeValue("fileName", fileName);

            return xnew;
        }

        /// <summary>
        /// Every occurrence of "small" in the URL is replaced with "medium". The picture is
        /// downloaded to a shared temp.jpg, the shadow PNG is drawn over it at full size, and the
        /// result is saved as a JPEG under fileName in the temp Images folder.
        /// </summary>
        private void PrepareImageFromUrl(XAttribute xAttribute, string fileName)
        {
            string imagesCache = Path.Combine(XmlHelper.TempXmlsPath, "Images");
            Directory.CreateDirectory(imagesCache);
            //change image size
            string source = ((string)xAttribute).Replace(@"small", @"medium");

            string localTempPath = Path.Combine(imagesCache, "temp.jpg");
            string fullpath = Path.Combine(imagesCache, fileName);
            downloadFile(source, localTempPath);
            // Bitmap keeps its source file locked until it is disposed, so the using block is what
            // lets the next call overwrite temp.jpg.
            using (Bitmap img = new Bitmap(localTempPath))
            {
                using (Graphics g = Graphics.FromImage(img))
                {
                    g.DrawPng("newsshadow.png", new Rectangle(0, 0, img.Width, img.Height));
                }
                img.Save(fullpath, ImageFormat.Jpeg);
            }

            this.filesToUpdate.Add(Path.Combine("Images", fileName));
        }
    }
}
