using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Sollavo.Core.Document;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.ServerHost.Client.Configuration;

namespace Sollavo.StorageServices.Document
{
	public class PreferencesSettings : IPreferencesSettings
	{
		#region Fields

		private bool _isInitialized;
		private string _storagePath;
		private string _installPath;

		#endregion

		#region Methods

		/// <summary>
		/// Runs once per instance. An empty NetworkPathStorage list leaves StoragePath to fall back
		/// to the LocalMetaData app setting.
		/// </summary>
		public void Initialize()
		{
			if (!this._isInitialized)
			{
				var preferences = CommonServiceLocator.ServiceLocator.Current.GetInstance<PreferenceRepository>();
				this.IsNetworked = preferences.Metadata[new MetadataKey { Name = "NetworkMode" }].AsBool;

				var values = preferences.Metadata[new MetadataKey { Name = "NetworkPathStorage" }].AsValueList.ToList();
				if (values.Count > 0)
				{
					this.StoragePath = values[0].AsString;
				}
				
				this._isInitialized = true;
			}
		}

		#endregion

		#region Properties

		public bool IsNetworked
		{
			get
			{
				var networkMode = ClientNetworkConfiguration.NetworkMode;
				// Re-read on every call; true only when a mode is configured and it is not
				// Standalone.
				return (networkMode.HasValue && (networkMode.Value != NetworkStatus.Standalone));
			}

			set
			{
			}
		}

		/// <summary>
		/// StoragePath is configured to be in a CommonApplicationData location.
		/// </summary>
		public string StoragePath
		{
			get
			{
				var storagePath = (!this._storagePath.IsNullOrEmpty()) ? this._storagePath : ConfigurationManager.AppSettings["LocalMetaData"];
				
				//Let's replace the special folders if they are present
				storagePath = GetRealPath(storagePath);

				// Caches the resolved path, so later reads start from it rather than from the raw
				// setting.
				this._storagePath = storagePath;
				return this._storagePath;
			}
			set
			{
				this._storagePath = value;
			}
		}

		/// <summary>
		/// Resolves the storage path
		/// </summary>
		/// <param name="path">the value to be resolved</param>
		private static string GetRealPath(string path)
		{
			path = System.IO.Path.GetFullPath(path);

			var pFolder32 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			var pFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			var cFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			// The x86 folder is tested first because it may begin with the ProgramFiles path. The
			// extra 1 drops the separator, e.g. "C:\Program Files\App\Data" becomes
			// CommonApplicationData\App\Data.
			if (!string.IsNullOrEmpty(pFolder32) && path.StartsWith(pFolder32))
			{
				//remove the path and replace it with the shorter version
				path = System.IO.Path.Combine(cFolder, path.Remove(0, pFolder32.Length + 1));
			}
			else if (path.StartsWith(pFolder))
			{
				//remove the path and replace it with the shorter version
				path = System.IO.Path.Combine(cFolder, path.Remove(0, pFolder.Length + 1));
			}

			return path;
		}

		public string InstallPath
		{
			get
			{
				// Only a non-empty value is kept, so an empty or failed registry read is retried
				// on every get.
				if (_installPath.IsNullOrEmpty())
				{
					try
					{
						_installPath = (string)Registry.GetValue(
							ConfigurationManager.AppSettings["RegistryRoot"], 
							"InstallPath", 
							string.Empty);

						if (IsNetworked)
						{
							string resolved = string.Empty;
							if (NetworkPathUtil.TryResolveToUnc(_installPath, out resolved))
							{
								//We do a resolution here because the path will only be for the network drive.
								//For example a mapped drive letter will cause problems.
								_installPath = resolved;
							}
						}
					}
					catch (Exception)
					{
						
					}
				}

				// Falls back to the application base directory when the registry gives nothing.
				return _installPath.IsNullOrEmpty() ? AppDomain.CurrentDomain.BaseDirectory : _installPath;
			}

			set { _installPath = value; }
		}

		#endregion
	}
}
