namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public sealed class CrmExecuteMultipleSettings
    {
        /// <exclude/>
        public bool ContinueOnError { get; set; }

        /// <exclude/>
        public bool ReturnResponses { get; set; }
    }
}
