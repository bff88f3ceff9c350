/*
 * Renders a touch-scrolled list into fixed-size page bitmaps, then builds the visible view from
 * the current page and a neighbour, offset by pagingCurrentY. Draw and OnMouseDown create the
 * ListPageCollection when needed. It holds a window of 20 page buffers, draws the requested page
 * on the calling thread and leaves the rest of the window to a background thread. Each item is
 * measured and drawn through the TouchListFillerBase from FillerResolver, and bookmarks let each
 * page continue where its neighbour stopped. Mouse moves scroll by the finger's delta; mouse up
 * bounces back from a list end, starts an inertial scroll, or raises ItemClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MelvaVex.Community.UI.Controls;
using MelvaVex.Community.UI.Controls.TouchList;
using MelvaVex.Community.UI.Controls.Utils;
using MelvaVex.Controls;
using MelvaVex.Controls.List;
using MelvaVex.Controls.Threading;

namespace MelvaVex.Controls.List
{
    public class TouchScrollableListLogic : IControlLogic, IDisposable
    {
        /// <summary>
        /// Graphics of the hosting control, supplied by RealTimeControlSetup; scrolling and
        /// animations draw the view onto it, and DrawItem hands it to DpiHelper before measuring.
        /// </summary>
        private Graphics controlGr;
        protected BindingList<object> sourceItems;
        private EventHandler _SelectedItemChanged;
        /// <summary>
        /// Raises SelectedItemChanged with this list as sender; CurrentIndex calls it.
        /// </summary>
        protected Action raise;
        protected int indexForFocus;
        protected int currentIndex = -1;
        /// <summary>
        /// pagingCurrent is the page drawn at the top of the view, and pagingCurrentY is that
        /// page's offset in pixels; after a rollover in PagingScroll it lies between -Height and 0,
        /// except while pulled past an end.
        /// </summary>
        protected int pagingCurrent = 0;
        protected int pagingCurrentY = 0;
        private ListPageCollection Pages = null;
        protected int firstVisibleIndex;
        protected int firstVisibleIndexY;
        protected int lastFullyVisibleIndex;
        protected int lastVisibleIndex;
        protected int lastVisibleIndexY;
        /// <summary>
        /// Thread running AnimateScroll after a fling; ReleaseGraphicBuffers aborts it.
        /// </summary>
        private HandledThread animationThread;
        
        private Control _theControl;

        private int lastDrawCurrentViewY = 0;
        private int lastDrawCurrentViewIndex = 0;

        private Rectangle bounds;
        /// <summary>
        /// Polled by the loops of AnimateScroll and AnimateBouncing; OnMouseDown and StopAnimations
        /// set it to end them.
        /// </summary>
        private bool stopAnimation;
        protected Point mouseDownPoint;
        protected int mouseDownPrevTick;
        protected Point prevMousePoint;
        protected Point prevMouseMove;
        /// <summary>
        /// Set once a single move step exceeds DpiHelper.TouchTollerance; cleared on each mouse
        /// down.
        /// </summary>
        protected bool cannotBeClick = false;
        private Point prevPrevMousePoint;
        private int prevPrevMouseTick;

        /// <summary>
        /// In milliseconds, like Environment.TickCount: the fling reference point is renewed when
        /// it gets older than this.
        /// </summary>
        private int maxPointLifeTolerance = 800;
        private Point lastMeaningfulPoint = Point.Empty;
        private int lastMeaningfulInstant;
        /// <summary>
        /// Direction of the latest move relative to lastMeaningfulPoint; a change of direction also
        /// renews the reference point.
        /// </summary>
        enum TouchDirection { Unknown, Down, Up }
        TouchDirection touchDirection = TouchDirection.Unknown;
        private EventHandler _ItemClicked;
        protected object selectedItem;
        /// <summary>
        /// Optional second target: every composed view is copied here too, at Bounds.X, Bounds.Y.
        /// Setting Bounds clears it.
        /// </summary>
        public Graphics OffGr { get; set; }

        public event EventHandler SelectedItemChanged
        {
            // Synchronized accessors lock on the instance, the same object that
            // ReleaseGraphicBuffers and ResetScroll lock.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._SelectedItemChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._SelectedItemChanged -= value;
            }
        }

        /// <summary>
        /// Shared by every list for items that are not fillers themselves, so DrawItem configures
        /// it only under the static FillerLocker.
        /// </summary>
        private static TouchListFillerBase defaultFiller = new TouchListFillerBase();

        public TouchScrollableListLogic()
        {
            // The handler is read when raise runs, so handlers added later are still called.
            raise = () => { if (_SelectedItemChanged != null) _SelectedItemChanged(this, EventArgs.Empty); };
            SetDefaults();
            listsAliveCount++;
        }

        protected virtual void SetDefaults()
        {
            // Both branches create an empty source list. Only the non-WinCE branch replaces
            // FillerResolver, with the same mapping its field initializer set before the
            // constructor body ran.
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                sourceItems = new BindingList<object>();
                FillerResolver = i => { return i is TouchListFillerBase ? i as TouchListFillerBase : defaultFiller; };
                return;
            }
            else
            {
                sourceItems = new BindingList<object>();
            }
        }

        static object FillerLocker = new object();
        /// <summary>
        /// Maps an item to the filler that measures and draws it: an item that is a
        /// TouchListFillerBase draws itself, and any other item uses defaultFiller.
        /// </summary>
        public Func<object, TouchListFillerBase> FillerResolver = new Func<object, TouchListFillerBase>(o => { return o is TouchListFillerBase ? (TouchListFillerBase)o : defaultFiller; });

        /// <summary>
        /// Pages are created lazily after Bounds or SourceItems reset them; a stale current page is
        /// drawn by SetCurrentPage, which also starts the builder for the rest of the window.
        /// </summary>
        public void Draw(PaintEventArgs e)
        {
            if (Pages == null)
                CreateGraphicBuffers();
            if (!Pages.Page(pagingCurrent).Updated)
                Pages.SetCurrentPage(pagingCurrent);
            DrawCurrentView(e.Graphics);
        }

        /// <summary>
        /// Moves the view by delta pixels and redraws it. Returns false when an end is reached:
        /// page 0 pulled below its top, or the last item's bottom above the view's bottom edge. The
        /// offset is kept in that case, so the overscroll stays visible until CheckForBouncing
        /// returns it.
        /// </summary>
        private bool PagingScroll(int delta)
        {
            pagingCurrentY += delta;
            if (pagingCurrent == 0 && pagingCurrentY > 0)
            {
                DrawCurrentView(controlGr);
                return false;
            }

            // The second test covers the last page sitting below the current one, drawn at
            // pagingCurrentY + Height. E.g. Height 400, Y -300, bottom 250: -300 + 250 = -50 < -1,
            // so the last item ends above the bottom edge.
            if (delta < 0)
                if ((Pages.IsLastPage(pagingCurrent) && pagingCurrentY + Pages.Page(pagingCurrent).BottomBookmark.Bottom < Pages.Height - 1)
                    || (Pages.IsLastPage(pagingCurrent + 1) && pagingCurrentY + Pages.Page(pagingCurrent + 1).BottomBookmark.Bottom < -1))
                {
                    DrawCurrentView(controlGr);
                    return false;
                }

            // Rollover: Height 400, page 2 at Y -380, delta -50 gives -430; page 3 becomes current
            // at Y -30.
            if (pagingCurrentY < -Pages.Height)
            {
                pagingCurrent++;
                pagingCurrentY += Pages.Height;
                Pages.SetCurrentPage(pagingCurrent);
            }
            else if (pagingCurrentY > 0)
            {
                pagingCurrent--;
                pagingCurrentY -= Pages.Height;
                Pages.SetCurrentPage(pagingCurrent);
            }

            DrawCurrentView(controlGr);
            return true;
        }

        /// <summary>
        /// Position of one item on a page in page coordinates: Y may be negative, or past the page
        /// height when the item straddles a border. Index -1 means no item.
        /// </summary>
        internal class ListBookmark
        {
            internal int Y;
            internal int Height;
            internal int Bottom { get { return Y + Height; } }
            internal static ListBookmark Empty { get { return new ListBookmark(); } }
            internal int Index = -1;
        }

        /// <summary>
        /// One page: a bitmap and its Graphics. Updated stays false until items are drawn, and
        /// Reset fills it gray and marks it stale again. Calls on a ListPageBuffer variable use the
        /// internal Dispose, which releases both; the IDisposable one releases only the bitmap.
        /// </summary>
        internal class ListPageBuffer : IDisposable
        {
            internal Bitmap Bitmap;
            internal ListBookmark TopBookmark;
            internal ListBookmark BottomBookmark;
            internal Graphics Graphics;
            private bool updated;

            internal ListPageBuffer(int width, int height)
            {
                Bitmap = new Bitmap(width, height);
                Graphics = Graphics.FromImage(Bitmap);
                Reset();
            }

            internal bool Updated
            {
                get { return updated; }
                set { updated = value; }
            }

            internal void Dispose()
            {
                Graphics.Dispose();
                Bitmap.Dispose();
            }

            internal PaintEventArgs GetEventArgs()
            {
                return new PaintEventArgs(Graphics, new Rectangle(0, 0, Bitmap.Width, Bitmap.Height));
            }

            internal void Reset()
            {
                Graphics.FillRectangle(MelvaVex.Community.UI.Controls.Utils.ResourceManager.Instance.GetBrush(Color.DarkGray), 0, 0, Bitmap.Width, Bitmap.Height);
                Updated = false;
            }

            void IDisposable.Dispose()
            {
                if (Bitmap != null)
                {
                    Bitmap.Dispose();
                    Bitmap = null;
                }
            }
        }

        /// <summary>
        /// Window of maxPages consecutive page indexes starting at firstExistingIndex. The
        /// dictionary keys are that range, and slots are null until first accessed. BuildPage
        /// slides the window by reusing buffers from its far end, so no more than maxPages buffers
        /// exist.
        /// </summary>
        internal class ListPageCollection : IDisposable
        {
            private Dictionary<int, ListPageBuffer> pages = new Dictionary<int, ListPageBuffer>();
            internal int Width { get; private set; }
            internal int Height { get; private set; }
            private int maxPages;
            internal int LastPageIndex = -1;
            int lastCurrentPage = -1;
            TouchScrollableListLogic theList;
            HandledThread BuildPagesThread;
            int firstExistingIndex = 0;

            public ListPageCollection(TouchScrollableListLogic list, int width, int height, int maxPages)
            {
                this.theList = list;
                this.Width = width;
                this.Height = height;
                this.maxPages = maxPages;
                // Only page 0 gets a buffer at once; Page fills the other slots on first access.
                pages.Add(0, new ListPageBuffer(Width, Height));
                for (int i = 1; i < maxPages; i++)
                    pages.Add(i, null);
            }

            internal int Count { get { return pages.Count; } }

            internal ListPageBuffer Page(int index)
            {
                // Indexes outside the window give null; keys inside it get a buffer on first
                // access. The UI thread and the page builder both get here, so the window is
                // locked while it is read or changed.
                lock (pages)
                {
                    if (pages.ContainsKey(index))
                    {
                        if (pages[index] == null)
                            pages[index] = new ListPageBuffer(Width, Height);
                        return pages[index];
                    }
                    return null;
                }
            }

            /// <summary>
            /// Aborts the page builder and waits for it to end. The abort is raised while the lock
            /// is held, so it never lands in the middle of a change to the window.
            /// </summary>
            void StopBuildingPages()
            {
                lock (pages)
                {
                    if (BuildPagesThread != null)
                    {
                        BuildPagesThread.Abort();
                        BuildPagesThread.Join();
                    }
                }
            }

            public void Dispose()
            {
                // The builder must not draw on the buffers while they are disposed.
                StopBuildingPages();
                foreach (ListPageBuffer page in pages.Values)
                    if (page != null)
                        page.Dispose();
                pages.Clear();
            }

            /// <summary>
            /// Page 0 starts with item 0 at Y 0. Otherwise the previous page's last item is redrawn
            /// shifted up by Height, so an item cut at the border appears whole across both. E.g.
            /// Height 400, previous bottom at Y 380: this page starts that item at Y -20. With
            /// neither neighbour nothing is drawn, yet Updated is set.
            /// </summary>
            internal void DrawPage(int pageIndex)
            {
                ListPageBuffer currentPage = Page(pageIndex);

                if (pageIndex == 0)
                {
                    currentPage.TopBookmark = new ListBookmark { Index = 0, Y = 0 };
                    theList.DrawDownwards(currentPage);
                }
                else if (Page(pageIndex - 1) != null)
                {
                    var prevBottom = Page(pageIndex - 1).BottomBookmark;
                    currentPage.TopBookmark = new ListBookmark { Index = prevBottom.Index, Y = prevBottom.Y - Height };
                    theList.DrawDownwards(currentPage);
                }
                else if (Page(pageIndex + 1) != null)
                {
                    var nextTop = Page(pageIndex + 1).TopBookmark;
                    currentPage.BottomBookmark = new ListBookmark { Index = nextTop.Index, Y = nextTop.Y + Height };
                    theList.DrawUpwards(currentPage);
                }
                currentPage.Updated = true;
            }

            /// <summary>
            /// Repeated calls for the same page return at once. The requested page is built or
            /// redrawn on the caller's thread, so it is ready when this returns.
            /// </summary>
            internal void SetCurrentPage(int pageIndex)
            {
                if (lastCurrentPage == pageIndex)
                    return;
                lastCurrentPage = pageIndex;
                // The previous builder is stopped before this thread changes the pages.
                StopBuildingPages();

                ListPageBuffer page = Page(pageIndex);
                if (page == null)
                    page = BuildPage(pageIndex);
                else if (!page.Updated)
                    DrawPage(pageIndex);

                BuildPagesThread = new HandledThread(new Action(() =>
                {
                    // Centres the window on the page, 9 pages back for 20. Once the last page is
                    // known, the window is moved back so it does not pass it: page 15 with
                    // LastPageIndex 22 gives min(3, 6) = 3.
                    int startIndex = pageIndex - (maxPages - 1) / 2;
                    if (LastPageIndex > -1)
                        startIndex = Math.Min(LastPageIndex - maxPages + 1, startIndex);
                    startIndex = Math.Max(0, startIndex);

                    // Slides the window to begin at startIndex. BuildPage recurses, so one call
                    // moves it by as many pages as needed.
                    if (startIndex < firstExistingIndex)
                        BuildPage(startIndex);
                    if (startIndex > firstExistingIndex)
                        BuildPage(startIndex + maxPages - 1);

                    // Drawing from the top down ensures each page's upper neighbour is drawn
                    // first, so DrawPage can continue from its bottom bookmark. Nothing is drawn
                    // past the final page.
                    for (int i = startIndex; i < startIndex + maxPages; i++)
                    {
                        if (!Page(i).Updated)
                            DrawPage(i);
                        if (IsLastPage(i))
                            break;
                    }
                }));
                BuildPagesThread.Start();
            }

            /// <summary>
            /// Outside the window, the window moves one page at a time, recursing first for the
            /// page next to it. E.g. window 0..19 and request 21: page 0's buffer becomes 20, then
            /// page 1's becomes 21, leaving the window at 2..21.
            /// </summary>
            private ListPageBuffer BuildPage(int pageIndex)
            {
                if (firstExistingIndex <= pageIndex && firstExistingIndex + maxPages > pageIndex)
                    return Page(pageIndex);

                if (pageIndex < firstExistingIndex)
                {
                    if (pageIndex < firstExistingIndex - 1)
                        BuildPage(pageIndex + 1);
                    lock (pages)
                    {
                        ListPageBuffer reused = pages[firstExistingIndex + maxPages - 1];
                        pages.Remove(firstExistingIndex + maxPages - 1);
                        reused.Reset();
                        pages.Add(pageIndex, reused);
                        firstExistingIndex--;
                    }

                    DrawPage(pageIndex);
                }
                else
                {
                    if (pageIndex > firstExistingIndex + maxPages)
                        BuildPage(firstExistingIndex + maxPages);
                    lock (pages)
                    {
                        ListPageBuffer reused = pages[firstExistingIndex];
                        pages.Remove(firstExistingIndex);
                        reused.Reset();
                        pages.Add(pageIndex, reused);
                        firstExistingIndex++;
                    }

                    DrawPage(pageIndex);
                }
                return Page(pageIndex);
            }


            /// <summary>
            /// A page is last when it is drawn, its bottom item is the list's final item, and that
            /// item ends within the page. A true result is cached in LastPageIndex for the window
            /// clamp in SetCurrentPage.
            /// </summary>
            internal bool IsLastPage(int index)
            {
                ListPageBuffer page = Page(index);
                bool result = page != null && page.Updated && page.BottomBookmark.Index == theList.SourceItems.Count - 1
                    && page.BottomBookmark.Bottom <= Height;
                if (result)
                    LastPageIndex = index;
                return result;
            }
        }

        /// <summary>
        /// Locking the page keeps the builder thread and the UI thread from drawing into the same
        /// buffer together. The background is painted on the control's thread through SafeInvoke.
        /// </summary>
        private void DrawUpwards(ListPageBuffer page)
        {
            lock (page)
            {
                PaintEventArgs e = page.GetEventArgs();
                SafeInvoke(() =>
                {
                    DrawBackground(e);
                });
                if (page.BottomBookmark.Index != -1)
                {
                    int y = page.BottomBookmark.Y, i = page.BottomBookmark.Index;
                    page.TopBookmark = new ListBookmark();

                    while (i >= 0)
                    {
                        // Items after the bookmark item are shifted up by their own height, so
                        // each ends where the item below starts: with y 380 and height 50 the item
                        // moves to 330. The loop stops once an item's top goes above 0, or after
                        // item 0.
                        DrawItem(e, i, y, (f) =>
                        {
                            if (i != page.BottomBookmark.Index)
                            {
                                Rectangle newBounds = f.Bounds;
                                newBounds.Y = newBounds.Top - newBounds.Height;
                                f.Bounds = newBounds;
                            }
                            else
                                page.BottomBookmark.Height = f.Bounds.Height;
                            page.TopBookmark.Height = f.Bounds.Height;
                            f.Draw();
                            y = f.Bounds.Top;
                        });
                        page.TopBookmark.Y = y;
                        page.TopBookmark.Index = i;
                        if (y < 0)
                            break;
                        i--;
                    }
                }
                page.Updated = true;
            }
        }

        /// <summary>
        /// Items follow one another from the top bookmark until y reaches the page height or the
        /// list ends. The bottom bookmark keeps the last item drawn, even if it runs past the page,
        /// for the next page to continue from.
        /// </summary>
        private void DrawDownwards(ListPageBuffer page)
        {
            lock (page)
            {
                PaintEventArgs e = page.GetEventArgs();
                SafeInvoke(() =>
                {
                    DrawBackground(e);
                });
                if (page.TopBookmark.Index != -1)
                {
                    int y = page.TopBookmark.Y;
                    page.BottomBookmark = new ListBookmark();
                    int i = page.TopBookmark.Index;

                    while (y < e.ClipRectangle.Height && i < sourceItems.Count)
                    {
                        DrawItem(e, i, y, (f) =>
                        {
                            f.Draw();
                            y = f.Bounds.Bottom;

                            page.BottomBookmark.Y = f.Bounds.Top;
                            page.BottomBookmark.Index = i;
                            page.BottomBookmark.Height = f.Bounds.Height;
                            if (i == page.TopBookmark.Index)
                                page.TopBookmark.Height = f.Bounds.Height;
                        });
                        i++;
                    }
                }
                page.Updated = true;
            }
        }

        /// <summary>
        /// The filler is configured, measured at the page width minus one, and passed to withFiller
        /// while FillerLocker is held. Because defaultFiller is shared, this stops another thread
        /// or list from reconfiguring it mid-draw. IsSelected comes from currentIndex.
        /// </summary>
        private void DrawItem(PaintEventArgs e, int i, int y, Action<TouchListFillerBase> withFiller)
        {
            TouchListFillerBase filler;
            lock (FillerLocker)
            {
                filler = FillerResolver(sourceItems[i]);
                filler.ItemData = sourceItems[i];
                filler.Index = i;
                filler.IsSelected = (i == currentIndex);
                DpiHelper.Graphics = controlGr;
                filler.Graphics = e.Graphics;
                filler.CalculateBounds(y, e.ClipRectangle.Width - 1);
                withFiller(filler);
            }
        }

        public void Dispose()
        {
            ReleaseGraphicBuffers();
        }

        /// <summary>
        /// Needed before any touch or scroll: SafeInvoke dereferences the control and scrolling
        /// draws through gr.
        /// </summary>
        public void RealTimeControlSetup(Control control, Graphics gr)
        {
            _theControl = control;
            controlGr = gr;
        }

        /// <summary>
        /// Control.Invoke runs the action on the control's thread and waits for it. Nothing runs
        /// once the control is disposed, and any exception, including one from the action, is
        /// discarded.
        /// </summary>
        protected void SafeInvoke(Action action)
        {
            if (!this._theControl.IsDisposed)
                try
                {
                    this._theControl.Invoke(action);
                }
                catch { }
        }

        /// <summary>
        /// Called for each page and each composed view without a null check, so it must be set
        /// before drawing.
        /// </summary>
        public Action<PaintEventArgs> DrawBackground { private get; set; }

        static int listsAliveCount = 0;

        public static bool DoNotForceInvalidateOnGotFocus = false;

        /// <summary>
        /// Offset of the list inside the control: mouse coordinates are made relative to it and the
        /// view is drawn at it. Setting it discards the pages and any fling and returns to the top.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                bounds = value;
                ReleaseGraphicBuffers();
                pagingCurrent = 0;
                pagingCurrentY = 0;
                OffGr = null;
            }
        }

        protected int Width { get { return Bounds.Width; } }
        protected int Height { get { return Bounds.Height; } }

        protected Rectangle ClientRectangle { get { return new Rectangle(0, 0, Width, Height); } }

        /// <summary>
        /// Builds the view in a temporary bitmap, then copies it to the target. E.g. Height 400, Y
        /// -150: the current page covers rows 0..249 and the next page starts at 250. When pulled
        /// below the top, the previous page fills the gap above. A 20-pixel strip from top.png is
        /// added whenever the view is not at the very top.
        /// </summary>
        private void DrawCurrentView(Graphics targetGr)
        {
            lastDrawCurrentViewY = pagingCurrentY;
            lastDrawCurrentViewIndex = pagingCurrent;

            using (Bitmap bmp = new Bitmap(Width, Height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                DrawBackground(new PaintEventArgs(g, ClientRectangle));

                g.DrawImage(Pages.Page(pagingCurrent).Bitmap, 0, pagingCurrentY);
                if (pagingCurrentY > 0 && Pages.Page(pagingCurrent - 1) != null)
                    g.DrawImage(Pages.Page(pagingCurrent - 1).Bitmap, 0, pagingCurrentY - Pages.Height);
                if (pagingCurrentY < 0 && !Pages.IsLastPage(pagingCurrent) && Pages.Page(pagingCurrent + 1) != null)
                    g.DrawImage(Pages.Page(pagingCurrent + 1).Bitmap, 0, pagingCurrentY + Pages.Height);
                if (pagingCurrent > 0 || pagingCurrentY < 0)
                    g.DrawPng("top.png", new Rectangle(ClientRectangle.Left, ClientRectangle.Top, Pages.Width, 20));

                targetGr.DrawImage(bmp, Bounds.X, Bounds.Y);
                if (OffGr != null)
                    OffGr.DrawImage(bmp, Bounds.X, Bounds.Y);
            }
        }


        /// <summary>
        /// Units are pixels per millisecond and pixels per millisecond squared, scaled by
        /// DpiHelper.
        /// </summary>
        static double MaxVelocity { get { return DpiHelper.Scale(0.85); } }
        static double DeAcceleration { get { return DpiHelper.Scale(0.0007); } }

        /// <summary>
        /// Runs on animationThread. Position follows constant deceleration, average velocity times
        /// elapsed time, and only the change since the last step goes to PagingScroll on the UI
        /// thread. Unscaled, 0.5 px/ms stops after about 714 ms and 178 px. It ends at the sign
        /// change, on stopAnimation, or at a list end, which hands over to CheckForBouncing.
        /// </summary>
        private void AnimateScroll(double initialVelocity)
        {
            stopAnimation = false;
            int start = Environment.TickCount;
            if (initialVelocity > 0)
                initialVelocity = Math.Min(initialVelocity, MaxVelocity);
            if (initialVelocity < 0)
                initialVelocity = Math.Max(initialVelocity, -MaxVelocity);


            double deacceleration = initialVelocity > 0 ? -DeAcceleration : DeAcceleration;

            bool limitReached = false;
            int newPosition = 0, prevPosition = 0;
            double velocity = initialVelocity;
            while (!stopAnimation && Math.Sign(velocity) == Math.Sign(initialVelocity))
            {
                newPosition = (int)(0.5 * (initialVelocity + velocity) * (Environment.TickCount - start));
                SafeInvoke(new Action(() => { limitReached = !PagingScroll(newPosition - prevPosition); }));
                if (limitReached)
                {
                    CheckForBouncing();
                    return;
                }
                prevPosition = newPosition;

                velocity = initialVelocity + deacceleration * (Environment.TickCount - start);
            }
        }

        /// <summary>
        /// Past an end, pagingCurrentY is set to the resting offset and animated back from where it
        /// was; returns whether it moved. E.g. Height 400, last page current, bottom 250, Y -200: Y
        /// becomes 149 and AnimateBouncing gets -349. A list shorter than one page rests at 0.
        /// </summary>
        private bool CheckForBouncing()
        {
            int initial = pagingCurrentY;
            if (pagingCurrent == 0 && pagingCurrentY > 0)
                pagingCurrentY = 0;
            else if (Pages.IsLastPage(pagingCurrent) && pagingCurrentY + Pages.Page(pagingCurrent).BottomBookmark.Bottom < Pages.Height - 1)
            {
                pagingCurrentY = Pages.Height - Pages.Page(pagingCurrent).BottomBookmark.Bottom - 1;
                if (pagingCurrent == 0)
                    pagingCurrentY = 0;
            }
            else if (Pages.IsLastPage(pagingCurrent + 1) && pagingCurrentY + Pages.Page(pagingCurrent + 1).BottomBookmark.Bottom < -1)
                pagingCurrentY = -Pages.Page(pagingCurrent + 1).BottomBookmark.Bottom - 1;

            if (initial - pagingCurrentY != 0)
            {
                AnimateBouncing(initial - pagingCurrentY);
                return true;
            }
            return false;
        }

        /// <summary>
        /// pagingCurrentY holds the target on entry. The view restarts at target plus fromDelta and
        /// accelerates toward the target at nine times DeAcceleration. The loop runs on the calling
        /// thread, which is the UI thread when called from OnMouseUp. The offset ends exactly on
        /// the target.
        /// </summary>
        private void AnimateBouncing(int fromDelta)
        {
            stopAnimation = false;
            int start = Environment.TickCount, pointShift = pagingCurrentY;
            pagingCurrentY = pointShift + fromDelta;

            double velocity, deacceleration = DeAcceleration * -9 * Math.Sign(fromDelta);
            velocity = 0;
            while (!stopAnimation && (fromDelta > 0 ? pagingCurrentY > pointShift : pagingCurrentY < pointShift))
            {
                velocity = deacceleration * (Environment.TickCount - start);
                SafeInvoke(new Action(() => { DrawCurrentView(controlGr); }));
                pagingCurrentY = pointShift + fromDelta + (int)(0.5 * velocity * (Environment.TickCount - start));
            }
            pagingCurrentY = pointShift;
            SafeInvoke(new Action(() =>
            {
                if (!stopAnimation)
                    DrawCurrentView(controlGr);
            }));
        }

        /// <summary>
        /// Only raises stopAnimation, so a running animation thread ends at its next check. The
        /// down point becomes both the last sample and the fling reference.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e)
        {
            e = NormalizeMouseEventArgs(e);
            // A touch may come before the first paint after Bounds or SourceItems changed, so the
            // pages are made as Draw makes them.
            if (Pages == null)
                CreateGraphicBuffers();
            if (!Pages.Page(pagingCurrent).Updated)
                Pages.SetCurrentPage(pagingCurrent);
            stopAnimation = true;
            cannotBeClick = false;
            mouseDownPoint = new Point(e.X, e.Y);
            mouseDownPrevTick = Environment.TickCount;
            prevMousePoint = mouseDownPoint;
            prevMouseMove = prevMousePoint;
            prevPrevMousePoint = Point.Empty;
            prevPrevMouseTick = 0;

            lastMeaningfulInstant = mouseDownPrevTick;
            lastMeaningfulPoint = mouseDownPoint;
            touchDirection = TouchDirection.Unknown;
        }

        /// <summary>
        /// Makes coordinates relative to Bounds; click count and wheel delta are dropped.
        /// </summary>
        private MouseEventArgs NormalizeMouseEventArgs(MouseEventArgs e)
        {
            return new MouseEventArgs(e.Button, 0, e.X - Bounds.X, e.Y - Bounds.Y, 0);
        }

        /// <summary>
        /// Shifts the sample history, so after the first move prevPrevMouseTick is non-zero, which
        /// OnMouseUp needs before it will fling. Scrolling waits until RealTimeControlSetup has
        /// supplied controlGr.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            e = NormalizeMouseEventArgs(e);
            prevPrevMousePoint = prevMousePoint;
            prevPrevMouseTick = mouseDownPrevTick;
            prevMousePoint = new Point(e.X, e.Y);
            mouseDownPrevTick = Environment.TickCount;
            if (controlGr != null)
            {
                int dy = e.Y - prevMouseMove.Y;
                if (Math.Abs(dy) > DpiHelper.TouchTollerance)
                    cannotBeClick = true;
                PagingScroll(dy);
            }
            prevMouseMove = new Point(e.X, e.Y);

            // Renewing the reference on timeout or direction change bases the fling speed on
            // recent, one-way motion only.
            if (mouseDownPrevTick - lastMeaningfulInstant > maxPointLifeTolerance
                || GetDirection(prevMousePoint) != touchDirection)
            {
                lastMeaningfulInstant = mouseDownPrevTick;
                touchDirection = GetDirection(prevMousePoint);
                lastMeaningfulPoint = prevMousePoint;
            }
        }

        /// <summary>
        /// No movement counts as Up.
        /// </summary>
        private TouchDirection GetDirection(Point newPoint)
        {
            if (newPoint.Y - lastMeaningfulPoint.Y <= 0)
                return TouchDirection.Up;
            return TouchDirection.Down;
        }

        /// <summary>
        /// A bounce comes first. A fling needs at least one move and a total travel beyond the
        /// tolerance. Its velocity is pixels per millisecond since the reference point: 120 px in
        /// 200 ms gives 0.6.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            e = NormalizeMouseEventArgs(e);
            if (_theControl.IsDisposed)
                return;

            if (!CheckForBouncing() && prevPrevMouseTick != 0)
            {
                int dy = e.Y - mouseDownPoint.Y;
                dy = dy > Height ? Height : dy;

                if (touchDirection != TouchDirection.Unknown && Math.Abs(dy) > DpiHelper.TouchTollerance)
                {
                    this.AnimationLength = Environment.TickCount - prevPrevMouseTick;
                    double velocity = (double)(e.Y - lastMeaningfulPoint.Y) / (Environment.TickCount - lastMeaningfulInstant);
                    animationThread = new HandledThread(new Action(() =>
                    {
                        AnimateScroll(velocity);
                    }));
                    animationThread.Start();
                }
            }

            // Checked apart from the fling: a release within the tolerance of the down point
            // raises ItemClicked with the item as sender, or null when no item was hit.
            if (Math.Abs(e.Y - mouseDownPoint.Y) <= DpiHelper.TouchTollerance)
            {
                int idx = GetIndexForClick(mouseDownPoint.X, mouseDownPoint.Y);
                if (_ItemClicked != null)
                    _ItemClicked(idx > -1 ? sourceItems[idx] : null, EventArgs.Empty);
            }
        }

        public event EventHandler ItemClicked
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._ItemClicked += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._ItemClicked -= value;
            }
        }

        /// <summary>
        /// Picks the current page or the one below it, which sits Pages.Height lower, and makes y
        /// relative to that page. Any exception, such as a page not yet built, gives -1.
        /// </summary>
        protected int GetIndexForClick(int x, int y)
        {
            int index = -1;
            try
            {
                if (Pages != null)
                {
                    ListPageBuffer currentPage = Pages.Page(pagingCurrent);
                    if (y < currentPage.BottomBookmark.Bottom)
                        index = GetIndexOnPage(currentPage, y - pagingCurrentY);
                    else
                        index = GetIndexOnPage(Pages.Page(pagingCurrent + 1), y - pagingCurrentY - Pages.Height);
                }
            }
            catch { }
            return index;
        }

        /// <summary>
        /// Re-measures items from the top bookmark through DrawItem without drawing them, and
        /// returns the first whose bottom is at or below requestedY. With top Y -20, 60-pixel items
        /// and requestedY 100, the second item (bottom 100) matches; -1 if none does.
        /// </summary>
        private int GetIndexOnPage(ListPageBuffer page, int requestedY)
        {
            int index = -1;
            if (page.TopBookmark.Index != -1)
            {
                PaintEventArgs e = page.GetEventArgs();
                int y = page.TopBookmark.Y, i = page.TopBookmark.Index;
                while (index == -1 && y < requestedY && i < sourceItems.Count)
                {
                    DrawItem(e, i, y, (f) =>
                    {
                        y = f.Bounds.Bottom;
                        if (requestedY <= f.Bounds.Bottom)
                            index = i;
                    });
                    i++;
                }
            }
            return index;
        }

        /// <summary>
        /// Set in OnMouseUp to the milliseconds since the sample before the last one.
        /// </summary>
        protected decimal AnimationLength { get; set; }

        /// <summary>
        /// The fling thread is aborted first; disposing the pages then stops the builder before
        /// buffers are freed. With Pages null, the next Draw or OnMouseDown rebuilds them.
        /// </summary>
        protected void ReleaseGraphicBuffers()
        {
            if (animationThread != null)
            {
                animationThread.Abort();
                animationThread = null;
            }
            lock (this)
            {
                if (Pages != null)
                {
                    Pages.Dispose();
                    Pages = null;
                }
            }
        }

        /// <summary>
        /// An item missing from SourceItems is still stored, but CurrentIndex becomes -1.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                CurrentIndex = value == null ? -1 : sourceItems.IndexOf(value);
            }
        }

        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                // Raises on a change, and also whenever the stored index is beyond the list's end,
                // even if the value is the same.
                if (currentIndex != value || currentIndex >= sourceItems.Count)
                {
                    currentIndex = value;
                    raise();
                }
            }
        }

        /// <summary>
        /// A new list discards all pages and returns the view to the top of page 0.
        /// </summary>
        public virtual BindingList<object> SourceItems
        {
            get
            {
                return sourceItems;
            }
            set
            {
                indexForFocus = 0;
                sourceItems = value;
                firstVisibleIndex = 0;
                firstVisibleIndexY = 0;
                pagingCurrent = 0;
                pagingCurrentY = 0;
                ReleaseGraphicBuffers();
            }
        }

        private void ForcedUpdate()
        {
        }

        private void sourceItems_ListChanged(object sender, ListChangedEventArgs e)
        {
            ForcedUpdate();
        }

        /// <summary>
        /// Redraws onto controlGr at once, so Pages must already exist.
        /// </summary>
        public void ResetScroll()
        {
            lock (this)
            {
                pagingCurrent = 0;
                pagingCurrentY = 0;
                DrawCurrentView(controlGr);
            }
        }

        protected void CreateGraphicBuffers()
        {
            // Page buffers are as large as Bounds; 20 is the window size used by SetCurrentPage
            // and BuildPage.
            Pages = new ListPageCollection(this, Width, Height, 20);
        }

        /// <summary>
        /// Only sets the flag; the animation loops notice it on their next iteration.
        /// </summary>
        internal void StopAnimations()
        {
            stopAnimation = true;
        }

    }
}
