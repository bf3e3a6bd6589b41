/*
 * Checks that a datastore has at least one remote NAS host and that every host address maps to a
 * known NAS that is online. A null or empty host list counts as not ready.
 */
using System.Windows.Forms;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.NAS;
using ZENRATEC.VSClient.Util.VSphere;


namespace ZENRATEC.VSClient.Util.GuiUtil {
    class GuiCommonUtil {
        public static bool _isAllNasReadyToProcess(VsDatastore ds) {
            if (ds.RemoteNasHost == null || ds.RemoteNasHost.Count == 0)
                return false;
            Nas nas;
            foreach (string key in ds.RemoteNasHost) {
                nas = PluginCtrl.GetInstance().GetNasByIP(key);
                if (nas == null || nas.IsOnline == false)
                    return false;
            }
            return true;
        }
    }
}
