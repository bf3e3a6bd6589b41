/*
 * Lists the datastores known to the plugin controller in two lists. The upper list holds
 * datastores whose NAS is online and that are mounted; the lower list holds the rest, plus saved
 * map entries that match no discovered datastore. Reload runs a BackgroundWorker in two steps.
 * DoWork discovers datastores and loads the details of those backed by a known NAS IP;
 * RunWorkerCompleted then rebuilds both lists from the controller's datastore list. Loading the
 * control, showing it, the refresh link and observer Update all start a reload. The lower list's
 * menu forgets a map entry and writes the change to the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Vim25Api;
using VMware.CustomControls;

using ZENRATEC.VSClient.DesignPattern.Observer;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Properties;
using ZENRATEC.VSClient.Util;
using ZENRATEC.VSClient.Util.Unit;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.GUI
{


    /// <summary>
    /// Implements Observer so that a subject can request a refresh through Update. Every row's Tag
    /// is an ItemInfo, and that ItemInfo's Tag is a DatastoreLabel. The menu handlers read that
    /// pair back, so rows must be built that way.
    /// </summary>
    public class ZENRATECDatastores : UserControl, Observer
    {
        /// <summary>
        /// Guards the swap of _bgWorkReload in Reload. It is also held for the whole DoWork body,
        /// so discovery and detail loading from two workers never overlap.
        /// </summary>
        private object _reloadLock = new object();

        /// <summary>
        /// Indexes into the four images added to cheOnDsStatus in the constructor, in the same
        /// order. Only Normal and Error are assigned in this class.
        /// </summary>
        private enum STATUS_ICON : int { Normal = 0, Alert = 1, Error = 2, Updating = 3, All = 4 };
        /// <summary>
        /// Sub-item indexes for lveOnlineDS. They follow the order of the nine headers passed to
        /// SetupDatastoreListView, and All equals that count.
        /// </summary>
        private enum DS_GRID_FIELDS_ONLINE : int { DsName = 0, NasName = 1, Status = 2, Capacity = 3, Free = 4, Type = 5, Connected = 6, TotalVMs = 7, PoweredOnVMs = 8, All = 9 };
        /// <summary>
        /// Sub-item indexes for lveOfflineDS, matching its three headers; All equals the count.
        /// </summary>
        private enum DS_GRID_FIELDS_OFFLINE : int { DsName = 0, NasName = 1, Type = 2, All = 3 };

        /// <summary>
        /// Per-row data kept in ItemInfo.Tag, so that the menu handlers know which datastore a row
        /// stands for.
        /// </summary>
        private class DatastoreLabel
        {
            /// <summary>
            /// Key passed to RemoveDsMap when the row is forgotten. It comes from ds.UID for
            /// discovered rows and from DsUID for map rows.
            /// </summary>
            public string UID { get; set; }
            /// <summary>
            /// Compared with "iSCSI" when the menu opens. Discovered rows get it from
            /// ConvertToDatastoreTypeString; map rows get it from DsTypeString.
            /// </summary>
            public string Type { get; set; }
        }

        /// <summary>
        /// The current reload worker. It is replaced on every Reload and set to null when its
        /// completion handler finishes.
        /// </summary>
        BackgroundWorker _bgWorkReload;

        /// <summary>
        /// Checked and incremented inside _reloadLock in DoWork. A worker that finds it above zero
        /// returns without loading details.
        /// </summary>
        private int reloading = 0;
        /// <summary>
        /// Supplies WorkingObjectMor and WorkingObjectType. Its Parent is also read by reflection
        /// for a ManagedObject that filters the online list.
        /// </summary>
        private MainView _parent;

        /// <summary>
        /// Images are added in STATUS_ICON order, so an ImageIndex such as STATUS_ICON.Error (2)
        /// selects Resources.Error.
        /// </summary>
        public ZENRATECDatastores(MainView parent)
        {
            InitializeComponent();
            cheOnDsStatus.AddColumnImage(Resources.Ok);
            cheOnDsStatus.AddColumnImage(Resources.Warning);
            cheOnDsStatus.AddColumnImage(Resources.Error);
            cheOnDsStatus.AddColumnImage(Resources.Connecting);

            _parent = parent;
        }

        #region Event Handling Functions

        private void ZENRATECDatastores_Load(object sender, EventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Reloads each time the control is shown. Hiding it does nothing.
        /// </summary>
        private void ZENRATECDatastores_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                Reload();
            }
        }

        private void lleRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Acts on the first selected row of the lower list and does nothing if none is selected.
        /// The map entry is removed by UID and the row is dropped. WriteToDatabase then saves the
        /// change.
        /// </summary>
        private void tsmiForget_Click(object sender, EventArgs e)
        {
            if (lveOfflineDS.SelectedItems.Count < 1 )
            {
                return;
            }
            ListViewItem lvi = lveOfflineDS.SelectedItems[0];
            string uid = ((DatastoreLabel)((ItemInfo)lvi.Tag).Tag).UID;
            
            PluginCtrl.GetInstance().RemoveDsMap( uid );
            lveOfflineDS.RemoveItem(lvi, true);

            PluginCtrl.GetInstance().RemoveDsMap(uid);
            PluginCtrl.GetInstance().WriteToDatabase();
        }

        /// <summary>
        /// This menu is attached to lveOfflineDS. It is cancelled when nothing is selected, while a
        /// reload is running, or when the row's type is "iSCSI". Rows added from DsMapList carry
        /// the map's type string.
        /// </summary>
        private void cmsLveOnlineDS_Opening(object sender, CancelEventArgs e)
        {
            if (lveOfflineDS.SelectedItems.Count < 1)
            {
                e.Cancel = true;
                return;
            }

            if (isBusy(_bgWorkReload))
            {
                e.Cancel = true;
            }

            // The casts rely on every row having been built by Reload, with an ItemInfo that wraps
            // a DatastoreLabel.
            ListViewItem lvi = lveOfflineDS.SelectedItems[0];
            string type = ((DatastoreLabel)((ItemInfo)lvi.Tag).Tag).Type;

            if (type == "iSCSI")
            {
                e.Cancel = true;
            }
        }

        #endregion


        #region Update Functions
        /// <summary>
        /// The argument is ignored; every notification starts a full reload.
        /// </summary>
        public void Update(Object arg)
        {
            Reload();
        }

        /// <summary>
        /// Cancelling the old worker only sets its cancellation flag. DoWork never reads that flag,
        /// so an earlier pass runs to its end while the new worker waits for _reloadLock.
        /// </summary>
        public void Reload()
        {
            lock (_reloadLock)
            {
                if (_bgWorkReload != null)
                {
                    _bgWorkReload.CancelAsync();
                }

                _bgWorkReload = new BackgroundWorker();
                _bgWorkReload.WorkerSupportsCancellation = true;
            }

            if (isBusy(_bgWorkReload))
            {
                return;
            }

            // Both lists are emptied here on the calling thread. RunWorkerCompleted fills them
            // only if they are still empty when it runs.
            lveOnlineDS.Items.Clear();
            lveOfflineDS.Items.Clear();

            lblNoItemOnline.Visible = false;
            lblNoItemUnconnect.Visible = false;

            ShowWaiting();

            // The working object is captured when the reload starts. RunWorkerCompleted compares
            // it with the object selected at completion and drops the results if the selection has
            // changed.
            var workingMor = _parent.WorkingObjectMor;
            var workingType = _parent.WorkingObjectType;

            ManagedObjectReference vmor = null;
            VsObject vseObj = null;
            PluginCtrl ctrl = PluginCtrl.GetInstance();

            if (workingMor != null)
            {
                vmor = ctrl.ToVimMor(workingMor);
            }

            if (vmor != null)
            {
                vseObj = ctrl.VsUtil.CreateVsObject(vmor);
            }

            _bgWorkReload.WorkerReportsProgress = true;
            // Runs on a worker thread and touches only the controller, never the controls. Filling
            // the lists is left to RunWorkerCompleted.
            _bgWorkReload.DoWork += (source, args)
            =>
            {
                try
                {
                    lock (_reloadLock)
                    {
                        // Discovery refreshes the controller's datastore list. The same list is
                        // read again in RunWorkerCompleted, after this lock has been released.
                        ctrl.DiscoverDatastores();
                        var vsDatastoreList = ctrl.GetAllDatastores();

                        //may reload data, check again
                        if (reloading > 0)
                        {
                            return;
                        }
                        reloading++;
                        try
                        {
                            foreach (var ds in vsDatastoreList)
                            {
                                // Details are fetched once per datastore, for the first of its NAS
                                // hosts that the controller knows. The break stops further hosts
                                // from repeating the fetch.
                                foreach (string nasIp in ds.RemoteNasHost)
                                {
                                    if (ctrl.ContainsNasIP(nasIp))
                                    {
                                        ds.GetSummary();
                                        ds.GetExtents();
                                        ds.GetHostMountList();
                                        ds.GetVirtualMachineList();
                                        break;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Runs even if one of the Get calls throws, so the counter always
                            // drops back and later reloads still load details.
                            reloading--;
                        }
                    }

                }
                catch (Exception)
                {
                    // RunWorkerCompleted hides the waiting sign and clears the worker on the UI
                    // thread.
                }
            };


            // Raised on the thread that called RunWorkerAsync, which lets this handler change the
            // controls. The early returns below still reach the outer finally.
            _bgWorkReload.RunWorkerCompleted += (source, args)
            =>
            {
                try
                {

                    // ready to show 
                    try
                    {
                        VirtualInfrastructure.ManagedObject managedObj = null;
                        try
                        {
                            // Reads a ManagedObject property from the parent's parent by
                            // reflection. Any failure, such as a missing property or a different
                            // type, leaves managedObj null, and the per-object mount filter below
                            // is then skipped.
                            managedObj = (VirtualInfrastructure.ManagedObject)_parent.Parent.GetType().GetProperty("ManagedObject").GetValue(_parent.Parent, null);
                        }
                        catch (Exception) { }
                        var currentWorkingMor = _parent.WorkingObjectMor;
                        var currentType = _parent.WorkingObjectType;

                        ManagedObjectReference currentVimMor = null;
                        VsObject currentVsObj = null;
                        if (currentWorkingMor != null)
                        {
                            currentVimMor = ctrl.ToVimMor(currentWorkingMor);
                        }

                        if (currentVimMor != null)
                        {
                            currentVsObj = ctrl.VsUtil.CreateVsObject(currentVimMor);
                        }


                        // Compares only the MOR Value strings. If either object could not be
                        // resolved, the check is skipped and the results are shown.
                        if (currentVsObj != null && vseObj != null && !currentVsObj.VimMor.Value.Equals(vseObj.VimMor.Value))
                        {
                            return;
                        }

                        // Non-empty lists mean that another completion has already filled them
                        // since Reload cleared them. Returning here prevents duplicate rows.
                        if (lveOnlineDS.Items.Count != 0 || lveOfflineDS.Items.Count != 0)
                        {
                            return;
                        }
                        var vsDatastoreList = ctrl.GetAllDatastores();
                        foreach (var ds in vsDatastoreList)
                        {
                            // All hosts are joined for the NAS column. For example, hosts "a" and
                            // "b" give "a, b".
                            var ipList = new List<string>();
                            foreach (var nasIp in ds.RemoteNasHost)
                            {
                                ipList.Add(nasIp);
                            }
                            string ip = String.Join(", ", ipList.ToArray());

                            // The loop ends with a break in every branch except the continue. A
                            // datastore whose NAS host is unknown is not listed. A datastore under
                            // a known host gets exactly one row, in the upper or lower list.
                            foreach (var nasIp in ds.RemoteNasHost)
                            {
                                Nas nas = ctrl.GetNasByIP(nasIp);
                                if (nas == null)
                                {
                                    break;
                                }
                                ListViewItem lvItem = new ListViewItem("ds");
                                ItemInfo item = new ItemInfo();
                                item.Style = ItemStyle.Normal;
                                lvItem.Tag = item;
                                DatastoreLabel dl = new DatastoreLabel();
                                dl.UID = ds.UID;
                                dl.Type = VsUtil.ConvertToDatastoreTypeString(ds.Type);
                                item.Tag = dl;

                                // A datastore goes in the upper list only when its NAS is online
                                // and the datastore is mounted. Every other case goes in the lower
                                // list with three columns.
                                if (nas.IsOnline && ds.IsMounted)
                                {
                                    if (managedObj != null)
                                    {
                                        // The MOR is built from the ManagedObject's WsdlTypeName
                                        // and Id, so that only datastores mounted on that object
                                        // are listed.
                                        ManagedObjectReference mor = new ManagedObjectReference();
                                        mor.type = managedObj.WsdlTypeName;
                                        mor.Value = managedObj.Id;

                                        VsObject vsObj = null;
                                        vsObj = ctrl.VsUtil.CreateVsObject(mor);
                                        if (vsObj != null && !ds.IsMountedOnVsObject(vsObj))
                                        {
                                            // Moves on to the datastore's next NAS host. The same
                                            // mount check repeats there, so the datastore stays
                                            // unlisted unless a later host is unknown (no row) or
                                            // offline (a lower-list row).
                                            continue;
                                        }
                                    }
                                    lveOnlineDS.Items.Add(lvItem);
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.DsName, ds.Name);
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.NasName, ip);
                                    if (ds.Accessible)
                                    {
                                        TextObject to = lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Status, StringTable.GetString("MAIN_APP_STATUS_normal"));
                                        to.ImageIndex = (int)STATUS_ICON.Normal;
                                    }
                                    else
                                    {
                                        TextObject to = lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Status, StringTable.GetString("MAIN_APP_STATUS_error"));
                                        to.ImageIndex = (int)STATUS_ICON.Error;
                                    }
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Capacity, UnitUtil.ConvertToCapacityString(ds.TotalCapacity));

                                    // The "##.0%" format multiplies the ratio by 100 and keeps one
                                    // decimal place. A ratio of 0.255 shows as "25.5%", and 0.05
                                    // shows as "5.0%".
                                    string free = String.Format("{0} ({1:##.0%})",
                                        UnitUtil.ConvertToCapacityString(ds.FreeCapacity),
                                        ds.FreeCapacity / ds.TotalCapacity);
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Free, free);
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Type, VsUtil.ConvertToDatastoreTypeString(ds.Type));
                                    // Connected is the number of mounting hosts. Total VMs adds
                                    // the connected and disconnected lists, and powered-on VMs
                                    // come from their own list.
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.Connected, ds.MountedHostList.Count.ToString());
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.TotalVMs, (ds.ConnectedVirtualMachineList.Count + ds.DisconnectedVirtualMachineList.Count).ToString());
                                    lveOnlineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_ONLINE.PoweredOnVMs, ds.PoweredOnVirtualMachineList.Count.ToString());
                                    break;
                                }
                                else
                                {
                                    lveOfflineDS.Items.Add(lvItem);
                                    lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.DsName, ds.Name);
                                    lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.NasName, ip);
                                    lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.Type, VsUtil.ConvertToDatastoreTypeString(ds.Type));
                                    break;
                                }
                            }
                        }

                        // Saved map entries whose UID matches no discovered datastore are added to
                        // the lower list. They are built from their stored name, NAS server and
                        // type string.
                        foreach (var ds in ctrl.DsMapList)
                        {
                            if (!ctrl.ContainsDatastore(ds.DsUID))
                            {
                                ListViewItem lvItem = new ListViewItem("ds");
                                ItemInfo item = new ItemInfo();
                                item.Style = ItemStyle.Normal;
                                lvItem.Tag = item;
                                DatastoreLabel dl = new DatastoreLabel();
                                dl.UID = ds.DsUID;
                                dl.Type = ds.DsTypeString;
                                item.Tag = dl;

                                lveOfflineDS.Items.Add(lvItem);
                                lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.DsName, ds.DsName);
                                lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.NasName, ds.NasServer);
                                lveOfflineDS.AddTextSubItem(lvItem, null, (int)DS_GRID_FIELDS_OFFLINE.Type, ds.DsTypeString);
                            }
                        }

                        // The grey "no item" labels, hidden when Reload starts, are shown for
                        // whichever list stayed empty.
                        if (lveOnlineDS.Items.Count <= 0)
                        {
                            lblNoItemOnline.Visible = true;
                        }

                        if (lveOfflineDS.Items.Count <= 0)
                        {
                            lblNoItemUnconnect.Visible = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is swallowed. Any rows added before the failure stay in
                        // the lists.
                        ex.ToString();
                    }

                }
                finally
                {
                    // Always runs, including after the early returns. It re-enables refresh, stops
                    // the animation and clears the worker, so the next Reload creates a new one.
                    HideWaiting();
                    _bgWorkReload = null;
                }
            };

            _bgWorkReload.RunWorkerAsync();
        }
        #endregion

        #region update listview items
        /// <summary>
        /// The cell's text lives in the TextObject held in the sub-item's Tag. Clearing the text
        /// list before Add replaces the text instead of appending a second line.
        /// </summary>
        void modifySubItemText(ListViewItem.ListViewSubItem item, string text)
        {
            TextObject tObj = (TextObject)item.Tag;
            tObj.ClearTextList();
            tObj.Add(text);
        }

        /// <summary>
        /// Sets only the icon; the index follows STATUS_ICON.
        /// </summary>
        void modifySubItemImage(ListViewItem.ListViewSubItem item, int imageIndex)
        {
            TextObject tObj = (TextObject)item.Tag;
            tObj.ImageIndex = imageIndex;
        }

        /// <summary>
        /// Replaces the text and the icon in one step on the same TextObject.
        /// </summary>
        void modifySubItemTextAndImage(ListViewItem.ListViewSubItem item, string text, int imageIndex)
        {
            TextObject tObj = (TextObject)item.Tag;
            tObj.ClearTextList();
            tObj.Add(text);
            tObj.ImageIndex = imageIndex;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Treats a missing worker as idle. The completion handler sets the field to null, so this
        /// check can see null.
        /// </summary>
        protected bool isBusy(BackgroundWorker bgWorker)
        {
            if (bgWorker == null)
            {
                return false;
            }
            return bgWorker.IsBusy;
        }

        /// <summary>
        /// Disabling the refresh link keeps the user from starting another reload while the
        /// animation runs. HideWaiting reverses each step.
        /// </summary>
        protected void ShowWaiting()
        {
            lleRefresh.Enabled = false;
            iaWaiting.Start();
            iaWaiting.Visible = true;
        }

        protected void HideWaiting()
        {
            lleRefresh.Enabled = true;
            iaWaiting.Stop();
            iaWaiting.Visible = false;
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Owns the components created with it, such as cmsLveOnlineDS. Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel3;
        private VMware.CustomControls.LinkLabelEx lleRefresh;
        private System.Windows.Forms.Label label1;
        private VpxClientCommon.ImageAnimator iaWaiting;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblNoItemOnline;
        private System.Windows.Forms.Label label2;
        private VMware.CustomControls.ListViewEx lveOnlineDS;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx1;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx2;
        private VMware.CustomControls.ColumnHeaderEx cheOnDsStatus;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx4;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx5;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx6;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx7;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx8;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx9;
        private VMware.CustomControls.ListViewEx lveOfflineDS;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx10;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx11;
        private VMware.CustomControls.ColumnHeaderEx columnHeaderEx15;
        private System.Windows.Forms.ContextMenuStrip cmsLveOnlineDS;
        private System.Windows.Forms.ToolStripMenuItem tsmiForget;
        private System.Windows.Forms.Label lblNoItemUnconnect;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// The container is disposed only on explicit disposal, not from the finalizer path.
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
        /// Shared setup for both datastore lists. The two list groups are made here, since Mono
        /// cannot read a ListViewGroup back from the resources.
        /// </summary>
        private static void SetupDatastoreListView(System.ComponentModel.ComponentResourceManager resources, VMware.CustomControls.ListViewEx listView, string name, VMware.CustomControls.ColumnHeaderEx[] columns)
        {
            resources.ApplyResources(listView, name);
            listView.AllowColumnReorder = true;
            listView.AlwaysFireBeforeAfterSelectEvent = false;
            listView.AntiAliasedText = false;
            listView.ApplyMultiSelectionChanges = false;
            listView.AutoResizeVertical = false;
            listView.AutoSizeColumn = false;
            listView.AutoSizeLastCol = false;
            listView.CacheFilteredItems = false;
            listView.CanSelectColumn = true;
            listView.CanSelectSubItem = true;
            listView.CanShowHeaderContextMenu = true;
            listView.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            listView.CenterDraw = true;
            listView.ChangeSelectionOnRightClick = true;
            listView.CollapseExpandColumn = null;
            // Columns are added to both Columns and ColumnsEx. Their order here fixes the sub-item
            // indexes that the DS_GRID_FIELDS enums rely on.
            listView.Columns.AddRange(columns);
            foreach (VMware.CustomControls.ColumnHeaderEx column in columns)
            {
                listView.ColumnsEx.Add(column);
            }
            listView.ComboBoxAutoSuggest = false;
            listView.DefaultFilterColumns = null;
            listView.DefaultImageColumn = 0;
            listView.DefaultImageColumnIndex = -1;
            listView.DefaultInlineEditColumnIndex = -1;
            listView.DefaultShowFiltering = false;
            listView.DesignProp = true;
            listView.DisplayMessage = "";
            listView.DoubleBuffer = true;
            listView.DrawGrid = false;
            listView.EnableClipboardCopying = true;
            listView.EnableContextMenu = true;
            listView.EnableDelete = false;
            listView.EnableDrag = true;
            listView.EnableRename = true;
            listView.EnableSetRedraw = true;
            listView.EnableShowInView = false;
            listView.EnableShowInViewColor = false;
            listView.EnableSubitemSelection = false;
            listView.EndDrag = false;
            listView.EndTrack = true;
            listView.EscapeEdit = false;
            listView.FullRowSelect = true;
            listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
                new System.Windows.Forms.ListViewGroup("NFS"),
                new System.Windows.Forms.ListViewGroup("VMFS")});
            listView.HasEmbeddedControls = false;
            listView.HasFilterControl = false;
            listView.HeaderColumnsWidthProp = "";
            listView.HeaderControlHeight = 17;
            listView.HeaderControlIntegral = 1;
            listView.HeaderDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
            listView.InitialExpandState = true;
            listView.InsertItems = false;
            listView.IntegralHeight = false;
            listView.ItemHeight = 17;
            listView.Loading = false;
            listView.MatrixView = false;
            listView.MaxLengthInlineEditing = 80;
            listView.MultiSelect = false;
            listView.Name = name;
            listView.PropagateCheckboxStates = true;
            listView.RemoveSelectionOnClick = true;
            listView.RemovingItems = false;
            listView.SavePropWhenDestroyed = false;
            listView.SavePropWhenModified = true;
            listView.ShowLines = false;
            listView.SortedColumnProp = "";
            listView.SubitemSelectionIndex = -1;
            listView.TopLevelContextMenu = true;
            listView.UseCompatibleStateImageBehavior = false;
            listView.UseDefaultLinkColor = true;
            listView.UseHeaderFont = true;
            listView.UseInitialExpandState = true;
            // Details view is needed for the columns and sub-items to show.
            listView.View = System.Windows.Forms.View.Details;
        }

        /// <summary>
        /// Applies the header settings shared by all columns. Resources are applied after most
        /// defaults, so values from the resource file override them. The settings after that call,
        /// ending with WidthEx from the width argument, are set last and keep their values.
        /// </summary>
        private static void SetupColumnHeader(System.ComponentModel.ComponentResourceManager resources, VMware.CustomControls.ColumnHeaderEx header, string name, System.Windows.Forms.SortOrder sortOrder, int width)
        {
            header.AllowDuplicateText = true;
            header.AntiAliasedText = false;
            header.CanCollapseExpand = false;
            header.CanDisposeFont = true;
            header.CanDrag = true;
            header.CanEdit = false;
            header.CanEditMultiSelect = false;
            header.CanResize = true;
            header.CanShowHide = true;
            header.CanSort = true;
            header.CheckBoxImage = null;
            header.CheckBoxImageCount = 5;
            header.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
            header.CheckBoxTransparentColor = System.Drawing.Color.Empty;
            header.CollapseExpandImage = null;
            header.CollapseExpandImageCount = 2;
            header.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
            header.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
            header.ColumnImage = null;
            header.ColumnImageCount = 1;
            header.ColumnImageCountEx = 1;
            header.ColumnImageEx = null;
            header.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
            header.Custom = false;
            header.Disabled = false;
            header.HasCheckBox = false;
            header.HasMultiLineText = false;
            header.HasRadioButton = false;
            header.HdrColumnImageCount = 1;
            header.HdrImageIndex = 0;
            header.HeaderImage = null;
            header.Hidden = false;
            header.ImageOffset = 4;
            header.IntegralHeight = false;
            header.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
            header.LinkColor = System.Drawing.Color.Blue;
            header.LinkLabel = false;
            header.RadioButtonImage = null;
            header.RadioButtonImageCount = 6;
            header.RadioButtonTransparentColor = System.Drawing.Color.Empty;
            header.Selected = false;
            header.SortOrder = sortOrder;
            header.TagEx = null;
            resources.ApplyResources(header, name);
            header.TextBoxType = VMware.CustomControls.TextBoxType.None;
            header.TextEx = "";
            header.TextWrap = false;
            header.ToolTip = null;
            header.TransparentColor = System.Drawing.Color.Empty;
            header.ValidateValue = false;
            header.WidthEx = width;
        }

        /// <summary>
        /// Builds a three-row table: the refresh bar with the waiting animation, the upper list
        /// panel, and the lower list panel. Only the lower list gets the Forget menu. Layout is
        /// suspended while the controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENRATECDatastores));
            this.panel3 = new System.Windows.Forms.Panel();
            this.lleRefresh = new VMware.CustomControls.LinkLabelEx();
            this.label1 = new System.Windows.Forms.Label();
            this.iaWaiting = new VpxClientCommon.ImageAnimator();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblNoItemOnline = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lveOnlineDS = new VMware.CustomControls.ListViewEx();
            this.columnHeaderEx1 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx2 = new VMware.CustomControls.ColumnHeaderEx();
            this.cheOnDsStatus = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx4 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx5 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx6 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx7 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx8 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx9 = new VMware.CustomControls.ColumnHeaderEx();
            this.lveOfflineDS = new VMware.CustomControls.ListViewEx();
            this.columnHeaderEx10 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx11 = new VMware.CustomControls.ColumnHeaderEx();
            this.columnHeaderEx15 = new VMware.CustomControls.ColumnHeaderEx();
            this.cmsLveOnlineDS = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiForget = new System.Windows.Forms.ToolStripMenuItem();
            this.lblNoItemUnconnect = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.cmsLveOnlineDS.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.lleRefresh);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.iaWaiting);
            this.panel3.Name = "panel3";
            // 
            // lleRefresh
            // 
            resources.ApplyResources(this.lleRefresh, "lleRefresh");
            this.lleRefresh.Name = "lleRefresh";
            this.lleRefresh.TabStop = true;
            this.lleRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lleRefresh_LinkClicked);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // iaWaiting
            // 
            resources.ApplyResources(this.iaWaiting, "iaWaiting");
            this.iaWaiting.DitherOffset = 1;
            this.iaWaiting.FrameWidth = 16;
            this.iaWaiting.Image = Resources.waiting;
            this.iaWaiting.Name = "iaWaiting";
            this.iaWaiting.NumFrames = 7;
            this.iaWaiting.TimerInterval = 100;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.lblNoItemOnline);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.lveOnlineDS);
            this.panel1.Name = "panel1";
            // 
            // lblNoItemOnline
            // 
            resources.ApplyResources(this.lblNoItemOnline, "lblNoItemOnline");
            this.lblNoItemOnline.ForeColor = System.Drawing.Color.DarkGray;
            this.lblNoItemOnline.Name = "lblNoItemOnline";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lveOnlineDS
            // 
            SetupDatastoreListView(resources, this.lveOnlineDS, "lveOnlineDS", new VMware.CustomControls.ColumnHeaderEx[] {
                this.columnHeaderEx1,
                this.columnHeaderEx2,
                this.cheOnDsStatus,
                this.columnHeaderEx4,
                this.columnHeaderEx5,
                this.columnHeaderEx6,
                this.columnHeaderEx7,
                this.columnHeaderEx8,
                this.columnHeaderEx9});
            this.lveOnlineDS.ForeColor = System.Drawing.Color.Gray;
            // 
            // online columns
            // 
            SetupColumnHeader(resources, this.columnHeaderEx1, "columnHeaderEx1", System.Windows.Forms.SortOrder.Ascending, 153);
            SetupColumnHeader(resources, this.columnHeaderEx2, "columnHeaderEx2", System.Windows.Forms.SortOrder.None, 123);
            SetupColumnHeader(resources, this.cheOnDsStatus, "cheOnDsStatus", System.Windows.Forms.SortOrder.None, 86);
            SetupColumnHeader(resources, this.columnHeaderEx4, "columnHeaderEx4", System.Windows.Forms.SortOrder.None, 136);
            SetupColumnHeader(resources, this.columnHeaderEx5, "columnHeaderEx5", System.Windows.Forms.SortOrder.None, 117);
            SetupColumnHeader(resources, this.columnHeaderEx6, "columnHeaderEx6", System.Windows.Forms.SortOrder.None, 53);
            SetupColumnHeader(resources, this.columnHeaderEx7, "columnHeaderEx7", System.Windows.Forms.SortOrder.None, 102);
            SetupColumnHeader(resources, this.columnHeaderEx8, "columnHeaderEx8", System.Windows.Forms.SortOrder.None, 70);
            SetupColumnHeader(resources, this.columnHeaderEx9, "columnHeaderEx9", System.Windows.Forms.SortOrder.None, 73);
            // 
            // lveOfflineDS
            // 
            SetupDatastoreListView(resources, this.lveOfflineDS, "lveOfflineDS", new VMware.CustomControls.ColumnHeaderEx[] {
                this.columnHeaderEx10,
                this.columnHeaderEx11,
                this.columnHeaderEx15});
            this.lveOfflineDS.ContextMenuStrip = this.cmsLveOnlineDS;
            // 
            // offline columns
            // 
            SetupColumnHeader(resources, this.columnHeaderEx10, "columnHeaderEx10", System.Windows.Forms.SortOrder.Ascending, 153);
            SetupColumnHeader(resources, this.columnHeaderEx11, "columnHeaderEx11", System.Windows.Forms.SortOrder.None, 121);
            SetupColumnHeader(resources, this.columnHeaderEx15, "columnHeaderEx15", System.Windows.Forms.SortOrder.None, 55);
            // 
            // cmsLveOnlineDS
            // 
            resources.ApplyResources(this.cmsLveOnlineDS, "cmsLveOnlineDS");
            this.cmsLveOnlineDS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.tsmiForget});
            this.cmsLveOnlineDS.Name = "cmsLveOnlineDS";
            this.cmsLveOnlineDS.Opening += new System.ComponentModel.CancelEventHandler(this.cmsLveOnlineDS_Opening);
            // 
            // tsmiForget
            // 
            resources.ApplyResources(this.tsmiForget, "tsmiForget");
            this.tsmiForget.Name = "tsmiForget";
            this.tsmiForget.Click += new System.EventHandler(this.tsmiForget_Click);
            // 
            // lblNoItemUnconnect
            // 
            resources.ApplyResources(this.lblNoItemUnconnect, "lblNoItemUnconnect");
            this.lblNoItemUnconnect.ForeColor = System.Drawing.Color.DarkGray;
            this.lblNoItemUnconnect.Name = "lblNoItemUnconnect";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel3, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.lblNoItemUnconnect);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.lveOfflineDS);
            this.panel2.Name = "panel2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ZENRATECDatastores
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ZENRATECDatastores";
            this.Load += new System.EventHandler(this.ZENRATECDatastores_Load);
            this.VisibleChanged += new System.EventHandler(this.ZENRATECDatastores_VisibleChanged);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.cmsLveOnlineDS.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
