using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VirtualRadar.Interface
{
    /// <summary>
    /// Holds the SHA-256 hash of a password so that the password itself need not be stored.
    /// </summary>
    public class PasswordHash
    {
        /// <summary>
        /// Gets or sets the SHA-256 hash of the UTF-8 bytes of the password. It is written to
        /// the configuration file in base64.
        /// </summary>
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Returns true if the password passed across has the same hash as the one held.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool PasswordMatches(string password)
        {
            using(SHA256 sha256 = SHA256.Create()) {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                return Buffer != null && hash.SequenceEqual(Buffer);
            }
        }
    }
}
