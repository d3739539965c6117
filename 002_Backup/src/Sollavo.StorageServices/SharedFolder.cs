using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Sollavo.StorageServices
{
    /// <summary>
    /// A class used for representing a Windows System shared folder.
    /// </summary>
    public class SharedFolder
    {
        /// <summary>
        /// Each instance wraps one Win32_Share WMI object. The properties read it on every access.
        /// A missing value reads as 0, false or an empty string, because Convert returns those for
        /// null.
        /// </summary>
        private readonly ManagementObject _managementObject;

        private SharedFolder(ManagementObject obj)
        {
            _managementObject = obj;
        }

        /// <summary>
        /// Gets the access mask.
        /// </summary>
        public uint AccessMask
        {
            get { return Convert.ToUInt32(_managementObject["AccessMask"]); }
        }

        /// <summary>
        /// Gets a value indicating whether maximum shares are allowed.
        /// </summary>
        public bool AllowMaximum
        {
            get { return Convert.ToBoolean(_managementObject["AllowMaximum"]); }
        }

        /// <summary>
        /// Gets the caption.
        /// </summary>
        public string Caption
        {
            get { return Convert.ToString(_managementObject["Caption"]); }
        }
        
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get { return Convert.ToString(_managementObject["Description"]); }
        }

        /// <summary>
        /// Gets the install date.
        /// </summary>
        public DateTime InstallDate
        {
            get
            {
                var installDate = _managementObject["InstallDate"];
                // A null InstallDate reads as DateTime.MinValue. Otherwise the WMI DMTF date
                // string is parsed.
                return installDate == null ? DateTime.MinValue : ManagementDateTimeConverter.ToDateTime(installDate.ToString());
            }
        }
        
        /// <summary>
        /// Gets the maximum allowed number of concurrent shares.
        /// </summary>
        public uint MaximumAllowed
        {
            get { return Convert.ToUInt32(_managementObject["MaximumAllowed"]); }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return Convert.ToString(_managementObject["Name"]); }
        }

        /// <summary>
        /// Gets the path name of the shared resource.
        /// </summary>
        public string Path
        {
            get { return Convert.ToString(_managementObject["Path"]); }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public string Status
        {
            get { return Convert.ToString(_managementObject["Status"]);}
        }

        /// <summary>
        /// Gets the type of the share.
        /// </summary>
        public ShareType Type
        {
            // A value outside the ShareType members still casts, giving an unnamed enum value.
            get { return (ShareType) Convert.ToUInt32(_managementObject["Type"]); }
        }

        /// <summary>
        /// Attempts to save a new share at the specified path.
        /// </summary>
        /// <param name="path">The path of the folder to be shared.</param>
        /// <param name="name">The name (alias) of the share at the destination folder.</param>
        /// <param name="type">The type of lock for the new share.</param>
        /// <param name="maximumAllowed">The total number of concurrent users that can access the share at any time.</param>
        /// <param name="description">A description of the share.</param>
        /// <param name="password">When on a system that does not use NTFS permissions, a password to supply for the type of permission specified.</param>
        /// <returns>The status of the method call.</returns>
        public static MethodStatus Create(string path, string name, ShareType type, uint maximumAllowed, string description, string password)
        {
            var mc = new ManagementClass("Win32_Share");

            // Win32_Share.Create takes exactly seven parameters, in this order: Path, Name, Type,
            // MaximumAllowed, Description, Password, Access. The null Access leaves the share with
            // default permissions.
            var parameters = new object[]
            {
                path,
                name,
                (uint)type,
                maximumAllowed,
                description,
                password,
                null
            };

            using (mc)
            {
                // The WMI return code is mapped to MethodStatus. A refused create comes back as a
                // status, and only WMI errors are thrown.
                return (MethodStatus) Convert.ToUInt32(mc.InvokeMethod("Create", parameters));
            }
        }

        /// <summary>
        /// Delete this instance.
        /// </summary>
        /// <returns>Returns <see cref="MethodStatus"/> instance, defining the status of the call.</returns>
        public MethodStatus Delete()
        {
            // This removes the share from the system. The wrapper stays usable, but it describes a
            // share that no longer exists.
            return (MethodStatus) Convert.ToUInt32(_managementObject.InvokeMethod("Delete", new object[0]));
        }
        

        /// <summary>
        /// Gets all the shares on the system.
        /// </summary>
        /// <returns>
        /// All the shares.
        /// </returns>
        public static IEnumerable<SharedFolder> GetAllShares()
        {
            // The instances are copied to a list before the WMI collection is disposed, so callers
            // can enumerate the result more than once.
            IList<SharedFolder> sharedFolders = new List<SharedFolder>();

            using (var mcShares = new ManagementClass("Win32_Share"))
            using (var instances = mcShares.GetInstances())
            {
                foreach (var mo in instances)
                {
                    var folder = new SharedFolder((ManagementObject) mo);
                    sharedFolders.Add(folder);
                }
            }

            return sharedFolders;
        }

        /// <summary>
        /// Tries to calculate the UNC path for the specified folder path.
        /// </summary>
        /// <param name="localPath">The local path to the folder.</param>
        /// <param name="uncPath">When this method return, contains the UNC path representing the folder specified by <paramref name="localPath"/>.  The value will be an empty string if the shared folder is not found with the specified path.</param>
        /// <returns>true if the UNC path for the given folder could be determined, otherwise false.</returns>
        public static bool TryGetUncPathForFolder(string localPath, out string uncPath)
        {
            uncPath = string.Empty;

            // A folder that does not exist returns false without a WMI query, and recursion stops
            // at missing parents.
            if (!DirectoryEx.SafeExists(localPath))
            {
                return false;
            }

            // When the folder has several shares, the first one WMI returns is used.
            var uncPathSharedFolder = GetSharesForFolder(localPath).FirstOrDefault();

            if (uncPathSharedFolder != null)
            {
                // The local machine name is used, so a folder shared as "Docs" on machine "HOST"
                // gives "\\HOST\Docs".
                uncPath = string.Format(@"\\{0}\{1}", Environment.MachineName, uncPathSharedFolder.Name);
                return true;
            }

            // This folder is not shared, but maybe its parent is!  If we can calculate a uncPath for the parent, then we
            // need to replace our parent portion with the network portion of the uncPath and calculate our true network
            // location.

            var currentFolder = new DirectoryInfo(localPath);
            // Parent is null at a drive root, which ends the recursion. Each level runs a full
            // share enumeration.
            var parentFolder = currentFolder.Parent;

            // Is there a valid parent folder?
            if (parentFolder != null)
            {
                var parentFolderFullName = parentFolder.FullName;
                var parentUncPath = string.Empty;

                if (TryGetUncPathForFolder(parentFolderFullName, out parentUncPath))
                {
                    // For example, "C:\Data\Reports" with the parent "C:\Data" shared as
                    // "\\HOST\Data" becomes "\\HOST\Data\Reports". TrimEnd handles a root parent
                    // such as "C:\", whose FullName ends in a backslash.
                    uncPath = currentFolder.FullName.Replace(parentFolderFullName.TrimEnd('\\'), parentUncPath.TrimEnd('\\'));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified folder is shared.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>
        /// True if the specified folder path is a shared folder, otherwise false.
        /// </returns>
        public static bool FolderHasShares(string folderPath)
        {
            // Administrative shares, whose names contain '$', are not counted.
            var shares = GetSharesForFolder(folderPath);
            return shares != null && shares.Any();
        }

        /// <summary>
        /// Gets the shares for the specified folder.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>
        /// Returns all the shares for the specified folder, or an empty <see cref="IEnumerable{T}"/> if the folder is not shared.
        /// </returns>
        /// <remarks>
        /// Notice that this method does not return instances for administrative (hidden) shares on a folder.
        /// </remarks>
        public static IEnumerable<SharedFolder> GetSharesForFolder(string folderPath)
        {
            // Paths are compared case-insensitively and without trailing backslashes. Names
            // containing '$' are left out, and ToList makes the result a single snapshot.
            return GetAllShares().Where(s => string.Equals(s.Path.TrimEnd('\\'), folderPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase) && !s.Name.Contains("$")).ToList();
        }

        /// <summary>
        /// Gets the named share.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Returns the named share, null if no share was found.</returns>
        public static SharedFolder GetNamedShare(string name)
        {
            // The name match is exact and case-sensitive, and unlike GetSharesForFolder it
            // includes '$' shares.
            return GetAllShares().FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// The various status options available for method calls.
        /// </summary>
        public enum MethodStatus : uint
        {
            /// <summary>Successfully completed the operation.</summary>
            Success = 0,

            /// <summary>Access was denied for the attempted operation.</summary>
            AccessDenied = 2,

            /// <summary>An unknown error occured while attempting the operation.</summary>
            UnknownFailure = 8,

            /// <summary>The supplied name was invalid.</summary>
            InvalidName = 9,

            /// <summary>An invalid level was supplied for the operation, most likely on a Windows 95 or 98 system.</summary>
            InvalidLevel = 10,

            /// <summary>An invalid parameter was supplied.</summary>
            InvalidParameter = 21,

            /// <summary>Could not process the request as a share with the same name already exists.</summary>
            DuplicateShare = 22,

            /// <summary>Could not process the request as a share with the supplied name was designated as a redirected path.</summary>
            RedirectedPath = 23,

            /// <summary>Windows NT/2000/XP: This enumeration value is reserved.</summary>
            /// <remarks>
            /// Windows CE: A device that is not shared is specified, or the server service is not running.
            /// </remarks>
            UnknownDevice = 24,

            /// <summary>Windows NT/2000/XP: This enumeration value is reserved.</summary>
            /// <remarks>
            /// Windows CE: The requested share name was not found on the system
            /// </remarks>
            NetNameNotFound = 25
        }

        /// <summary>
        /// Enumeration of share types.
        /// </summary>
        public enum ShareType : uint
        {
            /// <summary>Disk Drive.</summary>
            DiskDrive = 0,

            /// <summary>Print queue.</summary>
            PrintQueue = 1,

            /// <summary>Device.</summary>
            Device = 2,

            /// <summary>IPC.</summary>
            IPC = 3,

            /// <summary>Administrative Disk Drive.</summary>
            DiskDriveAdmin = 0x80000000,

            /// <summary>Administrative printer queue.</summary>
            PrintQueueAdmin = 0x80000001,

            /// <summary>Administrative device.</summary>
            DeviceAdmin = 0x80000002,

            /// <summary>IPC</summary>
            IpcAdmin = 0x80000003
        }
    }
}
