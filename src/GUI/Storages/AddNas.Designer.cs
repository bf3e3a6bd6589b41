using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ZENRATEC.VSClient.GUI.Storages
{
    public class AddNas : System.Windows.Forms.Form
    {
        public delegate void AddNasDelegate(ZENRATEC.VSClient.Util.NAS.Nas nas);

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label LBL_NAS_IP;
        private System.Windows.Forms.Label LBL_Login;
        private System.Windows.Forms.CheckBox chkNfsSecurity;
        private System.Windows.Forms.Label LBL_Password;
        private System.Windows.Forms.CheckBox chkIscsiSecurity;
        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkSSL;
        private ZENRATEC.VSClient.Util.NAS.Nas _nas = null;
        private System.Windows.Forms.ToolTip tooltips;
        private System.Windows.Forms.PictureBox Icon_tooltip_NFS_security;
        private System.Windows.Forms.PictureBox Icon_tooltip_iSCSI_security;
        private System.ComponentModel.BackgroundWorker _bgWorkAddNas = null;
        private AddNasDelegate _addNasEventHandler;
        public bool EnableNasScanBtn { set { this.btnScan.Enabled = value;} }
        private VMware.CustomControls.PanelEx panelEx1;
        private VpxClientCommon.ImageAnimator iaWaiting;
        private System.Windows.Forms.Button btnScan;
        private System.Windows.Forms.ComboBox txtNasServerComboBox;


        public AddNas(AddNasDelegate _addNasEventHandler)
        {
            this.InitializeComponent();
            this._addNasEventHandler = _addNasEventHandler;
            this.iaWaiting.Image = VpxClientCommon.Localization.Resource.GetImage("misc/wait2");
        }

        private void AddNas_Load(object sender, EventArgs e)
        {
            if (_nas == null) return;
            
            this.txtNasServerComboBox.Text = _nas.Server + ":" + _nas.Port;
            this.chkSSL.Checked = (_nas.ProtocolType == ZENRATEC.VSClient.Util.NAS.NasUtil.PROTOCOL_TYPE.HTTPS) ? true : false;
            this.txtPassword.Text = "";
            this.chkIscsiSecurity.Checked = _nas.IscsiSecurityEnabled;
            this.chkNfsSecurity.Checked = _nas.NfsSecurityEnabled;

            if (_nas.bOnline == false)
            {
                this.chkIscsiSecurity.Enabled = false;
                this.chkNfsSecurity.Enabled = false;
                return;
            }

            if (this.isNeedToEnableSecurity(_nas) == true)
            {
                this._grayOutSecurityChkBox();
            }
        }

        private bool isNeedToEnableSecurity(ZENRATEC.VSClient.Util.NAS.Nas nas)
        {
            try
            {
                if (nas == null) return false;
                
                if (nas.ModelName.StartsWith("ES") || nas.internalModelName.StartsWith("ES"))
                    return true;

                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        private void _grayOutSecurityChkBox()
        {
            this.chkIscsiSecurity.Checked = true;
            this.chkNfsSecurity.Checked = true;
            this.chkIscsiSecurity.Enabled = false;
            this.chkNfsSecurity.Enabled = false;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            ZENRATEC.VSClient.Util.NAS.Nas nas = this.IsValid();
            if (nas == null) return;

            if (_nas == null)
            {
                if (ZENRATEC.VSClient.Util.Controller.PluginCtrl.GetInstance().ContainsNasIP(nas.Server))
                {
                    MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_duplicate_nas"));
                    return;
                }

                this.ShowWaiting();

                this._bgWorkAddNas = new System.ComponentModel.BackgroundWorker();
                this._bgWorkAddNas.DoWork += delegate(object source, DoWorkEventArgs args)
                {
                    if (nas.InitUtil() == false)
                    {
                        this.Invoke((MethodInvoker)(() => MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_FAILED_TO_INIT_MSG"), ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_STATUS_warning"))));
                        args.Cancel = true;
                        return;
                    }

                    if (nas.Util.Login(ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_TIMEOUT) == false)
                    {
                        this.Invoke((MethodInvoker)(() => MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("NAS authentication failed, verify the login and password is correct."))));
                        args.Cancel = true;
                        return;
                    }

                    // Update NAS IP and NAS store into database
                    bool bAdd = ZENRATEC.VSClient.Util.Controller.PluginCtrl.GetInstance().AddNas(nas);
                    if (bAdd == false)
                    {
                        this.Invoke((MethodInvoker)(() => MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_duplicate_nas"))));
                        args.Cancel = true;
                        return;
                    }

                    ZENRATEC.VSClient.Util.Controller.PluginCtrl.GetInstance().WriteToDatabase();
                    bool nfsEnabled = nas.NfsProtocolEnabled;
                    bool iscsiEnabled = nas.IscsiProtocolEnabled;
                    ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_STATUS status = nas.Status;

                    args.Result = nas;
                };

                this._bgWorkAddNas.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
                {
                    try
                    {
                        if (args.Cancelled) return;
                        if (args.Error != null)
                        {
                            MessageBox.Show(this, args.Error.Message);
                            return;
                        }
                            
                        _addNasEventHandler.Invoke(nas);
                        this.DialogResult = DialogResult.OK;
                    }
                    finally
                    {
                        this.HideWaiting();
                    }
                };

                this._bgWorkAddNas.RunWorkerAsync();
            }
            else
            {
                ZENRATEC.VSClient.Util.NAS.Nas selectedNas = ZENRATEC.VSClient.Util.Controller.PluginCtrl.GetInstance().GetNasByIP(nas.Server, false);
                if (selectedNas == null)
                {
                    this.DialogResult = DialogResult.Cancel;
                    MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("NAS IP is incorrect!"));
                    return;
                }

                if (nas.Password.Length == 0)
                {
                    nas.Password = selectedNas.Password;
                }

                this.ShowWaiting();

                this._bgWorkAddNas = new System.ComponentModel.BackgroundWorker();
                this._bgWorkAddNas.DoWork += delegate(object source, DoWorkEventArgs args)
                {
                    if (nas.InitUtil() == false)
                    {
                        this.Invoke((MethodInvoker)(() => MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_FAILED_TO_INIT_MSG"), ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_STATUS_warning"))));
                        args.Cancel = true;
                        return;
                    }

                    if (nas.Util.Login(ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_TIMEOUT) == false)
                    {
                        this.Invoke((MethodInvoker)(() => MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("NAS authentication failed, verify the login and password is correct."))));
                        args.Cancel = true;
                        return;
                    }

                    selectedNas.Password = nas.Password;
                    selectedNas.IscsiSecurityEnabled = nas.IscsiSecurityEnabled;
                    selectedNas.NfsSecurityEnabled = nas.NfsSecurityEnabled;
                    selectedNas.Port = nas.Port;
                    selectedNas.ProtocolType = nas.ProtocolType;
                    ZENRATEC.VSClient.Util.Controller.PluginCtrl.GetInstance().WriteToDatabase();

                    args.Result = nas;
                    System.Threading.Thread.Sleep(3000);
                };

                this._bgWorkAddNas.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
                {
                    try
                    {
                        if (args.Cancelled) return;
                        if (args.Error != null)
                        {
                            MessageBox.Show(this, args.Error.Message);
                            return;
                        }
                            
                        DialogResult = DialogResult.OK;
                    }
                    finally
                    {
                        this.HideWaiting();
                    }
                };

                this._bgWorkAddNas.RunWorkerAsync();
            }
        }

        public DialogResult ShowAddDialog(ZENRATECStorages qStorages)
        {
            _nas = null;
            this.Text = ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS");
            AddButton.Text = ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_BTN_add_add");
            return ShowDialog(qStorages);
        }

        public DialogResult ShowSettingDialog(ZENRATECStorages qStorages, ZENRATEC.VSClient.Util.NAS.Nas nas)
        {
            _nas = nas;
            this.Text = ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_MENU_set_credentials");
            AddButton.Text = ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_BTN_add_set");
            return ShowDialog(qStorages);
        }

        private ZENRATEC.VSClient.Util.NAS.Nas IsValid()
        {
            if (this.txtNasServerComboBox.Text.Length == 0)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("nas.add.ip.empty")); 
                return null;
            }

            if (this.txtPassword.Text.Length == 0)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_password_empty")); 
                return null;
            }

            string pattern = @"^(?<ip>([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3})(:(?<port>\d+))?$";
            System.Text.RegularExpressions.MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(this.txtNasServerComboBox.Text, pattern);
            if (mc.Count == 0)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_IP_format"));
                return null;
            }

            string ip = mc[0].Groups["ip"].Value;
            string strPort = mc[0].Groups["port"].Value;

            int port = ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_PORT;
            if (strPort.Length == 0)
            {
                port = ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_PORT;
            }
            else
            {
                port = Int32.Parse(strPort);
            }

            ZENRATEC.VSClient.Util.NAS.NasUtil.PROTOCOL_TYPE type = (this.chkSSL.Checked == true ? ZENRATEC.VSClient.Util.NAS.NasUtil.PROTOCOL_TYPE.HTTPS : ZENRATEC.VSClient.Util.NAS.NasUtil.PROTOCOL_TYPE.HTTP);
            ZENRATEC.VSClient.Util.NAS.Nas nas = new ZENRATEC.VSClient.Util.NAS.Nas(ip, port, type, this.txtUsername.Text, this.txtPassword.Text, false);
            nas.IscsiSecurityEnabled = this.chkIscsiSecurity.Checked;
            nas.NfsSecurityEnabled = this.chkNfsSecurity.Checked;

            if (nas.InitUtil() == false)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_FAILED_TO_INIT_MSG"), ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_STATUS_warning"));
                return null;
            }
            
            if (nas.Util.Login(ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_TIMEOUT) == false)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("NAS authentication failed, verify the login and password is correct."));
                return null;
            }

            if (nas.StorageV2 == false || nas.isFlexibleVolumeSupport == false)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_MODEL_NOT_SUPPORT"), ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_STATUS_warning"));
                return null;
            }

            if (nas.SerialNumber == null)
            {
                MessageBox.Show(this, ZENRATEC.VSClient.Strings.StringTable.GetString("MAIN_APP_ADD_NAS_MSG_check_duplicate_error"));
                return null;
            }

            if (this.isNeedToEnableSecurity(nas) == true)
            {
                nas.IscsiSecurityEnabled = true;
                nas.NfsSecurityEnabled = true;
            }

            return nas;
        }

        public void ShowWaiting()
        {
            this.txtNasServerComboBox.Enabled = false;
            this.chkSSL.Enabled = false;
            this.txtPassword.Enabled = false;
            this.chkIscsiSecurity.Enabled = false;
            this.chkNfsSecurity.Enabled = false;
            this.btnScan.Enabled = false;
            this.btnCancel.Enabled = false;
            this.AddButton.Enabled = false;
            this.iaWaiting.Visible = true;
            this.iaWaiting.Start();
        }

        public void HideWaiting()
        {
            this.txtNasServerComboBox.Enabled = true;
            this.chkSSL.Enabled = true;
            this.txtPassword.Enabled = true;
            this.chkIscsiSecurity.Enabled = true;
            this.chkNfsSecurity.Enabled = true;
            this.btnScan.Enabled = true;
            this.btnCancel.Enabled = true;
            this.AddButton.Enabled = true;
            this.iaWaiting.Stop();
            this.iaWaiting.Visible = false;
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            FormScan formScanDlg = new FormScan(this);
            formScanDlg.ShowDialog(this);

            this.txtNasServerComboBox.Items.Clear();

            string[] addressList = formScanDlg.ServerIp.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string address in addressList )
            {
                this.txtNasServerComboBox.Items.Add(address);
            }
            if (addressList.Count() > 0)
            {
                this.txtNasServerComboBox.SelectedIndex = 0;
            }
        }

        private void txtNasServerComboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (this._nas == null) return;

            string tmp = this.txtNasServerComboBox.Text;
            string result = tmp.Insert(this.txtNasServerComboBox.SelectionStart, e.KeyChar.ToString());
            string[] sTmp = result.Split(':');
            if (this._nas.Server != sTmp[0])
            {
                this.txtNasServerComboBox.Text = this._nas.Server + ":" + this._nas.Port;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNas));
            this.LBL_NAS_IP = new System.Windows.Forms.Label();
            this.LBL_Login = new System.Windows.Forms.Label();
            this.chkNfsSecurity = new System.Windows.Forms.CheckBox();
            this.LBL_Password = new System.Windows.Forms.Label();
            this.chkIscsiSecurity = new System.Windows.Forms.CheckBox();
            this.AddButton = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkSSL = new System.Windows.Forms.CheckBox();
            this.tooltips = new System.Windows.Forms.ToolTip(this.components);
            this.Icon_tooltip_NFS_security = new System.Windows.Forms.PictureBox();
            this.Icon_tooltip_iSCSI_security = new System.Windows.Forms.PictureBox();
            this.panelEx1 = new VMware.CustomControls.PanelEx();
            this.txtNasServerComboBox = new System.Windows.Forms.ComboBox();
            this.btnScan = new System.Windows.Forms.Button();
            this.iaWaiting = new VpxClientCommon.ImageAnimator();
            ((System.ComponentModel.ISupportInitialize)(this.Icon_tooltip_NFS_security)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Icon_tooltip_iSCSI_security)).BeginInit();
            this.panelEx1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LBL_NAS_IP
            // 
            resources.ApplyResources(this.LBL_NAS_IP, "LBL_NAS_IP");
            this.LBL_NAS_IP.Name = "LBL_NAS_IP";
            // 
            // LBL_Login
            // 
            resources.ApplyResources(this.LBL_Login, "LBL_Login");
            this.LBL_Login.Name = "LBL_Login";
            // 
            // chkNfsSecurity
            // 
            resources.ApplyResources(this.chkNfsSecurity, "chkNfsSecurity");
            this.chkNfsSecurity.Checked = true;
            this.chkNfsSecurity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkNfsSecurity.Name = "chkNfsSecurity";
            this.chkNfsSecurity.UseVisualStyleBackColor = true;
            // 
            // LBL_Password
            // 
            resources.ApplyResources(this.LBL_Password, "LBL_Password");
            this.LBL_Password.Name = "LBL_Password";
            // 
            // chkIscsiSecurity
            // 
            resources.ApplyResources(this.chkIscsiSecurity, "chkIscsiSecurity");
            this.chkIscsiSecurity.Checked = true;
            this.chkIscsiSecurity.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIscsiSecurity.Name = "chkIscsiSecurity";
            this.chkIscsiSecurity.UseVisualStyleBackColor = true;
            // 
            // AddButton
            // 
            resources.ApplyResources(this.AddButton, "AddButton");
            this.AddButton.Name = "AddButton";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtUsername
            // 
            resources.ApplyResources(this.txtUsername, "txtUsername");
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.ReadOnly = true;
            this.txtUsername.TabStop = false;
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // chkSSL
            // 
            resources.ApplyResources(this.chkSSL, "chkSSL");
            this.chkSSL.Name = "chkSSL";
            this.chkSSL.UseVisualStyleBackColor = true;
            // 
            // Icon_tooltip_NFS_security
            // 
            resources.ApplyResources(this.Icon_tooltip_NFS_security, "Icon_tooltip_NFS_security");
            this.Icon_tooltip_NFS_security.BackColor = System.Drawing.Color.Transparent;
            this.Icon_tooltip_NFS_security.Name = "Icon_tooltip_NFS_security";
            this.Icon_tooltip_NFS_security.TabStop = false;
            this.tooltips.SetToolTip(this.Icon_tooltip_NFS_security, resources.GetString("Icon_tooltip_NFS_security.ToolTip"));
            // 
            // Icon_tooltip_iSCSI_security
            // 
            resources.ApplyResources(this.Icon_tooltip_iSCSI_security, "Icon_tooltip_iSCSI_security");
            this.Icon_tooltip_iSCSI_security.BackColor = System.Drawing.Color.Transparent;
            this.Icon_tooltip_iSCSI_security.Name = "Icon_tooltip_iSCSI_security";
            this.Icon_tooltip_iSCSI_security.TabStop = false;
            this.tooltips.SetToolTip(this.Icon_tooltip_iSCSI_security, resources.GetString("Icon_tooltip_iSCSI_security.ToolTip"));
            // 
            // panelEx1
            // 
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.BorderStyleEx = System.Windows.Forms.Border3DStyle.Raised;
            this.panelEx1.Controls.Add(this.txtNasServerComboBox);
            this.panelEx1.Controls.Add(this.btnScan);
            this.panelEx1.Controls.Add(this.LBL_NAS_IP);
            this.panelEx1.Controls.Add(this.Icon_tooltip_NFS_security);
            this.panelEx1.Controls.Add(this.txtUsername);
            this.panelEx1.Controls.Add(this.LBL_Login);
            this.panelEx1.Controls.Add(this.chkNfsSecurity);
            this.panelEx1.Controls.Add(this.Icon_tooltip_iSCSI_security);
            this.panelEx1.Controls.Add(this.txtPassword);
            this.panelEx1.Controls.Add(this.LBL_Password);
            this.panelEx1.Controls.Add(this.chkIscsiSecurity);
            this.panelEx1.Controls.Add(this.chkSSL);
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Side = System.Windows.Forms.Border3DSide.All;
            // 
            // txtNasServerComboBox
            // 
            this.txtNasServerComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.txtNasServerComboBox, "txtNasServerComboBox");
            this.txtNasServerComboBox.Name = "txtNasServerComboBox";
            this.txtNasServerComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNasServerComboBox_KeyPress);
            // 
            // btnScan
            // 
            resources.ApplyResources(this.btnScan, "btnScan");
            this.btnScan.Name = "btnScan";
            this.btnScan.UseVisualStyleBackColor = true;
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // iaWaiting
            // 
            resources.ApplyResources(this.iaWaiting, "iaWaiting");
            this.iaWaiting.DitherOffset = 1;
            this.iaWaiting.FrameWidth = 16;
            this.iaWaiting.Image = null;
            this.iaWaiting.Name = "iaWaiting";
            this.iaWaiting.NumFrames = 7;
            this.iaWaiting.TimerInterval = 100;
            // 
            // AddNas
            // 
            this.AcceptButton = this.AddButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.AddButton);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.iaWaiting);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNas";
            this.Load += new System.EventHandler(this.AddNas_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Icon_tooltip_NFS_security)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Icon_tooltip_iSCSI_security)).EndInit();
            this.panelEx1.ResumeLayout(false);
            this.panelEx1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
