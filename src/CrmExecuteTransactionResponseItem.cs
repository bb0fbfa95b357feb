/*
 * Pairs a request index with its response for one step of a transaction result; both values are
 * fixed at construction through private setters.
 */
namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public sealed class CrmExecuteTransactionResponseItem
    {
        /// <exclude/>
        public CrmExecuteTransactionResponseItem(int requestIndex, CrmResponse response)
        {
            RequestIndex = requestIndex;
            Response = response;
        }

        /// <exclude/>
        public int RequestIndex { get; private set; }

        /// <exclude/>
        public CrmResponse Response { get; private set; }
    }
}
