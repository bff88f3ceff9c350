/*
 * Drives the touch controls and animations from xUnit tests. A panorama or list is hosted in a
 * shown Form, and synthetic mouse events are fed through test subclasses that expose the protected
 * handlers. The message loop is pumped so worker threads' Invoke calls and paints get run. The
 * animation tests run StoryBoard synchronously through Play or AnimateSync and check the values
 * handed to OnAnimation. The asynchronous tests use BeginAnimate and CancelAsyncAnimate and wait
 * on a ManualResetEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls.Animations;
using MelvaVex.Controls.Panorama;
using MelvaVex.Controls.Threading;
using Xunit;

namespace WorldCup.BR.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Exposes the panorama's protected mouse handlers and its Draw to the tests.
        /// </summary>
        class TestPanorama : Panorama
        {
            /// <summary>
            /// Builds one MouseEventArgs with a click count of 1 and zero wheel delta, then hands
            /// it to the handler named by what. Any other word does nothing.
            /// </summary>
            public void Mouse(string what, MouseButtons button, int x, int y)
            {
                var e = new MouseEventArgs(button, 1, x, y, 0);
                if (what == "down") OnMouseDown(e);
                if (what == "move") OnMouseMove(e);
                if (what == "up") OnMouseUp(e);
            }

            public void PaintOn(Graphics g)
            {
                // Paints onto any Graphics, such as a bitmap's, with the full client area as the
                // clip rectangle.
                Draw(new PaintEventArgs(g, ClientRectangle));
            }
        }

        /// <summary>
        /// The same mouse helper for ListControl, whose mouse handlers are protected overrides.
        /// </summary>
        class TestList : MelvaVex.Controls.List.ListControl
        {
            public void Mouse(string what, MouseButtons button, int x, int y)
            {
                var e = new MouseEventArgs(button, 1, x, y, 0);
                if (what == "down") OnMouseDown(e);
                if (what == "move") OnMouseMove(e);
                if (what == "up") OnMouseUp(e);
            }
        }

        // The lists build their pages on worker threads that Invoke the UI thread.
        static void Pump(int ms = 300)
        {
            // Waits ms milliseconds on the calling thread, running queued messages every 10 ms, so
            // Invoke calls from worker threads can execute meanwhile.
            for (var end = Environment.TickCount + ms; Environment.TickCount < end; Thread.Sleep(10))
                Application.DoEvents();
        }

        static Form Host(Control control)
        {
            // A 240 by 320 client area. The tests below use coordinates in that space, e.g. y 310
            // near the bottom edge.
            var form = new Form { ClientSize = new Size(240, 320), BackColor = Color.Black };
            // Docked to fill, the control takes the form's client size, and a ListControl's
            // OnResize passes that size to its logic.
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            // Lets the first paint and any page building run before the test sends input.
            Pump();
            return form;
        }

        static ListPanoramaSection Section(string name)
        {
            // Forty items named by section and index, so the first item of section "b" is "b0".
            var section = new ListPanoramaSection(name);
            for (int i = 0; i < 40; i++)
                section.ListLogic.SourceItems.Add(name + i);
            return section;
        }

        [Fact]
        public void PanoramaSwipeOnTitleBandChangesSectionAndHoverDoesNotDrag()
        {
            var panorama = new TestPanorama { Title = "Copa" };
            var tapped = new List<object>();
            // Every tapped item is appended, so the list shows both the order and the count of
            // taps.
            panorama.HandleGesture = tapped.Add;
            panorama.ClearSections();
            panorama.AddSection(Section("a"));
            panorama.AddSection(Section("b"));
            using (Host(panorama))
            {
                // A 100-pixel left drag at y 20, in the title band, moves to the next section.
                panorama.Mouse("down", MouseButtons.Left, 200, 20);
                panorama.Mouse("move", MouseButtons.Left, 100, 20);
                panorama.Mouse("up", MouseButtons.Left, 100, 20);
                Assert.Equal(1, panorama.CurrentSectionIndex);

                // A tap on the first row; then the mouse moves up with no button, which must not
                // scroll the list, so the same tap hits the same row.
                int y = Panorama.SectionContentDelta + 5;
                panorama.Mouse("down", MouseButtons.Left, 20, y);
                panorama.Mouse("up", MouseButtons.Left, 20, y);
                panorama.Mouse("move", MouseButtons.None, 20, 20);
                panorama.Mouse("down", MouseButtons.Left, 20, y);
                panorama.Mouse("up", MouseButtons.Left, 20, y);
                // Both taps reached "b0", the second section's first item, so the hover between
                // them did not scroll.
                Assert.Equal(new object[] { "b0", "b0" }, tapped);

                // A 100-pixel right drag in the title band returns to the first section.
                panorama.Mouse("down", MouseButtons.Left, 50, 20);
                panorama.Mouse("move", MouseButtons.Left, 150, 20);
                panorama.Mouse("up", MouseButtons.Left, 150, 20);
                Assert.Equal(0, panorama.CurrentSectionIndex);
                Pump();

                // Sections built anew while the second is shown, fewer than before: the first
                // new one takes the taps.
                panorama.Mouse("down", MouseButtons.Left, 200, 20);
                // Down and up 100 pixels apart with no move between them.
                panorama.Mouse("up", MouseButtons.Left, 100, 20);
                // The sections are cleared while the second one is shown, and only one is added
                // back.
                panorama.ClearSections();
                panorama.AddSection(Section("c"));
                panorama.Mouse("down", MouseButtons.Left, 20, y);
                panorama.Mouse("up", MouseButtons.Left, 20, y);
                // "c0" shows the tap went to the new first section.
                Assert.Equal(new object[] { "b0", "b0", "c0" }, tapped);
                Pump();
            }

            // A panorama whose Title was never set paints without one.
            var untitled = new TestPanorama();
            // No sections and no Title; the test passes as long as painting throws nothing.
            untitled.ClearSections();
            using (var bmp = new Bitmap(240, 320))
            using (var g = Graphics.FromImage(bmp))
                untitled.PaintOn(g);
        }

        [Fact]
        public void ListTapHandsThatRowOnceAndDragScrollsInstead()
        {
            var list = new TestList { BackColor = Color.Black };
            var clicked = new List<object>();
            list.HandleClick = clicked.Add;
            for (int i = 0; i < 40; i++)
                list.ListLogic.SourceItems.Add("row" + i);
            using (Host(list))
            {
                // The test treats rows as 30.Scale() pixels high. With a scale of 1, y = 67 falls
                // 7 pixels into the row with index 2 of an unscrolled list.
                int row = 30.Scale();
                // A tap with a small move within the tolerance opens its row once; then the mouse
                // moves up with no button, which must not scroll, so the next tap hits that row again.
                list.Mouse("down", MouseButtons.Left, 20, row * 2 + 7);
                // A 2-pixel move, which the test relies on being within the tap tolerance.
                list.Mouse("move", MouseButtons.Left, 20, row * 2 + 5);
                list.Mouse("up", MouseButtons.Left, 20, row * 2 + 5);
                Assert.Equal(new object[] { "row2" }, clicked);
                list.Mouse("move", MouseButtons.None, 20, 0);
                list.Mouse("down", MouseButtons.Left, 20, row * 2 + 5);
                list.Mouse("up", MouseButtons.Left, 20, row * 2 + 5);
                // The second tap at the same y hit "row2" again, so the buttonless move scrolled
                // nothing.
                Assert.Equal(new object[] { "row2", "row2" }, clicked);

                // A drag from y 250 to 50 in two 100-pixel moves. It scrolls the list, so its
                // release must not click.
                list.Mouse("down", MouseButtons.Left, 20, 250);
                list.Mouse("move", MouseButtons.Left, 20, 150);
                list.Mouse("move", MouseButtons.Left, 20, 50);
                list.Mouse("up", MouseButtons.Left, 20, 50);
                // Gives any motion after the release 1.5 seconds to finish while messages are
                // pumped.
                Pump(1500);
                // The drag added no click.
                Assert.Equal(2, clicked.Count);
                list.Mouse("down", MouseButtons.Left, 20, 5);
                list.Mouse("up", MouseButtons.Left, 20, 5);
                Assert.Equal(3, clicked.Count);
                // After scrolling, the row at the top is no longer row0.
                Assert.NotEqual("row0", clicked[2]);

                // A tap on a new list before it was painted hits the new list.
                list.ListLogic.SourceItems = new BindingList<object> { "new0", "new1" };
                // A new BindingList replaced SourceItems, with no paint or pump before this tap.
                list.Mouse("down", MouseButtons.Left, 20, 5);
                list.Mouse("up", MouseButtons.Left, 20, 5);
                Assert.Equal("new0", clicked[3]);

                var selected = new List<object>();
                // The handler reads SelectedItem when the event is raised, recording the value at
                // that moment.
                list.ListLogic.SelectedItemChanged += (s, e) => selected.Add(list.ListLogic.SelectedItem);
                list.ListLogic.SelectedItem = "new1";
                Assert.Equal(new object[] { "new1" }, selected);
                // "new1" is at index 1 of the new list, so CurrentIndex follows SelectedItem.
                Assert.Equal(1, list.ListLogic.CurrentIndex);
            }
        }

        [Fact]
        public void ListScrolledAndReplacedWhileItsPagesAreBuiltRaisesNoError()
        {
            var errors = new List<Exception>();
            // The handler is static, so it is saved here and restored in finally.
            var handler = HandledThread.GlobalExceptionHandler;
            // Worker threads report errors through this handler concurrently, so the lock guards
            // the list.
            HandledThread.GlobalExceptionHandler = e => { lock (errors) errors.Add(e); };
            var list = new TestList { BackColor = Color.Black };
            list.HandleClick = o => { };
            try
            {
                using (Host(list))
                {
                    for (int round = 0; round < 3; round++)
                    {
                        var rows = new BindingList<object>();
                        // 600 rows per round, prefixed with the round number so each round's list
                        // differs.
                        for (int i = 0; i < 600; i++)
                            rows.Add(round + "row" + i);
                        list.ListLogic.SourceItems = rows;
                        // Refresh paints at once, starting page building for the new rows.
                        list.Refresh();
                        Pump(50);
                        // About a page a step: each new page starts a builder over the old one.
                        for (int step = 0; step < 6; step++)
                        {
                            // Each step presses near the bottom and drags to the top without
                            // releasing, scrolling about one 320-pixel page.
                            list.Mouse("down", MouseButtons.Left, 20, 310);
                            list.Mouse("move", MouseButtons.Left, 20, 0);
                            Application.DoEvents();
                        }
                    }
                    // Gives outstanding builders half a second, so their errors reach the handler
                    // before the assertion.
                    Pump(500);
                }
            }
            finally
            {
                HandledThread.GlobalExceptionHandler = handler;
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void AnimationsEndExactlyAtTargetValue()
        {
            var values = new List<int>();
            // The bounce back from an overscroll: the acceleration's sign points away from the
            // target, yet the animation still heads for it.
            StoryBoard.Play(new Animation { InitialValue = 50, TargetValue = 0, Acceleration = 0.0045, OnAnimation = values.Add });
            // The last value handed on must equal TargetValue exactly.
            Assert.Equal(0, values.Last());
            // Each value must be no higher than the one before it on the way from 50 to 0.
            Assert.True(values.Zip(values.Skip(1), (a, b) => a >= b).All(x => x));

            values.Clear();
            // Starts below zero and heads upward with an initial velocity; it must still end
            // exactly on 101.
            StoryBoard.Play(new Animation { InitialValue = -7, TargetValue = 101, InitialVelocity = 0.1, Acceleration = 0.01, OnAnimation = values.Add });
            Assert.Equal(101, values.Last());

            values.Clear();
            int start = Environment.TickCount;
            StoryBoard.Play(new TimeBoxedAnimation { InitialValue = 480, TargetValue = 0, CalculateDeAcceleration = true, TargetDuration = 120, OnAnimation = values.Add });
            Assert.Equal(0, values.Last());
            // A TimeBoxedAnimation reaches p = 1, and so completes, only once 120 ms have elapsed
            // since Reset. That sets the lower bound, while 400 ms leaves room for scheduling.
            Assert.InRange(Environment.TickCount - start, 120, 400);

            // A fling played again starts over and travels as far; one with no speed ends at once.
            var fling = new DeAcceleratedAnimation { InitialValue = 10, InitialVelocity = 0.1, OnAnimation = values.Add };
            values.Clear();
            // Run calls Reset on every animation first, so the second Play starts the fling over
            // from InitialValue.
            StoryBoard.Play(fling);
            int end = values.Last();
            Assert.True(end > 10);
            values.Clear();
            StoryBoard.Play(fling);
            Assert.Equal(end, values.Last());

            var done = new ManualResetEvent(false);
            var sb = new StoryBoard();
            // No InitialVelocity, so this fling is expected to complete at once and fire the
            // callback promptly.
            sb.AddAnimation(new DeAcceleratedAnimation { InitialValue = 10, OnAnimation = v => { } });
            sb.BeginAnimate(() => done.Set());
            // Waits at most one second for the callback on the worker thread.
            bool ended = done.WaitOne(1000);
            // Bumps the generation so no earlier run can still be going when the test ends.
            sb.CancelAsyncAnimate();
            Assert.True(ended);
        }

        [Fact]
        public void StoryBoardRunsEveryAnimationEachFrameInOrder()
        {
            var frames = new List<string>();
            var sb = new StoryBoard();
            // StopsAt 40 overrides TargetDuration 200 in Animate, so a completes after 40 ms at
            // value 10.
            sb.AddAnimation(new TimeBoxedAnimation { InitialValue = 0, TargetValue = 10, TargetDuration = 200, StopsAt = 40, OnAnimation = v => frames.Add("a" + v) });
            // No StopsAt, so b's 120 ms TargetDuration applies and it completes after a.
            sb.AddAnimation(new TimeBoxedAnimation { InitialValue = 0, TargetValue = 20, TargetDuration = 120, OnAnimation = v => frames.Add("b" + v) });
            sb.AnimateSync();

            // Each frame calls a then b, so frames come in pairs with a's entries at even
            // positions.
            Assert.True(frames.Count % 2 == 0);
            Assert.All(frames.Where((f, i) => i % 2 == 0), f => Assert.StartsWith("a", f));
            // In the last frame both are at their targets, a at 10 and b at 20.
            Assert.Equal(new[] { "a10", "b20" }, frames.Skip(frames.Count - 2));
            // a reached its target first and kept painting it while b went on.
            Assert.Contains("a10", frames.Take(frames.Count - 2));
        }

        [Fact]
        public void BeginAnimateCallsBackUnlessCancelled()
        {
            var done = new ManualResetEvent(false);
            var sb = new StoryBoard();
            // A 50 ms run from 0 to 5. The callback runs on the HandledThread, and the event lets
            // the test wait for it.
            sb.AddAnimation(new TimeBoxedAnimation { TargetValue = 5, TargetDuration = 50, OnAnimation = v => { } });
            sb.BeginAnimate(() => done.Set());
            Assert.True(done.WaitOne(2000));

            done.Reset();
            int last = -1;
            // Clear removes the first animation, so only the long one below runs.
            sb.Clear();
            // 100000 over 100000 ms is about one unit per millisecond, so last keeps changing
            // while the run goes on.
            sb.AddAnimation(new TimeBoxedAnimation { TargetValue = 100000, TargetDuration = 100000, OnAnimation = v => last = v });
            sb.BeginAnimate(() => done.Set());
            Thread.Sleep(50);
            // Bumps the generation, so Run stops after its current frame and returns false, and
            // onCompleted is never called.
            sb.CancelAsyncAnimate();
            Thread.Sleep(50);
            int stoppedAt = last;
            Assert.False(done.WaitOne(200));
            // The value has not changed since the cancel, so the loop really stopped.
            Assert.Equal(stoppedAt, last);
        }
    }
}
