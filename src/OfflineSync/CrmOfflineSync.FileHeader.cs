using Renlerio.Common;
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
