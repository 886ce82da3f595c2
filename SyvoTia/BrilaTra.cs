/*
 * Checks a remote web service for a newer release of the named application and offers to launch
 * its installer. check_Upgrade starts a background thread running check_UpgradeThread, which
 * starts a worker that calls the service and, when results are to be shown, a second thread
 * holding a modal wait dialog. The check thread polls the worker once a second and stops on
 * timeout, on a recorded error or on the abort flag. Otherwise it raises the private
 * UpgradeCheckCompleted event with Success. The handler, subscribed in the constructor, compares
 * the fetched version with the current one and either offers the upgrade or reports that none
 * exists.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Diagnostics;

namespace SyvoTia
{
    public class BrilaTra
    {
        /// <summary>
        /// Written by the worker thread and read by the polling loop; null means the service call
        /// has not failed.
        /// </summary>
        private string UpgradeCheckresults_Error = null;
        private Thread thread_CheckUpgrade = null;
        /// <summary>
        /// Set per check; when false, the wait dialog, the error and timeout boxes and the "no
        /// upgrade" box are all skipped, so only an available upgrade is shown.
        /// </summary>
        private bool displayResult = false;
        /// <summary>
        /// Set by Abort and read by the polling loop and the error reports, so a cancelled check
        /// ends without showing anything.
        /// </summary>
        private bool abort = false;
        private double _currentVersion = 0;
        private string _AppName = null;
        private Form _mainAppForm;
        /// <summary>
        /// Filled by the worker thread; the handler reads it only after that thread has been
        /// joined.
        /// </summary>
        private SyvoTiaAppDetails appDetails = null;
        
        public BrilaTra(Form mainAppForm, double currentVersion, string AppName)
        {
            this._mainAppForm = mainAppForm;
            this._currentVersion = currentVersion;
            this._AppName = AppName;
            // Subscribing here is what turns a successful check into the comparison and dialogs in
            // BrilaTra_UpgradeCheckCompleted.
            UpgradeCheckCompleted += new UpgradeCheckCompletedEventHandler(BrilaTra_UpgradeCheckCompleted);
        }
       
        public void check_Upgrade(bool setdisplayResult)
        {
            // A check already in progress is not restarted; the user is warned instead.
            if (this.thread_CheckUpgrade != null && this.thread_CheckUpgrade.IsAlive)
            {
                MessageBox.Show("Upgrade Check is currently running in the background! Please wait for results! If no results are shown you should try again in a few minutes!", "SyvoTia Upgrade Checker", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            else if (this.thread_CheckUpgrade != null && this.thread_CheckUpgrade.ThreadState == System.Threading.ThreadState.AbortRequested)
            {
                this.thread_CheckUpgrade.Join();
            }
            // Assigned before the thread starts, so the wait dialog thread and the handler see
            // this run's setting.
            this.displayResult = setdisplayResult;
            this.thread_CheckUpgrade = new Thread(new System.Threading.ThreadStart(check_UpgradeThread));
            this.thread_CheckUpgrade.Name = "thread_CheckUpgrade";
            // As a background thread it does not keep the process alive after the main form
            // closes.
            this.thread_CheckUpgrade.IsBackground = true;
            this.thread_CheckUpgrade.Start();
            
        }

        #region private UpgradeCheckCompletedEventHandler delegates and event(s)
        private delegate void UpgradeCheckCompletedEventHandler(UpgradeCheckCompletedStatus completedStatus);
        private event UpgradeCheckCompletedEventHandler UpgradeCheckCompleted;
        #endregion

        #region Private Enums
        private enum UpgradeCheckCompletedStatus : int
        {
            Error,
            Success
        };
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on the check thread, not the UI thread, because check_UpgradeThread raises the
        /// event directly; only the Success status gets any handling.
        /// </summary>
        void BrilaTra_UpgradeCheckCompleted(UpgradeCheckCompletedStatus completedStatus)
        {

            
            if (completedStatus == UpgradeCheckCompletedStatus.Success)
            {
                // Both versions are doubles, so a positive CompareTo means the server is newer,
                // e.g. 1.2 against a current 1.1 gives 1 and shows the upgrade prompt.
                if (this.appDetails.Version.CompareTo(this._currentVersion)>0)
                {
                    string bannerString = "UPGRADE AVAILABLE - Details below:\n--------------------------------------------\n" +
                    "\nCurrent Version: v" + this._currentVersion.ToString(CultureInfo.InvariantCulture) + "\n" +
                    "  Latest Version: v" + this.appDetails.Version.ToString(CultureInfo.InvariantCulture) + "\n";
                    if (this.appDetails.IsBeta)
                    {
                        bannerString = bannerString + "\nNOTE: This upgrade is to a Beta Version!\n";
                    }
                    bannerString = bannerString + "\nInstallation Path : " + this.appDetails.BinaryUrl + "\n\n";
                    bannerString = bannerString + this.appDetails.ChangeLog.ToString(CultureInfo.InvariantCulture) + "\n\nUPGRADE ?";
                    if (MessageBox.Show(bannerString, "SyvoTia App Upgrade Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        MessageBox.Show("The Application will now Exit and start the Upgrade.\nRe-Open the application from your start menu when setup completes.", "Setup Starting...", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Marshalled onto the main form's thread so that starting the installer
                        // and exiting the application happen on the UI thread rather than this
                        // worker.
                        this._mainAppForm.Invoke(new MethodInvoker(delegate { Process.Start(this.appDetails.BinaryUrl); Application.Exit(); }));
                        return;
                    }
                }
                else if (displayResult == true)
                {
                    string bannerString = "Sorry : No Upgrades Available at this time!\n\nCurrent Version: v" + _currentVersion.ToString(CultureInfo.InvariantCulture) +
                    "\nLatest Version: v" + this.appDetails.Version.ToString(CultureInfo.InvariantCulture);
                    MessageBox.Show(bannerString, "No Upgrades Available at this time!");
                }
            }
        }

        private void check_UpgradeThread()
        {
            // This thread shows the modal wait dialog; the check thread aborts it to close the
            // dialog.
            Thread thread_ShowWaitDialog = new Thread(new System.Threading.ThreadStart(ShowThreadWaitDialog));
            thread_ShowWaitDialog.Name = "thread_ShowWaitDialog";

            Thread thread_setUpgradeDetails = new Thread(new System.Threading.ThreadStart(setUpgradeDetails));
            thread_setUpgradeDetails.Name = "thread_setUpgradeDetails";
            thread_setUpgradeDetails.IsBackground = true;
            try
            {
                thread_ShowWaitDialog.Start();
                thread_setUpgradeDetails.Start();
                int time = 0;
                // The loop continues while the worker runs, and also while an error is recorded,
                // so a worker that has already failed still reaches the error branch below.
                while (thread_setUpgradeDetails.IsAlive || UpgradeCheckresults_Error != null)
                {
                    Thread.Sleep(1000);
                    // time grows only in the else branch after each one-second sleep, so it
                    // reaches 20 after twenty quiet sleeps and the timeout fires after the
                    // twenty-first.
                    if (time == 20) // 20 Seconds Time-out!
                    {
                        thread_setUpgradeDetails.Abort();
                        thread_ShowWaitDialog.Abort();
                        if (displayResult == true)
                        {
                            string bannerString = "Sorry - Timed-out waiting to check for Upgrades Available!\n" +
                            "You may manually check http://SyvoTia.example/"+this._AppName+" for a new version!";
                            MessageBox.Show(bannerString, "SyvoTia App Upgrade Check Timed Out!");
                        }
                        return;
                    }
                    else if (UpgradeCheckresults_Error != null)
                    {
                        thread_setUpgradeDetails.Abort();
                        thread_ShowWaitDialog.Abort();
                        if (displayResult == true && !abort)
                        {
                            // An aborted worker's catch records a message beginning with this
                            // text, which is replaced by a friendlier cancellation notice.
                            if (UpgradeCheckresults_Error.StartsWith("Thread was being aborted"))
                            {
                                UpgradeCheckresults_Error = "Upgrade Check was cancelled! Please try again!";
                            }
                            string bannerString = "Sorry - Could not check for Upgrades Available!\n" +
                            "You may manually check http://SyvoTia.example/" + this._AppName + " for a new version!\n\nError Details Below:\n---------------------\n\n" +
                            this.UpgradeCheckresults_Error;
                            MessageBox.Show(bannerString, "SyvoTia App Upgrade Check Error!");
                        }
                        return;
                    }
                    else if (abort)
                    {
                        thread_ShowWaitDialog.Abort();
                        thread_setUpgradeDetails.Abort();
                        return;
                    }
                    else
                    {
                        time++;
                    }
                }

            }
            catch (Exception ex)
            {
                thread_ShowWaitDialog.Abort();
                thread_setUpgradeDetails.Abort();

                if (displayResult == true && !abort)
                {
                    string bannerString = "Sorry - Could not check for Upgrades Available!\n" +
                    "You may manually check http://SyvoTia.example/" + this._AppName + " for a new version!\n\nError Details Below:\n---------------------\n\n" +
                    ex.Message;
                    MessageBox.Show(bannerString, "SyvoTia App Upgrade Check Error!");
                }
                return;
            }
            // On normal loop exit the worker has finished without error, so the wait dialog is
            // closed before the result is handled.
            thread_ShowWaitDialog.Abort();

            if (abort)
            {
                return;
            }

            // Joining the worker ensures appDetails is fully assigned before the handler reads it.
            thread_setUpgradeDetails.Join();
            thread_ShowWaitDialog.Join();

            if (UpgradeCheckCompleted != null)
            {
                UpgradeCheckCompleted(UpgradeCheckCompletedStatus.Success);
            }
        }

        private void setUpgradeDetails()
        {
            // Clears any message left by an earlier run, so the polling loop does not report a
            // stale failure.
            UpgradeCheckresults_Error = null;
            try
            {
                SyvoTiaAppServices appServices = new SyvoTiaAppServices();
                // Blocking SOAP call; any exception is turned into the message stored below, which
                // the polling loop then acts on.
                this.appDetails = appServices.GetLastKnownVersion(this._AppName);

            }
            catch (Exception ex)
            {
                UpgradeCheckresults_Error = ex.Message;
            }
        }

        private void ShowThreadWaitDialog()
        {
            // With displayResult false the thread ends at once and no dialog appears.
            if (this.displayResult == true)
            {
                // Disposed as the aborted thread unwinds, so the dialog's window does not stay behind.
                using (ThreadWait ThreadWait_Dialog = new ThreadWait())
                {
                    ThreadWait_Dialog.Text = "SyvoTia App Upgrade Checker";
                    ThreadWait_Dialog.label1.Text = "Cheking for Upgrade ... Please Wait ...";
                    ThreadWait_Dialog.ShowDialog();
                }
            }
        }
        #endregion

        public void Abort()
        {
            // Set before the thread is aborted, so the polling loop and the error branches see it
            // and stay silent.
            this.abort = true;
            if(this.thread_CheckUpgrade!=null)
            {
                if (this.thread_CheckUpgrade.IsAlive == true)
                {
                    this.thread_CheckUpgrade.Abort();
                }
            }
        }
    }
}
