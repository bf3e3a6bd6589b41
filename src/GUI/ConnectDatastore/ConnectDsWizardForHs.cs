/*
 * Opens the reconnect wizard from a host with a host-scoped datastore selection page. It keeps the
 * task target the base constructor derived from the working object and changes only the title and
 * first page.
 */
using System.Text;
using VpxClientCommon.WizardFramework;

using ZENRATEC.VSClient.GUI.CreateDatastore;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.ConnectDatastore
{
    public class ConnectDsWizardForHs : ConnectDsWizardForDc
    {
        public ConnectDsWizardForHs()
            : base()
        {
            // Only the title is replaced here, so the task still runs against the working host's
            // converted reference.
            Text = VscUtil.GetInstance().GetEntryName(VscUtil.GetInstance().WorkingObjectMor) + " - " + StringTable.GetString("QPlugin.menu.reconnect");
        }

        public override void AddPages()
        {
            _pageSelectDS = new ConnDsSelectDsPageForHs(this, StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_LEFT_MENU_1"), StringTable.GetString("RECONNECT_WIZARD_HINT_step1"));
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
