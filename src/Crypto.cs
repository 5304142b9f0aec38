/*
 * File fingerprints and passphrase encryption for the backup copies. An encrypted file holds a
 * random salt (16 bytes), the IV (16 bytes), the AES-256-CBC cipher text, then an HMAC-SHA256 of
 * all that comes before it (32 bytes). Both keys are derived from the passphrase with PBKDF2, so
 * the HMAC refuses a wrong passphrase or a damaged file before anything is decrypted.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DBBackupManager
{
    /// <summary>Empreinte SHA-256 et chiffrement AES-256 des sauvegardes.</summary>
    static class Crypto
    {
        const int Iterations = 100000;

        public static string Sha256(string path)
        {
            using (SHA256 h = SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
                return BitConverter.ToString(h.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }

        public static void EncryptFile(string src, string dst, string pass)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            byte[] keys = Keys(pass, salt);
            using (Aes aes = Aes.Create())
            {
                aes.Key = keys.Take(32).ToArray();
                aes.GenerateIV();
                using (FileStream outFs = File.Create(dst))
                {
                    outFs.Write(salt, 0, 16);
                    outFs.Write(aes.IV, 0, 16);
                    using (CryptoStream cs = new CryptoStream(outFs, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    using (FileStream inFs = File.OpenRead(src))
                        inFs.CopyTo(cs);
                }
            }
            byte[] mac = Mac(dst, keys, new FileInfo(dst).Length);
            using (FileStream fs = new FileStream(dst, FileMode.Append)) fs.Write(mac, 0, mac.Length);
        }

        /// <summary>False, with no dst left behind, for a wrong passphrase or a damaged file.</summary>
        public static bool DecryptFile(string src, string dst, string pass)
        {
            try
            {
                long body = new FileInfo(src).Length - 32;
                if (body < 48) return false;
                byte[] head = new byte[32], tag = new byte[32];
                using (FileStream fs = File.OpenRead(src))
                {
                    fs.Read(head, 0, 32);
                    fs.Seek(body, SeekOrigin.Begin);
                    fs.Read(tag, 0, 32);
                }
                byte[] keys = Keys(pass, head.Take(16).ToArray());
                if (!Mac(src, keys, body).SequenceEqual(tag)) return false;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = keys.Take(32).ToArray();
                    aes.IV = head.Skip(16).ToArray();
                    using (FileStream inFs = File.OpenRead(src))
                    using (FileStream outFs = File.Create(dst))
                    using (CryptoStream cs = new CryptoStream(outFs, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        inFs.Seek(32, SeekOrigin.Begin);
                        Copy(inFs, cs, body - 32);
                    }
                }
                return true;
            }
            catch
            {
                try { File.Delete(dst); } catch { }
                return false;
            }
        }

        /// <summary>64 bytes: the AES key, then the HMAC key.</summary>
        static byte[] Keys(string pass, byte[] salt)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(pass, salt, Iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(64);
        }

        /// <summary>HMAC-SHA256 of the first length bytes of the file.</summary>
        static byte[] Mac(string path, byte[] keys, long length)
        {
            using (HMACSHA256 h = new HMACSHA256(keys.Skip(32).ToArray()))
            {
                using (FileStream fs = File.OpenRead(path))
                using (CryptoStream cs = new CryptoStream(Stream.Null, h, CryptoStreamMode.Write))
                    Copy(fs, cs, length);
                return h.Hash;
            }
        }

        static void Copy(Stream from, Stream to, long count)
        {
            byte[] buf = new byte[81920];
            int n;
            while (count > 0 && (n = from.Read(buf, 0, (int)Math.Min(buf.Length, count))) > 0)
            {
                to.Write(buf, 0, n);
                count -= n;
            }
        }
    }
}
