/*
 * Runs a multi-page wizard that creates a datastore on a NAS and attaches it to the selected ESX
 * hosts, over either iSCSI or NFS. The base class holds the page fields and a static running flag
 * with its start time, which stops a second wizard of this type from opening while one is active.
 * Subclasses build the page chain, and DsTypeChanged re-links it so the chosen protocol page leads
 * to the summary. On finish, a BackgroundWorker creates the NAS objects, sets ACLs, configures
 * each host and creates the datastore. Its completion handler registers the result, closes the
 * task and clears the running flag; cancelling also clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.Unit;

namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
	/// <summary>
	/// Base wizard. The page fields are null until a subclass's AddPages fills them, so the
	/// Selected* properties must not be read before then.
	/// </summary>
	public class CreateDsWizard:TocWizard
	{
		/// <summary>
		/// These fields are static, so one running flag and one start time are shared by every
		/// instance of this wizard and its subclasses in the process.
		/// </summary>
		private static object _wizLock = new object();
		private static bool _isRunning = false;
		/// <summary>
		/// Set on each lock and shown in the message that refuses a second run.
		/// </summary>
		private static DateTime _activateTime = new DateTime();
		protected CreateDsSelectNasPageForDc _pageSelectNas;
		protected CreateDsSelectTypePage _pageSelectType;
		protected CreateDsIscsiPage _pageIscsi;
		protected CreateDsNfsPage _pageNfs;
		protected TocSummaryPage _pageSummary;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Remembers the last Next state requested through NextEnabled, so StopThrobber can put the
		/// button back to that state.
		/// </summary>
		protected bool _isNextEnabled = true;
		/// <summary>
		/// Delegates to the NAS selection page: the NAS together with the network interface the
		/// user picked on it.
		/// </summary>
		public NasObject SelectedNasObject {
			get { return _pageSelectNas.SelectedNasObject; }
		}
		public virtual ArrayList SelectedHosts {
			get { return _pageSelectNas.SelectedHostsObject; }
		}

		/// <summary>
		/// Clearing both caches makes the pages reload NAS and datastore data rather than reuse
		/// results from an earlier run.
		/// </summary>
		public CreateDsWizard():base()
		{
			InitializeComponent();
            WzHelpButton.Enabled = false;
            WzHelpButton.Visible = false;
			// Sets the base wizard's table-of-contents width to 182.
			mTocWidth = 182;

			PluginCtrl.GetInstance().ClearNasCache();
            PluginCtrl.GetInstance().ClearDsCache();
		}

		/// <summary>
		/// Declared without override, so it hides the base property. Only calls made through this
		/// class's type record the value in _isNextEnabled.
		/// </summary>
		public bool NextEnabled
		{
			get { return base.NextEnabled; }
			set
			{
				_isNextEnabled = value;
				base.NextEnabled = value;
			}
		}

		/// <summary>
		/// The base throbber may leave the Next button in another state, so the button is reset
		/// afterwards to the value last set through NextEnabled.
		/// </summary>
		public void StopThrobber()
		{
			base.StopThrobber();
			this.btnNext.Enabled = _isNextEnabled;
		}
        /// <summary>
        /// Re-links the page chain for the chosen protocol. For NFS the chain becomes type page →
        /// NFS page → summary, and otherwise type page → iSCSI page → summary. The current page is
        /// then redone and the TOC is rebuilt and expanded around it, so the new next page shows
        /// up.
        /// </summary>
        public void DsTypeChanged(bool nfsChecked)
        {
            if (nfsChecked)
            {
                mPages.Rethread(_pageSelectType, _pageNfs);
                mPages.Rethread(_pageNfs, _pageSummary);
            }
            else
            {
                mPages.Rethread(_pageSelectType, _pageIscsi);
                mPages.Rethread(_pageIscsi, _pageSummary);
            }
            ForceRedoFrom(mPages.CurrentPage);
            RepopulateToc();
            mPages.TocExpandEnclosing(tocTOC, mPages.CurrentPage);
        }

        /// <summary>
        /// Refuses to start while another wizard of this type is marked running, showing that
        /// wizard's start time. Otherwise it sets the flag before handing over to the base Run.
        /// </summary>
        public override bool Run(Form parent)
		{
			if (IsRunning()) {
				string message = string.Format("{0} {1} {2} {3}", StringTable.GetString("MSG_MULTIPLE_WIZARD_task1"), 
				                               StringTable.GetString("MSG_MULTIPLE_WIZARD_task2"), _activateTime, StringTable.GetString("MSG_MULTIPLE_WIZARD_task3"));
				MessageBox.Show(parent, message);
				return false;
			}
			
			LockWizard();
			return base.Run(parent);
		}
        /// <summary>
        /// Sets the flag and the time together under the shared lock. UnlockWizard must be called
        /// later, or every later Run will be refused.
        /// </summary>
        protected void LockWizard()
		{
			lock (_wizLock) {
				_isRunning = true;
				_activateTime = DateTime.Now;
			}
		}

		/// <summary>
		/// Called from DoCancel and from the finish worker's completion handler.
		/// </summary>
		protected void UnlockWizard()
		{
			lock (_wizLock) {
				_isRunning = false;
			}
		}

		/// <summary>
		/// Reads the shared flag without taking the lock.
		/// </summary>
		public bool IsRunning()
		{
			return _isRunning;
		}

		/// <summary>
		/// Standard designer dispose pattern. Only the component container is disposed here, and
		/// then the base cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Text = "CreateDsWizard";
		}


		/// <summary>
		/// Pairs a NAS with one of its network interfaces. ToString returns Description, so list
		/// controls display that text.
		/// </summary>
		public class NasObject
		{
			public ZENRATEC.VSClient.Util.NAS.Nas Nas { get; set; }
			public ZENRATEC.VSClient.Util.NAS.NetworkInterface NetInterface { get; set; }
			public string Description { get; set; }

			public override string ToString()
			{
				return Description;
			}
		}
		/// <summary>
		/// A host together with the HBA IQN chosen for it. The IQN is used for the NAS ACL, for the
		/// static targets and to look up the HBA.
		/// </summary>
		public class HsObject
		{
			public VsHostSystem Hs { get; set; }
			public string Description { get; set; }
			public string SelectedHbaIqn { get; set; }
			public override string ToString()
			{
				return Description;
			}
		}
	}

	/// <summary>
	/// Wizard variant whose NAS and host selection comes from CreateDsSelectNasPageForDc.
	/// </summary>
	class CreateDsWizardForDc:CreateDsWizard
	{
		private VMware.VIClient.Plugins2.ManagedObjectReference _workingMor;
		private Vim25Api.ManagedObjectReference _workingVimMor;
		private System.ComponentModel.BackgroundWorker _bgWorker;
		/// <summary>
		/// Set by CreateIscsi and read by DeleteIscsi, so the objects it created can be rolled
		/// back.
		/// </summary>
		private string targetIndex;
		private string lunIndex;

		public CreateDsWizardForDc():base()
		{
            // The working object is captured once, when the wizard is built. Its Vim form becomes
            // the target of the task created in DoFinish.
            this._workingMor = VscUtil.GetInstance().WorkingObjectMor;
            this._workingVimMor = PluginCtrl.GetInstance().ToVimMor(this._workingMor);
			this.Text = VscUtil.GetInstance().GetEntryName(_workingMor) + " - " + StringTable.GetString("QPlugin.menu.create");

		}

		/// <summary>
		/// Builds all five pages. Only the pages for one protocol are linked into the path at a
		/// time.
		/// </summary>
		public override void AddPages()
		{
            _pageSelectNas = new CreateDsSelectNasPageForDc(this,
                StringTable.GetString("CreateDsSelectNasPageForDc.title"),
                StringTable.GetString("CreateDsSelectNasPageForDc.title"),
                StringTable.GetString("CreateDsSelectNasPageForDc.subtitle"));

            _pageSelectType = new CreateDsSelectTypePage(this,
                StringTable.GetString("CreateDsSelectTypePage.title"),
                StringTable.GetString("CreateDsSelectTypePage.title"),
                StringTable.GetString("CreateDsSelectTypePage.subtitle"));

            _pageIscsi = new CreateDsIscsiPage(this,
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.subtitle"));

            _pageNfs = new CreateDsNfsPage(this,
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.subtitle"));

            _pageSummary = new TocSummaryPage(this,
                StringTable.GetString("TocSummaryPage.title"),
                StringTable.GetString("TocSummaryPage.subtitle"));

			// Reserves space for exactly the five pages added below.
			mPages.Preallocate(5);
			
			mPages.AddPage(_pageSelectNas);
            mPages.AddPage(_pageSelectType);
            mPages.AddPage(_pageIscsi);
            mPages.AddPage(_pageNfs);
			mPages.AddPage(_pageSummary);
			
			// Initialize runs after every page is added. The Rethread below then links the iSCSI
			// page straight to the summary, so the default path skips the NFS page until
			// DsTypeChanged picks NFS.
			mPages.Initialize();

            mPages.Rethread(_pageIscsi, _pageSummary);

			ForceRedoFrom(mPages.CurrentPage);
			RepopulateToc();
		}
		/// <summary>
		/// When the type page is being entered, both protocol options are first disabled. Each is
		/// then re-enabled only if the NAS has that protocol on and the selected interface serves
		/// it, so stale choices from a previous NAS do not carry over.
		/// </summary>
		protected override void DoOldPage(TocWizard.MoveType mt)
		{
            if (mPageEntering == _pageSelectType)
            {
                _pageSelectType.iscsiProtocol.Enabled = false;
                _pageSelectType.nfsProtocol.Enabled = false;
                #region The NAS can disable the NFS/iSCSI protocol; the user may not create such a datastore then
                if (SelectedNasObject.Nas.IscsiProtocolEnabled && SelectedNasObject.NetInterface.IsiSCSIPort)
                {
                    _pageSelectType.iscsiProtocol.Enabled = true;
                }

                if (SelectedNasObject.Nas.NfsProtocolEnabled && SelectedNasObject.NetInterface.IsNfsPort)
                {
                    _pageSelectType.nfsProtocol.Enabled = true;
                }
                #endregion
            }
		}
		/// <summary>
		/// Cancelling releases the running flag so a new wizard can be opened.
		/// </summary>
		public override void DoCancel(System.ComponentModel.CancelEventArgs e)
		{
			UnlockWizard();
		}
		/// <summary>
		/// Creates a task against the working object and does all NAS and host work on a
		/// BackgroundWorker. createdDs is captured by both handlers: DoWork sets it and
		/// RunWorkerCompleted registers it.
		/// </summary>
		public override void DoFinish()
		{
            VsTask task = PluginCtrl.GetInstance().VsUtil.CreateTask(_workingVimMor, VsTask.TaskId.CreateDatastore, VsTask.TaskRole.ZenratecPlugin);

            VsDatastore createdDs = null;
			_bgWorker = new System.ComponentModel.BackgroundWorker();

			_bgWorker.DoWork += (object source, System.ComponentModel.DoWorkEventArgs args) =>
			{
				int progress = 0;
                // Progress share for each host. With 3 hosts, oneFragment is 100 / 3 = 33.
                int oneFragment = 100 / _pageSelectNas.SelectedHostsObject.Count;
                int fragment = 0;
				try {
					if (_pageSelectType.iscsiProtocol.Checked)
					{
						bool isIscsiCreated = false;
                        bool isDsCreated = false;
                        Vim25Api.ManagedObjectReference dsMof = null;

						task.SetProgressAndDescription(progress, "init");

                        #region Check selected hosts validity
                        // All hosts are checked before anything is created on the NAS, so a
                        // failure here has nothing to roll back.
                        string message = existHbaAbnormal(_pageSelectNas.SelectedHostsObject);
                        if (message != null)
                        {
                            MessageBox.Show(message);
                            args.Cancel = true;
                            return;
                        }
                        #endregion

                        foreach (HsObject hsObj in _pageSelectNas.SelectedHostsObject)
						{
                            // Each host advances progress in six equal steps. With 3 hosts,
                            // fragment = 33 / 6 = 5, so progress ends at 5 × 6 × 3 = 90 because of
                            // integer truncation.
                            fragment = oneFragment / 6;
                            // Update log in description
                            progress += fragment;
                            // The target and LUN are created only on the first host's pass. Later
                            // hosts reuse them through the same target IQN.
                            if (!isIscsiCreated)
                            {
                                task.SetProgressAndDescription(progress, "Create a iSCSI target and Lun in the NAS");
                                if (!CreateIscsi())
                                {
                                    // Cancel the wizard if the iSCSI target cannot be created
                                    args.Cancel = true;
                                    MessageBox.Show("Error: Could not create iScsi target on Nas!");
                                    return;
                                }
                                isIscsiCreated = true;
                            }

                            // The target IQN is derived from the target name and the slot of the
                            // selected interface.
                            string tdn = SelectedNasObject.Nas.Util.GetTargetIqn(_pageIscsi.TargetName, SelectedNasObject.NetInterface.InterfaceSlotID);
                            progress += fragment;

                            #region set iscsi ACL seperately
                            task.SetProgressAndDescription(progress, "Set iSCSI target ACL");
                            // Grants this host's HBA IQN access to the target. On failure the
                            // target and LUN are deleted and the work is cancelled.
                            if (!SelectedNasObject.Nas.Util.AddIscsiAcl(tdn, hsObj.SelectedHbaIqn, NasUtil.DEFAULT_TIMEOUT))
                            {
                                DeleteIscsi();
                                args.Cancel = true;
                                return;
                            }
                            #endregion

                            #region Add iscsi target in ESX
                            progress += fragment;
                            task.SetProgressAndDescription(progress, "Add iSCSI target");
                            // Adds a static discovery entry on port 3260, the standard iSCSI port,
                            // for the selected interface's IPv4 address.
                            hsObj.Hs.AddInternetScsiStaticTargets(SelectedNasObject.NetInterface.IpV4, 3260, tdn, hsObj.SelectedHbaIqn);
                            #endregion

                            #region Rescan iSCSI HBA
                            progress += fragment;
							task.SetProgressAndDescription(progress, "Rescan iSCSI HBA");
                            // Rescans the HBA until the path to the target is active. If the path
                            // never becomes active, the NAS objects are rolled back.
                            bool isRescaned = hsObj.Hs.rescanHbaUntilPathActive(SelectedNasObject.NetInterface.IpV4, tdn, hsObj.SelectedHbaIqn);
                            if (isRescaned == false)
                            {
                                DeleteIscsi();
                                args.Cancel = true;
                                return;
                            }
                            
                            // dsMof is declared outside the host loop. Creation is therefore
                            // tried, with a 3-second wait before each try, only until one host
                            // succeeds: up to five tries, or 15 seconds. Later hosts skip creation
                            // and only see the LUN.
                            int tryCreateDsCount = 0;
                            for (tryCreateDsCount = 0; tryCreateDsCount < 5; tryCreateDsCount++)
                            {
                                if (dsMof == null)
                                {
                                    // sometimes ESX can't detect the Lun at once, so wait and try again
                                    System.Threading.Thread.Sleep(3 * 1000);
                                    dsMof = hsObj.Hs.CreateIscsiDatastore(_pageIscsi.DsName, tdn);

                                }
                            }
                            // The fixed multipath policy is set only when both the LUN id and the
                            // path name can be found. Otherwise this step is skipped without
                            // failing.
                            string lunId = hsObj.Hs.GetLunId(SelectedNasObject.NetInterface.IpV4, tdn);
                            string pathName = hsObj.Hs.GetIscsiPathName(SelectedNasObject.NetInterface.IpV4, tdn);
                            if (lunId != null && pathName != null)
                            {
                                hsObj.Hs.SetMultipathInfoLogicalUnitPolicyToFix(lunId, pathName);
                            }
                            
							// Still null after all retries, so the target and LUN are deleted and
							// the work is cancelled.
							if (dsMof == null)
							{
                                DeleteIscsi();
								args.Cancel = true;
                                return;
							}
                            #endregion

                            #region add Standby iSCSI Target
                            progress += fragment;
                            // ENABLE_ALUA: 1 -> Dual Controllers, other->Single Controller
                            ZENRATEC.VSClient.Util.NAS.StructFeatureSet featureSet = SelectedNasObject.Nas.Util.GetFeatureSet();

                            // For every other data port that is up and has a valid IPv4 address, a
                            // target built from that port's slot is added. portalCount counts the
                            // primary path plus each standby path added.
                            if (featureSet.alua == 1)
                            {
                                int portalCount = 1;
                                task.SetProgressAndDescription(progress, "Add standby iSCSI target");
                                foreach (NetworkInterface ni in SelectedNasObject.Nas.NetworkInterfaceList)
                                {
                                    // all iSCSI port connect
                                    if (ni.IsDataPort
                                        && ni.Status
                                        && SelectedNasObject.NetInterface.InterfaceId != ni.InterfaceId
                                        && Nas.validNasIpAddr(ni.IpV4))
                                    {
                                        // each NAS controller has its own target IQN, taken from the interface slot
                                        string standby_tdn = SelectedNasObject.Nas.Util.GetTargetIqn(_pageIscsi.TargetName, ni.InterfaceSlotID);
                                        hsObj.Hs.AddInternetScsiStaticTargets(ni.IpV4, 3260, standby_tdn, hsObj.SelectedHbaIqn);
                                        portalCount++;
                                    }
                                }

                                // The rescan makes the new standby paths visible. A shortfall in
                                // active paths only produces a warning; the datastore creation
                                // still goes on.
                                hsObj.Hs.RescanHba(hsObj.Hs.GetIscsiHba(hsObj.SelectedHbaIqn).device);

                                if (hsObj.Hs.GetLunActivePathCount(lunId) < portalCount)
                                {
                                    MessageBox.Show(StringTable.GetString("MSG_ISCSI_PATH_NOT_ALL_CONNECTED"), StringTable.GetString("MAIN_APP_STATUS_warning"));
                                }
                            }
                            #endregion

                            progress += fragment;

                            // The datastore wrapper is built once, from the datastore reference
                            // returned on the first host.
                            if (!isDsCreated)
                            {
                                createdDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(dsMof);
                                isDsCreated = true;
                            }
						}
					}
					else
					{
						// NFS path: create the share, allow every selected host's IPs, then mount
						// the share on each host.
						task.SetProgressAndDescription(progress, "Create a NFS Share folder in the NAS");

						if (!CreateNfs())
						{
							args.Cancel = true;
							return;
						}

                        // Collects the IPs of every selected host into one list, so a single ACL
                        // call covers them all.
                        List<string> allIps = new List<string>();
                        foreach (HsObject hsObj in _pageSelectNas.SelectedHostsObject)
                        {
                            allIps.AddRange(hsObj.Hs.IpList);
                        }
                        string[] ips = allIps.ToArray();

                        // Progress jumps to one host's share. With 2 hosts, that is 50.
                        task.SetProgressAndDescription(oneFragment, "Set NFS ACL");

                        if (!SelectedNasObject.Nas.Util.SetNfsAcl(_pageNfs.ShareName, ips, NasUtil.DEFAULT_TIMEOUT))
                        {
                            args.Cancel = true;
                            return;
                        }

                        string path = SelectedNasObject.Nas.Util.GetShareFolderRemotePath(_pageNfs.ShareName);
                        Vim25Api.ManagedObjectReference dsMof;
                        // The same share is mounted on each host under the same datastore name.
                        // createdDs ends as the last one created. On the first null result the
                        // loop stops and cancels, and mounts already made on earlier hosts are
                        // left as they are.
                        foreach (HsObject hsObj in _pageSelectNas.SelectedHostsObject)
                        {
                            dsMof = hsObj.Hs.CreateNfsDatastore(_pageNfs.DsName, SelectedNasObject.NetInterface.IpV4, path);
                            if (dsMof == null)
                            {
                                args.Cancel = true;
                                break;
                            }
                            else
                            {
                                createdDs = PluginCtrl.GetInstance().VsUtil.CreateDatastore(dsMof);
                            }
                        }

					}

				} catch (Exception) {
					// Any exception thrown inside the try, including failed number parsing in
					// CreateIscsi or CreateNfs, ends the work as cancelled.
					args.Cancel = true;
				}
			};

			// A cancelled run skips registration. The finally block always closes the task with
			// success or failure, sends the datastore notification and clears the running flag.
			_bgWorker.RunWorkerCompleted += (object source, System.ComponentModel.RunWorkerCompletedEventArgs args) =>
			{
				try {
				  	if (args.Cancelled) {
						return;
					}

                    PluginCtrl.GetInstance().AddDsMap(createdDs);
                    PluginCtrl.GetInstance().UpdateAllDsName();
                    PluginCtrl.GetInstance().DbCtrl.WriteToDatabase();
				}
				finally {
                    task.SetCompleted(!args.Cancelled, "Completed", "Some operatrions failed.");
                    PluginCtrl.GetInstance().NotifyQDs(null);
					UnlockWizard();
				}
			};
			_bgWorker.RunWorkerAsync();
		}

        /// <summary>
        /// Returns a message for the first host that has no iSCSI HBA, or whose chosen IQN matches
        /// none of its HBAs. It returns null when every host passes. Both cases produce the same
        /// text.
        /// </summary>
        private string existHbaAbnormal(System.Collections.ArrayList SelectedHosts)
		{
            string result = null;

            foreach (HsObject hsObj in SelectedHosts)
            {
                if (hsObj.Hs.IscsiHbaList.Count == 0)
                {
                    result = string.Format("{0}: {1}\n {2}",
                                                StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi"),
                                                hsObj.Hs.Name,
                                                StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi_suggestion"));
                    break;
                }
                else if (hsObj.Hs.GetIscsiHba(hsObj.SelectedHbaIqn) == null)
                {
                    result = string.Format("{0}: {1}\n {2}",
                                                StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi"),
                                                hsObj.Hs.Name,
                                                StringTable.GetString("CREATE_WIZARD_MSG_esx_no_iscsi_suggestion"));
                    break;
                }
            }

            return result;
		}
		/// <summary>
		/// Creates the target, then the LUN, storing both indexes for DeleteIscsi. Returns true
		/// only when both are non-null. A size given in GB is passed through unchanged; otherwise
		/// it is multiplied by UnitUtil.KB.
		/// </summary>
		protected bool CreateIscsi()
		{
			string targetName = _pageIscsi.TargetName;
			string dsSize = "0";
			if (_pageIscsi.IsDsSizeUnitGB) {
				dsSize = _pageIscsi.DsSize;
			}
			else {
				dsSize = (Decimal.Parse(_pageIscsi.DsSize) * UnitUtil.KB).ToString();
			}
			bool thinProv = _pageIscsi.Thin;
            // The volume owner comes from the iSCSI pool for block-based LUNs and from the NFS
            // pool otherwise.
            string volOwner = (_pageIscsi.IsBlockBased)?_pageIscsi.SelectedIscsiPool.PoolOwner:_pageIscsi.SelectedNfsPool.PoolOwner;

            targetIndex = SelectedNasObject.Nas.Util.CreateIscsiTarget(targetName, volOwner, NasUtil.DEFAULT_TIMEOUT);
			if (targetIndex != null) {
                if (_pageIscsi.IsBlockBased)
                {
                    lunIndex = SelectedNasObject.Nas.Util.CreateIscsiLun(targetName,
                    _pageIscsi.SelectedIscsiPool,
                    dsSize, thinProv, targetIndex,
                    _pageIscsi.IsSsdCache,
                    _pageIscsi.IsCompress,
                    _pageIscsi.IsDedup,
                    NasUtil.DEFAULT_TIMEOUT);
                }
                else
                {
                    lunIndex = SelectedNasObject.Nas.Util.CreateIscsiLun(targetName,
                    _pageIscsi.SelectedNfsPool,
                    dsSize, thinProv, targetIndex,
                    _pageIscsi.IsSsdCache,
                    _pageIscsi.IsCompress,
                    _pageIscsi.IsDedup,
                    NasUtil.DEFAULT_TIMEOUT);
                }
				if (lunIndex != null) {
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Deletes the target first. Because of the short-circuiting &amp;&amp;, the LUN is deleted
		/// only if the target deletion succeeded.
		/// </summary>
		protected bool DeleteIscsi()
		{
            if (SelectedNasObject.Nas.Util.DeleteIscsiTarget(targetIndex, NasUtil.DEFAULT_TIMEOUT)
                && SelectedNasObject.Nas.Util.DeleteIscsiLun(lunIndex, NasUtil.DEFAULT_TIMEOUT))
            {
                return true;
            }

            return false;
		}

        /// <summary>
        /// Creates the NFS share either on a new volume in a pool or on an existing volume. Returns
        /// true only if the NAS call succeeds.
        /// </summary>
        protected bool CreateNfs()
        {
            string volId = "";
            // volId stays empty when no NFS pool is selected. That empty id is then passed on when
            // an existing volume is used.
            if (_pageNfs.SelectedNfsPool != null)
            {
                volId = _pageNfs.SelectedNfsPool.ID;
            }

            // The new-volume path takes its pool id from SelectedIscsiPool and uses the same size
            // conversion as CreateIscsi.
            if (_pageNfs.NewVolumeChecked)
            {
                string dsSize = "0";
                if (_pageNfs.IsDsSizeUnitGB)
                {
                    dsSize = _pageNfs.DsSize;
                }
                else
                {
                    dsSize = (Decimal.Parse(_pageNfs.DsSize) * UnitUtil.KB).ToString();
                }
                if (SelectedNasObject.Nas.Util.CreateNfsShareOnPool(_pageNfs.ShareName,
                    _pageNfs.SelectedIscsiPool.ID,
                    dsSize,
                    _pageNfs.Thin,
                    _pageNfs.SsdCache,
                    _pageNfs.Compress,
                    _pageNfs.Dedup,
                    NasUtil.DEFAULT_TIMEOUT))
                {
                    return true;
                }
            }

            else
            {
                if (SelectedNasObject.Nas.Util.CreateNfsShareOnVolume(_pageNfs.ShareName, volId, NasUtil.DEFAULT_TIMEOUT))
                {
                    return true;
                }
            }
            return false;
        }
	}

	/// <summary>
	/// Host-level variant. The base constructor runs first and already sets the title. These
	/// private fields hide the base ones and are set again here.
	/// </summary>
	class CreateDsWizardForHs:CreateDsWizardForDc
	{
		private VMware.VIClient.Plugins2.ManagedObjectReference _workingMor;
		private Vim25Api.ManagedObjectReference _workingVimMor;
		public CreateDsWizardForHs()
        {
            _workingMor = VscUtil.GetInstance().WorkingObjectMor;
            _workingVimMor = PluginCtrl.GetInstance().ToVimMor(_workingMor);
            // When the working object has no Vim form, the title set by the base constructor is
            // kept.
            if (_workingVimMor == null)
            {
                return;
            }
            Text = VscUtil.GetInstance().GetEntryName(_workingMor) + " - " + StringTable.GetString("QPlugin.menu.create");
        }

		/// <summary>
		/// Same page chain and threading as the base AddPages; only the NAS selection page differs,
		/// using CreateDsSelectNasPageForHs.
		/// </summary>
		public override void AddPages()
		{
            _pageSelectNas = new CreateDsSelectNasPageForHs(this,
                StringTable.GetString("CreateDsSelectNasPageForDc.title"),
                StringTable.GetString("CreateDsSelectNasPageForDc.title"),
                StringTable.GetString("CreateDsSelectNasPageForDc.subtitle"));

            _pageSelectType = new CreateDsSelectTypePage(this,
                StringTable.GetString("CreateDsSelectTypePage.title"),
                StringTable.GetString("CreateDsSelectTypePage.title"),
                StringTable.GetString("CreateDsSelectTypePage.subtitle"));

            _pageIscsi = new CreateDsIscsiPage(this,
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.subtitle"));

            _pageNfs = new CreateDsNfsPage(this,
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.title"),
                StringTable.GetString("CreateDsIscsiPage.subtitle"));

            _pageSummary = new TocSummaryPage(this,
                StringTable.GetString("TocSummaryPage.title"),
                StringTable.GetString("TocSummaryPage.subtitle"));

			
			mPages.Preallocate(5);
			
			mPages.AddPage(_pageSelectNas);
            mPages.AddPage(_pageSelectType);
            mPages.AddPage(_pageIscsi);
            mPages.AddPage(_pageNfs);
			mPages.AddPage(_pageSummary);
			
			mPages.Initialize();

            mPages.Rethread(_pageIscsi, _pageSummary);

			ForceRedoFrom(mPages.CurrentPage);
			RepopulateToc();
		}

	}
}
