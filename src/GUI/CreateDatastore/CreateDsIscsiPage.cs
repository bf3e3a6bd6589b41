/*
 * Builds a Windows Forms wizard page that collects the settings for a new datastore backed by a
 * LUN: its name, whether the LUN sits on a storage pool (block) or on a volume (file), its size in
 * GB or TB, block size, and the thin, dedup, compression and SSD-cache flags. When the page is
 * activated for a NAS interface not loaded before, OnActivate reads the feature defaults on the UI
 * thread. A BackgroundWorker then checks the NAS lists, and its completion handler fills the
 * shared combo cbIscsiVolume and sets the size bounds. The combo holds PoolObject items while
 * lbPool is visible and VolumeObject items while label3 is visible. SetMaxInputSize depends on
 * that pairing to recompute nudSize.Maximum after any change of selection, thin setting or unit.
 * ValidateData checks the name and size before the wizard moves on, and the public properties hand
 * the user's choices back to the wizard.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util.Unit;
using ZENRATEC.VSClient.Strings;


namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    /// <summary>
    /// Uses the base page's mWizard, mTocEntry, mTitle and mSubtitle members, which the constructor
    /// fills before anything else reads them.
    /// </summary>
    public class CreateDsIscsiPage : TocWzPage
    {
        #region var

        /// <summary>
        /// Typed view of the base class's mWizard. The page reads the selected NAS object, its
        /// interface and the selected hosts through it, and switches the wizard's Next button on
        /// and off.
        /// </summary>
        private CreateDsWizard _wizard = null;

        /// <summary>
        /// Set once in the constructor to "ds" followed by the same 14-digit timestamp used in the
        /// default name, and never changed afterwards.
        /// </summary>
        private string _targetName = null;

        /// <summary>
        /// A new worker is created on each OnActivate that reloads NAS data, and its handlers are
        /// attached to that new instance only.
        /// </summary>
        private BackgroundWorker _bgWorker;
        /// <summary>
        /// Held in GB. The worker first sets it from the NAS-wide MaxVolumeSize, then
        /// SetMaxInputSize overwrites it with the floored limit for the selected pool or volume.
        /// The maximum-capacity label multiplies it by UnitUtil.GB before formatting it.
        /// </summary>
        private decimal _maxVolumeSize;
        /// <summary>
        /// Default name, kept so that an emptied name box can be refilled both on activation and in
        /// ValidateData.
        /// </summary>
        private String _iscsiDsName = null;
        /// <summary>
        /// NAS captured at the start of the last load. The worker thread, the file-support check in
        /// GetAvailableVolume and the thin-size calculation all read it.
        /// </summary>
        private ZENRATEC.VSClient.Util.NAS.Nas _currentSelectedNas;
        /// <summary>
        /// IPv4 address of the interface used for the last load. OnActivate compares the current
        /// address with it and skips the reload on a match.
        /// </summary>
        private String _selectedNasPort = null;

        /// <summary>
        /// Set from the combo's contents after each pool rebuild. Together with _hasAvailableVolume
        /// it decides which radio buttons are enabled, and whether SetMaxInputSize may dereference
        /// the selected item.
        /// </summary>
        private bool _hasAvailablePool = false;
        /// <summary>
        /// True only when at least one volume passed validation and the NAS reports file-based
        /// support.
        /// </summary>
        private bool _hasAvailableVolume = false;
        /// <summary>
        /// Becomes true only after the first worker completion. Until then, OnVisibleChanged does
        /// not recompute the size limit from controls that are not yet filled.
        /// </summary>
        private bool _isActivated = false;
        /// <summary>
        /// Records whether the NAS feature set reports dedup, so that re-checking thin provisioning
        /// re-enables the dedup box only on a NAS that supports it.
        /// </summary>
        private bool _dedupSupport = false;

        /// <summary>
        /// Combo-box item that wraps a pool. ToString returns Description, which is the text the
        /// combo and the summary show. A null iscsiPool marks the "No available pool!" placeholder.
        /// </summary>
        protected class PoolObject
        {
            public ZENRATEC.VSClient.Util.NAS.IscsiPool iscsiPool { get; set; } 
            public string Description { get; set; }
            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// Combo-box item that wraps a volume, mirroring PoolObject. A null nfsPool marks the "No
        /// available volume!" placeholder.
        /// </summary>
        protected class VolumeObject
        {
            public ZENRATEC.VSClient.Util.NAS.NfsPool nfsPool { get; set; }
            public string Description { get; set; }
            public override string ToString()
            {
                return Description;
            }
        }

        private static string[] blockSize = { "0", "1", "2", "4", "8" };

        #endregion

        #region Properties

        public string TargetName
        {
            get { return _targetName; }
        }

        public string DsName
        {
            get { return this.tbIscsiDsName.Text; }
        }

        /// <summary>
        /// Precondition: the combo must hold PoolObject items, which it does while the pool caption
        /// is showing. The placeholder returns null. A VolumeObject selection makes the as-cast
        /// yield null, and the member access then throws.
        /// </summary>
        public ZENRATEC.VSClient.Util.NAS.IscsiPool SelectedIscsiPool
        {
            get
            {
                PoolObject iscsiPoolObj = this.cbIscsiVolume.SelectedItem as PoolObject;
                return iscsiPoolObj.iscsiPool;
            }
        }

        /// <summary>
        /// Precondition: the combo must hold VolumeObject items, which it does while label3 is
        /// showing. The placeholder returns null, and a PoolObject selection makes the as-cast null
        /// so the member access throws.
        /// </summary>
        public ZENRATEC.VSClient.Util.NAS.NfsPool SelectedNfsPool
        {
            get
            {
                VolumeObject nfsPoolObj = this.cbIscsiVolume.SelectedItem as VolumeObject;
                return nfsPoolObj.nfsPool;
            }
        }

        public bool Thin
        {
            get { return cbThinProvisioning.Checked; }
        }

        public bool IsBlockBased
        {
            get { return this.rbBlock.Checked; }
        }

        /// <summary>
        /// Returns 1 when the dedup box is checked, else 0. The box is forced unchecked when thin
        /// provisioning is off or the NAS lacks dedup, so both of those cases read 0.
        /// </summary>
        public int IsDedup
        {
            get 
            {
                if (cbDeduplication.Checked == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns 1 only when the box is checked. StorageSettingsCheck unchecks and disables the
        /// box when the NAS returns no cache info or reports ssdcache_enable as false.
        /// </summary>
        public int IsSsdCache
        {
            get
            {
                if (cbSsdCache.Checked == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns 1 when the box is checked. The designer starts the box checked, and
        /// StorageSettingsCheck clears it only when the feature set reports compress as 0.
        /// </summary>
        public int IsCompress
        {
            get
            {
                if (cbCompression.Checked == true)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The number is in whichever unit cbDsSizeUnit currently shows, so it must be read
        /// together with IsDsSizeUnitGB. For example, "1.5" in TB mode means 1.5 TB.
        /// </summary>
        public string DsSize
        {
            get { return this.nudSize.Value.ToString(); }
        }

        /// <summary>
        /// Compares the selected item's text with "GB". With no selection, SelectedItem is null and
        /// ToString throws, so this needs the load's completion handler to have selected a unit
        /// first.
        /// </summary>
        public bool IsDsSizeUnitGB
        {
            get
            {
                if (cbDsSizeUnit.SelectedItem.ToString() == "GB")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Creates the controls and sets the TOC entry, title and hint. The default datastore name
        /// and the target name are derived from one timestamp, so both carry the same 14 digits.
        /// </summary>
        public CreateDsIscsiPage(CreateDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard)
        {
            InitializeComponent();
            this.mTocEntry = tocEntry;
            this.mTitle = title;
            this.mSubtitle = subtitle;
            lbWizardHint.Text = ZENRATEC.VSClient.Strings.StringTable.GetString("CreateDsIscsiPage.subtitleDetail");
            _wizard = mWizard as CreateDsWizard;
            //get a datastore name based on current time
            string currentDateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            // The format yyyyMMddHHmmss yields 14 digits, so the default name is a prefix, a
            // hyphen and digits only. That passes both the letters-digits-hyphen regex and the
            // KeyPress filter.
            _iscsiDsName = string.Format("ZENRATEC-{0}", currentDateTime);
            this.tbIscsiDsName.Text = _iscsiDsName;
            _targetName = string.Format("ds{0}", currentDateTime);
            _currentSelectedNas = null;
            // Empty rather than null, so the Equals call in OnActivate can run on the first
            // activation, and an empty string never equals a real address.
            _selectedNasPort = "";
        }

        #region override functions

        /// <summary>
        /// Runs each time the wizard shows this page. When the interface address matches the last
        /// load, the method returns early and keeps the user's edits. Otherwise it reads the
        /// storage defaults synchronously, then checks the pools on a background worker.
        /// </summary>
        public override void OnActivate()
        {
            // Refills a blank or whitespace-only name with the default before anything else,
            // including on revisits that skip the reload.
            if (string.IsNullOrEmpty(tbIscsiDsName.Text.Trim()))
            {
                tbIscsiDsName.Text = _iscsiDsName;
            }

            // Runs before the early return, so Next stays disabled on a revisit when the previous
            // load left neither LUN type available.
            if (!rbBlock.Enabled && !rbFile.Enabled) { _wizard.NextEnabled = false; }

            // 1. the selected port is the same as before
            if (this._selectedNasPort.Equals(_wizard.SelectedNasObject.NetInterface.IpV4)) return;
            
            // 2. first time to load nas info
            this._selectedNasPort = _wizard.SelectedNasObject.NetInterface.IpV4;
            // Snapshot of the NAS for the worker. The list builders and validators read
            // _wizard.SelectedNasObject directly instead.
            this._currentSelectedNas = _wizard.SelectedNasObject.Nas;
            // Both completion branches stop the throbber, the cancelled one and the normal one.
            _wizard.StartThrobber();

            // Both LUN types stay disabled while loading, and the completion handler enables each
            // one only if its list has entries.
            rbBlock.Enabled = false;
            rbFile.Enabled = false;

            // init 
            StorageSettingsCheck();

            // DoWork runs on a thread-pool thread, and RunWorkerCompleted comes back on the UI
            // thread because the worker is started from it. That is why all control updates sit in
            // the completed handler.
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += new DoWorkEventHandler((source, args) =>
            {
                // If neither list has entries, a message is shown and DoWork returns without
                // setting Cancel. The completed handler still runs, finds both lists empty and
                // disables the controls through ShowPoolLabel.
                if ((this._currentSelectedNas.IscsiPoolList.Count() <= 0) && (this._currentSelectedNas.NfsPoolList.Count() <= 0))
                {
                    MessageBox.Show("No available Storage Pool");
                    return;
                }

                // An empty StoragePoolList cancels the work. The completed handler then disables
                // both LUN types and Next, and returns before filling any control.
                if (this._currentSelectedNas.StoragePoolList.Count <= 0)
                {
                    args.Cancel = true;
                    return;
                }
                // Device-wide limit in GB. The label and nudSize use it until SetMaxInputSize
                // narrows it to the selected item.
                this._maxVolumeSize = _currentSelectedNas.MaxVolumeSize;
            });

            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((source, args) =>
            {
                if (args.Cancelled)
                {
                    _wizard.StopThrobber();
                    rbFile.Enabled = false;
                    rbBlock.Enabled = false;
                    _wizard.NextEnabled = false;
                    return;
                }

                // Multiplying by UnitUtil.GB turns the GB figure back into the base unit that
                // FreeCapacity uses, which ConvertToCapacityString formats.
                String maximumVolumeSize = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
                this.lbMaxCapacity.Text = string.Format("({0}: {1})", StringTable.GetString("datastore.iscsi.creation.maximum"), maximumVolumeSize);

                // A minimum of 2 is also the marker cbDsSizeUnit_SelectedIndexChanged uses to tell
                // GB mode from TB mode.
                nudSize.Minimum = 2;
                // This first maximum comes from the device-wide MaxVolumeSize; ShowPoolLabel or
                // ShowVolumeLabel below narrows it to the selected pool or volume through
                // SetMaxInputSize.
                nudSize.Maximum = _maxVolumeSize;

                // Each builder clears the shared combo first. Volumes are built, then pools, so
                // both availability flags get set, and the combo ends up holding the pool entries.
                GetAvailableVolume();
                GetAvailablePool();

                if (_hasAvailablePool) { rbBlock.Enabled = true; } 
                if (_hasAvailableVolume) { rbFile.Enabled = true; }
                
                // Pools are preferred. With neither type available, the pool view is still shown,
                // so its placeholder appears and DisplayPoolLabel disables Next.
                if ( _hasAvailablePool) { this.ShowPoolLabel(); }
                else if (_hasAvailableVolume) { this.ShowVolumeLabel(); }
                else { this.ShowPoolLabel(); }

                // Picks the first unit entry. The change handler fires only if the index actually
                // changes, so on a reload that is already at index 0 no unit conversion runs.
                this.cbDsSizeUnit.SelectedIndex = 0;
                // The block-size choice starts at the first entry and stays disabled unless a
                // selected host's version string starts with "4.1".
                this.cbVmfsBlockSize.SelectedIndex = 0;
                this.cbVmfsBlockSize.Enabled = false;
                foreach (CreateDsWizard.HsObject hs in _wizard.SelectedHosts)
                {
                    if (hs.Hs.Version.StartsWith("4.1"))
                    {
                        this.cbVmfsBlockSize.Enabled = true;
                        break;
                    }
                }

                _wizard.StopThrobber();

                // Final check after the label methods have run, since DisplayPoolLabel and
                // DisplayVolumeLabel can set NextEnabled to true.
                if (!rbBlock.Enabled && !rbFile.Enabled) { _wizard.NextEnabled = false; }
                
                // From here on, OnVisibleChanged recomputes the limit when the page becomes
                // visible again.
                _isActivated = true;
            });
            _bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Get default values of dedup, compression, and SSD from nas. 
        /// </summary>
        private void StorageSettingsCheck()
        {
            // Both sets are fetched synchronously on the UI thread before the worker starts, so a
            // slow NAS call blocks the page here.
            ZENRATEC.VSClient.Util.NAS.StructFeatureSet featureSet = this._wizard.SelectedNasObject.Nas.Util.GetFeatureSet();
            ZENRATEC.VSClient.Util.NAS.StructDefaultSet storageFunctionSet = this._wizard.SelectedNasObject.Nas.Util.GetDefaultSet();

            // A dedup flag of 0 forces the box off and disables it. Otherwise the box is enabled
            // and is checked only when the default set asks for it. A default of false leaves the
            // current check state as it was.
            if (0 == featureSet.dedup)
            {
                this.cbDeduplication.Checked = false;
                this.cbDeduplication.Enabled = false;
                this._dedupSupport = false;
            }
            else
            {
                this.cbDeduplication.Enabled = true;
                this._dedupSupport = true;

                if (storageFunctionSet.iscsi_deduplication_check)
                {
                    this.cbDeduplication.Checked = true;
                }
            }

            // Same rule as dedup. Because the designer starts this box checked, a supported NAS
            // whose default is false still shows compression checked on the first load.
            if (0 == featureSet.compress)
            {
                this.cbCompression.Checked = false;
                this.cbCompression.Enabled = false;
            }
            else
            {
                this.cbCompression.Enabled = true;

                if (storageFunctionSet.iscsi_compression_check)
                {
                    this.cbCompression.Checked = true;
                }
            }

            // SSD supported is checked here.
            ZENRATEC.VSClient.Util.NAS.StructCacheVolInfo ssdVolinfo = _wizard.SelectedNasObject.Nas.Util.GetCacheVolInfo(ZENRATEC.VSClient.Util.NAS.NasUtil.DEFAULT_TIMEOUT);
            // Short-circuit || checks for null before the field is read. A missing info object and
            // a disabled cache are treated the same way.
            if (null == ssdVolinfo || false == ssdVolinfo.ssdcache_enable )
            {
                this.cbSsdCache.Checked = false;
                this.cbSsdCache.Enabled = false;
            }
            else 
            {
                this.cbSsdCache.Enabled = true;

                if (storageFunctionSet.iscsi_ssdCache_check)
                {
                    this.cbSsdCache.Checked = true;
                }
            }
        }

        /// <summary>
        /// Acts only when the page becomes visible and after the first load has completed, so
        /// SetMaxInputSize never reads an unfilled combo.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (!Visible) return;

            if (_isActivated)
            {
                this.SetMaxInputSize();
            }
        }

        public override PageValidationResult ValidateData()
        {
            // Later checks use this trimmed copy. DsName returns the untrimmed box text.
            string dsName = tbIscsiDsName.Text.Trim();
            if (string.IsNullOrEmpty(dsName))
            {
                MessageBox.Show(StringTable.GetString("CREATE_WIZARD_MSG_empty_ds_name"));
                // Puts the default back so that the next attempt starts from a valid name.
                tbIscsiDsName.Text = _iscsiDsName;
                return PageValidationResult.DisplayError;
            }

            // The anchored pattern allows only ASCII letters, digits and hyphens. The * would also
            // match an empty string, but emptiness is rejected above. The KeyPress filter accepts
            // any Unicode letter or digit and does not see pasted text, so this check still
            // rejects those names.
            Regex regex = new Regex(@"^[a-zA-Z0-9-]*$");            

            if (!regex.IsMatch(dsName))
            {
                MessageBox.Show(StringTable.GetString("CREATE_WIZARD_MSG_invalid_ds_name"));
                return PageValidationResult.DisplayError;
            }

            // Compares case-sensitively with == against every datastore the plugin controller
            // lists. Any exact match blocks creation.
            foreach (ZENRATEC.VSClient.Util.VSphere.VsDatastore vsDs in Util.Controller.PluginCtrl.GetInstance().VsUtil.GetDatastoreList())
            {
                if (vsDs.Name == dsName)
                {
                    MessageBox.Show(StringTable.GetString("datastore.creation.error.msg1"));
                    return PageValidationResult.DisplayError;
                }
            }
            
            // A zero size, or neither LUN type available, fails without a message box.
            if (nudSize.Value == 0)
            {
                return PageValidationResult.DisplayError;
            }
            else if (!rbBlock.Enabled && !rbFile.Enabled)
            {
                return PageValidationResult.DisplayError;
            }
            else
            {
                return PageValidationResult.NoError;
            }
        }

        /// <summary>
        /// Adds nine rows in a fixed order: name, pool or volume, LUN type, size, block size, then
        /// the thin, dedup, compression and SSD-cache on/off values.
        /// </summary>
        public override void AddSummaryItems(ListView list)
        {
            ListViewItem dsName = new ListViewItem(StringTable.GetString("CreateDsIscsiPage.dsname"));
            dsName.SubItems.Add(DsName);
            list.Items.Add(dsName);
            string vol = null;
            String lunType = null;
            // Only a checked file button selects the volume wording. Any other state, including
            // neither button checked, is reported as pool and block-based.
            if (rbFile.Checked == true)
            {
                vol = ZENRATEC.VSClient.Strings.StringTable.GetString("CreateDsIscsiPage.volume");
                lunType = ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.blockbased.disable");
            }
            else
            {
                vol = "Pool :";
                lunType = ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.blockbased.enable");
            }

            ListViewItem volumeItem = new ListViewItem(vol);
            // Shows the selected item's Description, such as "Storage Pool 1 (… free)", or the
            // placeholder text.
            volumeItem.SubItems.Add(this.cbIscsiVolume.SelectedItem.ToString());
            list.Items.Add(volumeItem);

            ListViewItem lunTypeItem = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.summary.luntype"));
            lunTypeItem.SubItems.Add(lunType);
            list.Items.Add(lunTypeItem);

            ListViewItem size = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("CreateDsIscsiPage.size"));
            // Rounds the value down to three decimals and appends the unit text currently
            // selected, so a TB value keeps its fraction.
            string strSize = UnitUtil.ConvertToRoundDownString(nudSize.Value, 3);
            string strFinalSize = string.Format("{0} {1}", strSize, cbDsSizeUnit.Items[cbDsSizeUnit.SelectedIndex].ToString());
            size.SubItems.Add(strFinalSize);
            list.Items.Add(size);
            
            ListViewItem blocksize = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("CreateDsIscsiPage.blocksize"));
            // The load sets index 0 on this combo, so SelectedItem is not null once activation has
            // completed.
            blocksize.SubItems.Add(this.cbVmfsBlockSize.SelectedItem.ToString());
            list.Items.Add(blocksize);
            
            ListViewItem thin = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.summary.thin"));
            string strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
            if ((this.cbThinProvisioning.Checked == true))
            {
                strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
            }
            thin.SubItems.Add(strOnOff);
            list.Items.Add(thin);
            
            ListViewItem dedup = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.summary.dedup"));
            strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
            if ((this.cbDeduplication.Checked == true))
            {
                strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
            }
            dedup.SubItems.Add(strOnOff);
            list.Items.Add(dedup);

            ListViewItem compress = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.summary.compress"));
            strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
            if ((this.cbCompression.Checked == true))
            {
                strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON"); 
            }
            compress.SubItems.Add(strOnOff);
            list.Items.Add(compress);

            ListViewItem ssdCache = new ListViewItem(ZENRATEC.VSClient.Strings.StringTable.GetString("datastore.iscsi.creation.summary.ssdCache"));
            strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
            if ((this.cbSsdCache.Checked == true))
            {
                strOnOff = ZENRATEC.VSClient.Strings.StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
            }
            ssdCache.SubItems.Add(strOnOff);
            list.Items.Add(ssdCache);
        }
#endregion

        /// <summary>
        /// Called by the completion handler and whenever rbBlock becomes checked. DisplayPoolLabel
        /// may check rbBlock, and that handler calls back here once more. The second pass finds
        /// rbBlock already checked and stops there.
        /// </summary>
        public void ShowPoolLabel()
        {
            GetAvailablePool();
            if (!_hasAvailablePool) { 
                _displayNoAvaPoolInComboBox(); 
            }
            DisplayPoolLabel();

            SetMaxInputSize();
        }
        /// <summary>
        /// Get available pools for lun. When the pool is available for lun, 
        /// it will be selected and added to cbIscsiVolume.
        /// </summary>
        private void GetAvailablePool()
        {
            // Clears first because the combo is shared with the volume list. Clearing also drops
            // the designer's initial resource items on the first rebuild.
            cbIscsiVolume.Items.Clear();

            // Interface slot 0 maps to "SCA" and every other slot to "SCB". Pools owned by the
            // other name are skipped below.
            String controllerName = (_wizard.SelectedNasObject.NetInterface.InterfaceSlotID == 0) ? "SCA"
                : "SCB";

            foreach (ZENRATEC.VSClient.Util.NAS.IscsiPool ipool in _wizard.SelectedNasObject.Nas.IscsiPoolList)
            {
                // Pools with less than 1 GB free are dropped before the ownership check.
                if (validateIscsiPool(ipool))
                {                    

                    // *Check pool owner: add if the owner is "none" or if it is included in the right interface group.
                    if (ipool.PoolOwner.Equals("none") || ipool.PoolOwner.Equals(controllerName))
                    {
                        PoolObject iscsiPoolObj = new PoolObject();
                        iscsiPoolObj.iscsiPool = ipool;
                        iscsiPoolObj.Description = string.Format("Storage Pool {0} ({1} free)", ipool.ID, UnitUtil.ConvertToCapacityString(ipool.FreeCapacity));
                        // put Storage Pool 1, Storage Pool 2, ... to Item Array
                        cbIscsiVolume.Items.Add(iscsiPoolObj);
                    }
                }
            }

            // Counts every item in the combo. Placeholders are added only afterwards by the
            // caller, so they never make this true.
            if (cbIscsiVolume.Items.Count > 0) { _hasAvailablePool = true; }
            else { _hasAvailablePool = false; }

        }
        
        /// <summary>
        /// Display pool label.
        /// </summary>
        private void DisplayPoolLabel()
        {
            // lbPool and label3 are the pool and volume captions. The visible one tells
            // SetMaxInputSize whether to cast the selected item to PoolObject or VolumeObject.
            lbPool.Enabled = true;
            lbPool.Visible = true;
            label3.Enabled = false;
            label3.Visible = false;

            if (_hasAvailablePool)
            {
                _wizard.NextEnabled = true;
                nudSize.Enabled = true;
                cbDsSizeUnit.Enabled = true;
                cbIscsiVolume.Enabled = true;
                // Moving the selection from -1 to 0 raises cbIscsiVolume_SelectedIndexChanged,
                // which recomputes the maximum before ShowPoolLabel does so again.
                cbIscsiVolume.SelectedIndex = 0;
                lbMaxCapacity.Enabled = true;
                cbThinProvisioning.Enabled = true;
                rbBlock.Enabled = true;
                if (rbBlock.Checked == false)
                { 
                    // Checking rbBlock unchecks rbFile in the same group box and raises
                    // rbBlock_CheckedChanged.
                    rbBlock.Checked = true; 
                }
            }
            else
            {
                // Only rbBlock is disabled here. rbFile keeps its state, so the user can still
                // switch to volumes if any exist.
                _wizard.NextEnabled = false;
                nudSize.Enabled = false;
                cbDsSizeUnit.Enabled = false;
                cbIscsiVolume.Enabled = false;
                lbMaxCapacity.Enabled = false;
                cbThinProvisioning.Enabled = false;
                rbBlock.Enabled = false;
                if (rbBlock.Checked == true)
                {
                    rbBlock.Checked = false;
                }
            }
        }

        /// <summary>
        /// Display no available pools in combobox.
        /// </summary>
        private void _displayNoAvaPoolInComboBox()
        {
            // SetMaxInputSize returns early while _hasAvailablePool is false, so the placeholder's
            // null pool is not dereferenced there.
            PoolObject iscsiPoolObj = new PoolObject();
            iscsiPoolObj.iscsiPool = null;
            iscsiPoolObj.Description = string.Format("No available pool!");
            cbIscsiVolume.Items.Add(iscsiPoolObj);
            cbIscsiVolume.SelectedIndex = 0;
        }

        /// <summary>
        /// Display no available volumes in combobox.
        /// </summary>
        private void _displayNoAvaVolInComboBox()
        {
            // Volume counterpart of the pool placeholder. The early return in SetMaxInputSize
            // relies on _hasAvailableVolume being false.
            VolumeObject nfsPoolObj = new VolumeObject();
            nfsPoolObj.nfsPool = null;
            nfsPoolObj.Description = string.Format("No available volume!");
            cbIscsiVolume.Items.Add(nfsPoolObj);
            cbIscsiVolume.SelectedIndex = 0;
        }

        /// <summary>
        /// Called when only volumes are available after a load, and whenever rbFile becomes
        /// checked. It mirrors ShowPoolLabel, including the single re-entry through
        /// rbFile_CheckedChanged.
        /// </summary>
        public void ShowVolumeLabel()
        {
            GetAvailableVolume();
            if (!_hasAvailableVolume)
            {
                _displayNoAvaVolInComboBox();
            }
            DisplayVolumeLabel();
            SetMaxInputSize();
        }

        /// <summary>
        /// Get available volumes to set lun.
        /// </summary>
        private void GetAvailableVolume()
        {
            // Clears first because the combo is shared with the pool list.
            cbIscsiVolume.Items.Clear();

            foreach (ZENRATEC.VSClient.Util.NAS.NfsPool npool in _wizard.SelectedNasObject.Nas.NfsPoolList)
            {
                // validateNfsPool requires at least 1 GB free and that the model/firmware rule
                // allows a LUN on the volume.
                if (validateNfsPool(npool))
                {
                    VolumeObject nfsPoolObj = new VolumeObject();
                    nfsPoolObj.nfsPool = npool;
                    nfsPoolObj.Description = string.Format("{0} ({1} free)", npool.Label, UnitUtil.ConvertToCapacityString(npool.FreeCapacity));
                    cbIscsiVolume.Items.Add(nfsPoolObj); //Add Volume information to combobox
                }
            }

            // Without file-based support the flag stays false even though entries are listed.
            // ShowVolumeLabel then appends the placeholder after them, and DisplayVolumeLabel
            // disables the combo.
            if (cbIscsiVolume.Items.Count > 0 && _currentSelectedNas.FileBasedSupport) { _hasAvailableVolume = true; }
            else { _hasAvailableVolume = false; }
        }

        private void DisplayVolumeLabel()
        {
            // Shows the volume caption and hides the pool caption. SetMaxInputSize reads this to
            // cast the selection to VolumeObject.
            lbPool.Enabled = false;
            lbPool.Visible = false;
            label3.Enabled = true;
            label3.Visible = true;

            if (_hasAvailableVolume)
            {
                _wizard.NextEnabled = true;
                nudSize.Enabled = true;
                cbDsSizeUnit.Enabled = true;
                cbIscsiVolume.Enabled = true;
                cbIscsiVolume.SelectedIndex = 0;
                lbMaxCapacity.Enabled = true;
                cbThinProvisioning.Enabled = true;
                rbFile.Enabled = true;
                if (rbFile.Checked == false)
                { 
                    rbFile.Checked = true; 
                }
            }
            else
            {
                _wizard.NextEnabled = false;
                nudSize.Enabled = false;
                cbDsSizeUnit.Enabled = false;
                cbIscsiVolume.Enabled = false;
                lbMaxCapacity.Enabled = false;
                cbThinProvisioning.Enabled = false;
                rbFile.Enabled = false;
                if (rbFile.Checked == true)
                {
                    rbFile.Checked = false;
                }
            }
        }

        /// <summary>
        /// Refuses only one case: the model type is one of the six listed families, the firmware is
        /// at or above V4_0_0, and ThinVolume is exactly "yes". For example, the same volume on
        /// firmware below V4_0_0, or ThinVolume "no", is allowed.
        /// </summary>
        private bool _allowToCreateLunOnVolume(ZENRATEC.VSClient.Util.NAS.NfsPool nfspool)
        {
            var modelType = ZENRATEC.VSClient.Util.NAS.NasUtil.GetNasModelType(_wizard.SelectedNasObject.Nas.ModelName);
            var fwType = ZENRATEC.VSClient.Util.NAS.NasUtil.GetNasFwVersion(_wizard.SelectedNasObject.Nas.FwVersion);

            if (((modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.TS || modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.SS) ||
                (modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.IS || modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.TVS)) ||
                ((modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.TDS || modelType == ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_MODEL_TYPE.TBS)))
            {
                if (fwType >= ZENRATEC.VSClient.Util.NAS.NasUtil.NAS_FW_VERSION.V4_0_0)
                {
                    if (nfspool.ThinVolume == "yes")
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Decimal division keeps fractions. Half a GB free gives 0.5 &lt; 1 and is rejected, while
        /// exactly 1 GB passes.
        /// </summary>
        private bool validateIscsiPool(ZENRATEC.VSClient.Util.NAS.IscsiPool ipool)
        {
            if ((ipool.FreeCapacity / UnitUtil.GB) < 1) { return false; } //Check free space in each lun
            return true;
        }

        /// <summary>
        /// Delegates to enoughTotalFreeSpaceInPool, which sums all pools regardless of owner.
        /// </summary>
        private bool validateIscsiPoolList()
        {
            return this.enoughTotalFreeSpaceInPool();
        }

        /// <summary>
        /// Both checks run before the test, so the model/firmware rule is evaluated even when
        /// capacity has already failed. The result is true only when both pass.
        /// </summary>
        private bool validateNfsPool(ZENRATEC.VSClient.Util.NAS.NfsPool npool)
        {
            bool capFlag = this.isEnoughSpaceVolume(npool);
            bool prodflag = this._allowToCreateLunOnVolume(npool);

            if (capFlag)
            {
                if (prodflag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same 1 GB threshold as the pool check, so a volume with 0.9 GB free is excluded.
        /// </summary>
        private bool isEnoughSpaceVolume(ZENRATEC.VSClient.Util.NAS.NfsPool npool)
        {
            if ((npool.FreeCapacity / UnitUtil.GB) < 1) { return false; }
            return true;
        }

        /// <summary>
        /// True only when the summed free space reaches 1 GB and at least one volume passes the
        /// model/firmware rule. The two conditions need not be met by the same volume.
        /// </summary>
        private bool validateNfsPoolList()
        {
            bool totalCapflag = this.enoughTotalFreeSpaceInVol();
            bool prodflag = this.isExistVolForCreatingLun();

            if (totalCapflag)
            {
                if (prodflag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null or empty list returns false before the loop. Otherwise the method returns true at
        /// the first volume the model/firmware rule allows.
        /// </summary>
        private bool isExistVolForCreatingLun()
        {
            if (this._wizard.SelectedNasObject.Nas.NfsPoolList == null || this._wizard.SelectedNasObject.Nas.NfsPoolList.Count == 0) { return false; }

            foreach (ZENRATEC.VSClient.Util.NAS.NfsPool npool in this._wizard.SelectedNasObject.Nas.NfsPoolList)
            {
                if (_allowToCreateLunOnVolume(npool))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums every pool, including pools owned by the other controller. For example, two pools
        /// at 0.6 GB each total 1.2 GB and pass, even though validateIscsiPool rejects each one
        /// alone.
        /// </summary>
        private bool enoughTotalFreeSpaceInPool()
        {
            decimal totalFreeSpace = new decimal(0);

            foreach (ZENRATEC.VSClient.Util.NAS.IscsiPool ipool in this._wizard.SelectedNasObject.Nas.IscsiPoolList)
            {
                totalFreeSpace = totalFreeSpace + ipool.FreeCapacity; //Sum free space in all luns
            }
            if ((totalFreeSpace / UnitUtil.GB) < 1) { return false; } //Check free space in each volume or pool
            return true;
        }

        /// <summary>
        /// Sums every volume regardless of the 1 GB per-volume rule. For example, three volumes at
        /// 0.4 GB total 1.2 GB and pass.
        /// </summary>
        private bool enoughTotalFreeSpaceInVol()
        {
            decimal totalFreeSpace = new decimal(0);

            foreach (ZENRATEC.VSClient.Util.NAS.NfsPool npool in this._wizard.SelectedNasObject.Nas.NfsPoolList)
            {
                totalFreeSpace = totalFreeSpace + npool.FreeCapacity; //Sum free space in all pools and volumes
            }
            if ((totalFreeSpace / UnitUtil.GB) < 1) { return false; } //Check free space in each volume or pool
            return true;
        }

        
        /// <summary>
        /// Computes the limit from the selected combo item. It writes the floored GB value to
        /// _maxVolumeSize and the limit in the current unit to nudSize.Maximum. It returns early
        /// when nothing is loaded or the visible view holds only a placeholder.
        /// </summary>
        private void SetMaxInputSize()
        {
            if (this._wizard.SelectedNasObject == null) return;

            if (this.cbIscsiVolume.Items.Count == 0) { return; }

            // These two guards keep the placeholder's null pool or volume from being dereferenced
            // below.
            if (lbPool.Visible && _hasAvailablePool == false) { return; }

            if (label3.Visible && _hasAvailableVolume == false) { return; }

            decimal maximumSize = new decimal(0);
            decimal poolOrVolMaximumSize = new decimal(0);

            // The visible caption decides the cast. The combo contents must match it, or the
            // explicit cast throws InvalidCastException.
            if (lbPool.Visible == true)
            {
                PoolObject poolObj = (PoolObject)this.cbIscsiVolume.SelectedItem;
                // Decimal division keeps the fraction, so free space equal to 500.5 GB gives
                // 500.5.
                poolOrVolMaximumSize = poolObj.iscsiPool.FreeCapacity / UnitUtil.GB; //Get volume size
            }
            else
            {
                VolumeObject volObj = (VolumeObject)this.cbIscsiVolume.SelectedItem;
                poolOrVolMaximumSize = volObj.nfsPool.FreeCapacity / UnitUtil.GB; //Get volume size
            }

            // Thin LUNs may exceed the free space according to _getMaxThinLunSize. Thick LUNs are
            // limited to the free space itself.
            if (this.cbThinProvisioning.Checked == true)
            {
                maximumSize = _getMaxThinLunSize(_currentSelectedNas, poolOrVolMaximumSize);
            }
            else
            {
                maximumSize = poolOrVolMaximumSize;
            }

            // check block size by ESXi host version
            foreach (CreateDsWizard.HsObject hs in _wizard.SelectedHosts)
            {
                if (hs.Hs.Version.StartsWith("4.1"))
                {
                    if (maximumSize > 2047)
                    {
                        maximumSize = 2047;
                    }
                    break;
                }
            }

            // Stored floored in GB, for example 500.5 becomes 500. The maximum-capacity label is
            // built from this value.
            _maxVolumeSize = Math.Floor(maximumSize);

            if (null != this.cbDsSizeUnit.SelectedItem)
            {
                // TB mode divides by UnitUtil.K, rounds down to three decimals and parses the text
                // back with decimal.Parse. For example, 2047 becomes 2047 / UnitUtil.K cut to
                // three places.
                if (this.cbDsSizeUnit.SelectedItem.ToString() == "TB")
                {
                    maximumSize = decimal.Parse(UnitUtil.ConvertToRoundDownString((maximumSize / UnitUtil.K), 3));
                }
                else
                {
                    maximumSize = decimal.Parse(UnitUtil.ConvertToRoundDownString(maximumSize, 3));
                }

                this.nudSize.Maximum = maximumSize;
            }
            else
            {
                // With no unit selected yet, the GB figure is used without rounding.
                this.nudSize.Maximum = maximumSize;
            }
        }

        /// <summary>
        /// For the listed model families on firmware V4_0_0 or later, a thin LUN may reach
        /// MaxVolumeSize regardless of free space. Otherwise it is capped at 20 times the free
        /// space, but never above MaxVolumeSize. For example, 100 GB free with a larger
        /// MaxVolumeSize gives 2000. Model and firmware come from the nas argument, while the cap
        /// comes from the wizard's selected NAS.
        /// </summary>
        private decimal _getMaxThinLunSize(ZENRATEC.VSClient.Util.NAS.Nas nas, decimal poolMaximumSize)
        {
            decimal allowThinMaxSize = new decimal(0);

            string modelName = nas.ModelName;
            Util.NAS.NasUtil.NAS_MODEL_TYPE modelType = ZENRATEC.VSClient.Util.NAS.NasUtil.GetNasModelType(modelName);
            Util.NAS.NasUtil.NAS_FW_VERSION fwType = ZENRATEC.VSClient.Util.NAS.NasUtil.GetNasFwVersion(nas.FwVersion);
            if ((modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.TS || modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.SS) ||
                (modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.IS || modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.TVS) ||
                (modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.TDS || modelType == Util.NAS.NasUtil.NAS_MODEL_TYPE.TBS))
            {
                if (fwType < Util.NAS.NasUtil.NAS_FW_VERSION.V4_0_0)
                {
                    allowThinMaxSize = ((poolMaximumSize * 20) < this._wizard.SelectedNasObject.Nas.MaxVolumeSize) ?
                                       (poolMaximumSize * 20) : this._wizard.SelectedNasObject.Nas.MaxVolumeSize;
                }
                else
                {
                    allowThinMaxSize = _wizard.SelectedNasObject.Nas.MaxVolumeSize;
                }
            }
            else
            {
                allowThinMaxSize = ((poolMaximumSize * 20) < this._wizard.SelectedNasObject.Nas.MaxVolumeSize) ?
                                   (poolMaximumSize * 20) : this._wizard.SelectedNasObject.Nas.MaxVolumeSize;
            }

            return allowThinMaxSize;
        }

    #region event handling

        /// <summary>
        /// Fires on both check and uncheck. Only the newly checked button rebuilds its list, so
        /// switching between the two runs one rebuild.
        /// </summary>
        private void rbBlock_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbBlock.Checked == true)
            {
                ShowPoolLabel();
            }
        }

        /// <summary>
        /// Volume counterpart of rbBlock_CheckedChanged. The button being unchecked does nothing
        /// here.
        /// </summary>
        private void rbFile_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbFile.Checked == true)
            {
                ShowVolumeLabel();
            }
        }

        /// <summary>
        /// Dedup depends on thin provisioning. Turning thin off clears and disables dedup. Turning
        /// it on re-enables dedup only when the NAS supports it, and leaves it unchecked. The
        /// maximum and its label are then refreshed, because thin changes the limit.
        /// </summary>
        private void cbThinProvisioning_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbThinProvisioning.Checked == false)
            {
                cbDeduplication.Checked = false;
                cbDeduplication.Enabled = false;
            }
            else if (_dedupSupport)
            {
                cbDeduplication.Enabled = true;
            };

            this.SetMaxInputSize();
            // If SetMaxInputSize returned early, this shows the previous _maxVolumeSize.
            string maximumVolumeSize = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            this.lbMaxCapacity.Text = string.Format("({0}: {1})", StringTable.GetString("datastore.iscsi.creation.maximum"), maximumVolumeSize);
        }

        private void cbIscsiVolume_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new pool or volume changes the free space, so the limit and its label are
            // recomputed. This also runs when a list rebuild sets SelectedIndex to 0.
            this.SetMaxInputSize();
            string maximumVolumeSize = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            this.lbMaxCapacity.Text = string.Format("({0}: {1})", StringTable.GetString("datastore.iscsi.creation.maximum"), maximumVolumeSize);
        }

        /// <summary>
        /// Typing can empty the box's text without changing Value. Next is disabled while the text
        /// is empty and re-enabled once any text is present.
        /// </summary>
        private void nudSize_KeyUp(object sender, KeyEventArgs e)
        {
            if (string.IsNullOrEmpty(nudSize.Text))
            {
                _wizard.NextEnabled = false;
            }
            else
            {
                _wizard.NextEnabled = true;
            }
        }

        /// <summary>
        /// Switches nudSize between whole GB and TB with three decimals. SetMaxInputSize at the end
        /// replaces the rough Maximum left by the conversion with the exact limit for the new unit.
        /// </summary>
        private void cbDsSizeUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbDsSizeUnit.SelectedItem.ToString() == "TB")
            {
                this.nudSize.DecimalPlaces = 3;
                this.nudSize.Increment = new decimal(0.001);
                // The minimum is lowered before Value is assigned, so the converted TB value is
                // not below it. 0.002 TB is also the floor for the converted value.
                this.nudSize.Minimum = new decimal(0.002);
                decimal minimumSizeGB = (this.nudSize.Value / UnitUtil.K);
                if (minimumSizeGB < new decimal(0.002))
                {
                    minimumSizeGB = new decimal(0.002);
                }
                // In TB mode, Maximum still holds the GB figure at this point, so the smaller TB
                // value fits within range.
                this.nudSize.Value = decimal.Parse(UnitUtil.ConvertToRoundDownString(minimumSizeGB, 3));
            }
            else
            {
                // A Minimum other than 2 means the control was in TB mode, so its value and
                // Maximum are converted back to GB and the value capped at that Maximum; choosing
                // GB again while already in GB leaves the value unchanged.
                if (this.nudSize.Minimum != 2)
                {
                    decimal minimumSizeGB = (this.nudSize.Value * UnitUtil.K);
                    // Maximum is raised before Value is assigned, because NumericUpDown throws
                    // ArgumentOutOfRangeException for a value outside Minimum to Maximum. The
                    // converted value is then capped at the new Maximum.
                    this.nudSize.Maximum = this.nudSize.Maximum * UnitUtil.K;
                    this.nudSize.Value = minimumSizeGB >= this.nudSize.Maximum ? this.nudSize.Maximum : minimumSizeGB;
                }
                this.nudSize.DecimalPlaces = 0;
                this.nudSize.Increment = 1;
                // Restoring 2 also restores the GB-mode marker tested above.
                this.nudSize.Minimum = 2;
            }
            this.SetMaxInputSize();
        }

        /// <summary>
        /// Lets through letters, digits (char.IsLetterOrDigit also accepts non-ASCII ones),
        /// backspace and hyphen, and swallows everything else. Pasted text does not pass through
        /// KeyPress, so ValidateData re-checks the name with its regex.
        /// </summary>
        private void tbIscsiDsName_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == '\b' || e.KeyChar == '-')
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

    #endregion event handling

        #region DESIGNER REGION

        /// <summary>
        /// Disposes the designer container when it exists, then lets the base class release the
        /// control itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbWizardHint;
        private System.Windows.Forms.ComboBox cbVmfsBlockSize;
        private System.Windows.Forms.ComboBox cbIscsiVolume;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbIscsiDsName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbThinProvisioning;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown nudSize;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbDsSizeUnit;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lbPool;
        private System.Windows.Forms.RadioButton rbFile;
        private System.Windows.Forms.RadioButton rbBlock;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lbMaxCapacity;
        private CheckBox cbSsdCache;
        private CheckBox cbCompression;
        private CheckBox cbDeduplication;

        /// <summary>
        /// Text, layout and combo items come from this type's resources. cbThinProvisioning and
        /// cbCompression start checked, and nudSize starts at 100. Each handler is attached after
        /// the initial Checked values are set, so those initial values do not fire it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDsIscsiPage));
            this.lbWizardHint = new System.Windows.Forms.Label();
            this.cbVmfsBlockSize = new System.Windows.Forms.ComboBox();
            this.cbIscsiVolume = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbIscsiDsName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbThinProvisioning = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nudSize = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.cbDsSizeUnit = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbSsdCache = new System.Windows.Forms.CheckBox();
            this.cbCompression = new System.Windows.Forms.CheckBox();
            this.cbDeduplication = new System.Windows.Forms.CheckBox();
            this.lbMaxCapacity = new System.Windows.Forms.Label();
            this.rbFile = new System.Windows.Forms.RadioButton();
            this.rbBlock = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.lbPool = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudSize)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbWizardHint
            // 
            resources.ApplyResources(this.lbWizardHint, "lbWizardHint");
            this.lbWizardHint.Name = "lbWizardHint";
            // 
            // cbVmfsBlockSize
            // 
            resources.ApplyResources(this.cbVmfsBlockSize, "cbVmfsBlockSize");
            this.cbVmfsBlockSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVmfsBlockSize.FormattingEnabled = true;
            this.cbVmfsBlockSize.Items.AddRange(new object[] {
            resources.GetString("cbVmfsBlockSize.Items"),
            resources.GetString("cbVmfsBlockSize.Items1"),
            resources.GetString("cbVmfsBlockSize.Items2"),
            resources.GetString("cbVmfsBlockSize.Items3"),
            resources.GetString("cbVmfsBlockSize.Items4")});
            this.cbVmfsBlockSize.Name = "cbVmfsBlockSize";
            // 
            // cbIscsiVolume
            // 
            resources.ApplyResources(this.cbIscsiVolume, "cbIscsiVolume");
            this.cbIscsiVolume.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbIscsiVolume.FormattingEnabled = true;
            this.cbIscsiVolume.Items.AddRange(new object[] {
            resources.GetString("cbIscsiVolume.Items"),
            resources.GetString("cbIscsiVolume.Items1"),
            resources.GetString("cbIscsiVolume.Items2"),
            resources.GetString("cbIscsiVolume.Items3"),
            resources.GetString("cbIscsiVolume.Items4")});
            this.cbIscsiVolume.Name = "cbIscsiVolume";
            this.cbIscsiVolume.SelectedIndexChanged += new System.EventHandler(this.cbIscsiVolume_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // tbIscsiDsName
            // 
            resources.ApplyResources(this.tbIscsiDsName, "tbIscsiDsName");
            this.tbIscsiDsName.Name = "tbIscsiDsName";
            this.tbIscsiDsName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbIscsiDsName_KeyPress);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbThinProvisioning
            // 
            resources.ApplyResources(this.cbThinProvisioning, "cbThinProvisioning");
            this.cbThinProvisioning.Checked = true;
            this.cbThinProvisioning.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbThinProvisioning.Name = "cbThinProvisioning";
            this.cbThinProvisioning.UseVisualStyleBackColor = true;
            this.cbThinProvisioning.CheckedChanged += new System.EventHandler(this.cbThinProvisioning_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nudSize
            // 
            resources.ApplyResources(this.nudSize, "nudSize");
            this.nudSize.Name = "nudSize";
            this.nudSize.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.nudSize.KeyUp += new System.Windows.Forms.KeyEventHandler(this.nudSize_KeyUp);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbDsSizeUnit
            // 
            this.cbDsSizeUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbDsSizeUnit, "cbDsSizeUnit");
            this.cbDsSizeUnit.FormattingEnabled = true;
            this.cbDsSizeUnit.Items.AddRange(new object[] {
            resources.GetString("cbDsSizeUnit.Items"),
            resources.GetString("cbDsSizeUnit.Items1")});
            this.cbDsSizeUnit.Name = "cbDsSizeUnit";
            this.cbDsSizeUnit.SelectedIndexChanged += new System.EventHandler(this.cbDsSizeUnit_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.cbSsdCache);
            this.groupBox1.Controls.Add(this.cbCompression);
            this.groupBox1.Controls.Add(this.cbDeduplication);
            this.groupBox1.Controls.Add(this.lbMaxCapacity);
            this.groupBox1.Controls.Add(this.rbFile);
            this.groupBox1.Controls.Add(this.rbBlock);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.lbPool);
            this.groupBox1.Controls.Add(this.lbWizardHint);
            this.groupBox1.Controls.Add(this.cbVmfsBlockSize);
            this.groupBox1.Controls.Add(this.cbIscsiVolume);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.tbIscsiDsName);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cbThinProvisioning);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.nudSize);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cbDsSizeUnit);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cbSsdCache
            // 
            resources.ApplyResources(this.cbSsdCache, "cbSsdCache");
            this.cbSsdCache.Name = "cbSsdCache";
            this.cbSsdCache.UseVisualStyleBackColor = true;
            // 
            // cbCompression
            // 
            resources.ApplyResources(this.cbCompression, "cbCompression");
            this.cbCompression.Checked = true;
            this.cbCompression.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbCompression.Name = "cbCompression";
            this.cbCompression.UseVisualStyleBackColor = true;
            // 
            // cbDeduplication
            // 
            resources.ApplyResources(this.cbDeduplication, "cbDeduplication");
            this.cbDeduplication.Name = "cbDeduplication";
            this.cbDeduplication.UseVisualStyleBackColor = true;
            // 
            // lbMaxCapacity
            // 
            resources.ApplyResources(this.lbMaxCapacity, "lbMaxCapacity");
            this.lbMaxCapacity.Name = "lbMaxCapacity";
            // 
            // rbFile
            // 
            resources.ApplyResources(this.rbFile, "rbFile");
            this.rbFile.Name = "rbFile";
            this.rbFile.TabStop = true;
            this.rbFile.UseVisualStyleBackColor = true;
            this.rbFile.CheckedChanged += new System.EventHandler(this.rbFile_CheckedChanged);
            // 
            // rbBlock
            // 
            resources.ApplyResources(this.rbBlock, "rbBlock");
            this.rbBlock.Name = "rbBlock";
            this.rbBlock.TabStop = true;
            this.rbBlock.UseVisualStyleBackColor = true;
            this.rbBlock.CheckedChanged += new System.EventHandler(this.rbBlock_CheckedChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // lbPool
            // 
            resources.ApplyResources(this.lbPool, "lbPool");
            this.lbPool.Name = "lbPool";
            // 
            // CreateDsIscsiPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "CreateDsIscsiPage";
            ((System.ComponentModel.ISupportInitialize)(this.nudSize)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

    #endregion DESIGNER REGION

        /// <summary>
        /// Floors GB values, for example 100.7 becomes 100. Assigning Value raises ValueChanged
        /// again, but the second pass finds a whole number, leaves Value equal and raises nothing
        /// further.
        /// </summary>
        private void nudSize_ValueChanged(object sender, EventArgs e)
        {
            // Make sure the value is round down value when unit is GB.
            if (cbDsSizeUnit.SelectedItem.ToString() == "GB")
            {
                nudSize.Value = Math.Floor(nudSize.Value);
            }
        }
        
    }
}
