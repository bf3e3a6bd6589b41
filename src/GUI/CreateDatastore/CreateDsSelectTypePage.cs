/*
 * Provides the wizard page that chooses between an iSCSI and an NFS datastore for the NAS entry
 * and hosts picked earlier. Each activation enables the two radio buttons from the NAS's pools,
 * protocol flags and port type, then picks a default. For iSCSI it builds one label and one HBA
 * combo box per selected host inside the initiator group box. Next needs a usable type and, for
 * iSCSI, an HBA for every host. Building the summary writes each combo box's choice back to its
 * host through the host description stored in the box's Tag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.Unit;
using VimCommon = Vim25Api;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    public class CreateDsSelectTypePage : TocWzPage
    {
        protected CreateDsWizard _wizard;

        /// <summary>
        /// Last NAS seen by OnActivate; it is replaced whenever the wizard's selected NAS changes.
        /// </summary>
        private Nas _preSelectedNas; 

        // For tracking whether or not host list of the selected HBA is empty.
        // To prevent next button being pressed in such case.
        private bool _isHbaListEmpty = false; 

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton rbNfs;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbIscsi;
        private System.Windows.Forms.GroupBox gpBoxIniaiators;

        public RadioButton iscsiProtocol
        {
            get{ return this.rbIscsi;}
            set{ this.rbIscsi = value;}
        }

        public RadioButton nfsProtocol
        {
            get{ return this.rbNfs;}
            set{ this.rbNfs = value;}
        }

        public CreateDsSelectTypePage(CreateDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard)
        {
            InitializeComponent();
            mTocEntry = tocEntry;
            mTitle = title;
            mSubtitle = subtitle;
            mGroupDepth = 0;

            _wizard = mWizard as CreateDsWizard;

            _preSelectedNas = null;

            this.rbIscsi.CheckedChanged += new EventHandler(rbIscsi_CheckedChanged);
        }

        /// <summary>
        /// Starts clean on each activation: it removes the HBA rows built last time and clears the
        /// empty-HBA flag. The enable checks must run before _rbSelectCheck, which reads the
        /// Enabled states they set.
        /// </summary>
        public override void OnActivate()
        {
            // Disposing a child removes it from the group box's Controls, so this loop ends once
            // the collection is empty.
            while (this.gpBoxIniaiators.Controls.Count > 0)
                this.gpBoxIniaiators.Controls[0].Dispose();
            _isHbaListEmpty = false;

            if (_preSelectedNas != _wizard.SelectedNasObject.Nas)
            {
                this._preSelectedNas = _wizard.SelectedNasObject.Nas;
            }

            _rbIscsiEnableCheck();
            _rbNfsEnableCheck();
            _rbSelectCheck();

            if (rbIscsi.Checked)
                _showHbaList();
            else
                _hideHbaList();

            _wizardNextButtonEnableCheck();
        }

        /// <summary>
        /// Lays out one row per selected host. Rows step down by the label height plus 5 pixels, so
        /// 23-pixel labels put rows at y=28, 56 and so on. Each combo box sits 3 pixels higher to
        /// line up with its label and stretches to 10 pixels short of the group's right edge.
        /// </summary>
        private void _showHbaList()
        {
            int nextY = 0;
            int xPos = 10;
            while (this.gpBoxIniaiators.Controls.Count > 0)
                this.gpBoxIniaiators.Controls[0].Dispose();

            foreach (CreateDsWizard.HsObject hs in _wizard.SelectedHosts)
            {
                Label lb = new Label();
                lb.Text = hs.Description;
                ComboBox cbo = new ComboBox();
                // The Tag holds the host description, so _fillInSelectedHbaIqn can match this
                // combo box back to its host.
                cbo.Tag = hs.Description;
                foreach (Vim25Api.HostInternetScsiHba hba in hs.Hs.IscsiHbaList)
                {
                    if (!hba.status.Equals("unbound"))
                        cbo.Items.Add(hba.iScsiName);
                }

                // A host with no HBA other than unbound ones gets a disabled placeholder item. It
                // also sets the flag that keeps Next off while iSCSI is chosen.
                if (cbo.Items.Count == 0)
                {
                    cbo.Items.Add("Cannot find any HBAs!");
                    cbo.Enabled = false;
                    _isHbaListEmpty = true;
                }
                cbo.SelectedIndex = 0;

                nextY += lb.Height + 5;

                lb.Width = 100;
                lb.Location = new System.Drawing.Point(xPos, nextY);

                cbo.Location = new System.Drawing.Point(xPos + lb.Width + 1, nextY - 3);
                cbo.Width = this.gpBoxIniaiators.Width - xPos - lb.Width - 10;
                _setDropDownWidth(cbo);
                cbo.DropDownStyle = ComboBoxStyle.DropDownList;
                cbo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

                this.gpBoxIniaiators.Controls.Add(lb);
                this.gpBoxIniaiators.Controls.Add(cbo);
            }
            this.gpBoxIniaiators.Enabled = true;
            this.gpBoxIniaiators.Visible = true;
        }

        /// <summary>
        /// Sets the drop-down width to the widest item's preferred width, measured with a temporary
        /// label, plus 10 pixels.
        /// </summary>
        private void _setDropDownWidth(ComboBox myCombo)
        {
            int maxWidth = 0;
            int curWidth = 0;
            Label myLabel = new Label();

            foreach (object item in myCombo.Items)
            {
                myLabel.Text = item.ToString();
                curWidth = myLabel.PreferredWidth;
                if (curWidth > maxWidth)
                    maxWidth = curWidth;
            }
           
            myLabel.Dispose();
            myCombo.DropDownWidth = maxWidth + 10;
        }

        /// <summary>
        /// Checks iSCSI when both types are enabled and neither is checked, or when iSCSI alone is
        /// enabled; checks NFS when it alone is enabled. Otherwise the current choice stays.
        /// </summary>
        private void _rbSelectCheck()
        {
            if (this.rbIscsi.Enabled && this.rbNfs.Enabled && !this.rbIscsi.Checked && !this.rbNfs.Checked)
                this.rbIscsi.Checked = true;
            else if (this.rbIscsi.Enabled && !this.rbNfs.Enabled)
                this.rbIscsi.Checked = true;
            else if (!this.rbIscsi.Enabled && this.rbNfs.Enabled)
                this.rbNfs.Checked = true;
        }

        /// <summary>
        /// Next is on for NFS, on for iSCSI unless some host lacks an HBA, and off when neither
        /// type is enabled; the chosen button also takes focus.
        /// </summary>
        private void _wizardNextButtonEnableCheck()
        {
            //定位radio button到有效的位置 
            if (this.rbNfs.Enabled || this.rbIscsi.Enabled)
            {
                if (this.rbNfs.Checked)
                {
                    this.rbNfs.Focus();
                    _wizard.NextEnabled = true;
                }
                else
                {
                    this.rbIscsi.Focus();
                    // If host list of the HBA is empty, disable next button.
                    if (_isHbaListEmpty == true)
                    {
                        _wizard.NextEnabled = false;
                    }
                    else
                    {
                        _wizard.NextEnabled = true;
                    }
                }
            }
            else
            {
                _wizard.NextEnabled = false;
            }
        }

        /// <summary>
        /// NFS is disabled when the NAS has no pools at all. It is also disabled when there are
        /// only iSCSI pools and no volume can be created on a pool, or when NFS is off or the
        /// selected port isn't an NFS port.
        /// </summary>
        private void _rbNfsEnableCheck()
        {
            this.rbNfs.Enabled = true;
            if ((_wizard.SelectedNasObject.Nas.IscsiPoolList.Count == 0) && 
                (_wizard.SelectedNasObject.Nas.NfsPoolList.Count == 0))
            {
                this.rbNfs.Enabled = false;
            }
            else if ((_wizard.SelectedNasObject.Nas.IscsiPoolList.Count != 0) && 
                     (_wizard.SelectedNasObject.Nas.NfsPoolList.Count == 0) && 
                     (_wizard.SelectedNasObject.Nas.Util.IsCreateVolumeOnPoolAvailable == false))
            {
                this.rbNfs.Enabled = false;
            }
            else if (_wizard.SelectedNasObject.Nas.NfsProtocolEnabled == false  
                     || _wizard.SelectedNasObject.NetInterface.IsNfsPort == false)
            {
                this.rbNfs.Enabled = false;
            }
        }

        /// <summary>
        /// Mirrors the NFS check for iSCSI: disabled with no pools, with only NFS pools and no
        /// file-based support, or when iSCSI is off or the port isn't an iSCSI port.
        /// </summary>
        private void _rbIscsiEnableCheck()
        {
            this.rbIscsi.Enabled = true;
            if ((_wizard.SelectedNasObject.Nas.IscsiPoolList.Count == 0) && 
                (_wizard.SelectedNasObject.Nas.NfsPoolList.Count == 0))
            {
                this.rbIscsi.Enabled = false;
            }
            else if ((_wizard.SelectedNasObject.Nas.IscsiPoolList.Count == 0) && 
                     (_wizard.SelectedNasObject.Nas.NfsPoolList.Count != 0) && 
                     (_wizard.SelectedNasObject.Nas.FileBasedSupport == false))
            {
                this.rbIscsi.Enabled = false;
            }
            else if (_wizard.SelectedNasObject.Nas.IscsiProtocolEnabled == false || 
                     _wizard.SelectedNasObject.NetInterface.IsiSCSIPort == false)
            {
                this.rbIscsi.Enabled = false;
            }
        }

        /// <summary>
        /// Writes the chosen HBAs back first, so the host rows can show them. One row per host
        /// follows, with the label only on the first row; for iSCSI each row reads "host - IQN". A
        /// final row gives the type.
        /// </summary>
        public override void AddSummaryItems(ListView list)
        {
            _fillInSelectedHbaIqn();

            bool isFirstRow = true;
            foreach (CreateDsWizard.HsObject myObj in _wizard.SelectedHosts)
            {

                ListViewItem hosts = new ListViewItem();
                if (isFirstRow)
                {
                    hosts.Text = StringTable.GetString("CreateDsSelectNasPage.targethosts");
                    isFirstRow = false;
                }

                if (rbIscsi.Checked)
                    hosts.SubItems.Add(string.Format("{0} - {1}", myObj.Description, myObj.SelectedHbaIqn));
                else
                    hosts.SubItems.Add(string.Format("{0}", myObj.Description));

                list.Items.Add(hosts);
            }

            string type = "NFS";
            if (rbIscsi.Checked)
                type = "iSCSI";
            ListViewItem datastoreType = new ListViewItem(StringTable.GetString("CreateDsSelectTypePage.type"));
            datastoreType.SubItems.Add(type);
            list.Items.Add(datastoreType);
        }

        /// <summary>
        /// Copies each combo box's displayed text into SelectedHbaIqn of the host whose description
        /// equals its Tag; labels are skipped. A host without HBAs receives the placeholder text.
        /// </summary>
        private void _fillInSelectedHbaIqn()
        {
            string hostIP;
            CreateDsWizard.HsObject hsObj;
            foreach (Control ctrl in gpBoxIniaiators.Controls)
            {
                if (ctrl is ComboBox)
                {
                    hostIP = ctrl.Tag.ToString();
                    hsObj = _getHostFromSelectedHost(hostIP);
                    if (hsObj != null)
                        hsObj.SelectedHbaIqn = ctrl.Text;
                }
            }
        }

        /// <summary>
        /// Linear search by description. The first match wins, so hosts sharing a description
        /// resolve to the same object; no match gives null.
        /// </summary>
        private CreateDsWizard.HsObject _getHostFromSelectedHost(string hostIp)
        {
            foreach (CreateDsWizard.HsObject obj in this._wizard.SelectedHosts)
            {
                if (obj.Description.Equals(hostIp))
                    return obj;
            }
            return null;
        }

        /// <summary>
        /// Tells the wizard the current type, shows or hides the HBA rows, then rechecks Next;
        /// rbNfs_CheckedChanged does the same steps.
        /// </summary>
        private void rbIscsi_CheckedChanged(object sender, EventArgs e)
        {
            _wizard.DsTypeChanged(rbNfs.Checked);
            if (rbIscsi.Checked)
                _showHbaList();
            else
                _hideHbaList();
            _wizardNextButtonEnableCheck();
        }

        private void rbNfs_CheckedChanged(object sender, EventArgs e)
        {
            _wizard.DsTypeChanged(rbNfs.Checked);
            if (rbIscsi.Checked)
                _showHbaList();
            else
                _hideHbaList();
            _wizardNextButtonEnableCheck();
        }

        private void _hideHbaList()
        {
            while (this.gpBoxIniaiators.Controls.Count > 0)
                this.gpBoxIniaiators.Controls[0].Dispose();
            this.gpBoxIniaiators.Enabled = false;
            this.gpBoxIniaiators.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: both radio buttons share groupBox1, so checking one unchecks the other.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDsSelectTypePage));
            this.rbNfs = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbIscsi = new System.Windows.Forms.RadioButton();
            this.gpBoxIniaiators = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbNfs
            // 
            resources.ApplyResources(this.rbNfs, "rbNfs");
            this.rbNfs.Name = "rbNfs";
            this.rbNfs.UseVisualStyleBackColor = true;
            this.rbNfs.CheckedChanged += new System.EventHandler(this.rbNfs_CheckedChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.rbNfs);
            this.groupBox1.Controls.Add(this.rbIscsi);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbIscsi
            // 
            resources.ApplyResources(this.rbIscsi, "rbIscsi");
            this.rbIscsi.Name = "rbIscsi";
            this.rbIscsi.UseVisualStyleBackColor = true;
            this.rbIscsi.CheckedChanged += new System.EventHandler(this.rbIscsi_CheckedChanged);
            // 
            // gpBoxIniaiators
            // 
            resources.ApplyResources(this.gpBoxIniaiators, "gpBoxIniaiators");
            this.gpBoxIniaiators.Name = "gpBoxIniaiators";
            this.gpBoxIniaiators.TabStop = false;
            // 
            // CreateDsSelectTypePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gpBoxIniaiators);
            this.Controls.Add(this.groupBox1);
            this.Name = "CreateDsSelectTypePage";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
