using System;

namespace Renlerio.MSCrm.Core {
    /// <summary>
    /// The protected constructor plus the sealed subclasses keep the set of modes closed; the three
    /// built-in modes are shared singletons, so code may test them by type or by reference.
    /// </summary>
    public abstract class CrmUserIdentificationMode {
        #region Public Static Properties
        /// <summary>
        /// Automatically selects the mode based upon other properties/configuration.
        /// </summary>
        public static CrmUserIdentificationMode AutoDetect { get { return _autoDetect; } }

        /// <summary>
        /// Determines the user's identity based upon the user's Active Directory user name.
        /// </summary>
        public static CrmUserIdentificationMode WhoAmI { get { return _whoAmI; } }

        /// <summary>
        /// Determines the user's identity based upon a lookup of the currently logged in user
        /// in the <code>systemuserBase</code> entity whose DomainName attribute matches the current user.
        /// </summary>
        public static CrmUserIdentificationMode Lookup { get { return _lookup; } }
        #endregion


        // ************************************************************************
        #region Fields and Constructors
        private static readonly CrmUserIdentificationMode _autoDetect = new AutoDetectUserMode();
        /// <summary>
        /// Also the mode the factory falls back to when none is given.
        /// </summary>
        private static readonly CrmUserIdentificationMode _whoAmI = new WhoAmIUserMode();
        private static readonly CrmUserIdentificationMode _lookup = new LookupUserMode();
        protected CrmUserIdentificationMode() { }
        #endregion
    }


    // ************************************************************************
    #region AutoDetectUserMode Class
    public sealed class AutoDetectUserMode : CrmUserIdentificationMode { }
    #endregion


    // ************************************************************************
    #region WhoAmIUserMode Class
    public sealed class WhoAmIUserMode : CrmUserIdentificationMode { }
    #endregion


    // ************************************************************************
    #region LookupUserMode Class
    public sealed class LookupUserMode : CrmUserIdentificationMode { }
    #endregion


    // ************************************************************************
    #region ExplicitUserMode Class
    public sealed class ExplicitUserMode : CrmUserIdentificationMode {
        private readonly Guid _userId;

        /// <summary>
        /// Unlike the other modes this one carries data, so each instance is new and must be tested
        /// by type, not by reference to a singleton.
        /// </summary>
        public ExplicitUserMode(Guid userId) { _userId = userId; }

        public Guid UserId { get { return _userId; } }
    }
    #endregion
}
