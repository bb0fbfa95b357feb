using Renlerio.Common;
using Renlerio.Common.IO;
using Renlerio.MSCrm.Core.Shared;
using Renlerio.RegexLib;
using Renlerio.RegexLib.Common;

namespace Renlerio.MSCrm.Core.OfflineSync
{
    /// <remarks/>
    public enum FileHeaderBrowserMode
    {
        /// <remarks/>
        Server = 0,

        /// <remarks/>
        Client = 1
    }
}
