/*
 * Runs the program's startup and its unhandled-exception handler by reflection in one test. First
 * it writes the crash marker and runs Main, and an idle handler closes the first form opened so
 * the message loop ends and the call returns. Then it calls the handler while a HandledThread
 * worker loops, and checks that the worker ends and that the marker file records the exception.
 * The finally block restores the global handler, the marker and versions.xml.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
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
        // stopped is set from the finally block, so it signals however the endless loop is ended.
        var worker = new HandledThread(() =>
        {
            try { running.Set(); while (true) Thread.Sleep(10); }
            finally { stopped.Set(); }
        });
        worker.Start();
        // Waits up to 5 s so the handler later finds a running worker.
        running.WaitOne(5000);
        var errorFile = Path.Combine(XmlHelper.XmlsPath, "errorfound");
        var versionsFile = Path.Combine(XmlHelper.XmlsPath, "versions.xml");
        // The bytes are kept because the recovery start deletes versions.xml, as asserted below.
        var versions = File.ReadAllBytes(versionsFile);
        // Restored in finally, so later tests see the same global handler.
        var handler = HandledThread.GlobalExceptionHandler;
        try
        {
            // A start that finds the crash marker opens the updater in recovery mode instead of the
            // main window. (The crash handler below ends the message loop, so this comes first.)
            File.WriteAllText(errorFile, "<ErrorFound/>");
            Form opened = null;
            EventHandler idle = null;
            // The handler unsubscribes itself so it fires only once. Closing the first open form
            // ends Main's loop, and that form is the one checked.
            idle = (s, e) => { Application.Idle -= idle; opened = Application.OpenForms[0]; opened.Close(); };
            Application.Idle += idle;
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.True(Assert.IsType<UpdaterForm>(opened).CatastrophicMode);
            Assert.False(File.Exists(versionsFile));
            // The marker from the first step is removed, so the file loaded below is the one the
            // crash handler wrote.
            File.Delete(errorFile);

            typeof(Program).GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new InvalidOperationException("boom"), false) });

            // The worker must leave its loop within 5 s of the handler call.
            Assert.True(stopped.WaitOne(5000));
            var saved = XElement.Load(errorFile);
            Assert.Equal("System.InvalidOperationException", (string)saved.Attribute("type"));
            Assert.Equal("boom", (string)saved.Attribute("message"));
        }
        finally
        {
            HandledThread.GlobalExceptionHandler = handler;
            File.Delete(errorFile);
            File.WriteAllBytes(versionsFile, versions);
        }
    }
}
