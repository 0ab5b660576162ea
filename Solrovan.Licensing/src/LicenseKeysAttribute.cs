/*
 * Assembly-level attribute carrying license key strings; Verifier reads them from the first loaded
 * assembly that has it.
 */
using System;

namespace Solrovan.Licensing
{
    [AttributeUsage(AttributeTargets.Assembly)]
	public class LicenseKeysAttribute : Attribute
	{
		private readonly string[] _keys;

		public LicenseKeysAttribute(string[] keys)
		{
			_keys = keys;
		}

		public string[] Keys
		{
			get { return _keys; }
		}
	}
}
