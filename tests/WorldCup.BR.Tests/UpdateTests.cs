/*
 * Runs the data updater against a local server script and checks the data files it writes and the
 * progress messages it sends. The constructor runs the private language setup and snapshots every
 * file in the data folder. Dispose kills the server, deletes the temporary and image folders and
 * puts the snapshot back. RunUpdate collects the messages and applies changes only when some were
 * found. A theory calls the private path-combining method with names that leave the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using EvbeRex;
using EvbeRex.Updater;
using EvbeRex.XmlData;
using Xunit;

namespace WorldCup.BR.Tests
{
    /// <summary>
    /// Updates against the stand-in server stubs/dataserver.py; each test restores the shipped XmlData.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        readonly Dictionary<string, byte[]> shipped;
        readonly List<string> messages = new List<string>();
        Process server;

        public UpdateTests()
        {
            typeof(Program).GetMethod("SetLanguage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Keyed by full path, so Dispose writes each file back to where it was.
            shipped = Directory.GetFiles(XmlHelper.XmlsPath).ToDictionary(f => f, File.ReadAllBytes);
        }

        public void Dispose()
        {
            if (server != null)
            {
                server.Kill();
                server.WaitForExit();
            }
            foreach (var dir in new[] { XmlHelper.TempXmlsPath, XmlHelper.ImagesPath })
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
            // Every current file is deleted first, so files that an update added and the snapshot
            // lacks do not remain.
            foreach (var file in Directory.GetFiles(XmlHelper.XmlsPath))
                File.Delete(file);
            foreach (var file in shipped)
                File.WriteAllBytes(file.Key, file.Value);
        }

        static int FreePort()
        {
            // Port 0 makes the OS choose a free port. The listener is stopped at once, so the port
            // is free for the caller to use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void UseProxy(int port)
        {
            // Requests that use the default proxy go to this local port, whatever host they name.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        void StartServer()
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location));
            // Walks up from the test assembly's folder to the first folder that holds "stubs". At
            // the root Parent is null, so the loop would then throw.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            int port = FreePort();
            // Standard error is redirected and read asynchronously at the next step, so the server
            // never blocks on a full pipe.
            var start = new ProcessStartInfo("python3", "stubs/dataserver.py " + port) { WorkingDirectory = dir.FullName, UseShellExecute = false, RedirectStandardError = true };
            server = Process.Start(start);
            server.BeginErrorReadLine();
            // Tries up to 50 connections 100 ms apart, about 5 s, and goes on either way.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            UseProxy(port);
        }

        DataUpdater.UpdateResult RunUpdate()
        {
            var updater = new DataUpdater { msgAction = messages.Add };
            // The update is given an empty callback.
            var result = updater.Update(() => { });
            if (result == DataUpdater.UpdateResult.ChangesFound)
                updater.ApplyChanges();
            return result;
        }

        [Fact]
        public void UpdateAppliesServerDataAndNewsThenFindsNoChanges()
        {
            StartServer();
            // An update that is not applied, as when it is cancelled, leaves its pictures cached.
            new DataUpdater { msgAction = s => { } }.Update(() => { });
            Assert.Equal(DataUpdater.UpdateResult.ChangesFound, RunUpdate());
            Assert.Contains("Baixando matches.xml", messages);
            Assert.Equal("Os dados foram atualizados com sucesso.", messages.Last());

            var match = XmlHelper.LoadFile("matches.xml").Elements("match").First(m => m.StrAttr("id") == "1");
            // Match 1 must read 3 to 1 and Finished after the update.
            Assert.Equal(new[] { "3", "1", "Finished" }, new[] { match.StrAttr("score1"), match.StrAttr("score2"), match.StrAttr("status") });
            Assert.Equal("1", XmlHelper.LoadFile("groups.xml").Descendants("position").First().StrAttr("played"));
            var news = XmlHelper.LoadFile("news.xml").Elements("item").ToList();
            Assert.Equal(new[] { "1.jpg", "2.jpg", "3.jpg" }, news.Select(n => n.StrAttr("image")));
            Assert.Equal("A seleção busca a segunda vitória no Castelão.", news[0].StrAttr("description"));
            // Each news image named in news.xml must have been downloaded into ImagesPath.
            Assert.All(news, n => Assert.True(File.Exists(Path.Combine(XmlHelper.ImagesPath, n.StrAttr("image")))));

            messages.Clear();
            // A second run against the same server data finds nothing new.
            Assert.Equal(DataUpdater.UpdateResult.NoChangesFound, RunUpdate());
            Assert.Equal("Sem alterações encontradas.", messages.Last());
        }

        [Fact]
        public void UpdateWithServerStoppedFindsErrors()
        {
            // A free port with nothing listening, so every request fails to connect.
            UseProxy(FreePort());
            Assert.Equal(DataUpdater.UpdateResult.ErrorsFound, RunUpdate());
            // "Conectando ao servidor..." then the error text.
            Assert.Equal(2, messages.Count);
            // The failed update leaves matches.xml byte for byte as shipped.
            Assert.Equal(shipped[Path.Combine(XmlHelper.XmlsPath, "matches.xml")], File.ReadAllBytes(Path.Combine(XmlHelper.XmlsPath, "matches.xml")));

            // A cancel ends only the update it was given to.
            var updater = new DataUpdater();
            // Cancel is called before any update runs, and the proxy still points at the closed
            // port.
            updater.Cancel();
            updater.msgAction = messages.Add;
            Assert.Equal(DataUpdater.UpdateResult.ErrorsFound, updater.Update(() => { }));
        }

        [Theory]
        [InlineData("../teams.xml")]
        [InlineData("..\\teams.xml")]
        [InlineData("Images/../../teams.xml")]
        [InlineData("/tmp/teams.xml")]
        public void ServerFileNameOutsideTheDataFolderIsRejected(string fileName)
        {
            // The cases step out through "..", use a backslash, climb out of a subfolder, or give
            // an absolute path.
            var combine = typeof(DataUpdater).GetMethod("CombineInsideFolder", BindingFlags.NonPublic | BindingFlags.Static);
            // A call through reflection wraps what the method throws in TargetInvocationException,
            // so the real ArgumentException is its inner exception.
            var ex = Assert.Throws<TargetInvocationException>(() => combine.Invoke(null, new object[] { XmlHelper.TempXmlsPath, fileName }));
            Assert.IsType<ArgumentException>(ex.InnerException);
        }
    }
}
