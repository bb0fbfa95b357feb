/*
 * Carries one result of a batched execution: an optional fault text, the index of the request it
 * answers and that request's response, all fixed at construction.
 */
namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public sealed class CrmExecuteMultipleResponseItem
    {
        /// <exclude/>
        public CrmExecuteMultipleResponseItem(string fault, int requestIndex, CrmResponse response)
        {
            Fault = fault;
            RequestIndex = requestIndex;
            Response = response;
        }

        /// <exclude/>
        public string Fault { get; private set; }

        /// <exclude/>
        public int RequestIndex { get; private set; }

        /// <exclude/>
        public CrmResponse Response { get; private set; }
    }
}
