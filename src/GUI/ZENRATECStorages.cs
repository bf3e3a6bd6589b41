/*
 * Shows the devices held by the plugin controller in a grid with hostname, server, model,
 * firmware, status, free capacity and protocol columns, and lets the user add, remove,
 * reconfigure, import, export and open a device's web page. A full reload fills every row with
 * "updating" placeholders, then starts one BackgroundWorker per device to fetch its data; each
 * completion handler fills its row or marks it N/A. Rows are found by the serial number stored as
 * TagRow on the Server cell's TextObject. While _bgws is non-null a reload is running, which
 * blocks further reloads and the context menu. Observer notifications update or add a single row,
 * or fall back to a full reload.
 */
namespace ZENRATEC.VSClient.GUI {
  using System;
  using System.Timers;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Text;
  using System.Windows.Forms;
  using VMware.CustomControls;
  using ZENRATEC.VSClient.Util.NAS;
  using ZENRATEC.VSClient.Strings;
  using ZENRATEC.VSClient.Util.Controller;
  using ZENRATEC.VSClient.DesignPattern.Observer;
  using ZENRATEC.VSClient.Util.Unit;
  using VpxClientCommon;
  using VpxClientCommon.Localization;
  using ZENRATEC.VSClient.Util;
  using ZENRATEC.VSClient.GUI.Storages;

  public class ZENRATECStorages : UserControl,
    Observer {
    /// <summary>
    /// Holds one worker per serial number during a full reload and is null otherwise; Reload and
    /// the context menu treat non-null as busy.
    /// </summary>
    private Dictionary<string, BackgroundWorker> _bgws;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label lblNoItem;
    private VMware.CustomControls.LinkLabelEx lleImportSettings;
    private VMware.CustomControls.LinkLabelEx lleExportSettings;
    private VMware.CustomControls.LinkLabelEx lleRefresh;
    private System.Windows.Forms.ToolStripMenuItem tsmiProtocols;
    private System.Windows.Forms.ToolStripMenuItem tsmiOpenWeb;
    private System.Windows.Forms.ToolStripMenuItem tsmiRemove;
    private System.Windows.Forms.ToolStripMenuItem tsmiSetCredentials;
    private System.Windows.Forms.ContextMenuStrip cmsLvStorages;
    private VMware.CustomControls.ColumnHeaderEx columnHeaderEx7;
    private VMware.CustomControls.ColumnHeaderEx columnHeaderEx6;
    private VMware.CustomControls.ColumnHeaderEx chStatus;
    private VMware.CustomControls.ColumnHeaderEx chFirmware;
    private VMware.CustomControls.ColumnHeaderEx columnHeaderEx4;
    private VMware.CustomControls.ColumnHeaderEx columnHeaderEx3;
    private VMware.CustomControls.ColumnHeaderEx chNAS;
    private VMware.CustomControls.LinkLabelEx lleAddNAS;
    private VpxClientCommon.ImageAnimator iaWaiting;
    private VMware.CustomControls.ListViewEx lvQStorages;
    private System.Windows.Forms.Label label1;

    /// <summary>
    /// Values are indexes into the chFirmware images, so they must follow the order in which the
    /// constructor adds them.
    /// </summary>
    private enum FIRMWARE_ICON {
      NoInfo = 0,
      UpToDate = 1,
      NewAvailable = 2,
      UpDating = 3,
    }

    /// <summary>
    /// Sub-item indexes of a row; Hostname to Protocols match the seven columns added in
    /// InitializeComponent, in the same order.
    /// </summary>
    private enum NAS_GRID_FIELDS {
      Hostname = 0,
      Server = 1,
      ModelName = 2,
      Firmware = 3,
      Status = 4,
      FreeCapacity = 5,
      Protocols = 6,
      All = 7,
    }

    /// <summary>
    /// Values are indexes into the chStatus images, so they must follow the order in which the
    /// constructor adds them (Ok, Warning, Error, Connecting, Not_found).
    /// </summary>
    private enum STATUS_ICON {
      OK = 0,
      Warning = 1,
      Error = 2,
      Connecting = 3,
      NotFound = 4,
      All = 5,
    }

    /// <summary>
    /// The order of the AddColumnImage calls sets each image's index, which FIRMWARE_ICON and
    /// STATUS_ICON rely on; reordering them shows the wrong icons.
    /// </summary>
    public ZENRATECStorages() {
      InitializeComponent();
      chFirmware.AddColumnImage(Resource.GetImage("icons/status-unknown"));
      chFirmware.AddColumnImage(Resource.GetImage("icons/status-green"));
      chFirmware.AddColumnImage(Resource.GetImage("icons/status-yellow"));
      chFirmware.AddColumnImage(Resource.GetImage("icons/info"));

      chStatus.AddColumnImage(Properties.Resources.Ok);
      chStatus.AddColumnImage(Properties.Resources.Warning);
      chStatus.AddColumnImage(Properties.Resources.Error);
      chStatus.AddColumnImage(Properties.Resources.Connecting);
      chStatus.AddColumnImage(Properties.Resources.Not_found);
    }

    #region LoadHandler
    /// <summary>
    /// The grid is first filled when the control loads.
    /// </summary>
    private void ZENRATECStorages_Load(object sender, EventArgs e) {
      Reload();
    }
    #endregion LoadHandler

    #region LinkLabelClickHandler
    private void lleRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      Reload();
    }

    /// <summary>
    /// AddNas calls the delegate with the new device. The delegate adds a placeholder row keyed by
    /// serial number and fills it right away. If NFS or iSCSI is disabled, it also opens the
    /// protocol settings dialog, whose own callback refreshes the same row.
    /// </summary>
    private void lleAddNAS_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      AddNas.AddNasDelegate addNasCallback = delegate(Nas nas) {
        System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem("nas");
        ItemInfo info = new ItemInfo();
        info.Style = ItemStyle.Default;
        item.Tag = info;

        lvQStorages.Items.Add(item);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Hostname, StringTable.GetString("MAIN_APP_STATUS_updating"));
        TextObject textObj = lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Server, StringTable.GetString("MAIN_APP_STATUS_updating"));
        textObj.TagRow = nas.SerialNumber;
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.ModelName, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Firmware, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddSubItemEx(item, null, StringTable.GetString("MAIN_APP_STATUS_updating"), null, (int)NAS_GRID_FIELDS.Status, (int)STATUS_ICON.Connecting);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.FreeCapacity, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Protocols, StringTable.GetString("MAIN_APP_STATUS_updating"));

        if (!nas.NfsProtocolEnabled || !nas.IscsiProtocolEnabled) {
          NasSettings.SetNasDelegate setNasCallback = delegate(Nas ns) {
            this.modifyQStoragesItem(item, ns);
          };
          NasSettings nasSettings = new NasSettings(setNasCallback);
          nasSettings.ShowSettingDialog(this, nas);
        }

        this.modifyQStoragesItem(item, nas);

        this.lblNoItem.Visible = false;
      };

      AddNas frmAddNas = new AddNas(addNasCallback);
      frmAddNas.ShowAddDialog(this);
    }

    /// <summary>
    /// Reloads only when ImportDatabase reports success, so a cancelled or failed import leaves the
    /// grid as it is.
    /// </summary>
    private void lleImportSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      bool imported = PluginCtrl.GetInstance().ImportDatabase();
      if (!imported) {
        return;
      }

      this.Reload();
    }

    private void lleExportSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      PluginCtrl.GetInstance().ExportDatabase();
    }
    #endregion LinkLabelClickHandler

    #region MenuClickHandler
    /// <summary>
    /// Reuses the AddNas form as an edit dialog with no callback and scanning disabled; only an OK
    /// or Yes result triggers a full reload.
    /// </summary>
    private void tsmiSetCredentials_Click(object sender, EventArgs e) {
      Nas nas = GetSelectedNasInGrid();
      if (nas == null) {
        return;
      }

      AddNas frmAddNas = new AddNas(null);
      frmAddNas.EnableNasScanBtn = false;
      DialogResult retDlgRes = frmAddNas.ShowSettingDialog(this, nas);
      if (retDlgRes == DialogResult.OK || retDlgRes == DialogResult.Yes) {
        Reload();
      }
    }

    /// <summary>
    /// After the user confirms, the device is removed from the controller, then its row, then the
    /// database is written. SelectedItems[0] is the row that GetSelectedNasInGrid resolved, since
    /// that method returns null when nothing is selected. The empty-list label shows again when the
    /// last row goes.
    /// </summary>
    private void tsmiRemove_Click(object sender, EventArgs e) {
      Nas nas = GetSelectedNasInGrid();
      if (nas == null) {
        return;
      }

      DialogResult dlgRet = MessageBox.Show(StringTable.GetString("MAIN_APP_MSG_confirm_remove"),
                                            StringTable.GetString("MAIN_APP_MSG_confirm_remove_title"),
                                            MessageBoxButtons.YesNo);
      if (dlgRet != DialogResult.Yes) {
        return;
      }

      PluginCtrl.GetInstance().RemoveNas(nas.SerialNumber);
      lvQStorages.Items.Remove(lvQStorages.SelectedItems[0]);
      PluginCtrl.GetInstance().WriteToDatabase();

      if (lvQStorages.Items.Count == 0) {
        lblNoItem.Visible = true;
      }
    }

    private void tsmiOpenWeb_Click(object sender, EventArgs e) {
      Nas nas = GetSelectedNasInGrid();
      if (nas == null) {
        return;
      }

      if (nas.ProtocolType == NasUtil.PROTOCOL_TYPE.HTTPS) {
        System.Diagnostics.Process.Start("https://" + nas.Server + ":" + nas.Port);
      }
      else {
        System.Diagnostics.Process.Start("http://" + nas.Server + ":" + nas.Port);
      }
    }

    /// <summary>
    /// The row is found before the dialog opens so the callback can refresh it with the edited
    /// device.
    /// </summary>
    private void tsmiProtocols_Click(object sender, EventArgs e) {
      Nas nas = GetSelectedNasInGrid();
      if (nas == null) {
        return;
      }

      System.Windows.Forms.ListViewItem item = GetNasInGrid(nas);
      NasSettings.SetNasDelegate callback = delegate(Nas ns) {
        this.modifyQStoragesItem(item, ns);
      };

      NasSettings nasSettings = new NasSettings(callback);
      nasSettings.ShowSettingDialog(this, nas);
    }

    /// <summary>
    /// Cancels the menu when no row is selected, because every item acts on the selection, and also
    /// during a full reload, whose rows are still placeholders.
    /// </summary>
    private void cmsLvStorages_Opening(object sender, CancelEventArgs e) {
      if (lvQStorages.SelectedItems.Count < 1) {
        e.Cancel = true;
        return;
      }

      //full refreshing
      if (_bgws != null) {
        e.Cancel = true;
      }
    }
    #endregion

    /// <summary>
    /// Observer's function.
    /// When someone adds/deletes a zenratec server, or changes its settings, 
    /// we will receive that zenratec server entity in arg.
    /// </summary>
    public void Update(Nas nas) {
      // Called for an added or changed device. The row is found by serial number; if none exists,
      // a placeholder row is created and the empty label hidden. The row is then filled from the
      // device either way.
      System.Windows.Forms.ListViewItem item;

      int index = this.FindNasInGrid(nas);
      if (index < 0) {
        item = new System.Windows.Forms.ListViewItem("nas");
        ItemInfo info = new ItemInfo();
        info.Style = ItemStyle.Default;
        item.Tag = info;

        lvQStorages.Items.Add(item);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Hostname, StringTable.GetString("MAIN_APP_STATUS_updating"));

        TextObject textObj = lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Server, StringTable.GetString("MAIN_APP_STATUS_updating"));
        textObj.TagRow = nas.SerialNumber;

        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.ModelName, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Firmware, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddSubItemEx(item, null, StringTable.GetString("MAIN_APP_STATUS_updating"), null, (int)NAS_GRID_FIELDS.Status, (int)STATUS_ICON.Connecting);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.FreeCapacity, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Protocols, StringTable.GetString("MAIN_APP_STATUS_updating"));

        lblNoItem.Visible = false;
      }
      else {
        item = lvQStorages.Items[index];
      }

      this.modifyQStoragesItem(item, nas);
    }

    /// <summary>
    /// Any argument that is not a Nas, null included since "is" fails on null, triggers a full
    /// reload.
    /// </summary>
    public void Update(Object arg) {
      if (arg is Nas) {
        Update(arg as Nas);
      }
      else {
        Reload();
      }
    }

    /// <summary>
    /// Returns at once while an earlier reload's workers are still pending. Otherwise the list is
    /// cleared; with no devices only the empty label is shown.
    /// </summary>
    public void Reload() {
      if (_bgws != null) {
        return;
      }

      lvQStorages.Items.Clear();
      PluginCtrl ctrl = PluginCtrl.GetInstance();

      if (ctrl.NasList.Count == 0) {
        lblNoItem.Visible = true;
        return;
      }

      lblNoItem.Visible = false;
      ShowWaiting();
      // Serial numbers must be unique, because Dictionary.Add throws on a key that is already
      // present.
      _bgws = new Dictionary<string, BackgroundWorker>();

      // All placeholder rows are created before any worker starts, so GetNasInGrid in each
      // completion handler can find its row.
      foreach (Nas nas in ctrl.NasList) {
        System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem("nas");
        ItemInfo info = new ItemInfo();
        info.Style = ItemStyle.Default;
        item.Tag = info;

        lvQStorages.Items.Add(item);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Hostname, StringTable.GetString("MAIN_APP_STATUS_updating"));
        TextObject textObj = lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Server, StringTable.GetString("MAIN_APP_STATUS_updating"));
        textObj.TagRow = nas.SerialNumber;
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.ModelName, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Firmware, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddSubItemEx(item, null, StringTable.GetString("MAIN_APP_STATUS_updating"), null, (int)NAS_GRID_FIELDS.Status, (int)STATUS_ICON.Connecting);
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.FreeCapacity, StringTable.GetString("MAIN_APP_STATUS_updating"));
        lvQStorages.AddTextSubItem(item, null, (int)NAS_GRID_FIELDS.Protocols, StringTable.GetString("MAIN_APP_STATUS_updating"));
      }

      // The completion handlers count finished workers up to this total; the last one hides the
      // animation and clears _bgws.
      int nasNum = ctrl.NasList.Count;
      int nasCount = 0;

      foreach (Nas nas in ctrl.NasList) {
        //begin thread to init util
        BackgroundWorker bgw = new BackgroundWorker();
        _bgws.Add(nas.SerialNumber, bgw);
        bgw.WorkerReportsProgress = false;//disable progress reporting
        // Runs off the UI thread, so it touches only the device and not the grid. The lock keeps
        // initialisation and the info fetch for one device together. A failed InitUtil or an
        // exception cancels the work, and the completion handler still runs.
        bgw.DoWork += delegate(Object source, DoWorkEventArgs args) {
          try {
            // Clear cache before get all information from NAS
            nas.ClearCache();
            lock (nas) {
              if (!nas.InitUtil()) {
                args.Cancel = true;
                return;
              }
              nas.GetCommonInfo();
              Object status = nas.Status;
            }
          }
          catch (Exception) {
            // RunWorkerCompleted removes the worker from _bgws on the UI thread.
            args.Cancel = true;
          }
        };

        // BackgroundWorker raises this on the thread that started it, the UI thread here, so the
        // grid, nasCount and _bgws are changed without locking.
        bgw.RunWorkerCompleted += delegate(Object source, RunWorkerCompletedEventArgs args) {
          try {
            // Counted first so that every worker is counted, even if a later step returns early or
            // throws; finally still runs after the return below.
            nasCount++;

            // Get the ListviewItem by nas.SerialNumber
            System.Windows.Forms.ListViewItem item = GetNasInGrid(nas);

            if (item == null) {
              return;
            }

            // Re-init NasUtil if in cache isn't authentication
            if (nas.InitUtil()) {
              modifyQStoragesItem(item, nas);
            }

            // If the Server cell still shows the placeholder, the row was never filled, so it is
            // marked invalid and every column shows N/A with the NotFound icon. Only the server
            // address is kept, so the user can still tell which device it is.
            string subItemText = item.SubItems[(int)NAS_GRID_FIELDS.Server].Text;
            if (subItemText == StringTable.GetString("MAIN_APP_STATUS_updating")) {
              string serialNumber = (string)((TextObject)item.SubItems[(int)NAS_GRID_FIELDS.Server].Tag).TagRow;

              ItemInfo info = (ItemInfo)item.Tag;
              info.Style = ItemStyle.Invalid;

              this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Hostname], "N/A");
              this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Server], nas.Server);
              this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.ModelName], "N/A");
              this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Firmware], "N/A", (int)FIRMWARE_ICON.NoInfo);
              this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Status], "N/A", (int)STATUS_ICON.NotFound);
              this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.FreeCapacity], "N/A");
              this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Protocols], "N/A");
            }
          }
          catch (Exception e) {
            e.ToString();
          }
          finally {
            // The worker is taken out of _bgws whether it succeeded or not.
            if (_bgws.ContainsKey(nas.SerialNumber)) {
              _bgws.Remove(nas.SerialNumber);
            }

            // For example, with 3 devices the third completion makes nasCount 3, which hides the
            // animation and sets _bgws to null, allowing Reload again.
            if (nasCount == nasNum) {
              HideWaiting();
              _bgws = null;
            }
          }
        };

        bgw.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Linear scan comparing each row's serial number; returns -1 when no row matches.
    /// </summary>
    private int FindNasInGrid(Nas nas) {
      for (int i = 0; i < lvQStorages.Items.Count; i++) {
        string text = (string)((TextObject)lvQStorages.Items[i].SubItems[(int)NAS_GRID_FIELDS.Server].Tag).TagRow;

        if (text == nas.SerialNumber) {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Same lookup as FindNasInGrid but returns the row itself, or null when none matches.
    /// </summary>
    private System.Windows.Forms.ListViewItem GetNasInGrid(Nas nas) {
      for (int i = 0; i < lvQStorages.Items.Count; i++) {
        string text = (string)((TextObject)lvQStorages.Items[i].SubItems[(int)NAS_GRID_FIELDS.Server].Tag).TagRow;

        if (text == nas.SerialNumber) {
          return lvQStorages.Items[i];
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null when nothing is selected. Otherwise the row's serial number is used to get the
    /// device from the controller, so menu actions work on the controller's object rather than grid
    /// text.
    /// </summary>
    private Nas GetSelectedNasInGrid() {
      if (lvQStorages.SelectedItems.Count < 1) {
        return null;
      }

      string serialNumber = (string)((TextObject)lvQStorages.SelectedItems[0].SubItems[(int)NAS_GRID_FIELDS.Server].Tag).TagRow;

      PluginCtrl ctrl = PluginCtrl.GetInstance();
      return ctrl.GetNas(serialNumber);
    }

    /// <summary>
    /// Writes every column of the row from the device, sets the row style from its status, and
    /// repaints the list.
    /// </summary>
    private void modifyQStoragesItem(System.Windows.Forms.ListViewItem item, Nas nas) {
      // Marks the device as DHCP when one of its interfaces has the server's IPv4 address and is
      // not fixed. This loop only ever sets bDHCP to true.
      foreach (NetworkInterface nic in nas.NetworkInterfaceList) {
        if (nas.Server == nic.IpV4 && !nic.IsFixed) {
          nas.bDHCP = true;
          break;
        }
      }

      this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Hostname], nas.Hostname);
      if (nas.bDHCP) {
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Server], nas.Server + " (Not Fixed IP)");
      }
      else {
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Server], nas.Server);
      }

      this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.ModelName], nas.ModelName);

      // The capacity text starts as "<free> (0%)", which is kept when TotalCapacity is not
      // positive; that guard also keeps a zero total out of the division.
      if (nas.Status != NasUtil.NAS_STATUS.UnknownError) {
        string capacityText = string.Format("{0} (0%)", UnitUtil.ConvertToCapacityString(nas.FreeCapacity));
        if (nas.TotalCapacity > 0) {
          // The format multiplies by 100 and keeps one decimal. A ratio of 0.25 gives "25.0%", and
          // one under 0.0005 rounds to "0.0%", which is shortened to "0%".
          string percentText = string.Format("{0:##0.0%}", nas.FreeCapacity / nas.TotalCapacity);
          if (percentText == "0.0%") {
            percentText = "0%";
          }
          capacityText = string.Format("{0} ({1})", UnitUtil.ConvertToCapacityString(nas.FreeCapacity), percentText);
        }
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.FreeCapacity], capacityText);
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Protocols], UnitUtil.ConvertToProtocolEnabledString(nas.IscsiProtocolEnabled, nas.NfsProtocolEnabled));
      }
      else {
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.FreeCapacity], "N/A");
        this.modifySubItemText(item.SubItems[(int)NAS_GRID_FIELDS.Protocols], "N/A");
      }

      // Warning and OK keep the default row style. Error, UnknownError and any other value mark
      // the row Invalid, and the last two use the NotFound icon.
      switch (nas.Status) {
        case NasUtil.NAS_STATUS.Warning:
          ((ItemInfo)item.Tag).Style = ItemStyle.Default;
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Status], StringTable.GetString("MAIN_APP_STATUS_warning"), (int)STATUS_ICON.Warning);
          break;
        case NasUtil.NAS_STATUS.Error:
          ((ItemInfo)item.Tag).Style = ItemStyle.Invalid;
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Status], StringTable.GetString("MAIN_APP_STATUS_error"), (int)STATUS_ICON.Error);
          break;
        case NasUtil.NAS_STATUS.OK:
          ((ItemInfo)item.Tag).Style = ItemStyle.Default;
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Status], StringTable.GetString("MAIN_APP_STATUS_normal"), (int)STATUS_ICON.OK);
          break;
        case NasUtil.NAS_STATUS.UnknownError:
        default:
          ((ItemInfo)item.Tag).Style = ItemStyle.Invalid;
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Status], StringTable.GetString("MAIN_APP_STATUS_unknown"), (int)STATUS_ICON.NotFound);
          break;
      }

      TextObject firmwareObj = (TextObject)item.SubItems[(int)NAS_GRID_FIELDS.Firmware].Tag;
      // Only NewAvailable and UpToDate get their own icons; any other firmware state shows the
      // version with the NoInfo icon.
      switch (nas.FwState) {
        case NasUtil.NAS_FW_STATE.NewAvailable:
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Firmware], nas.FwVersion, (int)FIRMWARE_ICON.NewAvailable);
          break;
        case NasUtil.NAS_FW_STATE.UpToDate:
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Firmware], nas.FwVersion, (int)FIRMWARE_ICON.UpToDate);
          break;
        default:
          this.modifySubItemTextAndImage(item.SubItems[(int)NAS_GRID_FIELDS.Firmware], nas.FwVersion, (int)FIRMWARE_ICON.NoInfo);
          firmwareObj.ImageIndex = (int)FIRMWARE_ICON.NoInfo;
          break;
      }

      lvQStorages.Refresh();
    }

    /// <summary>
    /// Keeps the sub-item's Text and its TextObject's text list in sync; the cast expects Tag to
    /// hold the TextObject that the row-building code set there.
    /// </summary>
    private void modifySubItemText(System.Windows.Forms.ListViewItem.ListViewSubItem item, string text) {
      item.Text = text;

      TextObject textObj = (TextObject)item.Tag;
      textObj.ClearTextList();
      textObj.Add(text);
    }

    /// <summary>
    /// Changes only the icon index, leaving the text as it is.
    /// </summary>
    private void modifySubItemImage(System.Windows.Forms.ListViewItem.ListViewSubItem item, int imageIndex) {
      TextObject textObj = (TextObject)item.Tag;
      textObj.ImageIndex = imageIndex;
    }

    /// <summary>
    /// Like modifySubItemText, but also sets the icon index within the column's image list.
    /// </summary>
    private void modifySubItemTextAndImage(System.Windows.Forms.ListViewItem.ListViewSubItem item, string text, int imageIndex) {
      item.Text = text;

      TextObject textObj = (TextObject)item.Tag;
      textObj.ClearTextList();
      textObj.Add(text);
      textObj.ImageIndex = imageIndex;
    }

    /// <summary>
    /// A null worker counts as not busy.
    /// </summary>
    protected bool isBusy(BackgroundWorker bgWorker) {
      if (bgWorker == null) {
        return false;
      }

      return bgWorker.IsBusy;
    }

    #region Waiting Animator
    /// <summary>
    /// Only Refresh and Add are disabled during a full reload; Import and Export stay enabled.
    /// </summary>
    protected void ShowWaiting() {
      lleRefresh.Enabled = false;
      lleAddNAS.Enabled = false;

      iaWaiting.Start();
      iaWaiting.Visible = true;
    }

    /// <summary>
    /// Reverses ShowWaiting; called by the last completion handler of a reload.
    /// </summary>
    protected void HideWaiting() {
      lleRefresh.Enabled = true;
      lleAddNAS.Enabled = true;

      iaWaiting.Stop();
      iaWaiting.Visible = false;
    }
    #endregion

    /// <summary>
    /// Releases the designer container, which owns the context menu, then the base control.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Adds the seven columns in the order that NAS_GRID_FIELDS indexes. It assigns the context
    /// menu whose Opening handler guards selection and reloads, and wires each link and menu item
    /// to its handler.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENRATECStorages));
      this.lblNoItem = new System.Windows.Forms.Label();
      this.lleImportSettings = new VMware.CustomControls.LinkLabelEx();
      this.lleExportSettings = new VMware.CustomControls.LinkLabelEx();
      this.lleRefresh = new VMware.CustomControls.LinkLabelEx();
      this.tsmiProtocols = new System.Windows.Forms.ToolStripMenuItem();
      this.tsmiOpenWeb = new System.Windows.Forms.ToolStripMenuItem();
      this.tsmiRemove = new System.Windows.Forms.ToolStripMenuItem();
      this.tsmiSetCredentials = new System.Windows.Forms.ToolStripMenuItem();
      this.cmsLvStorages = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.columnHeaderEx7 = new VMware.CustomControls.ColumnHeaderEx();
      this.columnHeaderEx6 = new VMware.CustomControls.ColumnHeaderEx();
      this.chStatus = new VMware.CustomControls.ColumnHeaderEx();
      this.chFirmware = new VMware.CustomControls.ColumnHeaderEx();
      this.columnHeaderEx4 = new VMware.CustomControls.ColumnHeaderEx();
      this.columnHeaderEx3 = new VMware.CustomControls.ColumnHeaderEx();
      this.chNAS = new VMware.CustomControls.ColumnHeaderEx();
      this.lleAddNAS = new VMware.CustomControls.LinkLabelEx();
      this.iaWaiting = new VpxClientCommon.ImageAnimator();
      this.lvQStorages = new VMware.CustomControls.ListViewEx();
      this.label1 = new System.Windows.Forms.Label();
      this.cmsLvStorages.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblNoItem
      // 
      resources.ApplyResources(this.lblNoItem, "lblNoItem");
      this.lblNoItem.ForeColor = System.Drawing.Color.DarkGray;
      this.lblNoItem.Name = "lblNoItem";
      // 
      // lleImportSettings
      // 
      resources.ApplyResources(this.lleImportSettings, "lleImportSettings");
      this.lleImportSettings.Name = "lleImportSettings";
      this.lleImportSettings.TabStop = true;
      this.lleImportSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lleImportSettings_LinkClicked);
      // 
      // lleExportSettings
      // 
      resources.ApplyResources(this.lleExportSettings, "lleExportSettings");
      this.lleExportSettings.Name = "lleExportSettings";
      this.lleExportSettings.TabStop = true;
      this.lleExportSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lleExportSettings_LinkClicked);
      // 
      // lleRefresh
      // 
      resources.ApplyResources(this.lleRefresh, "lleRefresh");
      this.lleRefresh.Name = "lleRefresh";
      this.lleRefresh.TabStop = true;
      this.lleRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lleRefresh_LinkClicked);
      // 
      // tsmiProtocols
      // 
      resources.ApplyResources(this.tsmiProtocols, "tsmiProtocols");
      this.tsmiProtocols.Name = "tsmiProtocols";
      this.tsmiProtocols.Click += new System.EventHandler(this.tsmiProtocols_Click);
      // 
      // tsmiOpenWeb
      // 
      resources.ApplyResources(this.tsmiOpenWeb, "tsmiOpenWeb");
      this.tsmiOpenWeb.Name = "tsmiOpenWeb";
      this.tsmiOpenWeb.Click += new System.EventHandler(this.tsmiOpenWeb_Click);
      // 
      // tsmiRemove
      // 
      resources.ApplyResources(this.tsmiRemove, "tsmiRemove");
      this.tsmiRemove.Name = "tsmiRemove";
      this.tsmiRemove.Click += new System.EventHandler(this.tsmiRemove_Click);
      // 
      // tsmiSetCredentials
      // 
      resources.ApplyResources(this.tsmiSetCredentials, "tsmiSetCredentials");
      this.tsmiSetCredentials.Name = "tsmiSetCredentials";
      this.tsmiSetCredentials.Click += new System.EventHandler(this.tsmiSetCredentials_Click);
      // 
      // cmsLvStorages
      // 
      resources.ApplyResources(this.cmsLvStorages, "cmsLvStorages");
      this.cmsLvStorages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSetCredentials,
            this.tsmiRemove,
            this.tsmiOpenWeb,
            this.tsmiProtocols});
      this.cmsLvStorages.Name = "contextMenuStrip1";
      this.cmsLvStorages.Opening += new System.ComponentModel.CancelEventHandler(this.cmsLvStorages_Opening);
      // 
      // columnHeaderEx7
      // 
      this.columnHeaderEx7.AllowDuplicateText = true;
      this.columnHeaderEx7.AntiAliasedText = false;
      this.columnHeaderEx7.CanCollapseExpand = false;
      this.columnHeaderEx7.CanDisposeFont = true;
      this.columnHeaderEx7.CanDrag = true;
      this.columnHeaderEx7.CanEdit = false;
      this.columnHeaderEx7.CanEditMultiSelect = false;
      this.columnHeaderEx7.CanResize = true;
      this.columnHeaderEx7.CanShowHide = true;
      this.columnHeaderEx7.CanSort = true;
      this.columnHeaderEx7.CheckBoxImage = null;
      this.columnHeaderEx7.CheckBoxImageCount = 5;
      this.columnHeaderEx7.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.columnHeaderEx7.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx7.CollapseExpandImage = null;
      this.columnHeaderEx7.CollapseExpandImageCount = 2;
      this.columnHeaderEx7.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx7.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.columnHeaderEx7.ColumnImage = null;
      this.columnHeaderEx7.ColumnImageCount = 1;
      this.columnHeaderEx7.ColumnImageCountEx = 1;
      this.columnHeaderEx7.ColumnImageEx = null;
      this.columnHeaderEx7.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.columnHeaderEx7.Custom = false;
      this.columnHeaderEx7.Disabled = false;
      this.columnHeaderEx7.HasCheckBox = false;
      this.columnHeaderEx7.HasMultiLineText = false;
      this.columnHeaderEx7.HasRadioButton = false;
      this.columnHeaderEx7.HdrColumnImageCount = 1;
      this.columnHeaderEx7.HdrImageIndex = 0;
      this.columnHeaderEx7.HeaderImage = null;
      this.columnHeaderEx7.Hidden = false;
      this.columnHeaderEx7.ImageOffset = 4;
      this.columnHeaderEx7.IntegralHeight = false;
      this.columnHeaderEx7.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.columnHeaderEx7.LinkColor = System.Drawing.Color.Blue;
      this.columnHeaderEx7.LinkLabel = false;
      this.columnHeaderEx7.RadioButtonImage = null;
      this.columnHeaderEx7.RadioButtonImageCount = 6;
      this.columnHeaderEx7.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx7.Selected = false;
      this.columnHeaderEx7.SortOrder = System.Windows.Forms.SortOrder.None;
      this.columnHeaderEx7.TagEx = null;
      resources.ApplyResources(this.columnHeaderEx7, "columnHeaderEx7");
      this.columnHeaderEx7.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.columnHeaderEx7.TextEx = "";
      this.columnHeaderEx7.TextWrap = false;
      this.columnHeaderEx7.ToolTip = null;
      this.columnHeaderEx7.TransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx7.ValidateValue = false;
      this.columnHeaderEx7.WidthEx = 88;
      // 
      // columnHeaderEx6
      // 
      this.columnHeaderEx6.AllowDuplicateText = true;
      this.columnHeaderEx6.AntiAliasedText = false;
      this.columnHeaderEx6.CanCollapseExpand = false;
      this.columnHeaderEx6.CanDisposeFont = true;
      this.columnHeaderEx6.CanDrag = true;
      this.columnHeaderEx6.CanEdit = false;
      this.columnHeaderEx6.CanEditMultiSelect = false;
      this.columnHeaderEx6.CanResize = true;
      this.columnHeaderEx6.CanShowHide = true;
      this.columnHeaderEx6.CanSort = true;
      this.columnHeaderEx6.CheckBoxImage = null;
      this.columnHeaderEx6.CheckBoxImageCount = 5;
      this.columnHeaderEx6.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.columnHeaderEx6.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx6.CollapseExpandImage = null;
      this.columnHeaderEx6.CollapseExpandImageCount = 2;
      this.columnHeaderEx6.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx6.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.columnHeaderEx6.ColumnImage = null;
      this.columnHeaderEx6.ColumnImageCount = 1;
      this.columnHeaderEx6.ColumnImageCountEx = 1;
      this.columnHeaderEx6.ColumnImageEx = null;
      this.columnHeaderEx6.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.columnHeaderEx6.Custom = false;
      this.columnHeaderEx6.Disabled = false;
      this.columnHeaderEx6.HasCheckBox = false;
      this.columnHeaderEx6.HasMultiLineText = false;
      this.columnHeaderEx6.HasRadioButton = false;
      this.columnHeaderEx6.HdrColumnImageCount = 1;
      this.columnHeaderEx6.HdrImageIndex = 0;
      this.columnHeaderEx6.HeaderImage = null;
      this.columnHeaderEx6.Hidden = false;
      this.columnHeaderEx6.ImageOffset = 4;
      this.columnHeaderEx6.IntegralHeight = false;
      this.columnHeaderEx6.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.columnHeaderEx6.LinkColor = System.Drawing.Color.Blue;
      this.columnHeaderEx6.LinkLabel = false;
      this.columnHeaderEx6.RadioButtonImage = null;
      this.columnHeaderEx6.RadioButtonImageCount = 6;
      this.columnHeaderEx6.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx6.Selected = false;
      this.columnHeaderEx6.SortOrder = System.Windows.Forms.SortOrder.None;
      this.columnHeaderEx6.TagEx = null;
      resources.ApplyResources(this.columnHeaderEx6, "columnHeaderEx6");
      this.columnHeaderEx6.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.columnHeaderEx6.TextEx = "";
      this.columnHeaderEx6.TextWrap = false;
      this.columnHeaderEx6.ToolTip = null;
      this.columnHeaderEx6.TransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx6.ValidateValue = false;
      this.columnHeaderEx6.WidthEx = 133;
      // 
      // chStatus
      // 
      this.chStatus.AllowDuplicateText = true;
      this.chStatus.AntiAliasedText = false;
      this.chStatus.CanCollapseExpand = false;
      this.chStatus.CanDisposeFont = true;
      this.chStatus.CanDrag = true;
      this.chStatus.CanEdit = false;
      this.chStatus.CanEditMultiSelect = false;
      this.chStatus.CanResize = true;
      this.chStatus.CanShowHide = true;
      this.chStatus.CanSort = true;
      this.chStatus.CheckBoxImage = null;
      this.chStatus.CheckBoxImageCount = 5;
      this.chStatus.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.chStatus.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.chStatus.CollapseExpandImage = null;
      this.chStatus.CollapseExpandImageCount = 2;
      this.chStatus.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.chStatus.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.chStatus.ColumnImage = null;
      this.chStatus.ColumnImageCount = 1;
      this.chStatus.ColumnImageCountEx = 1;
      this.chStatus.ColumnImageEx = null;
      this.chStatus.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.chStatus.Custom = false;
      this.chStatus.Disabled = false;
      this.chStatus.HasCheckBox = false;
      this.chStatus.HasMultiLineText = false;
      this.chStatus.HasRadioButton = false;
      this.chStatus.HdrColumnImageCount = 1;
      this.chStatus.HdrImageIndex = 0;
      this.chStatus.HeaderImage = null;
      this.chStatus.Hidden = false;
      this.chStatus.ImageOffset = 4;
      this.chStatus.IntegralHeight = false;
      this.chStatus.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.chStatus.LinkColor = System.Drawing.Color.Blue;
      this.chStatus.LinkLabel = false;
      this.chStatus.RadioButtonImage = null;
      this.chStatus.RadioButtonImageCount = 6;
      this.chStatus.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.chStatus.Selected = false;
      this.chStatus.SortOrder = System.Windows.Forms.SortOrder.None;
      this.chStatus.TagEx = null;
      resources.ApplyResources(this.chStatus, "chStatus");
      this.chStatus.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.chStatus.TextEx = "";
      this.chStatus.TextWrap = false;
      this.chStatus.ToolTip = null;
      this.chStatus.TransparentColor = System.Drawing.Color.Empty;
      this.chStatus.ValidateValue = false;
      this.chStatus.WidthEx = 124;
      // 
      // chFirmware
      // 
      this.chFirmware.AllowDuplicateText = true;
      this.chFirmware.AntiAliasedText = false;
      this.chFirmware.CanCollapseExpand = false;
      this.chFirmware.CanDisposeFont = true;
      this.chFirmware.CanDrag = true;
      this.chFirmware.CanEdit = false;
      this.chFirmware.CanEditMultiSelect = false;
      this.chFirmware.CanResize = true;
      this.chFirmware.CanShowHide = true;
      this.chFirmware.CanSort = true;
      this.chFirmware.CheckBoxImage = null;
      this.chFirmware.CheckBoxImageCount = 5;
      this.chFirmware.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.chFirmware.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.chFirmware.CollapseExpandImage = null;
      this.chFirmware.CollapseExpandImageCount = 2;
      this.chFirmware.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.chFirmware.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.chFirmware.ColumnImage = null;
      this.chFirmware.ColumnImageCount = 1;
      this.chFirmware.ColumnImageCountEx = 1;
      this.chFirmware.ColumnImageEx = null;
      this.chFirmware.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.chFirmware.Custom = false;
      this.chFirmware.Disabled = false;
      this.chFirmware.HasCheckBox = false;
      this.chFirmware.HasMultiLineText = false;
      this.chFirmware.HasRadioButton = false;
      this.chFirmware.HdrColumnImageCount = 1;
      this.chFirmware.HdrImageIndex = 0;
      this.chFirmware.HeaderImage = null;
      this.chFirmware.Hidden = false;
      this.chFirmware.ImageOffset = 4;
      this.chFirmware.IntegralHeight = false;
      this.chFirmware.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.chFirmware.LinkColor = System.Drawing.Color.Blue;
      this.chFirmware.LinkLabel = false;
      this.chFirmware.RadioButtonImage = null;
      this.chFirmware.RadioButtonImageCount = 6;
      this.chFirmware.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.chFirmware.Selected = false;
      this.chFirmware.SortOrder = System.Windows.Forms.SortOrder.None;
      this.chFirmware.TagEx = null;
      resources.ApplyResources(this.chFirmware, "chFirmware");
      this.chFirmware.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.chFirmware.TextEx = "";
      this.chFirmware.TextWrap = false;
      this.chFirmware.ToolTip = null;
      this.chFirmware.TransparentColor = System.Drawing.Color.Empty;
      this.chFirmware.ValidateValue = false;
      this.chFirmware.WidthEx = 87;
      // 
      // columnHeaderEx4
      // 
      this.columnHeaderEx4.AllowDuplicateText = true;
      this.columnHeaderEx4.AntiAliasedText = false;
      this.columnHeaderEx4.CanCollapseExpand = false;
      this.columnHeaderEx4.CanDisposeFont = true;
      this.columnHeaderEx4.CanDrag = true;
      this.columnHeaderEx4.CanEdit = false;
      this.columnHeaderEx4.CanEditMultiSelect = false;
      this.columnHeaderEx4.CanResize = true;
      this.columnHeaderEx4.CanShowHide = true;
      this.columnHeaderEx4.CanSort = true;
      this.columnHeaderEx4.CheckBoxImage = null;
      this.columnHeaderEx4.CheckBoxImageCount = 5;
      this.columnHeaderEx4.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.columnHeaderEx4.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx4.CollapseExpandImage = null;
      this.columnHeaderEx4.CollapseExpandImageCount = 2;
      this.columnHeaderEx4.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx4.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.columnHeaderEx4.ColumnImage = null;
      this.columnHeaderEx4.ColumnImageCount = 1;
      this.columnHeaderEx4.ColumnImageCountEx = 1;
      this.columnHeaderEx4.ColumnImageEx = null;
      this.columnHeaderEx4.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.columnHeaderEx4.Custom = false;
      this.columnHeaderEx4.Disabled = false;
      this.columnHeaderEx4.HasCheckBox = false;
      this.columnHeaderEx4.HasMultiLineText = false;
      this.columnHeaderEx4.HasRadioButton = false;
      this.columnHeaderEx4.HdrColumnImageCount = 1;
      this.columnHeaderEx4.HdrImageIndex = 0;
      this.columnHeaderEx4.HeaderImage = null;
      this.columnHeaderEx4.Hidden = false;
      this.columnHeaderEx4.ImageOffset = 4;
      this.columnHeaderEx4.IntegralHeight = false;
      this.columnHeaderEx4.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.columnHeaderEx4.LinkColor = System.Drawing.Color.Blue;
      this.columnHeaderEx4.LinkLabel = false;
      this.columnHeaderEx4.RadioButtonImage = null;
      this.columnHeaderEx4.RadioButtonImageCount = 6;
      this.columnHeaderEx4.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx4.Selected = false;
      this.columnHeaderEx4.SortOrder = System.Windows.Forms.SortOrder.None;
      this.columnHeaderEx4.TagEx = null;
      resources.ApplyResources(this.columnHeaderEx4, "columnHeaderEx4");
      this.columnHeaderEx4.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.columnHeaderEx4.TextEx = "";
      this.columnHeaderEx4.TextWrap = false;
      this.columnHeaderEx4.ToolTip = null;
      this.columnHeaderEx4.TransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx4.ValidateValue = false;
      this.columnHeaderEx4.WidthEx = 118;
      // 
      // columnHeaderEx3
      // 
      this.columnHeaderEx3.AllowDuplicateText = true;
      this.columnHeaderEx3.AntiAliasedText = false;
      this.columnHeaderEx3.CanCollapseExpand = false;
      this.columnHeaderEx3.CanDisposeFont = true;
      this.columnHeaderEx3.CanDrag = true;
      this.columnHeaderEx3.CanEdit = false;
      this.columnHeaderEx3.CanEditMultiSelect = false;
      this.columnHeaderEx3.CanResize = true;
      this.columnHeaderEx3.CanShowHide = true;
      this.columnHeaderEx3.CanSort = true;
      this.columnHeaderEx3.CheckBoxImage = null;
      this.columnHeaderEx3.CheckBoxImageCount = 5;
      this.columnHeaderEx3.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.columnHeaderEx3.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx3.CollapseExpandImage = null;
      this.columnHeaderEx3.CollapseExpandImageCount = 2;
      this.columnHeaderEx3.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx3.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.columnHeaderEx3.ColumnImage = null;
      this.columnHeaderEx3.ColumnImageCount = 1;
      this.columnHeaderEx3.ColumnImageCountEx = 1;
      this.columnHeaderEx3.ColumnImageEx = null;
      this.columnHeaderEx3.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.columnHeaderEx3.Custom = false;
      this.columnHeaderEx3.Disabled = false;
      this.columnHeaderEx3.HasCheckBox = false;
      this.columnHeaderEx3.HasMultiLineText = false;
      this.columnHeaderEx3.HasRadioButton = false;
      this.columnHeaderEx3.HdrColumnImageCount = 1;
      this.columnHeaderEx3.HdrImageIndex = 0;
      this.columnHeaderEx3.HeaderImage = null;
      this.columnHeaderEx3.Hidden = false;
      this.columnHeaderEx3.ImageOffset = 4;
      this.columnHeaderEx3.IntegralHeight = false;
      this.columnHeaderEx3.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.columnHeaderEx3.LinkColor = System.Drawing.Color.Blue;
      this.columnHeaderEx3.LinkLabel = false;
      this.columnHeaderEx3.RadioButtonImage = null;
      this.columnHeaderEx3.RadioButtonImageCount = 6;
      this.columnHeaderEx3.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx3.Selected = false;
      this.columnHeaderEx3.SortOrder = System.Windows.Forms.SortOrder.None;
      this.columnHeaderEx3.TagEx = null;
      resources.ApplyResources(this.columnHeaderEx3, "columnHeaderEx3");
      this.columnHeaderEx3.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.columnHeaderEx3.TextEx = "";
      this.columnHeaderEx3.TextWrap = false;
      this.columnHeaderEx3.ToolTip = null;
      this.columnHeaderEx3.TransparentColor = System.Drawing.Color.Empty;
      this.columnHeaderEx3.ValidateValue = false;
      this.columnHeaderEx3.WidthEx = 98;
      // 
      // chNAS
      // 
      this.chNAS.AllowDuplicateText = true;
      this.chNAS.AntiAliasedText = false;
      this.chNAS.CanCollapseExpand = false;
      this.chNAS.CanDisposeFont = true;
      this.chNAS.CanDrag = true;
      this.chNAS.CanEdit = false;
      this.chNAS.CanEditMultiSelect = false;
      this.chNAS.CanResize = true;
      this.chNAS.CanShowHide = true;
      this.chNAS.CanSort = true;
      this.chNAS.CheckBoxImage = null;
      this.chNAS.CheckBoxImageCount = 5;
      this.chNAS.CheckBoxState = VMware.CustomControls.CheckBoxState.Unchecked;
      this.chNAS.CheckBoxTransparentColor = System.Drawing.Color.Empty;
      this.chNAS.CollapseExpandImage = null;
      this.chNAS.CollapseExpandImageCount = 2;
      this.chNAS.CollapseExpandTransparentColor = System.Drawing.Color.Empty;
      this.chNAS.ColumnDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.chNAS.ColumnImage = null;
      this.chNAS.ColumnImageCount = 1;
      this.chNAS.ColumnImageCountEx = 1;
      this.chNAS.ColumnImageEx = null;
      this.chNAS.ColumnStyle = VMware.CustomControls.ColumnStyle.Text;
      this.chNAS.Custom = false;
      this.chNAS.Disabled = false;
      this.chNAS.HasCheckBox = false;
      this.chNAS.HasMultiLineText = false;
      this.chNAS.HasRadioButton = false;
      this.chNAS.HdrColumnImageCount = 1;
      this.chNAS.HdrImageIndex = 0;
      this.chNAS.HeaderImage = null;
      this.chNAS.Hidden = false;
      this.chNAS.ImageOffset = 4;
      this.chNAS.IntegralHeight = false;
      this.chNAS.LinkBehavior = VMware.CustomControls.LinkBehavior.HoverUnderline;
      this.chNAS.LinkColor = System.Drawing.Color.Blue;
      this.chNAS.LinkLabel = false;
      this.chNAS.RadioButtonImage = null;
      this.chNAS.RadioButtonImageCount = 6;
      this.chNAS.RadioButtonTransparentColor = System.Drawing.Color.Empty;
      this.chNAS.Selected = false;
      this.chNAS.SortOrder = System.Windows.Forms.SortOrder.None;
      this.chNAS.TagEx = null;
      resources.ApplyResources(this.chNAS, "chNAS");
      this.chNAS.TextBoxType = VMware.CustomControls.TextBoxType.Normal;
      this.chNAS.TextEx = "";
      this.chNAS.TextWrap = false;
      this.chNAS.ToolTip = null;
      this.chNAS.TransparentColor = System.Drawing.Color.Empty;
      this.chNAS.ValidateValue = false;
      this.chNAS.WidthEx = 99;
      // 
      // lleAddNAS
      // 
      resources.ApplyResources(this.lleAddNAS, "lleAddNAS");
      this.lleAddNAS.Name = "lleAddNAS";
      this.lleAddNAS.TabStop = true;
      this.lleAddNAS.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lleAddNAS_LinkClicked);
      // 
      // iaWaiting
      // 
      resources.ApplyResources(this.iaWaiting, "iaWaiting");
      this.iaWaiting.DitherOffset = 1;
      this.iaWaiting.FrameWidth = 16;
      this.iaWaiting.Image = Properties.Resources.waiting;
      this.iaWaiting.Name = "iaWaiting";
      this.iaWaiting.NumFrames = 7;
      this.iaWaiting.TimerInterval = 100;
      // 
      // lvQStorages
      // 
      resources.ApplyResources(this.lvQStorages, "lvQStorages");
      this.lvQStorages.AllowColumnReorder = true;
      this.lvQStorages.AlwaysFireBeforeAfterSelectEvent = false;
      this.lvQStorages.AntiAliasedText = false;
      this.lvQStorages.ApplyMultiSelectionChanges = false;
      this.lvQStorages.AutoResizeVertical = false;
      this.lvQStorages.AutoSizeColumn = false;
      this.lvQStorages.AutoSizeLastCol = false;
      this.lvQStorages.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.lvQStorages.CacheFilteredItems = false;
      this.lvQStorages.CanSelectColumn = true;
      this.lvQStorages.CanSelectSubItem = true;
      this.lvQStorages.CanShowHeaderContextMenu = true;
      this.lvQStorages.CategoryFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lvQStorages.CenterDraw = false;
      this.lvQStorages.ChangeSelectionOnRightClick = true;
      this.lvQStorages.CollapseExpandColumn = null;
      this.lvQStorages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chNAS,
            this.columnHeaderEx3,
            this.columnHeaderEx4,
            this.chFirmware,
            this.chStatus,
            this.columnHeaderEx6,
            this.columnHeaderEx7});
      this.lvQStorages.ColumnsEx.Add(this.chNAS);
      this.lvQStorages.ColumnsEx.Add(this.columnHeaderEx3);
      this.lvQStorages.ColumnsEx.Add(this.columnHeaderEx4);
      this.lvQStorages.ColumnsEx.Add(this.chFirmware);
      this.lvQStorages.ColumnsEx.Add(this.chStatus);
      this.lvQStorages.ColumnsEx.Add(this.columnHeaderEx6);
      this.lvQStorages.ColumnsEx.Add(this.columnHeaderEx7);
      this.lvQStorages.ComboBoxAutoSuggest = false;
      this.lvQStorages.ContextMenuStrip = this.cmsLvStorages;
      this.lvQStorages.DefaultFilterColumns = null;
      this.lvQStorages.DefaultImageColumn = 0;
      this.lvQStorages.DefaultImageColumnIndex = -1;
      this.lvQStorages.DefaultInlineEditColumnIndex = -1;
      this.lvQStorages.DefaultShowFiltering = false;
      this.lvQStorages.DesignProp = true;
      this.lvQStorages.DisplayMessage = "";
      this.lvQStorages.DoubleBuffer = true;
      this.lvQStorages.DrawGrid = false;
      this.lvQStorages.EnableClipboardCopying = true;
      this.lvQStorages.EnableContextMenu = true;
      this.lvQStorages.EnableDelete = false;
      this.lvQStorages.EnableDrag = true;
      this.lvQStorages.EnableRename = false;
      this.lvQStorages.EnableSetRedraw = true;
      this.lvQStorages.EnableShowInView = true;
      this.lvQStorages.EnableShowInViewColor = true;
      this.lvQStorages.EnableSubitemSelection = false;
      this.lvQStorages.EndDrag = false;
      this.lvQStorages.EndTrack = true;
      this.lvQStorages.EscapeEdit = false;
      this.lvQStorages.ForeColor = System.Drawing.Color.Gray;
      this.lvQStorages.FullRowSelect = true;
      this.lvQStorages.HasEmbeddedControls = false;
      this.lvQStorages.HasFilterControl = false;
      this.lvQStorages.HeaderColumnsWidthProp = "";
      this.lvQStorages.HeaderControlHeight = 17;
      this.lvQStorages.HeaderControlIntegral = 1;
      this.lvQStorages.HeaderDrawStyle = VMware.CustomControls.HeaderDrawStyle.Normal;
      this.lvQStorages.InitialExpandState = true;
      this.lvQStorages.InsertItems = false;
      this.lvQStorages.IntegralHeight = false;
      this.lvQStorages.ItemHeight = 17;
      this.lvQStorages.Loading = false;
      this.lvQStorages.MatrixView = false;
      this.lvQStorages.MaxLengthInlineEditing = 80;
      this.lvQStorages.MultiSelect = false;
      this.lvQStorages.Name = "lvQStorages";
      this.lvQStorages.OwnerDraw = true;
      this.lvQStorages.PropagateCheckboxStates = true;
      this.lvQStorages.RemoveSelectionOnClick = true;
      this.lvQStorages.RemovingItems = false;
      this.lvQStorages.SavePropWhenDestroyed = false;
      this.lvQStorages.SavePropWhenModified = true;
      this.lvQStorages.ShowLines = false;
      this.lvQStorages.SortedColumnProp = "";
      this.lvQStorages.SubitemSelectionIndex = -1;
      this.lvQStorages.TopLevelContextMenu = true;
      this.lvQStorages.UseCompatibleStateImageBehavior = false;
      this.lvQStorages.UseDefaultLinkColor = true;
      this.lvQStorages.UseHeaderFont = true;
      this.lvQStorages.UseInitialExpandState = false;
      this.lvQStorages.View = System.Windows.Forms.View.Details;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // ZENRATECStorages
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.iaWaiting);
      this.Controls.Add(this.lblNoItem);
      this.Controls.Add(this.lleImportSettings);
      this.Controls.Add(this.lleExportSettings);
      this.Controls.Add(this.lleRefresh);
      this.Controls.Add(this.lleAddNAS);
      this.Controls.Add(this.lvQStorages);
      this.Controls.Add(this.label1);
      this.Name = "ZENRATECStorages";
      this.Load += new System.EventHandler(this.ZENRATECStorages_Load);
      this.cmsLvStorages.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
