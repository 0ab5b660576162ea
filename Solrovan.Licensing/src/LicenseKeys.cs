/*
 * Holds license key strings set at run time; Verifier.FindLicenseKey uses them in place of
 * LicenseKeysAttribute whenever they are not null.
 */
namespace Solrovan.Licensing
{
[System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=true)]
	public static class LicenseKeys
	{
[System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=true)]
		public static string[] Keys {get;set;}
	}
}
