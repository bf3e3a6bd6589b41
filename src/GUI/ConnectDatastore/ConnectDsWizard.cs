/*
 * Wizard that hosts the datastore-connect pages and exposes its select page's host and datastore
 * selection to the other pages. It shadows NextEnabled and StopThrobber so the last Next state a
 * page sets survives the throbber stopping. ShowSelectHbaPage splices the iSCSI initiator page
 * into or out of the page chain after the select page.
 */
using System.ComponentModel;

using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.Controller;


namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    public class ConnectDsWizard : TocWizard
    {
        public ConnectDsWizard()
            : base()
        {
            this.InitializeComponent();

            this.mTocWidth = 160;
            this.WzHelpButton.Enabled = false;
            this.WzHelpButton.Visible = false;

            // Both caches are cleared for each new wizard so the pages query fresh NAS and
            // datastore data.
            PluginCtrl.GetInstance().ClearNasCache();
            PluginCtrl.GetInstance().ClearDsCache();
        }

        #region GET/SET

        public new bool NextEnabled
        {
            get { return base.NextEnabled; }
            // The value is kept as well as passed on so StopThrobber can put it back.
            set { this._isNextEnabled = value; base.NextEnabled = value; }
        }
        private bool _isNextEnabled = true;

        //workaround of stopThtobber bug ~v2.4.0u1
        public new void StopThrobber()
        {
            // After the base StopThrobber, the Next button is set from the last NextEnabled value,
            // so a page that disabled Next while loading keeps it disabled.
            base.StopThrobber();
            this.btnNext.Enabled = this._isNextEnabled;
        }

        public virtual VsHostSystem SelectedHs
        {
            // Forwards to the select page, so a subclass page such as the host-based one decides
            // the answer.
            get { return this._pageSelectDS.SelectedHs; }
        }

        public virtual System.Collections.ArrayList SelectedDsList
        {
            get { return this._pageSelectDS.SelectedDsList; }
        }
        #endregion



        public void ShowSelectHbaPage(bool isEnabled)
        {
            // With isEnabled the chain becomes select page, initiator page, summary; otherwise the
            // select page leads straight to the summary. Pages are then redone from the current
            // page and the TOC is rebuilt for the new chain.
            if (isEnabled)
            {
                this.mPages.Rethread(this._pageSelectDS, this._pageSelectHba);
                this.mPages.Rethread(this._pageSelectHba, this._pageSummary);

            }
            else
            {
                this.mPages.Rethread(this._pageSelectDS, this._pageSummary);

            }

            this.ForceRedoFrom(this.mPages.CurrentPage);

            // Make the toc repopulate itself. Sigh.
            this.RepopulateToc();

            this.mPages.TocExpandEnclosing(this.tocTOC, this.mPages.CurrentPage);

        }


        #region Component Designer generated code

        protected ConnDsSelectDsPageForDc _pageSelectDS;
        protected ConnDsSelectHbaPage _pageSelectHba;
        protected TocSummaryPage _pageSummary;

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "ConnectDsWizard";
        }

        #endregion

    }
}
