using System;
using System.Security.Cryptography;

namespace dalvetra.Helpers
{
    /// <summary>
    /// The stored format is Base64 of the salt followed by the hash, 48 bytes in all. Changing a
    /// size or the iteration count makes every hash stored earlier fail to verify. Hashes stored
    /// in the earlier format, 36 bytes in all, still verify: Verify tells them by their length.
    /// </summary>
    public static class PasswordHashOMatic
    {
        private const int SaltSize = 16; // 128 bit 
        private const int HashSize = 32; // 256 bit

        /// <summary>
        /// Hash and Verify must both use this same count, or no password will ever verify.
        /// </summary>
        private const int Iterations = 600000; // 600k

        /// <summary>
        /// The earlier format, PBKDF2 with HMAC-SHA1, which Verify still reads.
        /// </summary>
        private const int Sha1HashSize = 20; // 160 bit
        private const int Sha1Iterations = 1000; // 1k

        public static string Hash(string password)
        {
            var salt = new byte[SaltSize];
            // A new random salt on every call, so hashing the same password twice gives two
            // different strings.
            new RNGCryptoServiceProvider().GetBytes(salt);
            // PBKDF2 with HMAC-SHA256; 32 bytes is exactly one SHA-256 block of output.
            var hash = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256).GetBytes(HashSize);

            // Combine salt and hash
            var all = new byte[SaltSize + HashSize];
            Array.Copy(salt, 0, all, 0, SaltSize);
            Array.Copy(hash, 0, all, SaltSize, HashSize);

            // Example: 16 salt bytes plus 32 hash bytes gives 48 bytes, which encodes to 64 Base64
            // characters.
            return Convert.ToBase64String(all);
        }

        /// <summary>
        /// Throws on input that is not Base64, and on a decoded value shorter than its format.
        /// </summary>
        public static bool Verify(string password, string hashedPassword)
        {
            var all = Convert.FromBase64String(hashedPassword);
            var salt = new byte[SaltSize];

            // The salt is the first 16 bytes, laid down by Hash.
            Array.Copy(all, 0, salt, 0, SaltSize);

            var test = all.Length == SaltSize + Sha1HashSize
                ? new Rfc2898DeriveBytes(password, salt, Sha1Iterations).GetBytes(Sha1HashSize)
                : new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256).GetBytes(HashSize);

            // Compares the stored hash bytes, which start after the salt, one by one and returns
            // at the first mismatch.
            for (var i = 0; i < test.Length; i++)
                if (all[i + SaltSize] != test[i])
                    return false;

            return true;
        }
    }
}
