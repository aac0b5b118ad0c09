using System;
using System.Net;

namespace VirtualRadar.Interface.Configuration
{
    /// <summary>
    /// The configuration settings for the web server.
    /// </summary>
    public class WebServerSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets the scheme that browsers must use to authenticate themselves.
        /// </summary>
        public AuthenticationSchemes AuthenticationScheme { get; set; }

        /// <summary>
        /// Gets or sets the name of the user that basic authentication accepts.
        /// </summary>
        public string BasicAuthenticationUser { get; set; }

        /// <summary>
        /// Gets or sets the hash of the password that basic authentication accepts. When this is
        /// null any password is accepted for the user.
        /// </summary>
        public PasswordHash BasicAuthenticationPasswordHash { get; set; }
        #endregion

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public WebServerSettings()
        {
            AuthenticationScheme = AuthenticationSchemes.Anonymous;
        }
    }
}
