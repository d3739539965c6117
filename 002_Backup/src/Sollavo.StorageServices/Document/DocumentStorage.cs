/*
 * Gives static access to two service-locator lookups: the preferences settings, which are null
 * when the lookup throws, and the current user's name used as the lock owner key.
 */
using System;
using CommonServiceLocator;
using Sollavo.Core.Document;
using Sollavo.SecurityManager.Interfaces;

namespace Sollavo.StorageServices.Document
{
    public class DocumentStorage
    {
		/// <summary>
		/// Keeps the last user name seen, so with no current user or a failed lookup the previous
		/// name is returned, or "default" if there was none.
		/// </summary>
		private static string _userKey = "default";

		public static IPreferencesSettings PreferencesSettings
        {
            get
            {
                IPreferencesSettings settings = null;

                try
                {
                    settings = ServiceLocator.Current.GetInstance<IPreferencesSettings>();
                }
                catch (Exception)
                {
                }

                return settings;
            }
        }

		public static string UserKey
		{
			get
			{
				try
				{
					var securityManager = ServiceLocator.Current.GetInstance<ISecurityManagerService>();
					if (securityManager.CurrentUser != null)
					{
						_userKey = securityManager.CurrentUser.UserName;
					}

					return _userKey;
				}
				catch (Exception)
				{
					return _userKey;
				}
			}

		}
    }
}
