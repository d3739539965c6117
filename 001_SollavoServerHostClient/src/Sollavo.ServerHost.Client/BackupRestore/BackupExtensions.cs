using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Sollavo.Core.Security;
namespace Sollavo.ServerHost.Client.BackupRestore
{
	public static class BackupExtensions
	{
		public const string ManifestEntryName = "manifest.json";
		/// <summary>
		/// Returns null when the stream is not a zip or has no manifest entry. leaveOpen is true,
		/// so the caller still owns the stream.
		/// </summary>
		public static BackupManifest ExtractManifest(Stream stream, ICipherLayerProvider cipherLayerProvider)
		{
			try
			{
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
				{
					var entry = archive.GetEntry(ManifestEntryName);
					if (entry == null)
					{
						return null;
					}
					using (var reader = new StreamReader(entry.Open()))
					{
						return JsonConvert.DeserializeObject<BackupManifest>(reader.ReadToEnd());
					}
				}
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}
	}
}
