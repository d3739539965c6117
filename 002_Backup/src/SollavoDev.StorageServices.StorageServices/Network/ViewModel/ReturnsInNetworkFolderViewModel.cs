using Sollavo.Core.Signals;
using Sollavo.StorageServices.Network;
using Sollavo.Core.Extensions;
using Sollavo.Core;
using Sollavo.Core.Preferences;
using Sollavo.Core.Runtime;
using Sollavo.Core.Utilities;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Structure.Data.Common.Taxes;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Common.Attributes;
using Sollavo.StorageServices.Export;
using Sollavo.UI;
using Sollavo.UI.Wpf.UI;
using Sollavo.UI.Wpf.UI.List;

// ReSharper disable CheckNamespace

namespace Sollavo.StorageServices.Network.ViewModels
{
    public interface IHasName
    {
        string Name { get; }
    }

}
