/*
 * Registers the plugin with the vSphere client and answers its callbacks. Load applies connection
 * settings, opens the controller's vSphere session and database under a lock, picks the UI
 * language, then registers one shared view handler for four inventory views and one context menu
 * each for hosts, datastores, clusters and datacenters. Every extension follows the same order:
 * its Activated handler builds placeholder content and unsubscribes itself, then each
 * ContextChanged handler reads that content. Menu items keep the selected object in the menu's Tag
 * and, on click, copy it into VscUtil's WorkingObjectMor before building a wizard. Unload
 * refreshes datastore data and saves the database.
 */
using System;
using System.Linq;
using System.Text;
using VMware.VIClient.Plugins2;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using ZENRATEC.VSClient.Util.Controller;
using ZENRATEC.VSClient.Util.VSphere;
using ZENRATEC.VSClient.GUI;
using ZENRATEC.VSClient.Strings;
using ZENRATEC.VSClient.Util.VSphere.V41h;
using ZENRATEC.VSClient.Util.VSphere.V51h;
using ZENRATEC.VSClient.Util.VSphere.V60h;
using System.Globalization;
using ZENRATEC.VSClient.GUI.CreateDatastore;
using ZENRATEC.VSClient.GUI.UnmountDatastore;
using ZENRATEC.VSClient.GUI.ConnectDatastore;
using ZENRATEC.VSClient.Properties;

namespace ZENRATEC.VSClient
{
	/// <summary>
	/// Load and Unload are the host's entry points; every other method is wired up as an extension
	/// callback from Load.
	/// </summary>
	public class QPlugin : Plugin//分別去實作OnImHsActivated、OnImHsContextChanged兩個方法
	{
		#region Initialize
		/// <summary>
		/// Per-endpoint cap on concurrent HTTP connections in ServicePointManager, raised from the
		/// .NET client default of 2; Load and each menu's first activation apply it.
		/// </summary>
		private const int spmDefaultConnLimitNum = 50;
		private Thread _thread = null;
		public void Load(VIApp app)
		{
			// Without an app there is no server list or session to bind to, so loading stops here
			// with an exception.
			if (app == null)
			{
				throw new Exception("Plugin.Load() viApp is null. Failing load!");
			}

			System.Net.ServicePointManager.DefaultConnectionLimit = spmDefaultConnLimitNum;
			ServicePointManager.CheckCertificateRevocationList = false;

			Util.NAS.NasUtil.EnableUnsafeHeaderParsing();

			// The vSphere session and the database controller are set together under the
			// controller's init lock, so code that takes the same lock never sees one set without
			// the other.
			lock (PluginCtrl.GetInstance().InitLock)
			{
				// Uses only the first server in the client's list, with its service URL and
				// session cookie.
				PluginCtrl.GetInstance().InitVSphere(app.ServerList[0].ServiceUrl,app.ServerList[0].UserSession.SessionCookie);
				PluginCtrl.GetInstance().DbCtrl = DatabaseCtrl.CreateInstance();
			}

			//initial language as which the user use current
			CultureInfo ci;
			// The stored language name goes to the CultureInfo constructor, which throws for a
			// null or unrecognized name.
			try
			{
				ci = new CultureInfo(PluginCtrl.GetInstance().DbCtrl.Language);
			}
			catch (Exception) //使用者手動更改設定檔，可能造成設定值錯誤的語言
			{
				ci = System.Threading.Thread.CurrentThread.CurrentUICulture;//default:which the user currently use
				// The fallback name is written back to the settings; Unload saves the database, so
				// the next Load reads a valid culture.
				PluginCtrl.GetInstance().DbCtrl.Language = ci.Name;
			}
			// The strings come from this resource base name in this assembly.
			StringTable.Init("ZENRATEC.VSClient.Resource.Language.Strings", Assembly.GetExecutingAssembly(), ci);
			
			//////////
			VscUtil util = VscUtil.GetInstance(app);
			// StringTable must be initialized before these titles are fetched; otherwise GetString
			// catches the failure and each title shows its raw key, such as "QPlugin.title". All
			// four views share one handler pair and get their content from MainView.getInstance().
			util.AddExtension("HomeView.Applications", StringTable.GetString("QPlugin.title"), Resources.Q_logo_32, Resources.Q_logo_16, OnNasViewActivated, OnNasViewContextChanged);
			util.AddExtension("InventoryView.HostSystem", StringTable.GetString("QPlugin.title"), Resources.Q_logo_32, Resources.Q_logo_16, OnNasViewActivated, OnNasViewContextChanged);
			util.AddExtension("InventoryView.Cluster", StringTable.GetString("QPlugin.title"), Resources.Q_logo_32, Resources.Q_logo_16, OnNasViewActivated, OnNasViewContextChanged);
			util.AddExtension("InventoryView.Datacenter", StringTable.GetString("QPlugin.title"), Resources.Q_logo_32, Resources.Q_logo_16, OnNasViewActivated, OnNasViewContextChanged);

			// Context menus pass no large icon and get their own handler pair per object type; a
			// label key with no resource entry is shown as the key text itself.
			util.AddExtension("InventoryMenus.HostSystem", StringTable.GetString("ZENRATEC HostSystem"), null, Resources.Q_logo_16, OnImHsActivated, OnImHsContextChanged);
			util.AddExtension("InventoryMenus.Datastore", StringTable.GetString("ZENRATEC Datastore"), null, Resources.Q_logo_16, OnImDsActivated, OnImDsContextChanged);
			util.AddExtension("InventoryMenus.Cluster", StringTable.GetString("ZENRATEC Cluster"), null, Resources.Q_logo_16, OnImClActivated, OnImClContextChanged);
			util.AddExtension("InventoryMenus.Datacenter", StringTable.GetString("ZENRATEC Datacenter"), null, Resources.Q_logo_16, OnImDcActivated, OnImDcContextChanged);
			TaskExtensionCtrl.RegisterTaskExtension();//把create/destroy datastore task加入Event Console/Tasks
		}
		#endregion

		/// <summary>
		/// Refreshes the datastore list and names before writing the database, so the saved state
		/// includes them along with any language set in Load; VscUtil is destroyed only after all
		/// of that.
		/// </summary>
		public void Unload()
		{
			PluginCtrl.GetInstance().DiscoverDatastores();
			PluginCtrl.GetInstance().UpdateAllDsName();
			PluginCtrl.GetInstance().DbCtrl.WriteToDatabase();
			VscUtil.Destroy();
		}

		#region NAS View

		private void OnNasViewActivated(Extension sender)
		{
			// Guards a repeat activation once the view already holds a MainView.
			if (sender.Content is MainView)
			{//主要物件已經產生過UI
				return;
			}
			sender.Content = MainView.getInstance();
			// After the first build this handler is unsubscribed, and the content stays in place
			// for later context changes.
			VscUtil.RemoveActivatedEvent(sender, this.OnNasViewActivated); //Remove from event	
		}

		private void OnNasViewContextChanged(Extension sender)
		{
			// Does nothing until activation has placed a MainView; otherwise points the view at
			// the first selected object and reloads it.
			MainView mainView = sender.Content as MainView;

			if (mainView == null)
			{
				return;
			}
			mainView.SetWorkingObject(VscUtil.GetFirstMor(sender));
			mainView.reload();
		}
		#endregion
		
		#region Menu HostSystem
		/// <summary>
		/// When enter DataStores tab & invoke the right button's HostSystem menu
		/// </summary>
		/// <param name="sender"></param>
		private void OnImHsActivated(Extension sender)
		{			
			if (sender.Content is ToolStripMenuItem)
			{//主要物件已經產生過UI
				return;
			}
			System.Net.ServicePointManager.DefaultConnectionLimit = spmDefaultConnLimitNum;

			// Only an empty top-level item is created here; its submenu is filled in
			// OnImHsContextChanged on every selection change.
			ToolStripMenuItem tsmi = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu"));
			tsmi.Image = sender.SmallImage;
			sender.Content = tsmi; //temporary insert
			VscUtil.RemoveActivatedEvent(sender, OnImHsActivated); //Remove from event						
		}

		private void OnImHsContextChanged(Extension sender)
		{			
			// Assumes OnImHsActivated has already run: if Content isn't a ToolStripMenuItem, tsmi
			// is null and the next line throws.
			ToolStripMenuItem tsmi = sender.Content as ToolStripMenuItem;
			// The selected object is kept in Tag and read again inside each click handler, so a
			// click acts on the object chosen when the submenu was last rebuilt.
			tsmi.Tag = VscUtil.GetFirstMor(sender);
			// Clearing first keeps items from piling up, since this runs on every context change
			// and reuses the same menu item.
			tsmi.DropDownItems.Clear();
			{
				ToolStripMenuItem cdsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.create"));
				cdsMenuItem.Click += (itemSender, e) =>
				{
					// The working object is set before the wizard is constructed, so it is in
					// place while the wizard is built and run; the as-cast yields null if Tag
					// holds another type.
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					CreateDsWizard cdsWizard = new CreateDsWizardForHs();
					cdsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(cdsMenuItem);
			}

			{
				ToolStripMenuItem udsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.unmount"));
				udsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					UnmountDsWizard udsWizard = new UnmountDsWizardForHs();
					udsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(udsMenuItem);
			}

			{
				ToolStripMenuItem ddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.destroy"));
				ddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					// DestroyDsWizardForHs is held as an UnmountDsWizard, so it derives from that
					// class.
					UnmountDsWizard ddsWizard = new DestroyDsWizardForHs();
					ddsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(ddsMenuItem);
			}

			{
				ToolStripMenuItem cddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.reconnect"));
				cddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					ConnectDsWizard ccdsWizard = new ConnectDsWizardForHs();
					ccdsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(cddsMenuItem);
			}
		}
		#endregion

		#region Menu Datastore
		/// <summary>
		/// When right click to datastore of entry
		/// </summary>
		/// <param name="sender"></param>
		private void OnImDsActivated(Extension sender)
		{			
			// Unlike the host menu, the datastore submenu is built in DropDownOpening, so its
			// items reflect the datastore's state each time the user opens it rather than at
			// selection time.
			if (!(sender.Content is ToolStripMenuItem))
			{//UI unavailable
				System.Net.ServicePointManager.DefaultConnectionLimit = spmDefaultConnLimitNum;

				ToolStripMenuItem tsmi = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu"));
				tsmi.Image = sender.SmallImage;

				tsmi.DropDownOpening += (evtSender, evt) =>
				{
					ToolStripMenuItem evtDsMenu = (ToolStripMenuItem)evtSender;
					// Tag was set by OnImDsContextChanged; the direct cast throws if it holds
					// anything other than a ManagedObjectReference.
					ManagedObjectReference dsMor = (ManagedObjectReference)evtDsMenu.Tag;

					// Both caches are dropped so the mount check below works from fresh datastore
					// and NAS data rather than state cached from an earlier open.
					PluginCtrl.GetInstance().ClearDsCache();
					PluginCtrl.GetInstance().ClearNasCache();

					evtDsMenu.DropDownItems.Clear();
					// Records whether Unmount was offered; in host mode a mounted datastore then
					// gets no reconnect item.
					bool bDsMounted = false;

					if (IsConnectedDs(dsMor))
					{
						
						ToolStripMenuItem udsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.unmount"));
						udsMenuItem.Click += (itemSender, e) =>
						{
							VscUtil.GetInstance().WorkingObjectMor = (ManagedObjectReference)evtDsMenu.Tag;
							UnmountDsWizard udsWizard = new UnmountDsWizardForDs();
							udsWizard.Run(null);
						};
						evtDsMenu.DropDownItems.Add(udsMenuItem);
						bDsMounted = true;
					}

					// Destroy is always listed, but the wizard only runs when it reports the
					// datastore destroyable; otherwise the click does nothing.
					ToolStripMenuItem ddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.destroy"));
					ddsMenuItem.Click += (itemSender, e) =>
					{
						VscUtil.GetInstance().WorkingObjectMor = (ManagedObjectReference)evtDsMenu.Tag;
						DestroyDsWizardForDs ddsWizard = new DestroyDsWizardForDs();
						if (ddsWizard.bDsDestroyable)
						{
							ddsWizard.Run(null);
						}
					};
					evtDsMenu.DropDownItems.Add(ddsMenuItem);

					//====== The above code run whatever host

					if (IsHostSystem())//is Host mode(vsPortal or VirtualCenter)
					{
						if (!bDsMounted)//有些Volume等於有些data store，不再重複顯示Mount
						{
							ToolStripMenuItem ccdsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.reconnect"));
							ccdsMenuItem.Click += (itemSender, e) =>
							{
								VscUtil.GetInstance().WorkingObjectMor = (ManagedObjectReference)evtDsMenu.Tag;
								ConnectDsWizard connectDsWizard = new ConnectDsWizardForDsInHs();
								connectDsWizard.Run(null);
							};
							evtDsMenu.DropDownItems.Add(ccdsMenuItem);
						}
					}
					else
					{
						// Outside host mode the new-connection item appears whether or not the
						// datastore is mounted. Example: a mounted datastore shows Unmount,
						// Destroy and new connection here, but only Unmount and Destroy in host
						// mode.
						ToolStripMenuItem nmenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.reconnect.new"));
						nmenuItem.Click += (itemSender, e) =>
						{
							VscUtil.GetInstance().WorkingObjectMor = (ManagedObjectReference)evtDsMenu.Tag;
							ConnectDsWizard connectDsWizard = new ConnectDsWizardForDs();
							connectDsWizard.Run(null);
						};
						evtDsMenu.DropDownItems.Add(nmenuItem);
					}
				};	//---- tsmi.DropDownOpening += (evtSender, evt) =>

				sender.Content = tsmi;
				// Unsubscribes so the menu and its DropDownOpening handler are built once.
				VscUtil.RemoveActivatedEvent(sender, OnImDsActivated);
			}
		}

		private void OnImDsContextChanged(Extension sender)
		{			
			// Runs on every selection and reuses the same menu item, so Visible is set on every
			// path out.
			ToolStripMenuItem tsmi = sender.Content as ToolStripMenuItem;
			ManagedObjectReference dsMor = VscUtil.GetFirstMor(sender);
			tsmi.Tag = dsMor;

			// Hidden when the datastore isn't backed by a NAS the controller knows, including when
			// no datastore entry matches the name.
			if (!IsManagedDs(dsMor))
			{
				tsmi.Visible = false;
				return;
			}
			// NFS datastores must also be accessible; IsManagedDs has already returned true, so
			// the entry exists here. Example: an NFS datastore on a known NAS whose Accessible is
			// false stays hidden.
			if (IsNfsDs(dsMor))
			{
				String dsName = VscUtil.GetInstance().GetEntryName(dsMor);
				Util.VSphere.VsDatastore dsEntry = PluginCtrl.GetInstance().GetDatastore(dsName);
				if (!dsEntry.Accessible)
				{
					tsmi.Visible = false;
					return;
				}
			}
			// Needed because a previous selection may have hidden this same item.
			tsmi.Visible = true;
		}
		#endregion

		#region	Cluster
		private void OnImClActivated(Extension sender)
		{			
			// Same placeholder pattern as the host menu; items are rebuilt in
			// OnImClContextChanged.
			if (!(sender.Content is ToolStripMenuItem))
			{//UI unavailable
				System.Net.ServicePointManager.DefaultConnectionLimit = spmDefaultConnLimitNum;

				ToolStripMenuItem tsmi = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu"));
				tsmi.Image = sender.SmallImage;
				sender.Content = tsmi;
				VscUtil.RemoveActivatedEvent(sender, OnImClActivated); 
			}
		}
		private void OnImClContextChanged(Extension sender)
		{			
			ToolStripMenuItem tsmi = sender.Content as ToolStripMenuItem;
			tsmi.Tag = VscUtil.GetFirstMor(sender);
			// Create and new-connection use the datacenter wizards here, while unmount and destroy
			// use the host versions.
			tsmi.DropDownItems.Clear();
			{
				ToolStripMenuItem ncdsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.create"));
				ncdsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					CreateDsWizard cdsWizard = new CreateDsWizardForDc();
					cdsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(ncdsMenuItem);
			}

			{
				ToolStripMenuItem nudsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.unmount"));
				nudsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					UnmountDsWizard udsWizard = new UnmountDsWizardForHs(); //一樣使用 HS 版
					udsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(nudsMenuItem);
			}

			{
				ToolStripMenuItem nddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.destroy"));
				nddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					UnmountDsWizard ddsWizard = new DestroyDsWizardForHs();
					ddsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(nddsMenuItem);
			}
			{
				ToolStripMenuItem cddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.reconnect.new"));
				cddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					ConnectDsWizard connectDsWizard = new ConnectDsWizardForDc();
					connectDsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(cddsMenuItem);
			}
		}
		#endregion

		#region Datacenter
		private void OnImDcActivated(Extension sender)
		{			
			if (!(sender.Content is ToolStripMenuItem))
			{//UI unavailable
				System.Net.ServicePointManager.DefaultConnectionLimit = spmDefaultConnLimitNum;

				ToolStripMenuItem tsmi = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu"));
				tsmi.Image = sender.SmallImage;
				sender.Content = tsmi;
				VscUtil.RemoveActivatedEvent(sender, OnImDcActivated); //Remove from event
			}
		}
		private void OnImDcContextChanged(Extension sender)
		{
			ToolStripMenuItem tsmi = sender.Content as ToolStripMenuItem;
			// Builds the same four items with the same wizards as the cluster menu; only the
			// extension point differs.
			tsmi.Tag = VscUtil.GetFirstMor(sender);
			tsmi.DropDownItems.Clear();
			{
				ToolStripMenuItem ncdsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.create"));
				ncdsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					CreateDsWizard cdsWizard = new CreateDsWizardForDc();
					cdsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(ncdsMenuItem);
			}

			{
				ToolStripMenuItem nudsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.unmount"));
				nudsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					UnmountDsWizard udsWizard = new UnmountDsWizardForHs();
					udsWizard.Run(null);
				};

				tsmi.DropDownItems.Add(nudsMenuItem);
			}

			{
				ToolStripMenuItem nddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.destroy"));
				nddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					UnmountDsWizard ddsWizard = new DestroyDsWizardForHs();
					ddsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(nddsMenuItem);
			}
			{
				ToolStripMenuItem cddsMenuItem = new ToolStripMenuItem(StringTable.GetString("QPlugin.menu.reconnect.new"));
				cddsMenuItem.Click += (itemSender, e) =>
				{
					VscUtil.GetInstance().WorkingObjectMor = tsmi.Tag as VMware.VIClient.Plugins2.ManagedObjectReference;
					ConnectDsWizard connectDsWizard = new ConnectDsWizardForDc();
					connectDsWizard.Run(null);
				};
				tsmi.DropDownItems.Add(cddsMenuItem);
			}
		}
		#endregion

		#region utilities
		/// <summary>
		/// Matched any supported remote share 
		/// </summary>
		/// <param name="dsMor"></param>
		/// <returns></returns>
		private bool IsManagedDs(ManagedObjectReference dsMor)
		{
			// Looks up the datastore by display name, not by reference, so the result depends on
			// that name resolving to an entry in PluginCtrl.
			String dsName = VscUtil.GetInstance().GetEntryName(dsMor);
			Util.VSphere.VsDatastore dsEntry = PluginCtrl.GetInstance().GetDatastore(dsName);

			if (dsEntry == null)
			{
				return false;
			}
			// True as soon as one remote host is a NAS address known to the controller; an empty
			// host list gives false. Example: two hosts where only the second is registered
			// returns true on the second pass.
			foreach (String nasHost in dsEntry.RemoteNasHost)
			{
				if (PluginCtrl.GetInstance().ContainsNasIP(nasHost))
				{
					return true;
				}
			}

			return false;
		}

		private bool IsNfsDs(ManagedObjectReference dsMor)
		{
			String dsName = VscUtil.GetInstance().GetEntryName(dsMor);
			Util.VSphere.VsDatastore dsEntry = PluginCtrl.GetInstance().GetDatastore(dsName);			
			// Unlike IsManagedDs there is no null check, so callers must only pass datastores
			// whose entry exists.
			if(dsEntry.Type == VsUtil.DsType.NFS)
			{
				return true;
			}
			return false;
		}

		private bool IsConnectedDs(ManagedObjectReference dsMor)
		{
			String dsName = VscUtil.GetInstance().GetEntryName(dsMor);
			Util.VSphere.VsDatastore dsEntry = PluginCtrl.GetInstance().GetDatastore(dsName);

			// Reads the stored entry; the datastore menu clears the datastore cache just before
			// calling this, so it reflects current mount state there.
			if (dsEntry.IsMounted)
			{
				return true;
			}
			return false;
		}

		private bool IsHostSystem()
		{
			VsUtil vsUtil = PluginCtrl.GetInstance().VsUtil;

			// Host mode is decided by the VsUtil subtype: only these three variants count, and any
			// other subtype, or null, gives false.
			if (vsUtil is VsUtilV41h || vsUtil is VsUtilV51h || vsUtil is VsUtilV60h)
			{
				return	true;
			}
			return false;
		}
		#endregion
	}
}
