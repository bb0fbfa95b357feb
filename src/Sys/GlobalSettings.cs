namespace Renlerio.MSCrm.Core.Sys
{
    /// <summary>
    /// Each constant holds the exact key text, whose style varies (camelCase, "smtp-" and
    /// "offlineClient-" prefixes, a dotted "config." form). Keys must be kept character for
    /// character. A constant's name can differ from its key, as Crm4SchemaVersion maps to
    /// "renlerioSchemaVersion". Code refers to the constant, and stored settings use the key. The
    /// defaults in these comments come from the code that reads each setting, not from here.
    /// Because these are const, C# copies their values into calling assemblies at compile time.
    /// Those assemblies must be rebuilt after a key changes, or they keep looking up the old key.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// The base URL (external) of the current Renlerio Configuration service.
        /// </summary>
        public const string ConfiguratorBaseUrl = "configuratorBaseUrl";

        /// <summary>
        /// The name of the Renlerio Configuration service.
        /// </summary>
        public const string OrganizationName = "organizationName";

        // SCHEMA VERSION VALUES SUPPORTED:
        // 
        //  SCHEMA      CRM                 RELEASE DATE
        //  ------      ----                ------------
        //    4.0       2011 Update 1          Jun-2013
        //    4.2       2013                   Sep-2013
        //    4.3       2013 SP1                      TBD
        //    4.4       2014                        
        //    4.5       2015 April (8.1)       Jan-2015
        //    4.6       2016                   Nov-2015
        //    4.7       2016 Update 1
        //    4.8       2016 Update 2
        //    4.9       2017                   Nov-2016
        //    4.91      2017 Update 1
        //    4.92      PowerApps              Q4-2017
        //    4.93      PowerApps              Q1-2018
        //    4.94      PowerApps              Q2-2018
        //    5.0       PowerApps              09-2018
        //    5.1       PowerApps              10-2018
        //    5.2       PowerApps              11-2019
        //    5.3       PowerApps              09-2020
        //    5.4       PowerApps              09-2021
        //    5.5       PowerApps              09-2022
        //    5.6       PowerApps              01-2023
        //    5.7       PowerApps              09-2023
        //
        /// <summary>
        /// The schema version that are expected to be installed on the web side.
        /// </summary>
        public const string Crm4SchemaVersion = "renlerioSchemaVersion";

        /// <summary>
        /// Identifies if the SMTP mailing service should be applied or not. Optional, default is false.
        /// </summary>
        public const string SmtpEnabled = "smtp-Enabled";

        /// <summary>
        /// The email address from which the mails are sent. Optional - by default the user/system is requesting the operation.
        /// </summary>
        public const string SmtpFromAddress = "smtp-FromAddress";

        /// <summary>
        /// The host name/url/static IP of the SMTP server. 
        /// </summary>
        public const string SmtpServerName = "smtp-ServerName";

        /// <summary>
        /// The name of the SMTP user. Optional, if domain is required, the \ separator must be used, e.g. me.com/username.
        /// </summary>
        public const string SmtpUserName = "smtp-UserName";

        /// <summary>
        /// The password for the SMTP user. Optional.
        /// </summary>
        public const string SmtpPassword = "smtp-Password";

        /// <summary>
        /// The authentication mode used. Optional - Integer based enumeration defining types of authentication:
        /// - 0 Anonymous
        /// - 1 NTLM Windows authentication
        /// - 2 SSL / TLS
        /// - 3 Explicit
        /// </summary>
        public const string SmtpAuthenticationMode = "smtp-AuthMode";

        /// <summary>
        /// Indicates if message sending should be done with Secure Socket Layer protocols (mandatory for Google MX).
        /// </summary>
        public const string SmtpUseSsl = "smtp-UseSsl";

        /// <summary>
        /// The SMTP specific mail sending port. Optional - integer, default is port 25.
        /// </summary>
        public const string SmtpPort = "smtp-Port";

        /// <summary>
        /// The duration of the invitation session. Optional, string TimeSpan that default is 24 hours.
        /// </summary>
        public const string InvitationDuration = "invitationDuration";

        /// <summary>
        /// Indicates if offline client synchronizations should be executed at all for the organization instance. Optional,  boolean and default: false.
        /// </summary>
        public const string OfflineClientEnabled = "offlineClient-Enabled";

        /// <summary>
        /// The infrastructure port for the WebSync client instances. Optional - integer, default: 6969.
        /// </summary>
        public const string OfflineClientPort = "offlineClient-Port";

        /// <summary>
        /// The synchronization interval in seconds. Optional - integer, default: 3600.
        /// </summary>
        public const string OfflineClientInterval = "offlineClient-Interval";

        /// <summary>
        /// The display with of the configuration document in px units. Optional, default: 1050.
        /// </summary>
        public const string ConfigDisplayWidth = "config.displayWidth";

        /// <summary>
        /// The display height of the configuration document in px units. Optional, default = 800.
        /// </summary>
        public const string ConfigDisplayHeight = "config.displayHeight";

        /// <summary>
        /// The number of hours as integer that represents the duration the mobile client can be offline with. Optional - 
        /// default value is 12 hours.
        /// </summary>
        public const string MobileMaxClockSkew = "mobileMaxClockSkew";
    }
}
