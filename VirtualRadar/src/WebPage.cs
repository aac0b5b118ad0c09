using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using VirtualRadar.Interface;
using VirtualRadar.Interface.Configuration;

namespace VirtualRadar
{
    /// <summary>
    /// A base class for all web page support classes
    ///</summary>
    internal abstract class WebPage
    {
        private static readonly DateTime _JavascriptFirstDate = new DateTime(1970, 01, 01);

        /// <summary>
        /// The address that the site is registered against.
        /// </summary>
        /// <remarks>
        /// The base address of the site *excluding* the virtual server prefix. This will not
        /// include the protocol, the address of the listening interface or the port number.
        /// So for example a web site could reside at localhost:28080/VirtualRadar/Site, in
        /// which case the Address property should return '/VirtualRadar/Site'. This should
        /// never end with a trailing slash.
        /// </remarks>
        public abstract string Address { get; }

        /// <summary>
        /// The addresses that the site supports.
        /// </summary>
        public abstract List<string> Addresses { get; }

        /// <summary>
        /// Serves out the page in response to a request from the browser.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="context"></param>
        /// <param name="mimeType">The name of the mime type that has been associated with the page.</param>
        /// <param name="configuration">The loaded configuration.</param>
        public abstract WebContentClassification ServePage(string page, HttpListenerContext context, string mimeType, Configuration configuration);

        /// <summary>
        /// Returns true if the address can be given resources that require internet access.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="canInternetUseResource"></param>
        /// <returns></returns>
        protected bool IsPermitted(HttpListenerContext context, bool canInternetUseResource)
        {
            // Resources that need internet access are only given to a local or LAN caller. When
            // canInternetUseResource is true, any caller is allowed.
            return canInternetUseResource ||
                   VirtualRadar.Interface.IPEndPointHelper.IsLocalOrLanAddress(context.Request.RemoteEndPoint);
        }

        /// <summary>
        /// Returns the text passed across with backslashes and double quotes escaped off.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        protected static string EscapeJavascript(string text)
        {
            string result = text;

            if(!String.IsNullOrEmpty(result)) {
                // Backslashes must be doubled before quotes are escaped; reversed, the backslash
                // added in front of each quote would itself be doubled, leaving the quote
                // unescaped. For example a"b becomes a\"b, and a\b becomes a\\b.
                result = result.Replace("\\", "\\\\")
                               .Replace("\"", "\\\"")
                               .Replace("\r\n", " ")
                               .Replace('\n', ' ')
                               .Replace('\r', ' ')
                               .Replace('\t', ' ');
            }

            return result;
        }

        /// <summary>
        /// Given a DateTime this formats it ready to use in a new Date constructor call. If it's DateTime.MinValue then it
        /// returns 'null'.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        protected static string FormatJavascriptDateTime(DateTime dt)
        {
            string result = null;
            // DateTime.MinValue stands for "no date" and becomes the script literal null rather
            // than a Date in year 1.
            if(dt == DateTime.MinValue) result = "null";
            else {
                // JavaScript months run from zero, so the month is reduced by one while every
                // other part passes through unchanged. For example 2014-03-05 10:20:30.400 becomes
                // Date.UTC(2014,2,5,10,20,30,400). The values are read as they stand, whatever the
                // DateTime's Kind, and JavaScript treats them as UTC.
                result = String.Format("new Date(Date.UTC({0},{1},{2},{3},{4},{5},{6}))", dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            }

            return result;
        }

        /// <summary>
        /// Formats the floating point value passed across.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected static string FormatFloatingPoint(double? value)
        {
            return FormatFloatingPoint(value, null);
        }

        protected static string FormatFloatingPoint(float? value)
        {
            return FormatFloatingPoint(value, null);
        }

        protected static string FormatFloatingPoint(double? value, string nullText)
        {
            // The invariant culture always writes a dot as the decimal separator, so the text
            // stays valid in scripts and JSON whatever the server's culture is.
            if(value != null) return value.Value.ToString(CultureInfo.InvariantCulture);
            return nullText;
        }

        protected static string FormatFloatingPoint(float? value, string nullText)
        {
            if(value != null) return value.Value.ToString(CultureInfo.InvariantCulture);
            return nullText;
        }

        /// <summary>
        /// Returns a query string parameter or null if it's not there.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="upperCase">True if the value is to be converted to uppercase.</param>
        /// <returns></returns>
        protected string GetQueryString(string name, HttpListenerContext context, bool upperCase)
        {
            string result = context.Request.QueryString.Get(name);
            // ToUpperInvariant keeps the result the same whatever the server culture is, so an "i"
            // does not become a dotted capital in Turkish cultures.
            if(upperCase && result != null) result = result.ToUpperInvariant();
            return result;
        }

        /// <summary>
        /// Reads an Int32 from the query string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="defaultValue">The default value if the parameter is not in the query string
        /// or is not a valid integer.</param>
        /// <returns></returns>
        protected int GetQueryInt(string name, HttpListenerContext context, int defaultValue)
        {
            int value = defaultValue;
            // A missing parameter parses the default's own text, so a missing value and an invalid
            // value both end up as defaultValue.
            if(!Int32.TryParse(GetQueryString(name, context, false) ?? defaultValue.ToString(), out value)) value = defaultValue;

            return value;
        }

        /// <summary>
        /// Reads an Int32 or null from the query string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        /// <remarks>Contrary to all the other methods in this class, this one is a bit deaf. It ignores all
        /// values that aren't valid integers, it does not substitute a default value - that's not the point of
        /// it, really. It's supposed to return a missing integer.</remarks>
        protected int? GetQueryNInt(string name, HttpListenerContext context)
        {
            int? result = null;

            string queryString = GetQueryString(name, context, false);
            if(queryString != null) {
                int n = 0;
                // A value that is present but not a valid integer gives null, the same as a
                // missing parameter. There is no default to fall back to.
                if(Int32.TryParse(queryString, out n)) result = n;
            }

            return result;
        }

        /// <summary>
        /// Reads an Int64 from the query string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="defaultValue">The default value if the parameter is not in the query string
        /// or is not a valid integer.</param>
        /// <returns></returns>
        protected long GetQueryLong(string name, HttpListenerContext context, long defaultValue)
        {
            long value = defaultValue;
            if(!Int64.TryParse(GetQueryString(name, context, false) ?? defaultValue.ToString(), out value)) value = defaultValue;

            return value;
        }

        /// <summary>
        /// Returns true if the named parameter is in the query string with a non-zero value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        protected bool GetQueryBool(string name, HttpListenerContext context)
        {
            // Any integer other than zero counts as true, including negative numbers. Text that is
            // not an integer, such as "true", reads as false.
            int value = GetQueryInt(name, context, 0);
            return value != 0;
        }

        /// <summary>
        /// Reads a DateTime from the query string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="defaultValue"></param>
        /// <param name="assumeUniversalTime">True if the assumption is that the date is UTC</param>
        /// <returns></returns>
        protected DateTime GetQueryDate(string name, HttpListenerContext context, DateTime defaultValue, bool assumeUniversalTime)
        {
            DateTime value = defaultValue;
            DateTimeStyles dateStyles = assumeUniversalTime ? DateTimeStyles.AssumeUniversal : DateTimeStyles.AssumeLocal;
            // A missing parameter falls back to defaultValue.ToString(), which is then parsed
            // again in the current culture. If that text does not parse back, the TryParse failure
            // still restores defaultValue. A value that does parse back is reinterpreted under
            // AssumeUniversal or AssumeLocal, so its Kind and hour may differ from the default
            // that was passed in.
            if(!DateTime.TryParse(GetQueryString(name, context, false) ?? defaultValue.ToString(), CultureInfo.CurrentCulture, dateStyles, out value)) value = defaultValue;

            return value;
        }

        /// <summary>
        /// Returns a double from the query string.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected double GetQueryDouble(string name, HttpListenerContext context, double defaultValue)
        {
            double value = defaultValue;
            // Unlike GetQueryNDouble, this parses with the current culture. A caller whose culture
            // uses a comma decimal separator will read "1.5" differently, and the default's round
            // trip through ToString takes the same culture.
            if(!double.TryParse(GetQueryString(name, context, false) ?? defaultValue.ToString(), out value)) value = defaultValue;

            return value;
        }

        /// <summary>
        /// Returns a double from the query string that can be missing.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="context"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        protected double? GetQueryNDouble(string name, HttpListenerContext context, IFormatProvider formatProvider)
        {
            double? result = null;

            string queryString = GetQueryString(name, context, false);
            if(queryString != null) {
                double d = 0.0;
                // NumberStyles.Any accepts thousands separators, currency symbols, exponents and
                // parentheses, interpreted by formatProvider. A value that is present but does not
                // parse returns null, the same as a missing parameter.
                if(double.TryParse(queryString, NumberStyles.Any, formatProvider, out d)) result = d;
            }

            return result;
        }

        /// <summary>
        /// Returns the body of a POST request as a string.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected string GetPostContent(HttpListenerContext context)
        {
            string post = null;

            // ContentLength64 is -1 when no length header is sent, so a chunked body with no
            // length is never read and comes back as null.
            if(context.Request.ContentLength64 > 0) {
                using(StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
                    // The body is returned still URL-encoded, so an encoded "&" or "=" inside a
                    // value is not taken as a separator. GetNameValuePairValue decodes each pair.
                    post = reader.ReadToEnd();
                }
            }

            return post;
        }

        /// <summary>
        /// Returns a string that has been encoded in a name-value pair. Will return null if the name cannot be found.
        /// </summary>
        /// <param name="nameValuePairs">The name-value pair string e.g. 'NAME=VALUE or NAME=VALUE&NAME=VALUE'.</param>
        /// <param name="name"></param>
        /// <returns></returns>
        protected string GetNameValuePairValue(string nameValuePairs, string name)
        {
            string result = null;
            // Names are compared without regard to case, and only the first pair with a matching
            // name is used.
            name = name.ToUpperInvariant();

            if(!String.IsNullOrEmpty(nameValuePairs)) {
                var nameValuePair = nameValuePairs.Split('&');
                foreach(var nameValue in nameValuePair) {
                    var segments = nameValue.Split('=');
                    if(segments.Length > 0 && HttpUtility.UrlDecode(segments[0]).ToUpperInvariant() == name) {
                        // A matching name with no "=" stops the search and returns null, even if a
                        // later pair has the same name with a value.
                        if(segments.Length < 2) {
                            break;
                        } else {
                            // Only the text up to a second "=" is returned; for example "A=b=c"
                            // gives "b".
                            result = HttpUtility.UrlDecode(segments[1]);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the page not found text and closes the HTTP stream.
        /// </summary>
        /// <param name="context"></param>
        protected void SendNotFound(HttpListenerContext context)
        {
            context.Response.StatusCode = 404;
            // Closing without writing a body sends an empty 404 response.
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Sends an HTML string to the browser.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="text"></param>
        protected void SendHtml(HttpListenerContext context, string text)
        {
            SendText(context, text, Encoding.UTF8, "text/html");
        }

        /// <summary>
        /// Sends a text string to the browser.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="text"></param>
        protected void SendText(HttpListenerContext context, string text)
        {
            SendText(context, text, Encoding.UTF8, "text/plain");
        }

        /// <summary>
        /// Sends a string to the browser using a specified encoding.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="text"></param>
        /// <param name="encoding"></param>
        /// <param name="mimeType"></param>
        protected void SendText(HttpListenerContext context, string text, Encoding encoding, string mimeType)
        {
            byte[] bytes = encoding.GetBytes(text);
            // ContentLength64 must be set before anything is written to the output stream. The
            // length counts the encoded bytes, not the characters in the string.
            context.Response.ContentLength64 = bytes.Length;
            context.Response.ContentEncoding = encoding;
            context.Response.ContentType = mimeType;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the stream ends the response, so nothing can be sent after this call.
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Json-serialises an object and sends the resulting UTF8-encoded JSON string to the browser.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="context"></param>
        /// <param name="jsonObject"></param>
        protected void SendSerialisedJson<T>(HttpListenerContext context, T jsonObject)
        {
            SendSerialisedJson(typeof(T), context, jsonObject);
        }

        /// <summary>
        /// Json-serialises an object and sends the resulting UTF8-encoded JSON string to the browser. Accepts a declared
        /// type for the JSON object passed across.
        /// </summary>
        /// <param name="jsonType"></param>
        /// <param name="context"></param>
        /// <param name="jsonObject"></param>
        protected void SendSerialisedJson(Type jsonType, HttpListenerContext context, Object jsonObject)
        {
            try {
                using(MemoryStream stream = new MemoryStream()) {
                    DataContractJsonSerializer serialiser = new DataContractJsonSerializer(jsonType);
                    serialiser.WriteObject(stream, jsonObject);
                    stream.Flush();
                    // The serializer writes UTF-8, and SendText encodes the text back as UTF-8
                    // with a text/plain content type.
                    SendText(context, Encoding.UTF8.GetString(stream.ToArray()));
                }
            } catch(Exception) {
                // If headers or body were already sent, setting the status here can fail as well.
                // The exception is rethrown so the caller still sees the original failure.
                context.Response.StatusCode = 500;
                context.Response.OutputStream.Close();
                throw;
            }
        }

        /// <summary>
        /// Sends the bytes to the browser as binary data.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="bytes"></param>
        /// <param name="mimeType"></param>
        protected void SendBinary(HttpListenerContext context, byte[] bytes, string mimeType)
        {
            context.Response.ContentType = mimeType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Sends an image to the browser.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="bitmap"></param>
        /// <param name="imageFormat"></param>
        protected void SendImage(HttpListenerContext context, Bitmap bitmap, ImageFormat imageFormat)
        {
            // The formats are compared by reference against the static ImageFormat instances. Any
            // other format is rejected before any header is written to the response.
            if(imageFormat == ImageFormat.Bmp)          context.Response.ContentType = "image/bmp";
            else if(imageFormat == ImageFormat.Png)     context.Response.ContentType = "image/png";
            else if(imageFormat == ImageFormat.Gif)     context.Response.ContentType = "image/gif";
            else if(imageFormat == ImageFormat.Jpeg)    context.Response.ContentType = "image/jpeg";
            else if(imageFormat == ImageFormat.Tiff)    context.Response.ContentType = "image/tiff";
            else if(imageFormat == ImageFormat.Icon)    context.Response.ContentType = "image/vnd.microsoft.icon";
            else                                        throw new NotSupportedException();

            using(MemoryStream stream = new MemoryStream()) {
                // The image is encoded into memory first so the exact length is known before
                // ContentLength64 is set.
                bitmap.Save(stream, imageFormat);
                byte[] imageBytes = stream.ToArray();
                context.Response.ContentLength64 = imageBytes.Length;
                context.Response.OutputStream.Write(imageBytes, 0, imageBytes.Length);
                context.Response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Returns true if the client is using an iPhone. Note that the user agent does not contain the
        /// word 'iPhone' but instead contains 'iPhone;'.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsIphone(HttpListenerContext context)
        {
            return UserAgentContains(context, @"iphone;");
        }

        /// <summary>
        /// Returns true if the client is using an iPad. Note that the user agent does not contain the
        /// word 'iPad' but instead contains 'iPad;'.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsIpad(HttpListenerContext context)
        {
            return UserAgentContains(context, @"ipad;");
        }

        /// <summary>
        /// Returns true if the client is running Android.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsAndroid(HttpListenerContext context)
        {
            return UserAgentContains(context, @"; android ");
        }

        private static bool UserAgentContains(HttpListenerContext context, string searchText)
        {
            // The search ignores case, so "iphone;" also matches "iPhone;". The trailing semicolon
            // and the spaces around "android" stop the term matching inside a longer word.
            return context.Request.UserAgent != null &&
                   context.Request.UserAgent.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
