using System.IO;
using System.Linq;
using System.Windows.Forms;
using VMware.VIClient.Plugins2;
using Xunit;
using ZENRATEC.VSClient.GUI;
using ZENRATEC.VSClient.Util.Controller;

namespace ZENRATEC.VSClient.Tests
{
	/// <summary>The plug-in's start and stop, as the client stand-in runs them.</summary>
	public class PluginTests
	{
		[Fact]
		public void LoadRegistersViewsMenusAndTheTaskExtension()
		{
			VIApp app = Harness.LoadPlugin("load");

			foreach (string point in new[] { "HomeView.Applications", "InventoryView.HostSystem", "InventoryView.Cluster", "InventoryView.Datacenter",
				"InventoryMenus.HostSystem", "InventoryMenus.Datastore", "InventoryMenus.Cluster", "InventoryMenus.Datacenter" })
			{
				Assert.Single(app.GetExtensions(point));
			}
			Extension view = app.GetExtensions("InventoryView.HostSystem")[0];
			view.RaiseActivated();
			Assert.IsType<MainView>(view.Content);
			Assert.NotNull(PluginCtrl.GetInstance().VsUtil.FindExtension("com.zenratec.taskExtension.key"));
		}

		[Fact]
		public void UnloadWritesTheSettingsFile()
		{
			Harness.LoadPlugin("unload");
			string path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "QSVCPlugin", "QVSCPlugin.xml");
			File.Delete(path);

			new QPlugin().Unload();

			Assert.Contains("<", File.ReadAllText(path));
		}
	}
}
