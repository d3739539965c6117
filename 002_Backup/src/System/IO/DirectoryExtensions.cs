using System.Security.AccessControl;
using System.Security.Principal;

namespace System.IO
{
    /// <summary>
    /// Extension methods for the <see cref="DirectoryInfo"/> class.
    /// </summary>
    public static class DirectoryExtensions
    {
        /// <summary>
        /// Checks permissions to see if the current user has permission to write to the specified folder.
        /// </summary>
        /// <param name="folderPath">The path of the folder in question.</param>
        /// <returns>true if the current user has permission to write the folder, otherwise false.</returns>
        public static bool HasWritePermissions(this DirectoryInfo folderPath)
        {
            try 
            {
                // A missing folder returns false before its access control list is read.
                if (!Directory.Exists(folderPath.FullName))
                {
                    return false;
                }

                // Both explicit and inherited rules are returned, with identities translated to
                // account names where possible.
                var rules = Directory.GetAccessControl(folderPath.FullName).GetAccessRules(true, true, typeof (NTAccount));
                var identity = WindowsIdentity.GetCurrent();
                if (identity == null)
                {
                    return false;
                }

                var principal = new WindowsPrincipal(identity);

                var hasWrite = false;

                foreach (FileSystemAccessRule rule in rules)
                {
                    // Rules with no Write bit are skipped. A rule that grants any part of Write
                    // counts.
                    if ((rule.FileSystemRights & FileSystemRights.Write) == 0)
                    {
                        continue;
                    }

                    // An identity still in SID string form is matched by SID; other identities are
                    // matched by account name.
                    if (rule.IdentityReference.Value.StartsWith("S-1-"))
                    {
                        var identityReference = new SecurityIdentifier(rule.IdentityReference.Value);
                        if (!principal.IsInRole(identityReference))
                        {
                            continue;
                        }
                    }
                    else if (!principal.IsInRole(rule.IdentityReference.Value))
                    {
                        continue;
                    }

                    // A matching Deny ends the check with false, even if an Allow was already
                    // seen.
                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        return false;
                    }
                        
                    if (rule.AccessControlType == AccessControlType.Allow)
                    {
                        hasWrite = true;
                    }
                }
                
                // This is false when no Allow rule applies to the current user or any of their
                // groups.
                return hasWrite;
            }
            catch 
            {
                // Any error, such as being denied access to the access control list, is reported
                // as no write permission.
                return false;
            }
        }
    }
}
