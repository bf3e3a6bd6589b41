/*
 * Base wizard for the datastore unmount and destroy flows. It sets the table-of-contents width,
 * hides help, and clears the NAS and datastore caches when constructed. A static flag guarded by a
 * lock lets only one such wizard run at a time across all instances. Run sets the flag, and
 * subclasses must call UnlockWizard when they cancel or finish.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
    public class UnmountDsWizard : TocWizard
    {
        protected UnDsSelectDsPage _pageSelectDS;
        protected UnDsVMsListPage _pageVMsList;
        protected TocSummaryPage _pageSummary;
        private System.ComponentModel.IContainer components;
        private Label lblStatusBar;
        private VMware.CustomControls.LoadingLabel llLoading;

        /// <summary>
        /// Remembers the last Next state that was set, so StopThrobber can restore the button after
        /// the base throbber changes it.
        /// </summary>
        protected bool _isNextEnabled = true;
        private static object _wizLock = new object();
        /// <summary>
        /// Static, so it is shared by every wizard of this class and its subclasses. _activateTime
        /// records when the running wizard started and appears in the refusal message.
        /// </summary>
        private static bool _isRunning = false;
        private static DateTime _activateTime = new DateTime();

        public enum FUNCTION_MODE
        {
            Unmount,
            Destroy,
        }

        public UnmountDsWizard()
        {
            InitializeComponent();
            mTocWidth = 160;

            WzHelpButton.Enabled = false;
            WzHelpButton.Visible = false;

            PluginCtrl.GetInstance().ClearNasCache();
            PluginCtrl.GetInstance().ClearDsCache();
        }

        /// <summary>
        /// Declared without override, so it hides the base property. Only calls made through this
        /// type record the value in _isNextEnabled.
        /// </summary>
        public bool NextEnabled
        {
            get
            {
                return base.NextEnabled;
            }

            set
            {
                _isNextEnabled = value;
                base.NextEnabled = value;
            }
        }

        public void StopThrobber()
        {
            base.StopThrobber();
            btnNext.Enabled = _isNextEnabled;
        }

        public bool Run(Form parent)
        {
            // A second wizard is refused with a message that includes the time the running one was
            // started.
            if (IsRunning())
            {
                String s = String.Format("{0} {1} {2} {3}", StringTable.GetString("MSG_MULTIPLE_WIZARD_task1"),
                    StringTable.GetString("MSG_MULTIPLE_WIZARD_task2"),
                    _activateTime,
                    StringTable.GetString("MSG_MULTIPLE_WIZARD_task3"));
                MessageBox.Show(parent, s);
                return false;
            }
            else
            {
                LockWizard();
                return base.Run(parent);
            }
        }
        protected void LockWizard()
        {
            lock (_wizLock)
            {
                _isRunning = true;
                _activateTime = DateTime.Now;
            }
        }
        /// <summary>
        /// Releases the flag under the same lock LockWizard takes.
        /// </summary>
        protected void UnlockWizard()
        {
            lock (_wizLock)
            {
                _isRunning = false;
            }
        }
        public bool IsRunning()
        {
            return _isRunning;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblStatusBar = new System.Windows.Forms.Label();
            this.llLoading = new VMware.CustomControls.LoadingLabel();
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).BeginInit();
            this.pnlHeading.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.mPnlWait.SuspendLayout();
            this.SuspendLayout();
            // 
            // tocTOC
            // 
            this.tocTOC.LineColor = System.Drawing.Color.Black;
            this.tocTOC.Size = new System.Drawing.Size(205, 352);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblStatusBar);
            this.pnlButtons.Controls.SetChildIndex(this.btnBack, 0);
            this.pnlButtons.Controls.SetChildIndex(this.BtnCancel, 0);
            this.pnlButtons.Controls.SetChildIndex(this.btnNext, 0);
            this.pnlButtons.Controls.SetChildIndex(this.mPnlWait, 0);
            this.pnlButtons.Controls.SetChildIndex(this.lblStatusBar, 0);
            // 
            // pnlPage
            // 
            this.pnlPage.Location = new System.Drawing.Point(211, 80);
            this.pnlPage.Size = new System.Drawing.Size(421, 352);
            // 
            // mPnlWait
            // 
            this.mPnlWait.Controls.Add(this.llLoading);
            this.mPnlWait.Location = new System.Drawing.Point(229, 9);
            this.mPnlWait.Size = new System.Drawing.Size(141, 23);
            this.mPnlWait.Controls.SetChildIndex(this.mWait, 0);
            this.mPnlWait.Controls.SetChildIndex(this.llLoading, 0);
            // 
            // mWait
            // 
            this.mWait.Location = new System.Drawing.Point(124, 6);
            this.mWait.Size = new System.Drawing.Size(17, 17);
            // 
            // lblStatusBar
            // 
            this.lblStatusBar.AutoSize = true;
            this.lblStatusBar.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblStatusBar.Location = new System.Drawing.Point(29, 18);
            this.lblStatusBar.Name = "lblStatusBar";
            this.lblStatusBar.Size = new System.Drawing.Size(0, 13);
            this.lblStatusBar.TabIndex = 33;
            // 
            // llLoading
            // 
            this.llLoading.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.llLoading.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.llLoading.ForeColor = System.Drawing.SystemColors.ControlText;
            this.llLoading.Loading = false;
            this.llLoading.Location = new System.Drawing.Point(1, 0);
            this.llLoading.Name = "llLoading";
            this.llLoading.Size = new System.Drawing.Size(114, 23);
            this.llLoading.TabIndex = 32;
            this.llLoading.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // UnmountDsWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 491);
            this.Name = "UnmountDsWizard";
            this.Text = "UnmountDSWizard";
            ((System.ComponentModel.ISupportInitialize)(this.picWatermark)).EndInit();
            this.pnlHeading.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            this.mPnlWait.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	}
}
