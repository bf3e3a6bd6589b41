/*
 * Opens the reconnect wizard for a datastore under a host, titled with the plain reconnect string.
 * Like the datastore variant, it uses the datastore selection page and targets the datastore found
 * by name.
 */
using System.Text;
using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.GUI.CreateDatastore;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    public class ConnectDsWizardForDsInHs : ConnectDsWizardForDc
    {
        public ConnectDsWizardForDsInHs()
            : base()
        {
            string dsName = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor);
            this.Text = dsName + " - " + StringTable.GetString("QPlugin.menu.reconnect");
            // Replaces the base constructor's converted working-object reference with the
            // reference of the datastore looked up by name.
            _workingVimMor = PluginCtrl.GetInstance().GetDatastore(dsName).VimMor;
        }

        public override void AddPages()
        {
            _pageSelectDS = new ConnDsSelectDsPageForDs(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_HINT_step1"));
            _pageSelectHba = new ConnDsSelectHbaPage(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_3"), StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_3"), StringTable.GetString("RECONNECT_WIZARD_HINT_step1"));
            _pageSummary = new TocSummaryPage(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_2"), StringTable.GetString("RECONNECT_WIZARD_HINT_step2"));

            mPages.Preallocate(2);
            mPages.AddPage(_pageSelectDS);
            mPages.AddPage(_pageSelectHba);
            mPages.AddPage(_pageSummary);

            mPages.Initialize();
        }
    }
}
