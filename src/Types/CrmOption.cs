using System.Diagnostics;

namespace Renlerio.MSCrm.Core.Types
{
    /// <summary>
    /// Value is the stored integer; Label is only for display.
    /// </summary>
    [DebuggerDisplay("{Value}: {Label}")]
    public sealed class CrmOption
    {
        public int Value { get; set; }

        /// <summary>
        /// The label of the option.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Defines the current state(s) in which the option is valid (used in statuscode option sets only)
        /// </summary>
        public int? State { get; set; }
    }
}
