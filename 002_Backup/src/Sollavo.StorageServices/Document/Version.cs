/*
 * Holds one integer version number, set directly or through the constructor.
 */
namespace Sollavo.StorageServices.Document
{
	internal class Version
	{
		public Version() { }
		public Version(int versionNumber) { this.VersionNumber = versionNumber; }
		public int VersionNumber { get; set;}
	}
}
