/*
 * Encrypts text to a single Base64 string laid out as salt, then IV, then ciphertext, and decrypts
 * that layout back. Both directions derive the AES key from the passphrase and salt through
 * CreateAes, so only the passphrase has to be kept. A fresh random salt on each call gives
 * different output for the same text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace weldeLix.Tools {
    /// <summary>
    /// Text encryption for the files the library keeps: AES with a key drawn from the passphrase, as Base64
    /// </summary>
    public static class Security {
        private const int SaltSize = 16;

        public static Task<string> Encrypt(string data, string passphrase) {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = CreateAes(passphrase, salt))
            using (var output = new MemoryStream()) {
                output.Write(salt, 0, salt.Length);
                output.Write(aes.IV, 0, aes.IV.Length);
                byte[] plain = Encoding.UTF8.GetBytes(data ?? "");
                // Example: "abc" is 3 bytes, padded to one 16-byte block, so the output is 16 + 16
                // + 16 = 48 bytes, or 64 Base64 characters.
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                output.Write(cipher, 0, cipher.Length);
                return Task.FromResult(Convert.ToBase64String(output.ToArray()));
            }
        }

        public static Task<string> Decrypt(string data, string passphrase) {
            // Trim tolerates whitespace around the stored text. Input that is not Base64, or that
            // decodes to fewer than 32 bytes, throws.
            byte[] all = Convert.FromBase64String(data.Trim());
            byte[] salt = all.AsSpan(0, SaltSize).ToArray();
            using (Aes aes = CreateAes(passphrase, salt)) {
                aes.IV = all.AsSpan(SaltSize, 16).ToArray();
                int start = SaltSize + 16;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, start, all.Length - start);
                return Task.FromResult(Encoding.UTF8.GetString(plain));
            }
        }

        private static Aes CreateAes(string passphrase, byte[] salt) {
            Aes aes = Aes.Create();
            // PBKDF2 with SHA-256 over 10000 iterations yields 32 bytes, which gives AES-256.
            // Encrypt and Decrypt must derive the key identically, so changing these values makes
            // existing text unreadable.
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(passphrase ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }
}
