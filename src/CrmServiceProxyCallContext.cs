namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Supplies call context information for exceptions thrown by a proxy.
    /// </summary>
    public sealed class CrmServiceProxyCallContext
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public CrmServiceProxyCallContext()
        {
            // Level 0 leaves LogOnError to depend only on the flag.
            this.DiagnosticLoggingLevel = 0;
        }

        private bool _logOnError = true;

        /// <summary>
        /// Gets or sets whether a log should be created if an exception occurs.  Default value is <see langword="true"/>.
        /// </summary>
        public bool LogOnError
        {
            // Any level above 0 forces logging even if LogOnError was set to false.
            get { return _logOnError || DiagnosticLoggingLevel > 0; }
            set { _logOnError = value; }
        }

        /// <summary>
        /// Supplies the diagnostic logging verbosity.
        /// </summary>
        public int DiagnosticLoggingLevel { get; set; }
    }
}
