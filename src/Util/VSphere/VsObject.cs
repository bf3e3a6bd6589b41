/*
 * Base for wrapped vSphere managed objects, where identity is the reference's Value string, so two
 * wrappers for the same object compare equal. Name and the datastore list are fetched through
 * VsUtil on first read and then cached, so one instance won't see later changes on the server.
 */
using System.Collections.Generic;
using Vim25Api;

namespace ZENRATEC.VSClient.Util.VSphere
{
	public abstract class VsObject
	{
		protected VsUtil _vsUtil;
		protected ManagedObjectReference _vimMor;
		protected string _name;
		protected List<VsDatastore> _dsList;
		protected List<VsHostSystem> _hsList;

		public ManagedObjectReference VimMor { get { return _vimMor; } }
		protected VsObject(VsUtil vsUtil, ManagedObjectReference vimMor)
		{
			_vsUtil = vsUtil;
			_vimMor = vimMor;
		}
		public bool Equals(VsObject vsObject)
		{
			return _vimMor.Value == vsObject.VimMor.Value;
		}
		public bool Equals(ManagedObjectReference vimMor)
		{
			return _vimMor.Value == vimMor.Value;
		}

		public bool EqualsEntryName(string entryName)
		{
			return Name == entryName;
		}

		public string Name
		{
			get
			{
				if (_name == null)
				{
					_name = _vsUtil.GetName(_vimMor);
				}
				return _name;
			}
		}

		public List<VsDatastore> DatastoreList
		{
			get
			{
				if (_dsList == null)
				{
					_dsList = _vsUtil.GetDatastoreList(_vimMor);
				}
				return _dsList;
			}
		}

	}
}
