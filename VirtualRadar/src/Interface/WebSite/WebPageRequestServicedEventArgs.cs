using System;

namespace VirtualRadar.Interface.WebSite
{
    /// <summary>
    /// The arguments passed when a web page has served a request.
    /// </summary>
    public class WebPageRequestServicedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Gets the address requested, below the site root and including the query string.
        /// </summary>
        public string WebSiteAddress { get; private set; }

        /// <summary>
        /// Gets the address and port of the browser that made the request.
        /// </summary>
        public string UserAddressAndPort { get; private set; }

        /// <summary>
        /// Gets the address of the browser that made the request.
        /// </summary>
        public string UserAddress { get; private set; }

        /// <summary>
        /// Gets the number of bytes sent in the response.
        /// </summary>
        public long BytesSent { get; private set; }

        /// <summary>
        /// Gets the kind of content that was served.
        /// </summary>
        public WebContentClassification Classification { get; private set; }
        #endregion

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        /// <param name="webSiteAddress"></param>
        /// <param name="userAddressAndPort"></param>
        /// <param name="userAddress"></param>
        /// <param name="bytesSent"></param>
        /// <param name="classification"></param>
        public WebPageRequestServicedEventArgs(string webSiteAddress, string userAddressAndPort, string userAddress, long bytesSent, WebContentClassification classification)
        {
            WebSiteAddress = webSiteAddress;
            UserAddressAndPort = userAddressAndPort;
            UserAddress = userAddress;
            BytesSent = bytesSent;
            Classification = classification;
        }
    }
}
