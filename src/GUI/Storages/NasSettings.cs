/*
 * Dialog that turns NFS and iSCSI on for one NAS. It must be opened through ShowSettingDialog,
 * which sets _nas before Load reads it. Load ticks and locks protocols that are already on. OK
 * runs the enable calls on a background worker and locks the form meanwhile. When the worker ends
 * without an exception, the form hands the NAS to the constructor's callback and closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;
using VMware.CustomControls;
using VpxClientCommon.Localization;
using VpxClientCommon;

using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.GUI.Storages
{
    public class NasSettings : Form
    {
        private Nas _nas;
        private BackgroundWorker _bgWorkAddNas;
        public delegate void SetNasDelegate(Nas nas);
        /// <summary>
        /// Called on the UI thread with the updated NAS once the worker finishes without an
        /// exception.
        /// </summary>
        private SetNasDelegate _setNasEventHandler;

        public NasSettings(SetNasDelegate setNasEventHandler)
        {
            InitializeComponent();
            _setNasEventHandler = setNasEventHandler;
            // Frames for the waiting animation come from the "misc/wait2" resource.
            iaWaiting.Image = VpxClientCommon.Localization.Resource.GetImage("misc/wait2");
        }

        /// <summary>
        /// Enabled protocols cannot be disabled, so their boxes are locked once ticked. If reading
        /// the state throws, the cache is cleared and all inputs and OK are disabled, leaving only
        /// Cancel.
        /// </summary>
        private void NasSettings_Load(object sender, EventArgs e)
        {
            try
            {
                chkNfsEnabled.Checked = _nas.NfsProtocolEnabled;
                if (chkNfsEnabled.Checked)
                {
                    chkNfsEnabled.Enabled = false;
                }

                chkIscsiEnabled.Checked = _nas.IscsiProtocolEnabled;
                if (chkIscsiEnabled.Checked)
                {
                    chkIscsiEnabled.Enabled = false;
                }
            }
            catch
            {
                _nas.ClearCache();

                chkIscsiEnabled.Enabled = false;
                chkNfsEnabled.Enabled = false;
                OkButton.Enabled = false;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            ShowWaiting();
            _bgWorkAddNas = new BackgroundWorker();
            _bgWorkAddNas.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                // Acts only where a box differs from the NAS state. Because enabled boxes are
                // locked, a difference means the user ticked a new protocol. A false return from
                // EnableNfs leaves the state unchanged.
                if (chkNfsEnabled.Checked != _nas.NfsProtocolEnabled)
                {
                    if (_nas.Util.EnableNfs(NasUtil.DEFAULT_TIMEOUT))
                    {
                        _nas.NfsProtocolEnabled = chkNfsEnabled.Checked;
                    }
                }

                if (chkIscsiEnabled.Checked != _nas.IscsiProtocolEnabled)
                {
                    if (_nas.Util.EnableIscsi(NasUtil.DEFAULT_TIMEOUT))
                    {
                        _nas.IscsiProtocolEnabled = chkIscsiEnabled.Checked;
                    }
                }
            };
            _bgWorkAddNas.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    // Runs on the UI thread. The callback fires and the form closes even if
                    // enabling was refused, but not when it threw; the finally block restores the
                    // controls even if the callback throws.
                    if (args.Error != null)
                    {
                        MessageBox.Show(this, args.Error.Message);
                        return;
                    }
                    _setNasEventHandler(_nas);
                    Close();
                }
                finally
                {
                    HideWaiting();
                }
            };
            _bgWorkAddNas.RunWorkerAsync();
        }

        /// <summary>
        /// Stores the NAS before ShowDialog, because the Load handler reads _nas; qStorages becomes
        /// the dialog's owner.
        /// </summary>
        public DialogResult ShowSettingDialog(ZENRATECStorages qStorages, Nas nas)
        {
            _nas = nas;
            return ShowDialog(qStorages);
        }

        /// <summary>
        /// Disables every input and starts the animation while the worker runs, so OK cannot start
        /// a second worker.
        /// </summary>
        public void ShowWaiting()
        {
            chkIscsiEnabled.Enabled = false;
            chkNfsEnabled.Enabled = false;
            btnCancel.Enabled = false;
            OkButton.Enabled = false;

            iaWaiting.Visible = true;
            iaWaiting.Start();
        }

        /// <summary>
        /// Called from the completion handler's finally block; re-enables every button and checkbox
        /// and stops the animation.
        /// </summary>
        public void HideWaiting()
        {
            chkIscsiEnabled.Enabled = true;
            chkNfsEnabled.Enabled = true;
            btnCancel.Enabled = true;
            OkButton.Enabled = true;

            iaWaiting.Stop();
            iaWaiting.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private IContainer components;
        private CheckBox chkNfsEnabled;
        private CheckBox chkIscsiEnabled;
        private PanelEx panelEx1;
        private Label label1;
        private VpxClientCommon.ImageAnimator iaWaiting;
        private Button OkButton;
        private Button btnCancel;

        /// <summary>
        /// OK is the accept button. Cancel carries DialogResult.Cancel, so Escape or Cancel closes
        /// the dialog without starting the worker.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkNfsEnabled = new CheckBox();
            this.chkIscsiEnabled = new CheckBox();
            this.panelEx1 = new PanelEx();
            this.label1 = new Label();
            this.iaWaiting = new VpxClientCommon.ImageAnimator();
            this.OkButton = new Button();
            this.btnCancel = new Button();
            this.panelEx1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkNfsEnabled
            // 
            this.chkNfsEnabled.AutoSize = true;
            this.chkNfsEnabled.Font = new Font("Tahoma", 8.25F);
            this.chkNfsEnabled.ImeMode = ImeMode.NoControl;
            this.chkNfsEnabled.Location = new Point(19, 12);
            this.chkNfsEnabled.Name = "chkNfsEnabled";
            this.chkNfsEnabled.Size = new Size(86, 17);
            this.chkNfsEnabled.TabIndex = 1;
            this.chkNfsEnabled.Text = "NFS Enabled";
            this.chkNfsEnabled.UseVisualStyleBackColor = true;
            // 
            // chkIscsiEnabled
            // 
            this.chkIscsiEnabled.AutoSize = true;
            this.chkIscsiEnabled.Font = new Font("Tahoma", 8.25F);
            this.chkIscsiEnabled.ImeMode = ImeMode.NoControl;
            this.chkIscsiEnabled.Location = new Point(19, 35);
            this.chkIscsiEnabled.Name = "chkIscsiEnabled";
            this.chkIscsiEnabled.Size = new Size(92, 17);
            this.chkIscsiEnabled.TabIndex = 2;
            this.chkIscsiEnabled.Text = "iSCSI Enabled";
            this.chkIscsiEnabled.UseVisualStyleBackColor = true;
            // 
            // panelEx1
            // 
            this.panelEx1.BorderStyleEx = Border3DStyle.Raised;
            this.panelEx1.Controls.Add(this.label1);
            this.panelEx1.Controls.Add(this.chkNfsEnabled);
            this.panelEx1.Controls.Add(this.chkIscsiEnabled);
            this.panelEx1.Location = new Point(12, 12);
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Side = Border3DSide.All;
            this.panelEx1.Size = new Size(355, 83);
            this.panelEx1.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = ImeMode.NoControl;
            this.label1.Location = new Point(19, 59);
            this.label1.Name = "label1";
            this.label1.Size = new Size(317, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "(Note: Once NFS/iSCSI enabled, you cannot disable it anymore.)";
            // 
            // iaWaiting
            // 
            this.iaWaiting.DitherOffset = 1;
            this.iaWaiting.Font = new Font("Tahoma", 8.25F);
            this.iaWaiting.FrameWidth = 16;
            this.iaWaiting.Image = null;
            this.iaWaiting.Location = new Point(190, 108);
            this.iaWaiting.Name = "iaWaiting";
            this.iaWaiting.NumFrames = 7;
            this.iaWaiting.Size = new Size(15, 12);
            this.iaWaiting.TabIndex = 20;
            this.iaWaiting.TimerInterval = 100;
            this.iaWaiting.Visible = false;
            // 
            // OkButton
            // 
            this.OkButton.Font = new Font("Tahoma", 8.25F);
            this.OkButton.ImeMode = ImeMode.NoControl;
            this.OkButton.Location = new Point(211, 101);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(75, 25);
            this.OkButton.TabIndex = 18;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Font = new Font("Tahoma", 8.25F);
            this.btnCancel.ImeMode = ImeMode.NoControl;
            this.btnCancel.Location = new Point(292, 101);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // NasSettings
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(379, 138);
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.iaWaiting);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.btnCancel);
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NasSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set NAS protocols";
            this.Load += new EventHandler(this.NasSettings_Load);
            this.panelEx1.ResumeLayout(false);
            this.panelEx1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
