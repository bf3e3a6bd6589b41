/*
 * Finds NAS devices on the local network and lets the user pick one by its IP. When the form
 * loads, a background worker gathers the IPv4 addresses of active interfaces on NAS devices
 * already in the plugin's list. It then runs discovery on each usable local interface and waits
 * until discovery is disabled or time runs out. Discovery threads pass each result to
 * updateViewList, which reports it as progress, so ProgressChanged can add or merge grid rows on
 * the UI thread. Choosing a row stores its IP in ServerIp, and closing the form clears
 * NasDiscover.Enable, which ends the wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;

namespace ZENRATEC.VSClient.GUI.Storages
{
    public class FormScan : Form
    {
        //Error Message
        public static String noNetwork = "There is no network interface availiable, please check it";
        public static String noNetworkInterface = "The Network port(8097 or 9500) are not available, please check and turn off the other application which using the 8097 or 9500 port";
        public static String partialNetworkInterfaceAccept = "The Agent manager is scanning network interface: ";
        public static String partialNetworkInterfaceDeny = "The Agent manager can not scan network interface: ";
        public static String partialNetworkInterfaceCheck = "Please check port(8097 and 9500) which other application is using";
        /// <summary>
        /// Caption used by every message box this form shows.
        /// </summary>
        public static String qSMISMessage = "Message";
        public static String modelNotSupport = "Model Not Supported";
        /// <summary>
        /// Appended after a space to the model name of a model that fails the support check, so the
        /// grid shows the tag.
        /// </summary>
        public static String modelNotSupport1 = "(not support)";
        public static String firmwareNotSupport = "Firmware Not Supported";
        /// <summary>
        /// Appended after a space to the firmware text when the firmware check fails.
        /// </summary>
        public static String firmwareNotSupport1 = "(not support)";

        /// <summary>
        /// Created in FormScan_Load before any discovery thread starts, so updateViewList always
        /// finds it set when results arrive.
        /// </summary>
        private BackgroundWorker _bgk;

        private List<String> _scanNASListIP = new List<string>();
        /// <summary>
        /// Stays empty until a row is chosen, so ServerIp returns an empty string if the form
        /// closes without a choice.
        /// </summary>
        private String _serverIp = "";
        private AddNas _addNas;
        /// <summary>
        /// Scan threads call this. ReportProgress moves the result onto the UI thread, and results
        /// that arrive once the worker has finished (also between the check and the report) are
        /// dropped.
        /// </summary>
        private void updateViewList(NasDiscover.SearchConfig sconfig)
        {
            if (_bgk.IsBusy)
            {
                try
                {
                    _bgk.ReportProgress(0, sconfig);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        public FormScan(AddNas saManager)
        {
            InitializeComponent();
            _addNas = saManager;
        }

        public String ServerIp
        {
            get
            {
                return _serverIp;
            }
        }

        /// <summary>
        /// Runs on the worker thread from DoWork. CheckNetworkInterface sorts local interfaces into
        /// ones that can be scanned and ones that cannot, judging by the messages, because of ports
        /// 8097 and 9500.
        /// </summary>
        private void LoadNasDataFromLAN()
        {
            List<String> acceptIPList = new List<string>();
            List<String> denyIPList = new List<string>();

            // Start time is kept as ticks so the wait loop can subtract it from the current ticks
            // to get elapsed time.
            TimeSpan searchTime = new TimeSpan(DateTime.Now.Ticks);

            // The handler is set before any scan thread starts, so no result is reported before a
            // receiver is in place.
            NasDiscover.GetInstance().NasInfoEventHandler = updateViewList;
            NasDiscover.GetInstance().CheckNetworkInterface(acceptIPList, denyIPList);

            // No interfaces at all means no network. Only denied ones means the ports are taken.
            // Both kinds produce a warning, but scanning still goes ahead on the accepted ones.
            if (acceptIPList.Count == 0 && denyIPList.Count == 0)
            {
                MessageBox.Show(noNetwork, qSMISMessage, MessageBoxButtons.OK,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                // No threads are started; DoWork then ends, so RunWorkerCompleted still hides the
                // loading indicator.
                return;
            }
            if (acceptIPList.Count == 0)
            {
                MessageBox.Show(noNetworkInterface, qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            else if (acceptIPList.Count != 0 && denyIPList.Count != 0)
            {
                string str = "";

                {
                    str = partialNetworkInterfaceAccept;

                    for (int j = 0; j < acceptIPList.Count; j++)
                    {
                        str = str + acceptIPList[j] + " ";
                    }
                    str = str + "\r\n";
                }
                {
                    str = str + partialNetworkInterfaceDeny;

                    for (int j = 0; j < denyIPList.Count; j++)
                    {
                        str = str + denyIPList[j] + " ";
                    }
                    str = str + "\r\n";
                    str = str + partialNetworkInterfaceCheck;
                }
                MessageBox.Show(str, qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            // Starts one thread per accepted address, each running NasDiscover.Scan with that
            // address as its argument. The threads are neither kept nor joined; the form only
            // waits on NasDiscover.Enable below.
            for (Int32 j = 0; j < acceptIPList.Count; j++)
            {
                ParameterizedThreadStart sThreadParameter = new ParameterizedThreadStart(NasDiscover.GetInstance().Scan);
                Thread sThread = new Thread(sThreadParameter);

                sThread.Start(acceptIPList[j]);
            }

            // Polls about once a second. It leaves as soon as other code clears
            // NasDiscover.Enable, for example the FormClosed handler. Once 15 seconds have passed,
            // it clears the flag itself and leaves.
            while (true)
            {
                DateTime searchTimeNow = DateTime.Now;
                TimeSpan t0 = new TimeSpan(searchTimeNow.Ticks);
                // Duration makes the difference non-negative even if the clock moved backwards.
                TimeSpan tDiff = t0.Subtract(searchTime).Duration();

                bool isTimeout = tDiff.Seconds >= 15;

                if (!NasDiscover.Enable)
                {
                    break;
                }
                else if (isTimeout)
                {
                    NasDiscover.Enable = false;
                    break;
                }
                Thread.Sleep(1000);
            }
        }

        private void FormScan_Load(object sender, EventArgs e)
        {
            // Set before the worker starts so the wait loop in LoadNasDataFromLAN keeps running;
            // FormClosed sets it back to false.
            NasDiscover.Enable = true;
            // Shared by the DoWork and ProgressChanged handlers; DoWork fills it before discovery
            // begins.
            var availableNasIpList = new List<string>();

            _bgk = new BackgroundWorker();
            _bgk.WorkerSupportsCancellation = true;
            _bgk.WorkerReportsProgress = true;

            _bgk.DoWork += delegate(object source, DoWorkEventArgs args)
            {
                //Find out added availableNasIpList
                foreach (Nas nas in PluginCtrl.GetInstance().NasList)
                {
                    // Only NAS devices whose InitUtil succeeds add addresses, and only from
                    // interfaces whose Status is true.
                    if (nas.InitUtil())
                    {
                        foreach (NetworkInterface ni in nas.NetworkInterfaceList)
                        {
                            if (ni.Status)
                            {
                                availableNasIpList.Add(ni.IpV4);
                            }
                        }
                    }
                }

                LoadNasDataFromLAN();
            };
            _bgk.ProgressChanged += delegate(object source, ProgressChangedEventArgs args)
            {
                // UserState carries the SearchConfig that updateViewList passed to ReportProgress.
                NasDiscover.SearchConfig config = args.UserState as NasDiscover.SearchConfig;

                //skip nas already added
                if (availableNasIpList.Contains(config.IP))
                {
                    return;
                }

                for (int i = 0; i < dataGridView_SCAN_NAS.Rows.Count; i++)
                {
                    String nasMAC = dataGridView_SCAN_NAS.Rows[i].Cells["colMAC"].Value.ToString();
                    String ip = dataGridView_SCAN_NAS.Rows[i].Cells["colIp"].Value.ToString();
                    if (config.MAC.IndexOf(nasMAC) >= 0)
                    {
                        dataGridView_SCAN_NAS.Rows[i].Cells["colIp"].Value = ip + Environment.NewLine + config.IP;
                        return;
                    }
                }

                // Tags are added before the row is created, so the grid shows "(not support)"
                // beside the text.
                if (!NasDiscover.GetInstance().CheckFirmware(config.ModelName, config.Firmware))
                {
                    config.Firmware = config.Firmware + " " + firmwareNotSupport1;
                }

                if (!NasDiscover.GetInstance().CheckSupportNAS(config.ModelName))
                {
                    config.ModelName = config.ModelName + " " + modelNotSupport1;
                }
                
                dataGridView_SCAN_NAS.Rows.Add(config.Name, config.ModelName, config.IP, config.Firmware, config.MAC);

                // Rows failing a check get grey text; the click and Enter handlers refuse any grey
                // row.
                if (!NasDiscover.GetInstance().CheckFirmware(config.ModelName, config.Firmware))
                {
                    dataGridView_SCAN_NAS.Rows[dataGridView_SCAN_NAS.Rows.Count - 1].DefaultCellStyle.ForeColor = Color.Gray;
                }

                if (!NasDiscover.GetInstance().CheckSupportNAS(config.ModelName))
                {
                    dataGridView_SCAN_NAS.Rows[dataGridView_SCAN_NAS.Rows.Count - 1].DefaultCellStyle.ForeColor = Color.Gray;
                }

                // Rows are also greyed when StorageVersion is not 1 and the model name does not
                // contain "ES-".
                if (config.StorageVersion != 1 && config.ModelName.IndexOf("ES-") == -1)
                {
                    dataGridView_SCAN_NAS.Rows[dataGridView_SCAN_NAS.Rows.Count - 1].DefaultCellStyle.ForeColor = Color.Gray;
                }
            };

            // Runs on the UI thread once DoWork returns, after the wait loop ends or after an
            // early return.
            _bgk.RunWorkerCompleted += delegate(object source, RunWorkerCompletedEventArgs args)
            {
                labelLoading.Hide();
                pictureBox_loading.Hide();
            };

            _bgk.RunWorkerAsync();
        }

        /// <summary>
        /// Selects the NAS in the clicked row and closes the form.
        /// </summary>
        private void dataGridView_SCAN_NAS_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (dataGridView_SCAN_NAS.SelectedRows.Count <= 0)
            {
                return;
            }

            try
            {
                // A header click gives RowIndex -1, so Rows[-1] throws and the catch turns that
                // into a plain return.
                if (dataGridView_SCAN_NAS.Rows[e.RowIndex].Index == -1)
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            // With full-row selection the first selected row is the clicked one, so its cells are
            // read instead of e.RowIndex.
            DataGridViewRow selectedRow = dataGridView_SCAN_NAS.SelectedRows[0];
            String firmWare = selectedRow.Cells["colFirmware"].Value.ToString();
            String nasMAC = selectedRow.Cells["colMAC"].Value.ToString();
            String ip = selectedRow.Cells["colIP"].Value.ToString();

            if (selectedRow.DefaultCellStyle.ForeColor == Color.Gray)
            {
                return;
            }

            String[] item = {Convert.ToString(selectedRow.Cells[0].Value),
                            Convert.ToString(selectedRow.Cells[1].Value),
                            Convert.ToString(selectedRow.Cells[2].Value), 
                            Convert.ToString(selectedRow.Cells[3].Value), 
                            "8080", "false", "scan"};

            ListViewItem item1 = new ListViewItem(item);

            // A row whose IP the plugin already knows is removed from the grid before the form
            // closes.
            if (PluginCtrl.GetInstance().ContainsNasIP(ip))
            {
                dataGridView_SCAN_NAS.Rows.Remove(selectedRow);
            }

            // The chosen IP is exposed through ServerIp; closing also fires FormClosed, which
            // stops discovery.
            _serverIp = ip;
            Close();
        }

        /// <summary>
        /// Enter uses the row above the current one (the first row when it is current) and moves
        /// the current cell back to it. Unlike a click, it sets ServerIp without closing.
        /// </summary>
        private void dataGridView_SCAN_NAS_KeyPress(object sender, KeyPressEventArgs e)
        {
            char key = e.KeyChar;
            switch (key)
            {
                case '\r':
                    {
                        if (dataGridView_SCAN_NAS.SelectedRows.Count <= 0)
                        {
                            return;
                        }

                        // Current index 3 uses row 2; indexes 0 and 1 both use row 0.
                        int cell = Math.Max(dataGridView_SCAN_NAS.CurrentRow.Index, 1);
                        DataGridViewRow selectedRow = dataGridView_SCAN_NAS.Rows[cell - 1];

                        String firmWare = selectedRow.Cells["colFirmware"].Value.ToString();
                        String nasMAC = selectedRow.Cells["colMAC"].Value.ToString();
                        String ip = selectedRow.Cells["colIP"].Value.ToString();

                        if (selectedRow.DefaultCellStyle.ForeColor == Color.Gray)
                        {
                            return;
                        }
                        dataGridView_SCAN_NAS.CurrentCell = dataGridView_SCAN_NAS.Rows[cell - 1].Cells[0];

                        String[] item = {Convert.ToString(selectedRow.Cells[0].Value),
                            Convert.ToString(selectedRow.Cells[1].Value),
                            Convert.ToString(selectedRow.Cells[2].Value), 
                            Convert.ToString(selectedRow.Cells[3].Value), 
                            "8080", "false", "scan"};

                        ListViewItem item1 = new ListViewItem(item);

                        if (PluginCtrl.GetInstance().ContainsNasIP(ip))
                        {
                            dataGridView_SCAN_NAS.Rows.Remove(selectedRow);
                        }

                        _serverIp = ip;
                        break;
                    }
            }
        }

        private void button_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clearing the flag lets the wait loop in LoadNasDataFromLAN exit within about a second,
        /// so the worker can finish.
        /// </summary>
        private void FormScan_FormClosed(object sender, EventArgs e)
        {
            NasDiscover.Enable = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private IContainer components;
        private Button button_Close;
        private Label label1;
        private PictureBox pictureBox_loading;
        private Label labelLoading;
        private DataGridView dataGridView_SCAN_NAS;
        private DataGridViewTextBoxColumn colNasName;
        private DataGridViewTextBoxColumn colModel;
        private DataGridViewTextBoxColumn colIp;
        private DataGridViewTextBoxColumn colFirmware;
        /// <summary>
        /// Hidden, but it holds the MAC that ProgressChanged uses to merge rows for the same
        /// device.
        /// </summary>
        private DataGridViewTextBoxColumn colMAC;

        /// <summary>
        /// Column names colIp and colMAC are the keys the handlers use to read cells. The grid is
        /// read-only with full-row selection. IP cells wrap, so merged addresses show on separate
        /// lines.
        /// </summary>
        public void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormScan));
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle nameStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle ipStyle = new DataGridViewCellStyle();
            this.button_Close = new Button();
            this.label1 = new Label();
            this.pictureBox_loading = new PictureBox();
            this.labelLoading = new Label();
            this.dataGridView_SCAN_NAS = new DataGridView();
            this.colNasName = new DataGridViewTextBoxColumn();
            this.colModel = new DataGridViewTextBoxColumn();
            this.colIp = new DataGridViewTextBoxColumn();
            this.colFirmware = new DataGridViewTextBoxColumn();
            this.colMAC = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.pictureBox_loading)).BeginInit();
            ((ISupportInitialize)(this.dataGridView_SCAN_NAS)).BeginInit();
            this.SuspendLayout();
            // 
            // button_Close
            // 
            this.button_Close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_Close.Location = new Point(390, 327);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new Size(78, 23);
            this.button_Close.TabIndex = 1;
            this.button_Close.Text = "Close";
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new EventHandler(this.button_Close_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(146, 14);
            this.label1.TabIndex = 2;
            this.label1.Text = "Click on the NAS to add it:";
            // 
            // pictureBox_loading
            // 
            this.pictureBox_loading.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox_loading.BackColor = SystemColors.Control;
            this.pictureBox_loading.Image = ((Image)(resources.GetObject("pictureBox_loading.Image")));
            this.pictureBox_loading.Location = new Point(235, 332);
            this.pictureBox_loading.Name = "pictureBox_loading";
            this.pictureBox_loading.Size = new Size(16, 15);
            this.pictureBox_loading.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox_loading.TabIndex = 4;
            this.pictureBox_loading.TabStop = false;
            // 
            // labelLoading
            // 
            this.labelLoading.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.labelLoading.AutoSize = true;
            this.labelLoading.Location = new Point(257, 332);
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new Size(127, 12);
            this.labelLoading.TabIndex = 5;
            this.labelLoading.Text = "Finding NAS from LAN...";
            // 
            // dataGridView_SCAN_NAS
            // 
            this.dataGridView_SCAN_NAS.AllowUserToAddRows = false;
            this.dataGridView_SCAN_NAS.AllowUserToDeleteRows = false;
            this.dataGridView_SCAN_NAS.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView_SCAN_NAS.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView_SCAN_NAS.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView_SCAN_NAS.BackgroundColor = Color.White;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = SystemColors.Control;
            headerStyle.Font = new Font("新細明體", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(136)));
            headerStyle.ForeColor = SystemColors.WindowText;
            headerStyle.SelectionBackColor = SystemColors.Highlight;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView_SCAN_NAS.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataGridView_SCAN_NAS.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_SCAN_NAS.Columns.AddRange(new DataGridViewColumn[] {
            this.colNasName,
            this.colModel,
            this.colIp,
            this.colFirmware,
            this.colMAC});
            this.dataGridView_SCAN_NAS.GridColor = SystemColors.ControlLight;
            this.dataGridView_SCAN_NAS.Location = new Point(12, 26);
            this.dataGridView_SCAN_NAS.Name = "dataGridView_SCAN_NAS";
            this.dataGridView_SCAN_NAS.ReadOnly = true;
            this.dataGridView_SCAN_NAS.RowHeadersVisible = false;
            this.dataGridView_SCAN_NAS.RowTemplate.Height = 24;
            this.dataGridView_SCAN_NAS.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_SCAN_NAS.Size = new Size(456, 295);
            this.dataGridView_SCAN_NAS.TabIndex = 6;
            this.dataGridView_SCAN_NAS.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView_SCAN_NAS_CellMouseClick);
            this.dataGridView_SCAN_NAS.KeyPress += new KeyPressEventHandler(this.dataGridView_SCAN_NAS_KeyPress);
            // 
            // colNasName
            // 
            nameStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            nameStyle.WrapMode = DataGridViewTriState.True;
            this.colNasName.DefaultCellStyle = nameStyle;
            this.colNasName.HeaderText = "NAS Name";
            this.colNasName.MinimumWidth = 100;
            this.colNasName.Name = "colNasName";
            this.colNasName.ReadOnly = true;
            // 
            // colModel
            // 
            this.colModel.HeaderText = "Model";
            this.colModel.Name = "colModel";
            this.colModel.ReadOnly = true;
            // 
            // colIp
            // 
            ipStyle.WrapMode = DataGridViewTriState.True;
            this.colIp.DefaultCellStyle = ipStyle;
            this.colIp.HeaderText = "IP";
            this.colIp.Name = "colIp";
            this.colIp.ReadOnly = true;
            // 
            // colFirmware
            // 
            this.colFirmware.HeaderText = "Firmware";
            this.colFirmware.Name = "colFirmware";
            this.colFirmware.ReadOnly = true;
            // 
            // colMAC
            // 
            this.colMAC.HeaderText = "MAC";
            this.colMAC.Name = "colMAC";
            this.colMAC.ReadOnly = true;
            this.colMAC.Visible = false;
            // 
            // FormScan
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(479, 361);
            this.Controls.Add(this.dataGridView_SCAN_NAS);
            this.Controls.Add(this.labelLoading);
            this.Controls.Add(this.pictureBox_loading);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_Close);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(480, 381);
            this.Name = "FormScan";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "ZENRATEC NAS found";
            this.FormClosed += new FormClosedEventHandler(this.FormScan_FormClosed);
            this.Load += new EventHandler(this.FormScan_Load);
            ((ISupportInitialize)(this.pictureBox_loading)).EndInit();
            ((ISupportInitialize)(this.dataGridView_SCAN_NAS)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
