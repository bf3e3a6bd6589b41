namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    partial class CreateDsNfsPage
    {
        /// <summary> 
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 元件設計工具產生的程式碼

        /// <summary> 
        /// 此為設計工具支援所須的方法 - 請勿修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateDsNfsPage));
            this.label3 = new System.Windows.Forms.Label();
            this.cbNfsVolume = new System.Windows.Forms.ComboBox();
            this.tbNfsDsName = new System.Windows.Forms.TextBox();
            this.lbVolume = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbSsdCache = new System.Windows.Forms.CheckBox();
            this.cbCompression = new System.Windows.Forms.CheckBox();
            this.cbDeduplication = new System.Windows.Forms.CheckBox();
            this.rbNewVolume = new System.Windows.Forms.RadioButton();
            this.rbExistVolume = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.lbPool = new System.Windows.Forms.Label();
            this.cbPool = new System.Windows.Forms.ComboBox();
            this.lbTP = new System.Windows.Forms.Label();
            this.cbThinProvisioning = new System.Windows.Forms.CheckBox();
            this.lbMaxCapacity = new System.Windows.Forms.Label();
            this.nudSize = new System.Windows.Forms.NumericUpDown();
            this.cbDsSizeUnit = new System.Windows.Forms.ComboBox();
            this.lbSize = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSize)).BeginInit();
            this.SuspendLayout();
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbNfsVolume
            // 
            resources.ApplyResources(this.cbNfsVolume, "cbNfsVolume");
            this.cbNfsVolume.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNfsVolume.FormattingEnabled = true;
            this.cbNfsVolume.Items.AddRange(new object[] {
            resources.GetString("cbNfsVolume.Items"),
            resources.GetString("cbNfsVolume.Items1"),
            resources.GetString("cbNfsVolume.Items2"),
            resources.GetString("cbNfsVolume.Items3"),
            resources.GetString("cbNfsVolume.Items4")});
            this.cbNfsVolume.Name = "cbNfsVolume";
            // 
            // tbNfsDsName
            // 
            resources.ApplyResources(this.tbNfsDsName, "tbNfsDsName");
            this.tbNfsDsName.Name = "tbNfsDsName";
            this.tbNfsDsName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbNfsDsName_KeyPress);
            // 
            // lbVolume
            // 
            resources.ApplyResources(this.lbVolume, "lbVolume");
            this.lbVolume.Name = "lbVolume";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.cbSsdCache);
            this.groupBox1.Controls.Add(this.cbCompression);
            this.groupBox1.Controls.Add(this.cbDeduplication);
            this.groupBox1.Controls.Add(this.rbNewVolume);
            this.groupBox1.Controls.Add(this.rbExistVolume);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.lbPool);
            this.groupBox1.Controls.Add(this.cbPool);
            this.groupBox1.Controls.Add(this.lbTP);
            this.groupBox1.Controls.Add(this.cbThinProvisioning);
            this.groupBox1.Controls.Add(this.lbMaxCapacity);
            this.groupBox1.Controls.Add(this.nudSize);
            this.groupBox1.Controls.Add(this.cbDsSizeUnit);
            this.groupBox1.Controls.Add(this.lbSize);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cbNfsVolume);
            this.groupBox1.Controls.Add(this.tbNfsDsName);
            this.groupBox1.Controls.Add(this.lbVolume);
            this.groupBox1.Controls.Add(this.label1);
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
            this.cbCompression.Name = "cbCompression";
            this.cbCompression.UseVisualStyleBackColor = true;
            // 
            // cbDeduplication
            // 
            resources.ApplyResources(this.cbDeduplication, "cbDeduplication");
            this.cbDeduplication.Name = "cbDeduplication";
            this.cbDeduplication.UseVisualStyleBackColor = true;
            // 
            // rbNewVolume
            // 
            resources.ApplyResources(this.rbNewVolume, "rbNewVolume");
            this.rbNewVolume.Name = "rbNewVolume";
            this.rbNewVolume.TabStop = true;
            this.rbNewVolume.UseVisualStyleBackColor = true;
            this.rbNewVolume.CheckedChanged += new System.EventHandler(this.rbNewVolume_CheckedChanged);
            // 
            // rbExistVolume
            // 
            resources.ApplyResources(this.rbExistVolume, "rbExistVolume");
            this.rbExistVolume.Checked = true;
            this.rbExistVolume.Name = "rbExistVolume";
            this.rbExistVolume.TabStop = true;
            this.rbExistVolume.UseVisualStyleBackColor = true;
            this.rbExistVolume.CheckedChanged += new System.EventHandler(this.rbExistVolume_CheckedChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // lbPool
            // 
            resources.ApplyResources(this.lbPool, "lbPool");
            this.lbPool.Name = "lbPool";
            // 
            // cbPool
            // 
            resources.ApplyResources(this.cbPool, "cbPool");
            this.cbPool.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPool.FormattingEnabled = true;
            this.cbPool.Items.AddRange(new object[] {
            resources.GetString("cbPool.Items"),
            resources.GetString("cbPool.Items1"),
            resources.GetString("cbPool.Items2"),
            resources.GetString("cbPool.Items3"),
            resources.GetString("cbPool.Items4")});
            this.cbPool.Name = "cbPool";
            this.cbPool.SelectedIndexChanged += new System.EventHandler(this.cbPool_SelectedIndexChanged);
            // 
            // lbTP
            // 
            resources.ApplyResources(this.lbTP, "lbTP");
            this.lbTP.Name = "lbTP";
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
            // lbMaxCapacity
            // 
            resources.ApplyResources(this.lbMaxCapacity, "lbMaxCapacity");
            this.lbMaxCapacity.Name = "lbMaxCapacity";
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
            // lbSize
            // 
            resources.ApplyResources(this.lbSize, "lbSize");
            this.lbSize.Name = "lbSize";
            // 
            // CreateDsNfsPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "CreateDsNfsPage";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSize)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbNfsVolume;
        private System.Windows.Forms.TextBox tbNfsDsName;
        private System.Windows.Forms.Label lbVolume;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lbSize;
        private System.Windows.Forms.Label lbMaxCapacity;
        private System.Windows.Forms.NumericUpDown nudSize;
        private System.Windows.Forms.ComboBox cbDsSizeUnit;
        private System.Windows.Forms.Label lbPool;
        private System.Windows.Forms.ComboBox cbPool;
        private System.Windows.Forms.Label lbTP;
        private System.Windows.Forms.CheckBox cbThinProvisioning;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton rbNewVolume;
        private System.Windows.Forms.RadioButton rbExistVolume;
        private System.Windows.Forms.CheckBox cbSsdCache;
        private System.Windows.Forms.CheckBox cbCompression;
        private System.Windows.Forms.CheckBox cbDeduplication;




    }
}
