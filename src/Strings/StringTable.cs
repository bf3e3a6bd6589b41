/*
 * Holds one resource manager and culture for the whole process: Init sets both, and GetString
 * looks up a key in that culture, returning the key itself when it is missing or Init hasn't run.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ZENRATEC.VSClient.Strings {
	internal class StringTable {
		private static ResourceManager _rm;
		private static CultureInfo _ci;

		public static string Name {
			get { return _ci.Name; }
		}

		public static void Init(string baseName, Assembly assembly, CultureInfo ci) {
			_rm = new ResourceManager(baseName, assembly);
			_ci = ci;
		}

		public static string GetString(string key) {
			try {
				string text = _rm.GetString(key, _ci);
				if (text != null) {
					return text;
				}

				return key;
			} catch {
				return key;
			}
		}
	}
}
