/*
 * Covers small rules the program relies on: MIME types taken from the file extension, which client
 * addresses count as local or LAN, matching passwords against a stored SHA-256 hash, and the
 * defaults used when no configuration file exists.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using VirtualRadar.Interface;
using VirtualRadar.Library;
using Xunit;

namespace VirtualRadar.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("http://x/VirtualRadar/a.htm", "text/html")]
        [InlineData("http://x/VirtualRadar/a.HTML", "text/html")]
        [InlineData("http://x/VirtualRadar/favicon.ico", "image/vnd.microsoft.icon")]
        [InlineData("http://x/VirtualRadar/site.css", "text/css")]
        [InlineData("http://x/VirtualRadar/script.js", "text/javascript")]
        [InlineData("http://x/VirtualRadar/Outlines.json", "text/plain")]
        public void GetMimeType_comes_from_the_extension(string address, string mimeType)
        {
            // The extension is matched without regard to case, and .json is served as plain text.
            Assert.Equal(mimeType, WebServer.GetMimeType(address));
        }

        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("::1", true)]
        [InlineData("10.20.30.40", true)]
        [InlineData("172.16.0.1", true)]
        [InlineData("172.31.255.255", true)]
        [InlineData("172.32.0.1", false)]
        [InlineData("192.168.1.1", true)]
        [InlineData("192.169.1.1", false)]
        [InlineData("fe80::1", true)]
        [InlineData("fec0::1", true)]
        [InlineData("2001:db8::1", false)]
        public void IsLocalOrLanAddress_accepts_loopback_private_and_link_or_site_local(string address, bool expected)
        {
            // Only the address decides and port 80 plays no part. The 172 cases bracket the 172.16
            // to 172.31 private range, and 192.169 sits just past 192.168.
            Assert.Equal(expected, IPEndPointHelper.IsLocalOrLanAddress(new IPEndPoint(IPAddress.Parse(address), 80)));
        }

        [Fact]
        public void PasswordMatches_only_the_password_that_was_hashed()
        {
            // The stored buffer is the SHA-256 digest of the password's UTF-8 bytes, the same form
            // the fixture writes into Configuration.xml.
            var hash = new PasswordHash() { Buffer = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("s3cret")) };

            Assert.True(hash.PasswordMatches("s3cret"));
            // Matching is case-sensitive, and a PasswordHash whose Buffer was never set matches no
            // password.
            Assert.False(hash.PasswordMatches("S3cret"));
            Assert.False(new PasswordHash().PasswordMatches("s3cret"));
        }

        [Fact]
        public void A_missing_configuration_file_gives_the_defaults()
        {
            // A fresh GUID-named folder under the temp path holds no Configuration.xml, so Load
            // has to fall back to defaults.
            var storage = new ConfigurationStorage() { Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) };

            var configuration = storage.Load();

            Assert.Equal(AuthenticationSchemes.Anonymous, configuration.WebServerSettings.AuthenticationScheme);
            Assert.Null(configuration.WebServerSettings.BasicAuthenticationPasswordHash);
            Assert.Null(configuration.BaseStationSettings.OutlinesFolder);
        }
    }
}
