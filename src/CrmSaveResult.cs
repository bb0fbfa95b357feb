/*
 * Reports a save's outcome as three independent flags.
 */
namespace Renlerio.MSCrm.Core
{
    public class CrmSaveResult
    {
        /// <summary>
        /// All flags start false, so an untouched result reads as an outright failure.
        /// </summary>
        public CrmSaveResult()
        {
            this.Success = false;
            this.DuplicateDetectionNeeded = false;
            this.PartialSuccess = false;
        }

        public bool Success { get;  set; }
        public bool DuplicateDetectionNeeded { get; set; }
        public bool PartialSuccess { get; set; }
    }
}
