using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using EvbeRex;
using EvbeRex.XmlData;
using MelvaVex.Controls.Threading;
using Xunit;

public class StartupTests
{
    [Fact]
    public void UnhandledExceptionStopsWorkersAndSavesTheRealErrorForRecovery()
    {
        var running = new ManualResetEvent(false);
        var stopped = new ManualResetEvent(false);
        var worker = new HandledThread(() =>
        {
            try { running.Set(); while (true) Thread.Sleep(10); }
            finally { stopped.Set(); }
        });
        worker.Start();
        running.WaitOne(5000);
        var errorFile = Path.Combine(XmlHelper.XmlsPath, "errorfound");
        try
        {
            typeof(Program).GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), false) });

            Assert.True(stopped.WaitOne(5000));
            var saved = XElement.Load(errorFile);
            Assert.Equal("System.InvalidOperationException", (string)saved.Attribute("type"));
            Assert.Equal("boom", (string)saved.Attribute("message"));
        }
        finally
        {
            File.Delete(errorFile);
        }
    }
}
