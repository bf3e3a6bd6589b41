/*
 * Backs a wizard page that creates an NFS datastore, either on an existing NFS volume of the
 * selected NAS or on a new volume in one of its storage pools. OnActivate first applies the
 * device's dedup, compression and SSD-cache support to the check boxes on the UI thread. A
 * BackgroundWorker then reads the pool lists and the NAS maximum volume size, and its completion
 * handler fills both combo boxes and picks the volume or pool view. Radio button, thin
 * provisioning, unit and pool changes all go through SetMaxInputSize, which resets the size limit
 * and shares _maxVolumeSize with the capacity label. Public properties expose the choices,
 * ValidateData checks the name and size, and AddSummaryItems lists them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Util;
using System.ComponentModel;
using ZENRATEC.VSClient.Util.Unit;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using System.Text.RegularExpressions;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    public partial class CreateDsNfsPage : TocWzPage
    {
        /// <summary>
        /// Combo box item for an existing NFS volume; the ComboBox shows ToString, so Description
        /// is the visible text. A null nfsPool marks the "No available volume!" placeholder.
        /// </summary>
        protected class VolumeObject
        {
            public NfsPool nfsPool { get; set; }
            public string Description { get; set; }
            public override string ToString() { return Description; }
        }

        /// <summary>
        /// Combo box item for a storage pool a new volume can be made in; a null iscsiPool marks
        /// the "No available pool!" placeholder.
        /// </summary>
        protected class PoolObject
        {
            public IscsiPool iscsiPool { get; set; }
            public string Description { get; set; }
            public override string ToString() { return Description; }
        }
        /// <summary>
        /// Size limit in the unit that FreeCapacity / UnitUtil.GB yields, which is why every use
        /// multiplies it by UnitUtil.GB before formatting. OnActivate seeds it from the NAS
        /// maximum, and each SetMaxInputSize run that gets past its guards replaces it.
        /// </summary>
        private decimal _maxVolumeSize = 0;
        private BackgroundWorker _bgWorker;
        private string _shareName;
        private string _nfsDsName;
        private string _newVolumeName;
        /// <summary>
        /// NAS whose data was last loaded; OnActivate compares it by reference with the wizard's
        /// selection to decide whether to load again.
        /// </summary>
        private CreateDsWizard.NasObject _preSelectedNas;
        /// <summary>
        /// Becomes true only after a load that was not cancelled, and gates the limit recalculation
        /// in OnVisibleChanged.
        /// </summary>
        private bool _isActivated;
        /// <summary>
        /// These two flags are set by GetAvailablePool and GetAvailableVolume from the combo box
        /// counts, and both the display methods and the SetMaxInputSize guards rely on them being
        /// current.
        /// </summary>
        private bool _hasAvailablePool;
        private bool _hasAvailableVolume;
        /// <summary>
        /// Remembers whether the device supports dedup, so turning thin provisioning back on
        /// re-enables the dedup box only where StorageSettingsCheck allowed it.
        /// </summary>
        private bool _dedupSupport;

        private CreateDsWizard _wizard;

        public string DsName
        {
            get { return tbNfsDsName.Text; }
        }

        public string ShareName
        {
            get { return _shareName; }
        }

        public bool NewVolumeChecked
        {
            get { return rbNewVolume.Checked; }
        }

        public string NewVolumeName
        {
            get { return _newVolumeName; }
        }

        /// <summary>
        /// The number in whichever unit cbDsSizeUnit shows; IsDsSizeUnitGB tells the reader which
        /// one.
        /// </summary>
        public string DsSize
        {
            get { return nudSize.Value.ToString(); }
        }

        /// <summary>
        /// Compares the selected resource item with the literal "GB", so any other text, "TB"
        /// included, gives false.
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

        public bool Thin
        {
            get { return cbThinProvisioning.Checked; }
        }

        /// <summary>
        /// This and the next two properties turn their check boxes into 1 for checked and 0 for
        /// not.
        /// </summary>
        public int SsdCache
        {
            get
            {
                if (cbSsdCache.Checked==false)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public int Compress
        {
            get
            {
                if (cbCompression.Checked == false)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        public int Dedup
        {
            get
            {
                if (cbDeduplication.Checked == false)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// For the placeholder item SelectedIndex is 0 but its nfsPool is null, so this also
        /// returns null when no volume is available.
        /// </summary>
        public NfsPool SelectedNfsPool
        {
            get
            {
                if (cbNfsVolume.SelectedIndex != -1)
                {
                    VolumeObject nfsvolume = cbNfsVolume.SelectedItem as VolumeObject;
                    return nfsvolume.nfsPool;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The pool placeholder is added without being selected, so with no pools this normally
        /// returns null through the -1 branch.
        /// </summary>
        public IscsiPool SelectedIscsiPool
        {
            get
            {
                if (cbPool.SelectedIndex != -1)
                {
                    PoolObject iscsiPool = cbPool.SelectedItem as PoolObject;
                    return iscsiPool.iscsiPool;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The share name, the new volume name and the default datastore name all come from one
        /// timestamp, so they always carry the same digits.
        /// </summary>
        public CreateDsNfsPage(CreateDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard)
        {
            InitializeComponent();

            mTocEntry = tocEntry;
            mTitle = title;
            mSubtitle = subtitle;
            _wizard = mWizard as CreateDsWizard;
            
            /* Generate pseudo NFS DS name ZENRATEC-yyyyMMddHHmmss */
            string nowTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            _shareName = string.Format("ds{0}", nowTime);

            _nfsDsName = string.Format("ZENRATEC-{0}", nowTime);
            tbNfsDsName.Text = _nfsDsName;
            _newVolumeName = string.Format("ds{0}", nowTime);
            // Selecting item 0 raises cbDsSizeUnit_SelectedIndexChanged, so the unit-dependent
            // settings of nudSize are applied here for the first time.
            cbDsSizeUnit.SelectedIndex = 0;

            
            _preSelectedNas = null;
        }

        /// <summary>
        /// An emptied name is restored to the generated default on each activation. Loading runs
        /// only when the wizard's NAS differs by reference from the one last loaded.
        /// </summary>
        public override void OnActivate()
        {
            if (String.IsNullOrEmpty(tbNfsDsName.Text.Trim()))
            {
                tbNfsDsName.Text = _nfsDsName;
            }

            /* PreSelctedNas: re-do datastore creation but without changing NAS
             * ==> no need to re-load data, this reduce unnecessary waiting time
             *
             * Otherwise re-load data from NAS
             */
            if (_preSelectedNas == _wizard.SelectedNasObject)
            {
                return;
            }
            _preSelectedNas = _wizard.SelectedNasObject;

            // StorageSettingsCheck changes controls, so it runs here on the UI thread before the
            // worker starts.
            _wizard.StartThrobber();

            StorageSettingsCheck();

            // A new worker is made on each load; DoWork only reads NAS data into fields, and the
            // controls are changed in RunWorkerCompleted.
            _bgWorker = new BackgroundWorker();
            _bgWorker.DoWork += (source, args) =>
            {
                // DoWork runs on a worker thread. The MessageBox below runs there too, not on the UI
                // thread; the radio buttons are disabled in RunWorkerCompleted.
                if (_wizard.SelectedNasObject.Nas.IscsiPoolList.Count()  <= 0 &&
                    _wizard.SelectedNasObject.Nas.NfsPoolList.Count() <= 0)
                {
                    // Returning without setting Cancel lets RunWorkerCompleted take its normal
                    // path, where both combo boxes end up empty and the volume view shows its
                    // placeholder.
                    MessageBox.Show("No available Storage Pool");
                    return;
                }
                // An empty StoragePoolList cancels the run, and RunWorkerCompleted then stops the
                // throbber and blocks Next.
                if (_wizard.SelectedNasObject.Nas.StoragePoolList.Count <= 0)
                {
                    // Case 2: NAS return failure
                    args.Cancel = true;
                }
                else
                {
                    // Calculate Max VolSize
                        
                    _maxVolumeSize = _wizard.SelectedNasObject.Nas.MaxVolumeSize;
                }            
            };
            _bgWorker.RunWorkerCompleted += (source, args) =>
            {
                // On cancel, _isActivated is left as it was and the combo boxes are not refilled.
                if (args.Cancelled)
                {
                    _wizard.StopThrobber();
                    _wizard.NextEnabled = false;
                    return;
                }

                // Set volume radio buttons disabled
                rbNewVolume.Enabled = false;
                rbExistVolume.Enabled = false;

                string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
                lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);

                // Minimum is set before Maximum, so the range is 1 up to the NAS maximum unless
                // SetMaxInputSize narrows it later.
                nudSize.Minimum = 1;
                nudSize.Maximum = _maxVolumeSize;
                // Both lists are rebuilt before the radio buttons are re-enabled, because the
                // flags they set decide which button stays usable.
                GetAvailableVolume();
                GetAvailablePool();
                
                if (_hasAvailablePool)
                {
                    rbNewVolume.Enabled = true;
                }

                if (_hasAvailableVolume)
                {
                    rbExistVolume.Enabled = true;
                }

                // An existing volume is preferred: with any volume the volume view shows, with
                // only pools the pool view, and with neither the volume view shows with its
                // placeholder.
                if (_hasAvailableVolume)
                {
                    ShowVolumeLabel();
                }
                else if (_hasAvailablePool)
                {
                    ShowPoolLabel();
                }
                else
                {
                    ShowVolumeLabel();
                }
                
                _wizard.StopThrobber();

                // From here on, OnVisibleChanged recalculates the limit each time the page becomes
                // visible.
                _isActivated = true;
            };
            _bgWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Each feature box is disabled and unchecked when the device lacks the feature, and
        /// otherwise enabled and checked if the NAS default set asks for it.
        /// </summary>
        private void StorageSettingsCheck()
        {
            // Step 1 get Structure
            var structFeatureSet = _wizard.SelectedNasObject.Nas.Util.GetFeatureSet();
            var structDfSet = _wizard.SelectedNasObject.Nas.Util.GetDefaultSet();

            // Determine whether its device support Feature or not and make some changes
            // Step 2 dedup
            if (structFeatureSet.dedup == 0)
            {
                cbDeduplication.Checked = false;
                cbDeduplication.Enabled = false;
                _dedupSupport = false;
            }
            else
            {
                cbDeduplication.Enabled = true;
                _dedupSupport = true;
                // A false default does not uncheck the box, so a box already checked stays
                // checked.
                if (structDfSet.nfs_deduplication_check == true)
                {
                    cbDeduplication.Checked = true;
                }
            }

            // Step 3 compress
            if (structFeatureSet.compress == 0)
            {
                cbCompression.Checked = false;
                cbCompression.Enabled = false;
            }
            else
            {
                cbCompression.Enabled = true;
                if (structDfSet.nfs_compression_check == true)
                {
                    cbCompression.Checked = true;
                }
            }
            // Step 4 SSD Cache            
            var structCacheVolInfo = _wizard.SelectedNasObject.Nas.Util.GetCacheVolInfo(NasUtil.DEFAULT_TIMEOUT);

            // The SSD cache step is last because this branch returns early.
            if (structCacheVolInfo == null)
            {
                cbSsdCache.Checked = false;
                cbSsdCache.Enabled = false;
                return;
            }

            if (structCacheVolInfo.ssdcache_enable == false)
            {
                cbSsdCache.Checked = false;
                cbSsdCache.Enabled = false;
            }
            else
            {
                cbSsdCache.Enabled = true;
                if (structDfSet.nfs_ssdCache_check == true)
                {
                    cbSsdCache.Checked = true;
                }
            }
        }

        /// <summary>
        /// Fills cbPool with the pools a new volume can be made in: the total free space must reach
        /// 1, each pool must reach 1 on its own, and its owner must be "none" or match this
        /// interface's controller name.
        /// </summary>
        private void GetAvailablePool()
        {
            cbPool.Items.Clear();
            // The list is cleared first, so an early return leaves it empty and no pool available.
            _hasAvailablePool = false;
            if (_wizard.SelectedNasObject.Nas.IscsiPoolList.Count() == 0)
            {
                return;
            }

            // The total counts every iSCSI pool whatever its owner. Pools with 0.4 and 0.7 free
            // add up to 1.1 and pass here, yet each fails validateIscsiPool, so the list still
            // ends up empty.
            if (!validateNfsPoolList())
            {
                return;
            }

            // InterfaceSlotID 0 maps to "SCA" and any other slot to "SCB"; the initial "none" is
            // always overwritten.
            string controllerName = "none";
            if (_wizard.SelectedNasObject.NetInterface.InterfaceSlotID == 0)
            {
                controllerName = "SCA";
            }
            else
            {
                controllerName = "SCB";
            }

            foreach (IscsiPool pool in _wizard.SelectedNasObject.Nas.IscsiPoolList)
            {
                    if (validateIscsiPool(pool))
                    {
                        // Equals is called on PoolOwner, so the comparison is exact and
                        // case-sensitive.
                        if (pool.PoolOwner.Equals("none") || pool.PoolOwner.Equals(controllerName))
                        {
                            PoolObject o = new PoolObject();
                            o.iscsiPool = pool;
                            o.Description = String.Format("Storage Pool {0} ({1} free)",
                                pool.ID,
                                UnitUtil.ConvertToCapacityString(pool.FreeCapacity));
                            cbPool.Items.Add(o);
                        }                     
                    }   
            }

            // The flag comes from the item count, so it is true only when at least one pool passed
            // both checks.
            if (cbPool.Items.Count > 0)
            {
                _hasAvailablePool = true;
            }
            else
            {
                _hasAvailablePool = false;
            }
        }

        /// <summary>
        /// Unlike GetAvailablePool, this has no early exit; any volume whose free space reaches 1
        /// is listed, and the flag is set from the count.
        /// </summary>
        private void GetAvailableVolume()
        {
            cbNfsVolume.Items.Clear();

            foreach (NfsPool pool in _wizard.SelectedNasObject.Nas.NfsPoolList)
            {
                if (validateNfsPool(pool))
                {
                    VolumeObject o = new VolumeObject();
                    o.nfsPool = pool;
                    o.Description = String.Format("{0} ({1} free)",
                        pool.Label,
                        UnitUtil.ConvertToCapacityString(pool.FreeCapacity));
                    cbNfsVolume.Items.Add(o);
                } 
            }

            if (cbNfsVolume.Items.Count > 0)
            {
                _hasAvailableVolume = true;
            }
            else
            {
                _hasAvailableVolume = false;
            }

        }

        /// <summary>
        /// Rebuilds the volume list before switching views so the flag and items match the NAS;
        /// with none it adds a selected placeholder so the box shows a message.
        /// </summary>
        private void ShowVolumeLabel()
        {
            GetAvailableVolume();
            if (!_hasAvailableVolume)
            {
                _displayNoAvaVolInComboBox();
            }

            DisplayVolumeLabel();
        }

        /// <summary>
        /// Selecting index 0 makes the message visible in the drop-down list.
        /// </summary>
        private void _displayNoAvaVolInComboBox()
        {
            VolumeObject o = new VolumeObject();
            o.nfsPool = null;
            o.Description = String.Format("No available volume!");
            cbNfsVolume.Items.Add(o);
            cbNfsVolume.SelectedIndex = 0;
        }

        /// <summary>
        /// After the pool view is shown, the limit and the label are refreshed, because the view
        /// switch changes which free capacity SetMaxInputSize reads.
        /// </summary>
        private void ShowPoolLabel()
        {
            GetAvailablePool();
            if (!_hasAvailablePool)
            {
                _displayNoAvaPoolInComboBox();
            }

            DisplayPoolLabel();
            // This must follow DisplayPoolLabel, since SetMaxInputSize uses lbPool.Visible to
            // decide between the pool and the volume limit.
            SetMaxInputSize();

            string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);
        }

        /// <summary>
        /// The placeholder is added but not selected, so cbPool shows nothing and SelectedIscsiPool
        /// stays null.
        /// </summary>
        private void _displayNoAvaPoolInComboBox()
        {
            PoolObject o = new PoolObject();
            o.iscsiPool = null;
            o.Description = String.Format("No available pool!");
            cbPool.Items.Add(o);
        }

        private bool validateNfsPoolList()
        {
            return enoughTotalFreeSpaceInPool();
        }

        /// <summary>
        /// Adds the free capacity of all iSCSI pools and requires at least 1 after dividing by
        /// UnitUtil.GB; with no pools the sum is 0 and this returns false.
        /// </summary>
        private bool enoughTotalFreeSpaceInPool()
        {
            decimal totalFreeSpace = 0;

            foreach (IscsiPool pool in _wizard.SelectedNasObject.Nas.IscsiPoolList)
            {
                totalFreeSpace = totalFreeSpace + pool.FreeCapacity;
            }

            if ((totalFreeSpace / UnitUtil.GB) < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: an empty name (after trimming),
        /// characters outside the pattern, a duplicate datastore name, and a zero size.
        /// </summary>
        public override PageValidationResult ValidateData()
        {
            string dsName = tbNfsDsName.Text.Trim();
            if (String.IsNullOrEmpty(dsName))
            {
                MessageBox.Show(StringTable.GetString("CREATE_WIZARD_MSG_empty_ds_name"));
                tbNfsDsName.Text = _nfsDsName;
                return PageValidationResult.Invalid;
            }
            // The pattern is anchored at both ends, so a name passes only if every character is an
            // ASCII letter, a digit or a hyphen.
            var regex = new Regex("^[a-zA-Z0-9-]*$");
            if (!(regex.IsMatch(dsName)))
            {
                MessageBox.Show(StringTable.GetString("CREATE_WIZARD_MSG_invalid_ds_name"));
                return PageValidationResult.Invalid;
            }
            // Names are compared with ==, so only an exact, case-sensitive match against an
            // existing datastore counts as a duplicate.
            foreach (VsDatastore d in PluginCtrl.GetInstance().VsUtil.GetDatastoreList())
            {
                if (d.Name == dsName)
                {
                    MessageBox.Show(StringTable.GetString("datastore.creation.error.msg1"));
                    return PageValidationResult.Invalid;
                }
            }
            // A zero size returns Invalid without showing a message.
            if (nudSize.Value == 0)
            {
                return PageValidationResult.Invalid;
            }


            return PageValidationResult.Valid;
        }

        /// <summary>
        /// The new-volume branch lists the name, pool, size and the four storage options; the
        /// existing-volume branch lists only the name and the volume.
        /// </summary>
        public override void AddSummaryItems(ListView list)
        {
            ListViewItem dsNameItem = new ListViewItem(StringTable.GetString("CreateDsIscsiPage.dsname"));
            dsNameItem.SubItems.Add(DsName);
            list.Items.Add(dsNameItem);

            if (rbNewVolume.Checked)
            {
                ListViewItem poolItem = new ListViewItem("Pool :");
                poolItem.SubItems.Add(cbPool.SelectedItem.ToString());
                list.Items.Add(poolItem);

                ListViewItem sizeItem = new ListViewItem(StringTable.GetString("CreateDsIscsiPage.size"));
                // The size is shown in the selected unit, using the same three-place round-down
                // call as SetMaxInputSize.
                string displaySize = String.Format("{0} {1}", UnitUtil.ConvertToRoundDownString(nudSize.Value,3), cbDsSizeUnit.Items[cbDsSizeUnit.SelectedIndex]);
                sizeItem.SubItems.Add(displaySize);
                list.Items.Add(sizeItem);

                ListViewItem thinItem = new ListViewItem(StringTable.GetString("datastore.iscsi.creation.summary.thin"));
                string thinValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
                if (cbThinProvisioning.Checked)
                {
                    thinValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
                }
                thinItem.SubItems.Add(thinValue);
                list.Items.Add(thinItem);

                ListViewItem dedupItem = new ListViewItem(StringTable.GetString("datastore.iscsi.creation.summary.dedup"));
                string dedupValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
                if (cbDeduplication.Checked)
                {
                    dedupValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
                }
                dedupItem.SubItems.Add(dedupValue);
                list.Items.Add(dedupItem);

                ListViewItem compressItem = new ListViewItem(StringTable.GetString("datastore.iscsi.creation.summary.compress"));
                string compressValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
                if (cbCompression.Checked)
                {
                    compressValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
                }
                compressItem.SubItems.Add(compressValue);
                list.Items.Add(compressItem);

                ListViewItem ssdCacheItem = new ListViewItem(StringTable.GetString("datastore.iscsi.creation.summary.ssdCache"));
                string ssdCacheValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_OFF");
                if (cbSsdCache.Checked)
                {
                    ssdCacheValue = StringTable.GetString("CREATE_WIZARD_SUM_STORAGE_FUNCTION_ON");
                }
                ssdCacheItem.SubItems.Add(ssdCacheValue);
                list.Items.Add(ssdCacheItem);
                

            }
            else
            {
                // This branch runs whenever rbNewVolume is unchecked, so with no volume the
                // placeholder text is listed.
                ListViewItem volumeItem = new ListViewItem(StringTable.GetString("CreateDsIscsiPage.volume"));
                volumeItem.SubItems.Add(cbNfsVolume.SelectedItem.ToString());
                list.Items.Add(volumeItem);
            }
        }           

        /// <summary>
        /// Checks the control's text rather than Value, so Next is off while the user has cleared
        /// the box and comes back on with the first typed key.
        /// </summary>
        private void nudSize_KeyUp(object sender, KeyEventArgs e)
        {
            // User keyup on datastore size
            if (String.IsNullOrEmpty(nudSize.Text))
            {
                // Disable next if ds size is empty
                _wizard.NextEnabled = false;
            }
            else
            {
                // Enable next if ds size is not empty
                _wizard.NextEnabled = true;
            }
        }

        /// <summary>
        /// Nothing is done until the first load completes, so this never recomputes the limit from
        /// an empty page.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            // Will enter OnVisibleChanged() before OnActivate(), to reduce unnecessary processing time
            if (this.Visible == false)
                return;

            if (_isActivated)
            {
                // Re-calculate correct max value when user change This Wizard Page
                SetMaxInputSize();
                string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
                lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);
            }
        }

        /// <summary>
        /// Sets nudSize.Maximum from the free space of the selected pool or volume. With thin
        /// provisioning it uses _getMaxThinVolSize, then applies the host version cap, and finally
        /// converts the limit to the chosen unit.
        /// </summary>
        private void SetMaxInputSize()
        {      

            if (_wizard.SelectedNasObject == null)
            {
                return;
            }

            // The casts below need a real selected item, so each view returns early when its list
            // holds only the placeholder.
            if (lbPool.Visible && !_hasAvailablePool)
            {
                return;
            }

            if (lbVolume.Visible && !_hasAvailableVolume)
            {
                return;
            }

            decimal maxNewVolSize = 0;
            decimal poolMaximumSize = 0;

            // lbPool.Visible is set by the display methods and marks the pool view; otherwise the
            // selected volume's free space is used.
            if (lbPool.Visible)
            {
                PoolObject o = (PoolObject)cbPool.SelectedItem;
                poolMaximumSize = o.iscsiPool.FreeCapacity / UnitUtil.GB;
            }
            else
            {
                VolumeObject o = (VolumeObject)cbNfsVolume.SelectedItem;
                poolMaximumSize = o.nfsPool.FreeCapacity / UnitUtil.GB;
            }

            // Thin provisioning can go past the pool's free space; thick volumes are held to it.
            if (cbThinProvisioning.Checked)
            {
                maxNewVolSize = _getMaxThinVolSize(_wizard.SelectedNasObject.Nas, poolMaximumSize);
            }
            else
            {
                maxNewVolSize = poolMaximumSize;
            }

            // When any selected host's version starts with "4.1", the limit is capped at 2047 GB;
            // a smaller pool limit stays.
            foreach (CreateDsWizard.HsObject hostH in _wizard.SelectedHosts)
            {
                if (hostH.Hs.Version.StartsWith("4.1"))
                {
                    // Fix maxNewVolSize cannot be greater than 2047
                    if (maxNewVolSize > 2047)
                    {
                        maxNewVolSize = 2047;
                    }
                    break;
                }
            }

            // The label value is floored while nudSize.Maximum keeps the fraction, so 50.7 free
            // gives a label of 50 and a GB maximum of 50.7.
            _maxVolumeSize = Math.Floor(maxNewVolSize);
                            
            // With no unit selected the unrounded GB value is used.
            if (cbDsSizeUnit.SelectedItem == null)
            {
                nudSize.Maximum = maxNewVolSize;
                return;
            }
            // For TB the limit is divided by UnitUtil.K and cut to three places, matching the
            // three decimal places nudSize has in TB mode.
            if (cbDsSizeUnit.SelectedItem.ToString() == "TB")
            {
                maxNewVolSize = decimal.Parse(UnitUtil.ConvertToRoundDownString((maxNewVolSize / UnitUtil.K),3));
                
            }
            else
            {
                maxNewVolSize = decimal.Parse(UnitUtil.ConvertToRoundDownString(maxNewVolSize,3));
            }

            nudSize.Maximum = maxNewVolSize;
        }

        /// <summary>
        /// Gives twenty times the pool's free space, capped at the NAS maximum: 50 free against a
        /// maximum of 500 gives 1000, so 500 is used; 10 free gives 200.
        /// </summary>
        private decimal _getMaxThinVolSize(Nas nas, decimal poolMaximumSize)
        {
            decimal maxNewVolSize = 0;

            maxNewVolSize = (((poolMaximumSize * 20) >= _wizard.SelectedNasObject.Nas.MaxVolumeSize) ?
                _wizard.SelectedNasObject.Nas.MaxVolumeSize : (poolMaximumSize * 20));
            
            return maxNewVolSize;
        }

        /// <summary>
        /// The size, unit, pool and thin controls are disabled because an existing volume takes no
        /// size or pool. Changing rbExistVolume.Checked raises the radio handlers, which call back
        /// into ShowPoolLabel or ShowVolumeLabel.
        /// </summary>
        public void DisplayVolumeLabel()
        {
            lbVolume.Visible = true;
            lbSize.Enabled = false;
            lbMaxCapacity.Enabled = false;
            lbPool.Enabled = false;
            lbPool.Visible = false;
            lbTP.Enabled = false;
            cbPool.Enabled = false;
            cbPool.Visible = false;
            nudSize.Enabled = false;
            cbDsSizeUnit.Enabled = false;
            cbPool.Enabled = false;
            cbThinProvisioning.Enabled = false;
            cbNfsVolume.Visible = true;
            if (_hasAvailableVolume)
            {
                _wizard.NextEnabled = true;
                cbNfsVolume.Enabled = true;
                cbNfsVolume.SelectedIndex = 0;
                rbExistVolume.Enabled = true;
                if (!rbExistVolume.Checked)
                {
                    rbExistVolume.Checked = true;
                }
            }
            else
            {
                cbNfsVolume.Enabled = false;
                _wizard.NextEnabled = false;
                rbExistVolume.Enabled = false;  // Even though checked, still can not checked
                if (rbExistVolume.Checked)
                {
                    rbExistVolume.Checked = false;
                }
            }
        }

        /// <summary>
        /// Mirrors DisplayVolumeLabel: the size controls are usable only when a real pool exists,
        /// and Next follows the same flag.
        /// </summary>
        public void DisplayPoolLabel()
        {
            lbPool.Enabled = true;
            lbPool.Visible = true;
            lbTP.Enabled = true;
            lbVolume.Visible = false;
            cbPool.Visible = true;
            cbNfsVolume.Enabled = false;
            cbNfsVolume.Visible = false;
            if (_hasAvailablePool)
            {
                lbSize.Enabled = true;
                lbMaxCapacity.Enabled = true;
                cbPool.Enabled = true;
                // Selecting the first pool raises cbPool_SelectedIndexChanged, which refreshes the
                // limit for that pool.
                cbPool.SelectedIndex = 0;
                nudSize.Enabled = true;
                _wizard.NextEnabled = true;
                cbDsSizeUnit.Enabled = true;
                cbThinProvisioning.Enabled = true;
                rbNewVolume.Enabled = true;
                if (!rbNewVolume.Checked)
                {
                    rbNewVolume.Checked = true;
                }
            }
            else
            {
                cbPool.Enabled = false;
                cbThinProvisioning.Enabled = false;
                nudSize.Enabled = false;
                cbDsSizeUnit.Enabled = false;
                _wizard.NextEnabled = false;
                lbSize.Enabled = false;
                lbMaxCapacity.Enabled = false;
                rbNewVolume.Enabled = false;  // Even though checked, still can not checked
                if (rbNewVolume.Checked)
                {
                    rbNewVolume.Checked = false;
                }
            }
        }

        /// <summary>
        /// Both radio handlers come here and read only rbNewVolume.Checked, so on a switch both
        /// fire and the same view is rebuilt twice.
        /// </summary>
        private void rbNewVolume_CheckedChanging(object sender, EventArgs e)
        {
            if (rbNewVolume.Checked)
            {
                ShowPoolLabel();
            }
            else
            {
                ShowVolumeLabel();
            }
        }

        private void rbExistVolume_CheckedChanged(object sender, EventArgs e)
        {
            rbNewVolume_CheckedChanging(sender, e);
        }

        private void rbNewVolume_CheckedChanged(object sender, EventArgs e)
        {
            rbNewVolume_CheckedChanging(sender, e);
        }

        /// <summary>
        /// Dedup is allowed only with thin provisioning, and turning thin back on re-enables the
        /// box without re-checking it. The limit changes because thin and thick use different caps.
        /// </summary>
        private void cbThinProvisioning_CheckedChanged(object sender, EventArgs e)
        {
            // Disable cbDeduplicaiton when cbThinProvisioning is not checked
            if (!cbThinProvisioning.Checked)
            {
                cbDeduplication.Checked = false;
                cbDeduplication.Enabled = false;
            }
            else if (_dedupSupport)
            {
                cbDeduplication.Enabled = true;
            }

            SetMaxInputSize();
            string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);
        }

        /// <summary>
        /// Switches nudSize between whole gigabytes and three-decimal terabytes, converting the
        /// current value so the number shown keeps the same size, then recomputes Maximum.
        /// </summary>
        private void cbDsSizeUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbDsSizeUnit.SelectedItem.ToString() == "TB")
            {
                nudSize.DecimalPlaces = 3;
                nudSize.Increment = (decimal)0.001;
                nudSize.Minimum = (decimal)0.001;
                
                // A value of 0 divides to 0, which is below 0.001, so it becomes 0.001 and the
                // control is never left at zero in TB mode.
                decimal value = nudSize.Value / UnitUtil.K;
                if (value < (decimal)0.001)    // prevent value 0 and "" when reloading the Page
                {
                    value = (decimal)0.001;
                }
                nudSize.Value = decimal.Parse(UnitUtil.ConvertToRoundDownString(value, 3));
            }
            else
            {
                // Decimal places mean the control was in TB mode, so its value and Maximum are
                // converted back to GB and the value capped at that Maximum.
                if (nudSize.DecimalPlaces != 0)
                {
                    // Maximum is scaled before Value is set, so the converted GB value fits in the
                    // range; anything above is cut to Maximum.
                    decimal sizeGB = nudSize.Value * UnitUtil.K;
                    nudSize.Maximum = nudSize.Maximum * UnitUtil.K;
                    nudSize.Value = sizeGB >= nudSize.Maximum ? nudSize.Maximum : sizeGB;
                }
                // Setting Minimum to 1 pulls any smaller value up to 1, so a TB size below one
                // gigabyte becomes 1.
                nudSize.DecimalPlaces = 0;
                nudSize.Increment = 1;
                nudSize.Minimum = 1;
            }
            
            SetMaxInputSize();
            string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);
        }

        /// <summary>
        /// A pool is usable only with at least 1 free after dividing by UnitUtil.GB; exactly 1
        /// passes, 0.5 does not.
        /// </summary>
        private bool validateIscsiPool(IscsiPool ipool)
        {
            /* free pool less than one gb */
            if ((ipool.FreeCapacity / UnitUtil.GB) < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rule as validateIscsiPool, applied to existing NFS volumes.
        /// </summary>
        private bool validateNfsPool(NfsPool npool)
        {
            /* Volume whose free space is less than one gb
             */
            if ((npool.FreeCapacity / UnitUtil.GB) < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each pool has its own free space, so the limit and its label are redone on every
        /// selection change.
        /// </summary>
        private void cbPool_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetMaxInputSize();
            string vimMaxExpandedCap = UnitUtil.ConvertToCapacityString(_maxVolumeSize * UnitUtil.GB);
            lbMaxCapacity.Text = string.Format("(Maximum: {0})", vimMaxExpandedCap);
        }

        // limit the input keys between A-Z, a-z, 0-9 and -
        private void tbNfsDsName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 8 is backspace, left through so deleting still works. Char.IsLetterOrDigit
            // also passes non-ASCII letters and digits, which the regex in ValidateData refuses.
            if (Char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == 8 || e.KeyChar =='-')
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void nudSize_ValueChanged(object sender, EventArgs e)
        {
            if (cbDsSizeUnit.SelectedItem.ToString() == "GB")
            {
                nudSize.Value = decimal.Floor(nudSize.Value);
            }
        }
    }
}
