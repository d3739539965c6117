/*
 * Holds two settable directory paths, one for metadata files and one for data files.
 */
using Sollavo.Core.Metadata;

namespace Sollavo.StorageServices.Document
{
	class MetaData
	{
		public MetaData()
		{
		}

		public string MetaDataFilesDirectory
		{
			get;
			set;
		}

		public string DataFilesDirectory
		{
			get;
			set;
		}

	}
}
