/*
 * Protects the passwords stored in config.ini with DPAPI for the current user, as Base64 text, so
 * the file can only be read back by the same account. Empty text stays empty, and text that cannot
 * be unprotected (edited by hand, or written by another account) gives an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DBBackupManager
{
    /// <summary>Chiffrement DPAPI (utilisateur courant) des mots de passe de la configuration.</summary>
    static class Sec
    {
        public static string Protect(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return "";
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser));
        }

        public static string Unprotect(string enc)
        {
            if (string.IsNullOrEmpty(enc)) return "";
            try { return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(enc), null, DataProtectionScope.CurrentUser)); }
            catch { return ""; }
        }
    }
}
