/*
 * Host-system variant of the NAS selection page. The target host is the working inventory object
 * itself, so the host list is hidden and only the NAS combo box is loaded, after a connection
 * check.
 */
using System.Windows.Forms;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.GUI.CreateDatastore
{
    class CreateDsSelectNasPageForHs : CreateDsSelectNasPageForDc
    {
        private VsHostSystem _workingHs = null;
        private CreateDsWizard.HsObject _selectedHost = null;
        /// <summary>
        /// Builds one HsObject for the working host on first use, labelled with its first IP
        /// address. Each call returns it in a new one-item list.
        /// </summary>
        public override System.Collections.ArrayList SelectedHostsObject
        {
            get 
            {
                if (_selectedHost == null)
                {
                    _selectedHost = new CreateDsWizard.HsObject();
                    _selectedHost.Hs = _workingHs;
                    _selectedHost.Description = _workingHs.IpList[0].ToString();
                }

                return new System.Collections.ArrayList() { _selectedHost };
            }
        }
        
        public CreateDsSelectNasPageForHs(CreateDsWizard myWizard, string tocEntry, string title, string subtitle)
            : base(myWizard, tocEntry, title, subtitle)
        {
            PluginCtrl pc = PluginCtrl.GetInstance();
            _workingHs = pc.VsUtil.CreateHostSystem(_workingVimMor);
        }

        /// <summary>
        /// Next stays off until the NAS selection handler turns it on.
        /// </summary>
        public override void OnActivate()
        {
            _wizard.NextEnabled = false;
            hideHostList();
            loadNas(_workingHs);
        }

        public override void AddSummaryItems(ListView list)
        {
            ListViewItem lvi = new ListViewItem(StringTable.GetString("CreateDsSelectNasPage.targetnas"));
            lvi.SubItems.Add((SelectedNasObject).Description);
            list.Items.Add(lvi);
        }
    }
}
