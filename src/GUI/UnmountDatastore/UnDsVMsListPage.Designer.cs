using System.ComponentModel;
using System.Windows.Forms;

namespace ZENRATEC.VSClient.GUI.UnmountDatastore
{
	partial class UnDsVMsListPage
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UnDsVMsListPage));
            this.label1 = new System.Windows.Forms.Label();
            this.lbVmList = new System.Windows.Forms.ListBox();
            this.cbForcePowerOff = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lbVmList
            // 
            resources.ApplyResources(this.lbVmList, "lbVmList");
            this.lbVmList.FormattingEnabled = true;
            this.lbVmList.Name = "lbVmList";
            this.lbVmList.SelectionMode = System.Windows.Forms.SelectionMode.None;
            // 
            // cbForcePowerOff
            // 
            resources.ApplyResources(this.cbForcePowerOff, "cbForcePowerOff");
            this.cbForcePowerOff.Name = "cbForcePowerOff";
            this.cbForcePowerOff.UseVisualStyleBackColor = true;
            // 
            // UnDsVMsListPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbForcePowerOff);
            this.Controls.Add(this.lbVmList);
            this.Controls.Add(this.label1);
            this.Name = "UnDsVMsListPage";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private IContainer components;
        private Label label1;
        private ListBox lbVmList;
        private CheckBox cbForcePowerOff;
    }
}
