/*
 * Select page for a wizard opened on a datastore: only the host list is shown, the selection is
 * always that datastore, and hosts already mounting it are left out.
 */
using System;
using System.Windows.Forms;

using VpxClientCommon.WizardFramework;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Util.GuiUtil;
using ZENRATEC.VSClient.Util.Controller;

namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    class ConnDsSelectDsPageForDs : ConnDsSelectDsPageForDc
    {
        VsDatastore _workingDs;

        #region get/set

        public override System.Collections.ArrayList SelectedDsList
        {
            get
            {
                // Returns the working datastore whatever the hidden datastore list holds.
                return new System.Collections.ArrayList() { this._workingDs };
            }
        }

        #endregion

        #region construct/destruct


        public ConnDsSelectDsPageForDs(TocWizard myBoss, string tocEntry, string title, string subtitle)
            : base(myBoss, tocEntry, title, subtitle)
        {
            this.showHsListOnly();

            string dsName = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor);
            this._workingDs = PluginCtrl.GetInstance().GetDatastore(dsName);
            // Replaces the base reference with the datastore's own, so the host query runs against
            // it.
            this._workingVimMor = this._workingDs.VimMor;
        }

        #endregion

        protected override void lbHostList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // No datastore load here; choosing a host only toggles Next.
            if (lbHostList.SelectedItems.Count > 0)
                this._wizard.NextEnabled = true;
            else
                this._wizard.NextEnabled = false;
        }

        public override void OnActivate()
        {
            InitHostSystem(this._workingDs);
        }
    }
}
