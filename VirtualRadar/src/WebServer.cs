using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VirtualRadar.Interface.Configuration;
using VirtualRadar.Interface;
using VirtualRadar.Interface.WebSite;
using System.Net.Sockets;
using Microsoft.Practices.Unity;

namespace VirtualRadar
{
    /// <summary>
    /// A very simple web server that hands general requests off to one or more web
    /// page objects.
    /// </summary>
    class WebServer : IDisposable
    {
        #region Fields
        private Configuration _Configuration;
        private HttpListener            _Listener = new HttpListener();
        private List<WebPage>           _WebPages = new List<WebPage>();
        private List<string>            _KnownGoodPasswords = new List<string>();
        public  static readonly string  Root;
        public  static readonly int     Port;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a string representation of the "Port" (e.g. ":8080"). This is an empty string
        /// if the port is 80. The intention is that the string will be concatenated with other
        /// parts of the request URI to create a full request.
        /// </summary>
        public static string PortText
        {
            get { return Port == 80 ? "" : String.Format(":{0}", Port); }
        }

        public static string LocalAddress
        {
            get { return String.Format("http://127.0.0.1{0}{1}", PortText, Root); }
        }

        /// <summary>
        /// Gets the network address of the machine on which the server is running, or, failing
        /// that, a string describing the result.
        /// </summary>
        public static string NetworkAddress { get; private set; }

        /// <summary>
        /// Gets the root URI for the web server (not including the host address). Defaults to
        /// the root of the web site.
        /// </summary>
        public static string Prefix { get { return String.Format("http://*:{0}{1}/", Port, Root); } }

        /// <summary>
        /// Gets a value indicating that the server is listening for requests.
        /// </summary>
        public bool Listening { get { return _Listener != null && _Listener.IsListening; } }

        /// <summary>
        /// Gets or sets a worker method that determines what needs to happen to respond to a request
        /// for the root URI.
        /// </summary>
        /// <remarks>
        /// The worker method should perform a level 1 search of the web page list to find a page
        /// that would be an appropriate one to serve. If no page can be found, it should return a blank
        /// string. The web server will respond to blank strings by returning a 404 not found response.
        /// </remarks>
        public Func<HttpListenerContext, string> DefaultAddressWorker { get; set; }
        #endregion

        #region Events exposed
        /// <summary>
        /// Raised by OnListeningStatusChanged.
        /// </summary>
        public event EventHandler ListeningStatusChanged;

        /// <summary>
        /// Raises ListeningStatusChanged.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnListeningStatusChanged(EventArgs args)
        {
            if(ListeningStatusChanged != null) ListeningStatusChanged(this, args);
        }

        /// <summary>
        /// Raised by OnWebPageRequestServiced.
        /// </summary>
        public event EventHandler<WebPageRequestServicedEventArgs> WebPageRequestServiced;

        /// <summary>
        /// Raises WebPageRequestServiced.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnWebPageRequestServiced(WebPageRequestServicedEventArgs args)
        {
            if(WebPageRequestServiced != null) WebPageRequestServiced(this, args);
        }
        #endregion

        /// <summary>
        /// Static ctor.
        /// </summary>
        static WebServer()
        {
            // The static constructor runs once, so Root and Port are fixed for the life of the
            // process. Port comes from the installer settings, not the reloadable configuration,
            // so a configuration change never moves the port.
            Root = "/VirtualRadar";
            IInstallerSettingsStorage installerSettingsStorage = VirtualRadar.Library.IocContainer.Container.Resolve<IInstallerSettingsStorage>();
            InstallerSettings installerSettings = installerSettingsStorage.Load();
            Port = installerSettings.WebServerPort;

            // An empty host name returns the local machine's addresses. The first IPv4 address is
            // used and IPv6 addresses are skipped.
            IPAddress[] addresses = Dns.GetHostAddresses("");
            IPAddress networkAddress = null;
            foreach(IPAddress address in addresses) {
                if(address.AddressFamily == AddressFamily.InterNetwork) {
                    networkAddress = address;
                    break;
                }
            }
            NetworkAddress = networkAddress == null ? "Cannot determine network address" : String.Format("http://{0}{1}{2}", networkAddress, PortText, Root);
        }

        /// <summary>
        /// Initialises a new object.
        /// </summary>
        public WebServer()
        {
            Program.GlobalEvents.ConfigurationChanged += GlobalEvents_ConfigurationChanged;
        }

        /// <summary>
        /// Finalises the object.
        /// </summary>
        ~WebServer()
        {
            Dispose(false);
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the configuration handler and the managed listener are released, and only when
            // called from Dispose. The finalizer path does nothing.
            if(disposing) {
                Program.GlobalEvents.ConfigurationChanged -= GlobalEvents_ConfigurationChanged;
                ((IDisposable)_Listener).Dispose();
            }
        }
        #endregion

        #region AddWebPage
        /// <summary>
        /// Adds a new web page to the list.
        /// </summary>
        /// <param name="webPage"></param>
        public void AddWebPage(WebPage webPage)
        {
            // Requests are handled on thread-pool callbacks that search this list. Every access
            // takes the same lock.
            lock(_WebPages) _WebPages.Add(webPage);
        }
        #endregion

        #region RemoveWebPage
        /// <summary>
        /// Removes a web page from the list.
        /// </summary>
        /// <param name="webPage"></param>
        public void RemoveWebPage(WebPage webPage)
        {
            lock(_WebPages) _WebPages.Remove(webPage);
        }
        #endregion

        #region FindWebPage
        /// <summary>
        /// Finds the web page that references the address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        /// <remarks>
        /// The search is not case-sensitive.
        /// </remarks>
        public WebPage FindWebPage(string address)
        {
            WebPage result = null;
            lock(_WebPages) {
                result = _WebPages.Find(webPage => {
                    // Matching ignores case. Each page's Address is tried before its Addresses
                    // list, and pages are tried in the order they were added, so the first match
                    // wins.
                    bool found = webPage.Address != null && String.Compare(webPage.Address, address, true) == 0;
                    if(!found) {
                        found = webPage.Addresses != null && webPage.Addresses.Find(innerAddress => {
                            return String.Compare(innerAddress, address, true) == 0;
                        }) != null;
                    }
                    return found;
                });
            }

            return result;
        }
        #endregion

        #region Start
        /// <summary>
        /// Starts listening for and responding to web requests.
        /// </summary>
        public void Start()
        {
            // Passwords accepted under the previous configuration must not outlive a change to the
            // configured user or password hash. Clearing the cache before reloading forces every
            // password to be checked again.
            lock(_KnownGoodPasswords) _KnownGoodPasswords.Clear();

            IConfigurationStorage configurationStorage = VirtualRadar.Library.IocContainer.Container.Resolve<IConfigurationStorage>();
            _Configuration = configurationStorage.Load();

            // Only a listener that is not running is reconfigured. Clearing the prefixes first
            // means it only ever holds the one current prefix across Stop/Start cycles.
            if(_Listener.Prefixes.Count == 0 || _Listener.IsListening == false) {
                _Listener.Prefixes.Clear();
                _Listener.Prefixes.Add(Prefix);
                _Listener.AuthenticationSchemes = _Configuration.WebServerSettings.AuthenticationScheme;
                // With this set, writing to a browser that has already disconnected does not
                // throw.
                _Listener.IgnoreWriteExceptions = true;

                _Listener.Start();
                // The event is raised after Start, so handlers see Listening as true.
                OnListeningStatusChanged(EventArgs.Empty);
                _Listener.BeginGetContext(new AsyncCallback(GetContextHandler), _Listener);
            }
        }
        #endregion

        #region Stop
        /// <summary>
        /// Stops listening for and responding to web requests.
        /// </summary>
        public void Stop()
        {
            if(_Listener.IsListening) {
                _Listener.Stop();
                OnListeningStatusChanged(EventArgs.Empty);
            }
        }
        #endregion

        #region GetContextHandler
        /// <summary>
        /// Called when a request to the HttpListener is received.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <exception cref="ObjectDisposedException">Thrown if this object has been disposed.</exception>
        private void GetContextHandler(IAsyncResult asyncResult)
        {
            HttpListener listener = (HttpListener)asyncResult.AsyncState;
            HttpListenerContext context = null;
            try {
                // Start a new wait for a request before we reply to this one
                context = listener.EndGetContext(asyncResult);            
                // This re-arms the listener for the next request before the current one is
                // processed, so slow replies do not hold up new connections. Each callback starts
                // exactly one new wait, so only one wait is ever outstanding.
                listener.BeginGetContext(new AsyncCallback(GetContextHandler), listener);

                try {
                    ProcessRequest(context);
                } catch(ObjectDisposedException) {
                    // This can be raised when the listener or response is disposed while a reply
                    // is still being written. It is dropped silently, as on the outer catch.
                    ;
                } catch(HttpListenerException hlex) {
                    Program.Log.WriteLine("Browser disconnected before reply could be sent? Exception was '{0}'", hlex.Message);
                } catch(Exception ex) {
                    Program.Log.WriteLine("EXCEPTION during processing of web request for '{0}': {1}", context == null || context.Request == null ? null : context.Request.Url, ex.ToString());
                }
            } catch(HttpListenerException) {
                ;
                // ObjectDisposedException is swallowed silently for now
            } catch(ObjectDisposedException) {
                ;
            }
        }
        #endregion

        #region ProcessRequest
        /// <summary>
        /// Processes an individual request.
        /// </summary>
        /// <param name="context"></param>
        private void ProcessRequest(HttpListenerContext context)
        {
            if(!AuthenticateRequest(context)) {
                context.Response.OutputStream.Close();
            } else {
                string requestUri = context.Request.RawUrl;

                if(!String.IsNullOrEmpty(requestUri) && requestUri.Length >= Root.Length) {
                    string mimeType = GetMimeType(context);

                    // This strips Root and then one leading slash. For example,
                    // "/VirtualRadar/GoogleMap.htm?a=1" becomes "GoogleMap.htm?a=1", while
                    // "/VirtualRadar" and "/VirtualRadar/" both become empty and go to the default
                    // worker.
                    string address = requestUri.Substring(Root.Length);
                    if(address.Length > 0 && address[0] == '/') address = address.Remove(0, 1);
                    if(address.Length == 0) { // We normally redirect the browser to the default address as provided by the event handler
                        string worker = DefaultAddressWorker == null ? null : DefaultAddressWorker(context);
                        if(!String.IsNullOrEmpty(worker)) {
                            RedirectBrowser(context, worker);
                        } else {
                            context.Response.StatusCode = 404;
                            context.Response.OutputStream.Close();
                        }
                    } else {                        
                        // The query string is removed before the page lookup. The event is still
                        // given the full address, query included.
                        int queryPos = address.IndexOf('?');
                        string scanAddress = queryPos == -1 ? address : address.Substring(0, queryPos);
                        WebPage pageToServe = FindWebPage(scanAddress);

                        if(pageToServe == null) {
                            context.Response.StatusCode = 404;
                            context.Response.OutputStream.Close();
                        } else {
                            context.Response.KeepAlive = true;
                            // Under Mono the request loses its connection when a page closes the
                            // response to a browser that asked to close the connection, so the
                            // browser's end point is read before the page is served.
                            IPEndPoint remoteEndPoint = context.Request.RemoteEndPoint;
                            WebContentClassification contentClassification = pageToServe.ServePage(scanAddress, context, mimeType, _Configuration);
                            // ContentLength64 is read after ServePage, so it reports whatever
                            // length the page set.
                            OnWebPageRequestServiced(new WebPageRequestServicedEventArgs(address, remoteEndPoint.ToString(), remoteEndPoint.Address.ToString(), context.Response.ContentLength64, contentClassification));
                        }
                    }
                }
            }
        }
        #endregion

        #region AuthenticateRequest, BasicAuthentication
        /// <summary>
        /// Performs authentication of the current incoming request. Returns true if the request should
        /// be processed as normal, or false if it still needs to be authenticated. When authentication
        /// is not required the method can just return true, otherwise it must ensure that the response
        /// has all the details required to ask the browser to authenticate itself and it should return
        /// false.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool AuthenticateRequest(HttpListenerContext context)
        {
            // Only Anonymous and Basic are handled. Any other scheme throws
            // NotImplementedException, which GetContextHandler logs as a failed request.
            bool result = _Configuration.WebServerSettings.AuthenticationScheme == AuthenticationSchemes.Anonymous;
            if(!result) {
                switch(_Configuration.WebServerSettings.AuthenticationScheme) {
                    // The as cast yields null for an identity that is not Basic.
                    // BasicAuthentication treats that as a failed login.
                    case AuthenticationSchemes.Basic: result = BasicAuthentication(context.User.Identity as HttpListenerBasicIdentity, context.Response); break;
                    default: throw new NotImplementedException();
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates if the basic authentication credentials in the browser's request match the 
        /// credentials restricting access to the site. If they don't match then the response closure
        /// is triggered which will tell the browser to ask the user to provide new options.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool BasicAuthentication(HttpListenerBasicIdentity user, HttpListenerResponse response)
        {
            bool result = user != null && user.Name == _Configuration.WebServerSettings.BasicAuthenticationUser;
            if(result) {
                // The cache holds plain passwords that have already matched the hash, so the hash
                // is checked once per distinct password. It is only consulted after the user name
                // matches.
                // Requests are handled on thread-pool callbacks, so every access takes the lock.
                lock(_KnownGoodPasswords) {
                    result = _KnownGoodPasswords.Contains(user.Password);
                    if(!result) {
                        // A null hash accepts any password for the configured user. A password that
                        // passes is added to the cache.
                        result = _Configuration.WebServerSettings.BasicAuthenticationPasswordHash == null || _Configuration.WebServerSettings.BasicAuthenticationPasswordHash.PasswordMatches(user.Password);
                        if(result) {
                            _KnownGoodPasswords.Add(user.Password);
                        }
                    }
                }
            }

            // A 401 with a WWW-Authenticate header makes the browser ask for credentials.
            // ProcessRequest then closes the output stream to send it.
            if(!result) {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", String.Format("Basic Realm=\"{0}\"", _Listener.Realm));
            }

            return result;
        }
        #endregion

        #region RedirectBrowser
        /// <summary>
        /// Redirects the browser to a new URL.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pageAddress"></param>
        private void RedirectBrowser(HttpListenerContext context, string pageAddress)
        {
            string address = String.Format("{0}://{1}{2}{3}/{4}", context.Request.Url.Scheme, context.Request.Url.Host, context.Request.Url.Port == 80 ? "" : String.Format(":{0}", context.Request.Url.Port), Root, pageAddress);
            context.Response.Redirect(address);
            context.Response.OutputStream.Close();
        }
        #endregion

        #region GetMimeType
        /// <summary>
        /// A crude method of returning the MIME type from the request context and address.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string GetMimeType(HttpListenerContext context)
        {
            // GetLeftPart(UriPartial.Path) drops the query string, so a dot in a query value
            // cannot change the extension.
            return GetMimeType(context.Request.Url.GetLeftPart(UriPartial.Path));
        }

        public static string GetMimeType(string address)
        {
            string result = "text/plain";

            // Split always returns at least one element, so the extension is never null. An
            // address with no dot yields the whole address and falls back to text/plain. For
            // example, ".../site.css" gives "CSS" and "text/css".
            string[] addressParts = address.Split('.');
            string extension = addressParts.Length > 0 ? addressParts[addressParts.Length - 1].ToUpperInvariant() : null;
            if(extension != null) {
                switch(extension) {
                    case "HTM":         result = "text/html"; break;
                    case "HTML":        result = "text/html"; break;
                    case "ICO":         result = "image/vnd.microsoft.icon"; break;
                    case "CSS":         result = "text/css"; break;
                    case "JS":          result = "text/javascript"; break;
                }
            }

            return result;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Called when the global configuration settings are changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void GlobalEvents_ConfigurationChanged(object sender, EventArgs args)
        {
            // Only a running server is restarted, and a stopped one stays stopped. Start reloads
            // the configuration and clears the password cache.
            if(_Listener.IsListening) {
                Stop();
                Start();
            }
        }
        #endregion
    }
}
