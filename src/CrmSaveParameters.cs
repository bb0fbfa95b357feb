/*
 * Carries the service proxy, call context and an obsolete attempt count for a save.
 */
using System;

namespace Renlerio.MSCrm.Core
{
    public class CrmSaveParameters
    {
        public CrmServiceProxy Proxy { get; set; }
        [Obsolete("This member is deprecated.  The number of save attempts is determined by resiliency policy definitions.")]
        public int MaxAttemptCount { get; set; }
        public CrmServiceProxyCallContext CallContext { get; set; }
    }
}
