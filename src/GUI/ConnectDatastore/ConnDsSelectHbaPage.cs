/*
 * Wizard page that, for each iSCSI datastore chosen on the select page, shows a label and a
 * drop-down of the selected host's iSCSI initiators so the user picks which one connects it.
 * OnActivate rebuilds these rows from the wizard's current selection each time the page is shown,
 * preselecting the initiator already tied to the datastore's disk where one is found. Next is
 * disabled when any row has no usable initiator. Each combo box is tagged with its datastore name,
 * and getSelectedHbaIqn and getSelectedHbaIqns read the choices back through that tag.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using Vim25Api;

using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.GuiUtil;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.Controller;


namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    public class ConnDsSelectHbaPage : TocWzPage
    {
        protected ConnectDsWizard _wizard = null;
        /// <summary>
        /// Set when any row finds no initiator; it stays set for the rest of the build, so one
        /// empty row disables Next for the whole page.
        /// </summary>
        private Boolean _isHbaListEmpty;

        public ConnDsSelectHbaPage(ConnectDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard)
        {
            InitializeComponent();

            this.mTocEntry = tocEntry;
            this.mTitle = title;
            this.mSubtitle = subtitle;
            this.mGroupDepth = 0;

            this._wizard = this.mWizard as ConnectDsWizard;

        }

        public override void OnActivate()
        {
            // Disposing a control also removes it from the group box.
            while (this.gpBoxIniaiators.Controls.Count > 0)
                this.gpBoxIniaiators.Controls[0].Dispose();
            // Reset before rebuilding so an empty row from an earlier visit does not keep Next
            // disabled.
            this._isHbaListEmpty = false;
            // Rebuilt on every activation because the datastore selection may have changed on the
            // previous page.
            this._showHbaList();
            this._wizardNextButtonEnableCheck();
        }

        /// <summary>
        /// Draws each item in black; an unselected item equal to coloredString gets a leading
        /// asterisk, which marks the default initiator while the list is open.
        /// </summary>
        public void comboBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e,string coloredString="")
        {
            String text;
            Brush myBrush;
            ComboBox cboSource = (ComboBox)sender;

            e.DrawBackground();

            text = cboSource.Items[e.Index].ToString();

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                myBrush = Brushes.Black;
                e.Graphics.DrawString(text, cboSource.Font, myBrush, e.Bounds.X, e.Bounds.Y);
                return;
            }

            if (text.Equals(coloredString))
            {
                myBrush = Brushes.Black;
                e.Graphics.DrawString("*" + text, cboSource.Font, myBrush, e.Bounds.X, e.Bounds.Y);
            }
            else
            {
                myBrush = Brushes.Black;
                e.Graphics.DrawString(text, cboSource.Font, myBrush, e.Bounds.X, e.Bounds.Y);
            }
                
        }

        private void _showHbaList()
        {
            int _locationY = 0;
            int _locationX = 10;
            // Clear removes controls without disposing them; OnActivate disposes them first.
            this.gpBoxIniaiators.Controls.Clear();

            foreach (object obj in this._wizard.SelectedDsList)
            {
                // Only iSCSI VsDatastore objects and VMFS mappings get a row; everything else is
                // skipped.
                if (!(obj is VsDatastore || obj is PluginCtrl.DsMap))
                    continue;

                String selectingIscsiDsName = null;
                string defaultInitiatorIQN = "";
                if (obj is VsDatastore)
                {
                    VsDatastore ds = obj as VsDatastore;
                    if (ds.IsIscsi == false) continue;
                    selectingIscsiDsName = ds.Name;
                    defaultInitiatorIQN = getDefaultInitIQN(ds, this._wizard.SelectedHs);
                }
                else
                {
                    PluginCtrl.DsMap map = obj as PluginCtrl.DsMap;
                    if (map.DsType != VsUtil.DsType.VMFS) continue;
                    // Mappings get no default initiator, so their combo keeps standard drawing and
                    // starts at the first item.
                    selectingIscsiDsName = map.DsName;
                }


                Label dsLabel = new Label();
                dsLabel.Text = selectingIscsiDsName;

                ComboBox hbaCombolist = new ComboBox();
                // The tag links the combo to its datastore name; both lookup methods depend on it.
                hbaCombolist.Tag = selectingIscsiDsName;

                if (defaultInitiatorIQN != "")
                {
                    // Owner drawing is used only when there is a default initiator to star.
                    hbaCombolist.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

                    hbaCombolist.DrawItem += new System.Windows.Forms.DrawItemEventHandler(
                        delegate(object sender, System.Windows.Forms.DrawItemEventArgs e)
                        {
                            this.comboBox_DrawItem(sender, e, defaultInitiatorIQN);
                        }
                    );
                }



                foreach (HostInternetScsiHba iscsiHba in this._wizard.SelectedHs.IscsiHbaList)
                {
                    // Initiators whose status is "unbound" are left out; the one matching the
                    // default becomes the selection.
                    if (!iscsiHba.status.Equals("unbound"))
                    {
                        hbaCombolist.Items.Add(iscsiHba.iScsiName);
                        if (iscsiHba.iScsiName.Equals(defaultInitiatorIQN))
                        {
                            hbaCombolist.SelectedIndex = hbaCombolist.Items.Count - 1;
                        }
                    }
                }
                // With no usable initiator the combo shows a disabled placeholder and flags the
                // page as empty.
                if (hbaCombolist.Items.Count == 0)
                {
                    hbaCombolist.Items.Add("Cannot find any HBAs!");
                    hbaCombolist.Enabled = false;
                    _isHbaListEmpty = true;
                    hbaCombolist.SelectedIndex = 0;
                }
                // Without a default match the first item is preselected, so every row has a
                // selection.
                if (hbaCombolist.SelectedIndex == -1)
                    hbaCombolist.SelectedIndex = 0;


                // Each row moves down by the label height plus 5 pixels; the combo sits 3 pixels
                // higher to line up with the label text.
                _locationY += dsLabel.Height + 5;
                dsLabel.Width = 140;
                dsLabel.Location = new System.Drawing.Point(_locationX, _locationY);
                hbaCombolist.Location = new System.Drawing.Point(_locationX + dsLabel.Width + 1, _locationY - 3);
                // The combo fills the rest of the group box: its width minus the 10-pixel left
                // margin, the 140-pixel label and 10 pixels on the right, e.g. a 400-pixel box
                // gives 240; the right anchor keeps it stretching on resize.
                hbaCombolist.Width = gpBoxIniaiators.Width - _locationX - dsLabel.Width - 10;
                _setDropDownWidth(hbaCombolist);
                hbaCombolist.DropDownStyle = ComboBoxStyle.DropDownList;
                hbaCombolist.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.gpBoxIniaiators.Controls.Add(dsLabel);
                this.gpBoxIniaiators.Controls.Add(hbaCombolist);
            }// foreach

            this.gpBoxIniaiators.Enabled = true;
            this.gpBoxIniaiators.Visible = true;
        }

        /// <summary>
        /// Returns the initiator IQN of the last entry found for the datastore's first disk name on
        /// the wizard's selected host, or an empty string when there is none.
        /// </summary>
        public String getDefaultInitIQN(VsDatastore ds, VsHostSystem vsHostSystem)
        {
            string result = "";
           

            List<VsRemoteIscsi> remoteIscsiInfos = this._wizard.SelectedHs.GetRemoteIscsiByNaa(ds.ScsiDiskNames[0]);
            if (remoteIscsiInfos != null)
            {
                foreach (VsRemoteIscsi remoteIscsiInfo in remoteIscsiInfos)
                {
                    result = remoteIscsiInfo.InitiatorIQN;
                }
            }

            return result;
        }

        private void _setDropDownWidth(ComboBox myCombo)
        {
            // Measures each item with a scratch label and sets the drop-down to the widest text
            // plus 10 pixels, e.g. widths 180 and 230 give 240; an empty list gives 10.
            int maxWidth = 0, tempWidth = 0;
            Label tempLabel = new Label();

            foreach (object obj in myCombo.Items)
            {
                tempLabel.Text = obj.ToString();
                tempWidth = tempLabel.PreferredWidth;
                if (tempWidth > maxWidth)
                {
                    maxWidth = tempWidth;
                }
            }
            tempLabel.Dispose();
            myCombo.DropDownWidth = maxWidth + 10;
        }

        private void _wizardNextButtonEnableCheck()
        {
            // Next is off only when some row had no initiator.
            if (_isHbaListEmpty)
                this._wizard.NextEnabled = false;
            else
                this._wizard.NextEnabled = true;
        }

        public override void AddSummaryItems(System.Windows.Forms.ListView list)
        {
            // Groups rows by chosen initiator: one host header, then each initiator with the
            // datastores assigned to it; nothing is added when the page has no rows.
            if (this.getSelectedHbaIqns().Count > 0)
            {
                string strHostInfo = string.Format("Host: {0} ISCSI Datastore", this._wizard.SelectedHs.Name);
                ListViewItem hsItem = new ListViewItem();
                hsItem.Text = strHostInfo;
                list.Items.Add(hsItem);
                foreach (KeyValuePair<string, List<string>> hbaInfo in this.getSelectedHbaIqns())
                {
                    string strHbaInfo = string.Format("   ISCSI Initiator {0}", hbaInfo.Key);
                    ListViewItem hbaItem = new ListViewItem();
                    hbaItem.Text = strHbaInfo;
                    list.Items.Add(hbaItem);
                    List<string> dsNames = hbaInfo.Value;
                    foreach (string dsName in dsNames)
                    {
                        ListViewItem item = new ListViewItem();
                        item.Text = string.Format("    - {0}", dsName);
                        list.Items.Add(item);
                    }
                }
            }
        }

        public string getSelectedHbaIqn(string connectingDsName)
        {
            // Returns the selected item of the first combo whose tag equals the name, or an empty
            // string when none matches or reading the selection throws.
            ComboBox temp;
            try
            {
                foreach (Control control in this.gpBoxIniaiators.Controls)
                {
                    if (control is ComboBox)
                    {
                        temp = control as ComboBox;
                        if (temp.Tag.ToString().Equals(connectingDsName))
                        {
                            return temp.SelectedItem.ToString();
                        }
                    }
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        public Dictionary<string, List<string>> getSelectedHbaIqns()
        {
            // Maps each chosen initiator to the datastore names using it, in row order; e.g. ds1
            // and ds2 on iqnA and ds3 on iqnB give {iqnA: [ds1, ds2], iqnB: [ds3]}.
            Dictionary<string, List<string>> hbaInfo = new Dictionary<string, List<string>>();
            ComboBox temp;
            string currentDsName, currentHbaIqn;
            foreach (Control control in this.gpBoxIniaiators.Controls)
            {
                if (control is ComboBox)
                {
                    temp = control as ComboBox;
                    currentDsName = temp.Tag.ToString();
                    currentHbaIqn = temp.SelectedItem.ToString();
                    if (hbaInfo.ContainsKey(currentHbaIqn))
                    {
                        hbaInfo[currentHbaIqn].Add(currentDsName);
                    }
                    else
                    {
                        List<string> dsNames = new List<string>();
                        dsNames.Add(currentDsName);
                        hbaInfo.Add(currentHbaIqn, dsNames);
                    }
                }
            }
            return hbaInfo;
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnDsSelectHbaPage));
            this.gpBoxIniaiators = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // gpBoxIniaiators
            // 
            resources.ApplyResources(this.gpBoxIniaiators, "gpBoxIniaiators");
            this.gpBoxIniaiators.Name = "gpBoxIniaiators";
            this.gpBoxIniaiators.TabStop = false;
            // 
            // ConnDsSelectHbaPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gpBoxIniaiators);
            this.Name = "ConnDsSelectHbaPage";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gpBoxIniaiators;
    }
}
