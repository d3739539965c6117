/*
 * Declares a single read-only Name that view models can expose to be treated alike by that name.
 */
using Sollavo.StorageServices.Network;
using Sollavo.Core;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.StorageServices.Export;
using Sollavo.UI.Wpf.UI;

// ReSharper disable CheckNamespace

namespace Sollavo.StorageServices.Network.ViewModels
{
    public interface IHasName
    {
        string Name { get; }
    }

}
