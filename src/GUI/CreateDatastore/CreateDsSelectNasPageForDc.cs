/*
 * Provides a wizard page where the user picks one NAS network interface and, for a datacenter or
 * cluster, one or more connected hosts for a new datastore. Each activation fills the NAS combo
 * box from the plugin controller's NAS list, using one background worker per NAS. A separate
 * worker fills the host list. Completion and progress handlers run back on the UI thread and
 * update the controls there. Next is switched off first, and on this page only the two selection
 * handlers turn it back on. _selectedCbNasIndex marks a loaded list so later activations reuse it
 * instead of querying again.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util.Unit;
using System.Collections.Generic;
using VimCommon = Vim25Api;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    /// <summary>
    /// Base page for datacenter and cluster targets; the host-system page derives from it and hides
    /// the host list.
    /// </summary>
    public class CreateDsSelectNasPageForDc : TocWzPage
    {
        protected CreateDsWizard _wizard;
        private BackgroundWorker _bgwHosts;
        /// <summary>
        /// Working inventory object, converted once in the constructor. Its type string decides
        /// which host list is read and whether ValidateData asks for hosts; when it is null,
        /// OnActivate disables both lists and stops.
        /// </summary>
        protected Vim25Api.ManagedObjectReference _workingVimMor;
        /// <summary>
        /// Combo index recorded when the list first gets items and on each selection of an entry
        /// with a NAS behind it. -1 means nothing has been loaded yet; any other value makes
        /// loadNas keep the current items.
        /// </summary>
        private int _selectedCbNasIndex = -1;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbNas;
        private System.Windows.Forms.Label lblHosts;
        private System.Windows.Forms.ListBox lbHosts;

        /// <summary>
        /// Null when the combo box is empty; otherwise the selected entry, which may be an offline
        /// or placeholder entry whose Nas is null.
        /// </summary>
        public CreateDsWizard.NasObject SelectedNasObject
        {
            get
            {
                if (cbNas.Items.Count == 0)
                    return null;

                return cbNas.SelectedItem as CreateDsWizard.NasObject;
            }
        }

        /// <summary>
        /// Copies the selected hosts into a new ArrayList, so later clicks in the list box don't
        /// change what the caller holds; any exception yields null. The host-system page overrides
        /// this to return its single host.
        /// </summary>
        public virtual ArrayList SelectedHostsObject
        {
            get
            {
                try
                {
                    return new ArrayList(lbHosts.SelectedItems);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    return null;
                }
            }
        }

        public CreateDsSelectNasPageForDc(CreateDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard)
        {
            InitializeComponent();
            mTocEntry = tocEntry;
            mTitle = title;
            mSubtitle = subtitle;

            _wizard = mWizard as CreateDsWizard;
            // Resolves the globally selected inventory object at construction; later activations
            // reuse this reference.
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);
        }

        /// <summary>
        /// Both loaders start here. loadNas disables the host list first, so the host worker's
        /// completion preselects a host only if the NAS list has been enabled by then.
        /// </summary>
        public override void OnActivate()
        {
            _wizard.NextEnabled = false;

            if (_workingVimMor == null)
            {
                this.cbNas.Enabled = false;
                this.lbHosts.Enabled = false;
                return;
            }

            loadNas();
            showHostList();

        }

        /// <summary>
        /// Any target other than a single host needs at least one host selected; a HostSystem
        /// target passes without one, because its host comes from the working object.
        /// </summary>
        public override PageValidationResult ValidateData()
        {
            if (_workingVimMor.type != "HostSystem" && this.lbHosts.SelectedItems.Count <= 0)
            {
                _wizard.NextEnabled = false;
                return PageValidationResult.Fail;
            }
            else
            {
                return PageValidationResult.Success;
            }
        }

        public override void AddSummaryItems(ListView list)
        {
            // Adds one summary row: the localized label beside the selected entry's description.
            ListViewItem lvi = new ListViewItem(StringTable.GetString("CreateDsSelectNasPage.targetnas"));
            lvi.SubItems.Add((SelectedNasObject).Description);
            list.Items.Add(lvi);
        }

        protected void hideHostList()
        {
            this.lblHosts.Visible = false;
            this.lbHosts.Visible = false;
        }

        /// <summary>
        /// Clears and refills the host list on a background worker. DoWork reads the hosts of a
        /// Datacenter, or of a cluster for any other type. It reports each connected host as an
        /// HsObject labelled with its first IP address; ProgressChanged adds each one on the UI
        /// thread.
        /// </summary>
        protected void showHostList()
        {
            this.lblHosts.Visible = true;
            this.lbHosts.Visible = true;
            this.lbHosts.Items.Clear();

            this._bgwHosts = new BackgroundWorker();
            this._bgwHosts.WorkerReportsProgress = true;
            this._bgwHosts.DoWork += delegate(Object source, DoWorkEventArgs args)
            {
                List<Util.VSphere.VsHostSystem> hses;

                if (_workingVimMor.type == "Datacenter")
                {
                    hses = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                }
                else
                {
                    hses = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);
                }

                // With no hosts the worker ends at once, and the completion handler below turns
                // Next off.
                if (hses.Count == 0)
                    return;

                CreateDsWizard.HsObject obj;
                foreach (Util.VSphere.VsHostSystem hs in hses)
                {
                    if (hs.isConnected)
                    {
                        obj = new CreateDsWizard.HsObject();
                        obj.Hs = hs;
                        obj.Description = hs.IpList[0];
                        _bgwHosts.ReportProgress(0, obj);
                    }
                }
            };
            this._bgwHosts.ProgressChanged += delegate(Object source, ProgressChangedEventArgs args)
            {
                lbHosts.Items.Add(args.UserState as CreateDsWizard.HsObject);
            };
            // Selecting index 0 in the multi-select list raises lbHosts_SelectedIndexChanged,
            // which then decides Next; an empty list leaves Next off.
            this._bgwHosts.RunWorkerCompleted += delegate(Object source, RunWorkerCompletedEventArgs args)
            {
                if (this.lbHosts.Items.Count > 0)
                {
                    if (this.lbHosts.Enabled)
                    {
                        this.lbHosts.SelectedIndex = 0;
                    }
                }
                else
                {
                    _wizard.NextEnabled = false;
                }
            };
            this._bgwHosts.RunWorkerAsync();
        }

        /// <summary>
        /// Entry point for the host page: a disconnected host gets a message and a disabled combo
        /// box, leaving Next off as OnActivate set it. A connected host falls through to the shared
        /// loader.
        /// </summary>
        protected void loadNas(VsHostSystem myHs)
        {
            if (myHs.isConnected != true)
            {
                System.Windows.Forms.MessageBox.Show("Host is not connected");
                this.cbNas.Enabled = false;
                return;
            }
            loadNas();
        }

        /// <summary>
        /// Disables both lists, then takes one of three paths. With no NAS configured, a single
        /// placeholder entry appears and Next stays off. A list kept from an earlier activation is
        /// re-enabled and re-checked. Otherwise the combo box is filled by one worker per NAS, and
        /// only the last worker to finish settles the page and stops the throbber started here.
        /// </summary>
        protected void loadNas()
        {
            this.cbNas.Enabled = false;
            this.lbHosts.Enabled = false;

            bool bFirstAdd = true;

            PluginCtrl pc = PluginCtrl.GetInstance();
            int nasNum = pc.NasList.Count;
            int nasCnt = 0;

            if (nasNum == 0)
            {
                // Display there is no NAS in the cbNas.
                // Set lbHosts unable.
                // Set next unable.
                cbNas.Items.Clear();
                CreateDsWizard.NasObject firstNasObj = new CreateDsWizard.NasObject();
                firstNasObj.Description = StringTable.GetString("CreateDsSelectNasPage.msg1");
                this.cbNas.Items.Add(firstNasObj);
                this.cbNas.SelectedIndex = 0;
                lbHosts.Enabled = false;
                _wizard.StopThrobber();
                _wizard.NextEnabled = false;
                return;
            }
            else if (_selectedCbNasIndex != -1)
            {
                this.cbNas.Enabled = true;
                this.lbHosts.Enabled = true;
                // Next follows the kept entry, as the selection handler decides it.
                cbNas_SelectedIndexChanged(this.cbNas, EventArgs.Empty);
                return;
            }
            else //nasNum != 0
            {
                _wizard.StartThrobber();

                //將NAS加入cbNas選單中
                foreach (Nas nas in pc.NasList)
                {
                    cbNas.Items.Clear();
                    BackgroundWorker bgw = new BackgroundWorker();
                    bgw.WorkerReportsProgress = false;
                    // Runs off the UI thread and collects this NAS's entries into a list returned
                    // as the worker's Result. Setting args.Cancel marks the run as cancelled, so
                    // the completion handler adds nothing for this NAS.
                    bgw.DoWork += delegate(Object source, DoWorkEventArgs args)
                    {
                        try
                        {
                            List<CreateDsWizard.NasObject> nasoList = new List<CreateDsWizard.NasObject>();
                            // A NAS whose utility fails to initialise still gets one entry, shown
                            // as offline with its server name. Because its Nas is null, the
                            // selection handler keeps Next off for it.
                            if (!nas.InitUtil())
                            {
                                CreateDsWizard.NasObject nasoObj = new CreateDsWizard.NasObject();
                                nasoObj.Nas = null;
                                nasoObj.NetInterface = null;

                                nasoObj.Description = string.Format("{0} ({1}) (offline)", "Unknown",
                                                     nas.Server);
                                nasoList.Add(nasoObj);
                                args.Result = nasoList;
                                return;
                            }

                            // A NAS with unknown status, or with neither iSCSI nor NFS enabled,
                            // contributes no entry.
                            if (nas.Status == NasUtil.NAS_STATUS.Unknow)
                            {
                                args.Cancel = true;
                                return;
                            }

                            if (nas.IscsiProtocolEnabled != true && nas.NfsProtocolEnabled != true)
                            {
                                args.Cancel = true;
                                return;
                            }

                            List<NetworkInterface> nis = nas.NetworkInterfaceList;

                            foreach (NetworkInterface ni in nis)
                            {
                                if (ni.IsDataPort && ni.Status)
                                {
                                    //The port has to be the type of iSCSI or NFS and the IPv4 IP has to be valid
                                    if ( (ni.IsiSCSIPort || ni.IsNfsPort) && (Nas.validNasIpAddr(ni.IpV4))  )
                                    {
                                        // The description reads "hostname - controller (IPv4)", or
                                        // "hostname (IPv4)" when the controller name is empty.
                                        CreateDsWizard.NasObject nasoObj = new CreateDsWizard.NasObject();
                                        nasoObj.Nas = nas;
                                        nasoObj.NetInterface = ni;
                                        string cName = ni.ControllerName;
                                        nasoObj.Description = string.Format("{0} - {1} ({2})", nas.Hostname,
                                                                cName, ni.IpV4);
                                        if (cName == "")
                                            nasoObj.Description = string.Format("{0} ({1})",
                                                                   nas.Hostname, ni.IpV4);

                                        // Suffixes flag low space, for instance 512 MB free, and
                                        // an address that is not fixed. Only the capacity
                                        // condition later blocks Next.
                                        if (nas.FreeCapacity / UnitUtil.GB < 1)
                                            nasoObj.Description += " (< 1 GB)";

                                        if (!ni.IsFixed)
                                            nasoObj.Description += " (Not Fixed IP)";

                                        nasoList.Add(nasoObj);
                                    }
                                }

                            }

                            args.Result = nasoList;
                        }
                        catch(Exception)
                        {
                            // A failure while querying one NAS drops only that NAS; the other
                            // workers carry on.
                            args.Cancel = true ;
                        }
                    };
                    // Runs on the UI thread once per worker, in whatever order they finish. The
                    // first worker to contribute items enables both lists and selects entry 0.
                    // Cancelled workers still count toward nasCnt.
                    bgw.RunWorkerCompleted += delegate(Object source, RunWorkerCompletedEventArgs args)
                    {
                        nasCnt++;
                        if (args.Cancelled != true)
                        {
                            List<CreateDsWizard.NasObject> nasoList = args.Result as List<CreateDsWizard.NasObject>;
                            cbNas.Items.AddRange(nasoList.ToArray());
                            if (bFirstAdd && cbNas.Items.Count > 0)
                            {
                                this.cbNas.Enabled = true;
                                this.lbHosts.Enabled = true;
                                this.cbNas.SelectedIndex = 0;
                                _selectedCbNasIndex = this.cbNas.SelectedIndex;

                                bFirstAdd = false;
                            }
                        }

                        // With three NAS devices, for example, the first two completions return
                        // here and only the third continues to finish the page.
                        if (nasCnt != nasNum)
                            return;

                        // No NAS yielded any entry: show the placeholder entry and keep Next off.
                        if (cbNas.Items.Count == 0)
                        {
                            CreateDsWizard.NasObject emptyNasObj = new CreateDsWizard.NasObject();
                            emptyNasObj.Description = StringTable.GetString("CreateDsSelectNasPage.msg1");
                            this.cbNas.Items.Add(emptyNasObj);
                            this.lbHosts.Enabled = false;
                            _wizard.NextEnabled = false;
                        }
                        else
                        {
                            this.cbNas.Enabled = true;
                            this.lbHosts.Enabled = true;
                            // Next follows the selected entry, as the selection handler decides it.
                            cbNas_SelectedIndexChanged(this.cbNas, EventArgs.Empty);
                        }

                        // Selects entry 0 if no index was recorded, otherwise restores the
                        // recorded one. Setting SelectedIndex to a different value raises
                        // cbNas_SelectedIndexChanged again.
                        if (_selectedCbNasIndex == -1)
                        {
                            this.cbNas.SelectedIndex = 0;
                            _selectedCbNasIndex = this.cbNas.SelectedIndex;
                        }
                        else
                        {
                            this.cbNas.SelectedIndex = _selectedCbNasIndex;
                        }

                        _wizard.StopThrobber();
                    };

                    bgw.RunWorkerAsync();
                }//end foreach
            }
        }

        /// <summary>
        /// Enables Next only when a NAS entry is selected, at least one host is selected, a NAS is
        /// behind the entry and it has at least 1 GB free. Any failed check turns Next off.
        /// </summary>
        void lbHosts_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbNas.SelectedItem == null)
            {
                _wizard.NextEnabled = false;
                return;
            }

            CreateDsWizard.NasObject obj = (CreateDsWizard.NasObject)this.cbNas.SelectedItem;

            if (this.lbHosts.SelectedItems.Count > 0 && this.cbNas.Items.Count > 0)
            {
                _wizard.NextEnabled = true;

                if (obj.Nas == null)
                {
                    _wizard.NextEnabled = false;
                    return;
                }
                if ((obj.Nas.FreeCapacity / UnitUtil.GB) < 1)
                {
                    _wizard.NextEnabled = false;
                    return;
                }

            }
            else
            {
                _wizard.NextEnabled = false;
            }
        }

        /// <summary>
        /// Recomputes Next from the chosen entry alone: off for an offline or placeholder entry,
        /// off below 1 GB free, on otherwise. The index is recorded only when a NAS is behind the
        /// entry, so loadNas can restore it later.
        /// </summary>
        private void cbNas_SelectedIndexChanged(object sender, EventArgs e)
        {
            CreateDsWizard.NasObject obj = (CreateDsWizard.NasObject)this.cbNas.SelectedItem;

            if (obj.Nas == null)
            {
                _wizard.NextEnabled = false;
                return;
            }

            _wizard.NextEnabled = true;

            if ((obj.Nas.FreeCapacity / UnitUtil.GB) < 1)
            {
                _wizard.NextEnabled = false;
            }

            _selectedCbNasIndex = this.cbNas.SelectedIndex;
        }

        /// <summary>
        /// Releases the designer components, then the base page.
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
        /// Designer layout: the NAS combo box is a fixed drop-down list, and each click in the host
        /// list toggles that host's selection.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDsSelectNasPageForDc));
            this.label2 = new System.Windows.Forms.Label();
            this.cbNas = new System.Windows.Forms.ComboBox();
            this.lblHosts = new System.Windows.Forms.Label();
            this.lbHosts = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbNas
            // 
            resources.ApplyResources(this.cbNas, "cbNas");
            this.cbNas.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNas.FormattingEnabled = true;
            this.cbNas.Name = "cbNas";
            this.cbNas.SelectedIndexChanged += new System.EventHandler(this.cbNas_SelectedIndexChanged);
            // 
            // lblHosts
            // 
            resources.ApplyResources(this.lblHosts, "lblHosts");
            this.lblHosts.Name = "lblHosts";
            // 
            // lbHosts
            // 
            resources.ApplyResources(this.lbHosts, "lbHosts");
            this.lbHosts.FormattingEnabled = true;
            this.lbHosts.Name = "lbHosts";
            this.lbHosts.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbHosts.SelectedIndexChanged += new System.EventHandler(this.lbHosts_SelectedIndexChanged);
            // 
            // CreateDsSelectNasPageForDc
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbHosts);
            this.Controls.Add(this.lblHosts);
            this.Controls.Add(this.cbNas);
            this.Controls.Add(this.label2);
            this.Name = "CreateDsSelectNasPageForDc";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
