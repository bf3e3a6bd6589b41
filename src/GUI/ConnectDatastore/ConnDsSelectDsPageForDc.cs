/*
 * Wizard page that lets the user pick a host and then the datastores to connect to it, for a
 * wizard opened on a datacenter, cluster or datastore. Activation loads the connected hosts once
 * on a background worker. Picking a host starts a second worker that fills the datastore list, and
 * picking at least one datastore enables Next. Both workers stream items to the lists through
 * ReportProgress, so list updates run on the UI thread, and an empty result leaves a message line
 * in a disabled list. The wizard reads SelectedHs and SelectedDsList, and subclasses override
 * these and the activation step for host- and datastore-based starts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Vim25Api;
using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.GuiUtil;
using ZENRATEC.VSClient.Util.Controller;

namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    public class ConnDsSelectDsPageForDc : TocWzPage
    {
        #region var

        /// <summary>
        /// The owning wizard, cast from mWizard; it carries the Next button state and the throbber,
        /// and the summary reads the selection back through it.
        /// </summary>
        protected ConnectDsWizard _wizard = null;
        /// <summary>
        /// Reference to the object the wizard was opened on; its type string picks which host query
        /// runs, and its own datastores seed the datastore list.
        /// </summary>
        protected ManagedObjectReference _workingVimMor = null;

        /// <summary>
        /// A new worker is created on every load; the datastore worker is checked before a host
        /// selection may start another load.
        /// </summary>
        private BackgroundWorker _bgWorkerHs = null;
        private BackgroundWorker _bgWorkerDs = null;
        /// <summary>
        /// Set on the first activation so the host list loads once per page instance; going back to
        /// this page keeps the list and the user's choice.
        /// </summary>
        protected bool _notFirstActivated = false;

        #endregion

        #region get/set

        public virtual VsHostSystem SelectedHs
        {
            get { return this.lbHostList.SelectedItem as VsHostSystem; }
        }

        public virtual System.Collections.ArrayList SelectedDsList
        {
            get
            {
                // Copies the selection so later list changes do not alter what the caller holds;
                // items may be VsDatastore objects or PluginCtrl.DsMap entries.
                return new System.Collections.ArrayList(lbDsList.SelectedItems);
            }
        }

        #endregion

        #region construct/destruct


        public ConnDsSelectDsPageForDc(TocWizard myBoss, string tocEntry, string title, string subtitle)
            : base(myBoss)
        {
            InitializeComponent();

            this.mTocEntry = tocEntry;
            this.mTitle = title;
            this.mSubtitle = subtitle;

            // Is null when the wizard passed in is not a ConnectDsWizard.
            this._wizard = this.mWizard as ConnectDsWizard;
            this._workingVimMor = PluginCtrl.GetInstance().ToVimMor(VscUtil.GetInstance().WorkingObjectMor);

        }

        /// <summary>
        /// Builds no controls and sets no wizard; only the four-argument constructor prepares the
        /// page for use.
        /// </summary>
        public ConnDsSelectDsPageForDc()
        {
        }

        #endregion

        #region wizard funs

        protected virtual void lbHostList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbHostList.SelectedItems.Count <= 0) return;
            VsHostSystem selectedhs = lbHostList.SelectedItem as VsHostSystem;

            // A host picked while a datastore load is running is ignored rather than queued, so
            // the list keeps the results of the host that started the load.
            if (this._bgWorkerDs == null || this._bgWorkerDs.IsBusy == false)
                InitDatastore(selectedhs);
        }

        private void lbDsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Next follows the datastore selection: on for one or more items, off for none.
            if (lbDsList.SelectedItems.Count > 0)
                this._wizard.NextEnabled = true;
            else
                this._wizard.NextEnabled = false;

        }

        public void showHsListOnly()
        {
            // Gives all the height to the host row and collapses the datastore row; showDsListOnly
            // does the reverse.
            tlpLayout.RowStyles[0].Height = 100;
            tlpLayout.RowStyles[1].Height = 0;
        }

        public void showDsListOnly()
        {
            tlpLayout.RowStyles[0].Height = 0;
            tlpLayout.RowStyles[1].Height = 100;
        }

        public override void OnActivate()
        {
            // A null datastore means no host is left out for already mounting it.
            InitHostSystem(null);
        }

        #endregion

        #region load/init

        public void InitHostSystem(VsDatastore currentDs)
        {
            // Returns at once on every later call, even if the first load failed, because the flag
            // is set before loading.
            if (this._notFirstActivated) return;
            this._notFirstActivated = true;

            _wizard.StartThrobber();
            // Next stays off while loading; the wizard's StopThrobber restores the button from
            // this value, so it remains off until a selection handler turns it on.
            _wizard.NextEnabled = false;

            this.lbHostList.Items.Clear();
            this._bgWorkerHs = new BackgroundWorker();
            this._bgWorkerHs.WorkerReportsProgress = true;

            this._bgWorkerHs.DoWork += delegate(Object source, DoWorkEventArgs args)
            {
                System.Collections.Generic.List<VsHostSystem> allHosts = null;
                // The reference's type chooses the query: all hosts for a datastore, the
                // datacenter's hosts, or otherwise the cluster's hosts.
                if (_workingVimMor.type == "Datastore")
                    allHosts = PluginCtrl.GetInstance().VsUtil.GetHostSystemList();
                else if (_workingVimMor.type == "Datacenter")
                    allHosts = PluginCtrl.GetInstance().VsUtil.GetDCHostSystemList(_workingVimMor);
                else//cluster
                    allHosts = PluginCtrl.GetInstance().VsUtil.GetClHostSystemList(_workingVimMor);

                foreach (VsHostSystem hs in allHosts)
                {
                    // Hosts that already mount currentDs are skipped, and only connected hosts are
                    // offered.
                    if (currentDs == null || currentDs.IsMountedOnHost(hs) == false)
                    {
                        if (hs.isConnected)
                            this._bgWorkerHs.ReportProgress(0, hs);
                    }
                }
            };

            this._bgWorkerHs.ProgressChanged += delegate(Object source, ProgressChangedEventArgs args)
            {
                // Runs on the UI thread, so adding to the list box here is allowed.
                this.lbHostList.Items.Add(args.UserState as VsHostSystem);
            };

            this._bgWorkerHs.RunWorkerCompleted += delegate(Object source, RunWorkerCompletedEventArgs args)
            {
                if (this.lbHostList.Items.Count > 0)
                {
                    this.lbHostList.Enabled = true;
                }
                else
                {
                    // The empty case shows a message line, or the error that stopped the query,
                    // instead of a blank list and disables the list so the message cannot be
                    // selected.
                    this.lbHostList.Items.Add(args.Error != null ? args.Error.Message : StringTable.GetString("datastore.connect.msg2"));
                    this.lbHostList.Enabled = false;

                }
                this._wizard.StopThrobber();
            };

            this._bgWorkerHs.RunWorkerAsync();

        }

        public void InitDatastore(VsHostSystem selectedHs)
        {
            // A disconnected host gets a message and leaves Next off without starting a load.
            if (selectedHs.isConnected == false)
            {
                MessageBox.Show("Host is not connected");
                this._wizard.NextEnabled = false;
                return;
            }

            _wizard.StartThrobber();
            this._wizard.NextEnabled = false;

            // Cleared before the worker starts so results from a previously chosen host do not mix
            // in.
            this.lbDsList.Items.Clear();
            this._bgWorkerDs = new BackgroundWorker();
            this._bgWorkerDs.WorkerReportsProgress = true;

            this._bgWorkerDs.DoWork += delegate(Object source, DoWorkEventArgs args)
            {
                // allDs holds every known datastore and dsList those of the working object; the
                // candidate list collects entries of allDs that the FindIndex predicate does not
                // match in dsList.
                System.Collections.Generic.List<VsDatastore> allDs = PluginCtrl.GetInstance().VsUtil.GetDatastoreList();
                System.Collections.Generic.List<VsDatastore> dsList = PluginCtrl.GetInstance().VsUtil.CreateVsObject(this._workingVimMor).DatastoreList;
                System.Collections.Generic.List<VsDatastore> transferDsList = new System.Collections.Generic.List<VsDatastore>();//ds2ds
                foreach (VsDatastore vds in allDs)
                {
                    if (dsList.FindIndex(delegate(VsDatastore ds) { return ds.Equals(vds.UID); }) < 0)
                        transferDsList.Add(vds);
                }

                //-----find add ds
                foreach (VsDatastore ds in transferDsList)
                {
                    // A candidate is added only when _isAllNasReadyToProcess passes, it is neither
                    // a mounted VMFS nor of unknown type, and the selected host does not mount it;
                    // an unmounted VMFS may still be added.
                    bool isNasReady = GuiCommonUtil._isAllNasReadyToProcess(ds);
                    if (isNasReady)
                    {
                        if (ds.Type == VsUtil.DsType.VMFS && ds.IsMounted)
                            continue;//noaction

                        if (ds.Type == VsUtil.DsType.Unknow)//vmfs+unMounted will be allow to mount
                            continue;//noaction


                        if (ds.IsMountedOnHost(selectedHs) == false)
                            dsList.Add(ds);
                    }
                }//foreach

                //-----report
                foreach (VsDatastore ds in dsList)
                {
                    // The final pass reports each datastore not mounted on the selected host that
                    // passes the NAS check, including those the working object already had.
                    if (ds.IsMountedOnHost(selectedHs) == false)
                    {
                        bool isNasReady = GuiCommonUtil._isAllNasReadyToProcess(ds);
                        if (isNasReady)
                            this._bgWorkerDs.ReportProgress(0, ds);
                    }
                }//foreach

            };


            this._bgWorkerDs.ProgressChanged += delegate(Object source, ProgressChangedEventArgs args)
            {
                this.lbDsList.Items.Add(args.UserState as VsDatastore);
            };

            this._bgWorkerDs.RunWorkerCompleted += delegate(Object source, RunWorkerCompletedEventArgs args)
            {
                try
                {
                    // After the streamed datastores, NFS mappings whose datastore the plugin does
                    // not hold yet are appended, but only when their NAS server is found and
                    // online.
                    foreach (PluginCtrl.DsMap map in PluginCtrl.GetInstance().DsMapList)
                    {
                        if (map.DsType == VsUtil.DsType.NFS)
                        {
                            if (PluginCtrl.GetInstance().ContainsDatastore(map.DsUID) == false)
                            {
                                Nas nas = PluginCtrl.GetInstance().GetNasByIP(map.NasServer);
                                if (nas != null && nas.IsOnline)
                                    this.lbDsList.Items.Add(map);
                            }
                        }
                    }

                    if (this.lbDsList.Items.Count > 0)
                    {
                        this.lbDsList.Enabled = true;
                    }
                    else
                    {
                        this.lbDsList.Items.Add(StringTable.GetString("datastore.connect.msg2"));
                        this.lbDsList.Enabled = false;

                    }
                }
                finally
                {
                    // The finally stops the throbber even if scanning the mappings throws.
                    _wizard.StopThrobber();
                }

            };


            this._bgWorkerDs.RunWorkerAsync();

        }

        #endregion

        #region ValidateData

        public override PageValidationResult ValidateData()
        {
            // Always passes; this page gates progress through the Next button instead.
            return PageValidationResult.Success;
        }

        #endregion

        #region Summary

        public override void AddSummaryItems(System.Windows.Forms.ListView list)
        {
            // The host header is written once, before the first NFS entry, and not at all when no
            // NFS datastore is chosen; e.g. a selection of nfsA, vmfsB, nfsC yields the header,
            // then "- nfsA" and "- nfsC".
            bool IsPrintHostInfo = true;
            // Reads the selection through the wizard, which forwards to its select page, so a
            // subclass override of SelectedDsList decides what is listed.
            foreach (object obj in _wizard.SelectedDsList)
            {
                if (!(obj is VsDatastore || obj is PluginCtrl.DsMap))
                    continue;

                String selectNfsDsName = null;
                if (obj is VsDatastore)
                {
                    VsDatastore ds = obj as VsDatastore;
                    if (ds.Type == VsUtil.DsType.NFS)
                        selectNfsDsName = ds.Name;
                }
                else
                {
                    PluginCtrl.DsMap map = obj as PluginCtrl.DsMap;
                    if (map.DsType == VsUtil.DsType.NFS)
                        selectNfsDsName = map.DsName;
                }

                if (selectNfsDsName == null) continue;

                if (IsPrintHostInfo == true)
                {
                    ListViewItem hsItem = new ListViewItem();
                    hsItem.Text = string.Format("Host: {0} NFS Datastore", _wizard.SelectedHs.Name);
                    list.Items.Add(hsItem);
                    IsPrintHostInfo = false;
                }

                ListViewItem dsItem = new ListViewItem();
                dsItem.Text = string.Format("    - {0}", selectNfsDsName);
                list.Items.Add(dsItem);

            }
        }

        #endregion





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
        /// Protected so the host- and datastore-based subclasses can reach the lists and the
        /// layout.
        /// </summary>
        protected ListBox lbHostList;
        private Label LBL_host_select;
        private Label LBL_ds_select;
        protected ListBox lbDsList;
        protected TableLayoutPanel tlpLayout;
        private Panel panel2;
        private System.Windows.Forms.Panel panel1;



        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnDsSelectDsPageForDc));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbHostList = new System.Windows.Forms.ListBox();
            this.LBL_host_select = new System.Windows.Forms.Label();
            this.LBL_ds_select = new System.Windows.Forms.Label();
            this.lbDsList = new System.Windows.Forms.ListBox();
            this.tlpLayout = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.tlpLayout.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.lbHostList);
            this.panel1.Controls.Add(this.LBL_host_select);
            this.panel1.Name = "panel1";
            // 
            // lbHostList
            // 
            resources.ApplyResources(this.lbHostList, "lbHostList");
            this.lbHostList.FormattingEnabled = true;
            this.lbHostList.Name = "lbHostList";
            this.lbHostList.SelectedIndexChanged += new System.EventHandler(this.lbHostList_SelectedIndexChanged);
            // 
            // LBL_host_select
            // 
            resources.ApplyResources(this.LBL_host_select, "LBL_host_select");
            this.LBL_host_select.Name = "LBL_host_select";
            // 
            // LBL_ds_select
            // 
            resources.ApplyResources(this.LBL_ds_select, "LBL_ds_select");
            this.LBL_ds_select.AutoEllipsis = true;
            this.LBL_ds_select.Name = "LBL_ds_select";
            // 
            // lbDsList
            // 
            resources.ApplyResources(this.lbDsList, "lbDsList");
            this.lbDsList.FormattingEnabled = true;
            this.lbDsList.Name = "lbDsList";
            this.lbDsList.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbDsList.SelectedIndexChanged += new System.EventHandler(this.lbDsList_SelectedIndexChanged);
            // 
            // tlpLayout
            // 
            resources.ApplyResources(this.tlpLayout, "tlpLayout");
            this.tlpLayout.Controls.Add(this.panel1, 0, 0);
            this.tlpLayout.Controls.Add(this.panel2, 0, 1);
            this.tlpLayout.Name = "tlpLayout";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.LBL_ds_select);
            this.panel2.Controls.Add(this.lbDsList);
            this.panel2.Name = "panel2";
            // 
            // ConnDsSelectDsPageForDc
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tlpLayout);
            this.Name = "ConnDsSelectDsPageForDc";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tlpLayout.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        protected delegate void DelegateSetValue(object value);
    }
}
