/*
 * Select page for a wizard opened on a host: only the datastore list is shown, the host is fixed,
 * and activation loads that host's candidate datastores directly.
 */
using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;


namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    class ConnDsSelectDsPageForHs : ConnDsSelectDsPageForDc
    {
        VsHostSystem _workingHs;

        #region get/set

        public override VsHostSystem SelectedHs
        {
            get
            {
                // Always the working host, since the host list stays hidden and unfilled.
                return this._workingHs;
            }
        }

        #endregion

        #region construct/destruct


        public ConnDsSelectDsPageForHs(TocWizard myBoss, string tocEntry, string title, string subtitle)
            : base(myBoss, tocEntry, title, subtitle)
        {
            this.showDsListOnly();
            this._workingHs = PluginCtrl.GetInstance().VsUtil.CreateHostSystem(_workingVimMor);
        }

        #endregion

        public override void OnActivate()
        {
            InitDatastore(this._workingHs);
        }

    }
}
