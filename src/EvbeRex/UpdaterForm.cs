/*
 * Runs a data update screen. The Start menu item launches a background thread that calls
 * DataUpdater.Update, and while the update runs that same item acts as Cancel. A single status
 * field decides which menu clicks take effect, and it is written from both the UI thread and
 * worker threads. Worker code reaches the controls through SafeInvoke, which marshals the call
 * onto the form's thread. CatastrophicMode turns the screen into an error-recovery view and makes
 * Back exit the whole application.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelvaVex.Controls.Threading;
using EvbeRex.Updater;
using MelvaVex.Community.UI.Controls.Utils;
using WorldCup.Localization;

namespace EvbeRex
{
    public partial class UpdaterForm : Form
    {
        #region const, enum, struct
        /// <summary>
        /// Menu gating by state: waiting accepts Start and Back, updating accepts only Cancel,
        /// cancelling accepts only Back, and applyingupdate and closing ignore both items.
        /// </summary>
        private enum FormStatus
        {
            waiting,
            updating,
            applyingupdate,
            cancelling,
            closing,
        }
        #endregion


        #region privates
        private FormStatus status = FormStatus.waiting;
        private bool _catastrophicMode;

        private DataUpdater updater = new DataUpdater();
        private HandledThread updatingThread;
        #endregion


        #region constructors
        public UpdaterForm()
        {
            InitializeComponent();
            // Stores this form's Graphics in the static DpiHelper, where any code that reads
            // DpiHelper.Graphics shares it.
            DpiHelper.Graphics = this.CreateGraphics();

            this.updaterControl1.Title = WCStrings.Current.Update;
            this.updaterControl1.SubTitle = WCStrings.Current.PressStart1;
            this.updaterControl1.Body = WCStrings.Current.PressStart2;
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread only when ApplyChanges returns true after changes were found. A
        /// null value is skipped by SafeInvoke.
        /// </summary>
        public Action OnDataUpdatedAction { get; set; }

        public bool CatastrophicMode
        {
            get { return this._catastrophicMode; }
            set
            {
                // Setting false only stores the flag, so texts set by an earlier true are not
                // restored.
                this._catastrophicMode = value;
                if (_catastrophicMode)
                {
                    this.updaterControl1.Title = WCStrings.Current.OopsTitle;
                    this.updaterControl1.SubTitle = WCStrings.Current.OopsSubTitle;
                    this.updaterControl1.Body = WCStrings.Current.OopsText;
                    this.Text = "WorldCup";
                    this.menuItem1.Text = WCStrings.Current.Exit;
                }
            }
        }

        #region event handlers
        private void menuItem1_Click(object sender, EventArgs e)
        {
            switch (status)
            {
                case FormStatus.waiting:
                case FormStatus.cancelling:
                    Back();
                    break;
            }
        }

        /// <summary>
        /// Status becomes closing first, so any later clicks on either menu item fall through their
        /// switches and do nothing.
        /// </summary>
        private void Back()
        {
            status = FormStatus.closing;
            this.updaterControl1.AnimateToHide();
            if (this.CatastrophicMode)
            {
                Application.Exit();
                return;
            }
            this.Close();
        }

        private void CancelUpdating()
        {
            this.updaterControl1.StopBusyAnimation();

            // updater.Cancel runs on a separate thread, and the cancelled texts are applied on the
            // UI thread only after it returns.
            var cancelUpdateThread = new HandledThread(() =>
            {
                this.updater.Cancel();

                SafeInvoke(() =>
                {
                    this.status = FormStatus.cancelling;
                    // With Start/Cancel removed, only Back is left, and the cancelling status lets
                    // it close the form.
                    this.Menu.MenuItems.Remove(this.menuItem2);

                    this.updaterControl1.SubTitle = WCStrings.Current.Cancelling;
                    this.updaterControl1.Body = WCStrings.Current.StoppingUpdate;
                    this.updaterControl1.Invalidate();

                    this.updaterControl1.SubTitle = WCStrings.Current.NotUpdated;
                    this.updaterControl1.Body = WCStrings.Current.ProcessCancelled;
                    this.updaterControl1.Invalidate();

                    this.menuItem1.Enabled = true;
                });
            });
            cancelUpdateThread.Start();
        }

        /// <summary>
        /// Skips null actions and a disposed form. Invoke blocks the calling worker thread until
        /// the action has finished on the UI thread.
        /// </summary>
        private void SafeInvoke(Action action)
        {
            if (action == null)
                return;
            if (this.IsDisposed)
                return;
            this.Invoke(action);
        }

        private void StartUpdating()
        {
            this.updatingThread = new HandledThread(() =>
            {
                SafeInvoke(() =>
                {
                    this.status = FormStatus.updating;
                    if (this._catastrophicMode)
                    {
                        this.updaterControl1.Title = WCStrings.Current.RecoveringProcess;
                    }

                    this.updaterControl1.SubTitle = WCStrings.Current.Updating;
                    this.updaterControl1.Body = "";
                    this.updaterControl1.Invalidate();

                    this.menuItem1.Enabled = false;
                    this.menuItem2.Text = WCStrings.Current.Cancel;
                });

                Application.DoEvents();

                // Routes each progress message from the updater into the control's Body, using the
                // UI thread.
                this.updater.msgAction = msg => UpdateMessage(msg);

                // The callback starts the busy animation. The returned UpdateResult selects the
                // branch below.
                var result = this.updater.Update(() => { this.updaterControl1.StartBusyAnimation(); });

                if (!IsDisposed)
                {
                    SafeInvoke(() =>
                    {
                        if (!this.IsDisposed && this.Menu.MenuItems.Contains(this.menuItem2))
                        {
                            this.Menu.MenuItems.Remove(this.menuItem2);
                        }
                    });
                }

                // Cancelled has no case here, so the status and menu state set by CancelUpdating
                // stay in place.
                switch (result)
                {
                    case DataUpdater.UpdateResult.ChangesFound:
                        // While ApplyChanges runs, the applyingupdate status makes both menu items
                        // ignore clicks.
                        this.status = FormStatus.applyingupdate;
                        if (this.updater.ApplyChanges())
                        {
                            SafeInvoke(this.OnDataUpdatedAction);
                        }
                        SafeInvoke(() =>
                        {
                            this.updaterControl1.SubTitle = WCStrings.Current.ProcessCompleted;
                        });
                        break;
                    case DataUpdater.UpdateResult.NoChangesFound:
                        SafeInvoke(() =>
                        {
                            this.updaterControl1.SubTitle = WCStrings.Current.ProcessCompleted;
                        });
                        break;
                    case DataUpdater.UpdateResult.ErrorsFound:
                        SafeInvoke(() =>
                        {
                            this.updaterControl1.SubTitle = WCStrings.Current.ProcessFailed;
                        });
                        break;
                }

                // Every result except Cancelled returns the form to waiting with Back enabled.
                // Start was removed above, so Back is the only remaining action.
                if (result != DataUpdater.UpdateResult.Cancelled)
                {
                    this.updaterControl1.StopBusyAnimation();
                    SafeInvoke(() =>
                    {
                        this.status = FormStatus.waiting;
                        this.updaterControl1.Invalidate();
                        this.menuItem1.Enabled = true;
                    });
                }
            });

            this.updatingThread.Start();
        }

        private void UpdateMessage(string msg)
        {
            SafeInvoke(() =>
            {
                this.updaterControl1.Body = msg;
                this.updaterControl1.Invalidate();
            });
        }

        /// <summary>
        /// The second item is Start in the waiting state and Cancel in the updating state. Clicks
        /// in any other state are ignored.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)
        {
            switch (this.status)
            {
                case FormStatus.waiting:
                    StartUpdating();
                    break;
                case FormStatus.updating:
                    CancelUpdating();
                    break;
            }
        }
        #endregion
    }
}
