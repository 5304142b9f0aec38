/*
 * Holds every setting as a case-insensitive string key/value pair in memory, read from and written
 * to an ini-style file under the user's local application data folder. Load resets the live table
 * to the defaults, then overlays each key=value line from the file, so any key missing from the
 * file keeps its default. Set changes memory only, until Save rewrites the whole file from the
 * live table. The typed getters parse the stored text on every call and fall back to false or 0.
 * An unparsable retention number therefore acts like the "unlimited" value 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DBBackupManager
{
    /// <summary>Configuration simple (config.ini) shared by the GUI and the console backup job.</summary>
    static class Config
    {
        public const string Product = "ValleLia & Backup";
        public const string Author = "Peldetia Consulting";
        public const string Website = "https://legeniconsulting.example";
        public const string Platform = "https://vallelia.legeniconsulting.example";
        public const string Version = "1.0.0";
        public const string TaskName = "ValleLia";

        /// <summary>
        /// Per-user folder, so settings and logs can be written without elevated rights; Save and
        /// the logger create it on demand.
        /// </summary>
        public static readonly string Dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValleLia");

        public static readonly string FilePath = Path.Combine(Dir, "config.ini");
        public static readonly string LogDir = Path.Combine(Dir, "logs");

        /// <summary>
        /// Live settings. Lookups ignore case, so a "sourcepath" line in the file replaces the
        /// value of "SourcePath" instead of adding a second key.
        /// </summary>
        static readonly Dictionary<string, string> D = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every key the program reads, with its fallback value. Load copies these in first, and
        /// Get also falls back to them when the live table lacks a key, for example before the
        /// first Load.
        /// </summary>
        static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SourcePath", "" },
            { "NasPath", "" },
            { "LocalCopyEnabled", "false" },
            { "LocalCopyPath", "" },
            { "FilePatterns", "*" },
            { "Compress", "true" },
            { "Prefix", "DB" },
            { "ScheduleType", "Daily" },      // Daily | Hourly | Minutes
            { "DailyTime", "22:00" },
            { "IntervalHours", "6" },
            { "IntervalMinutes", "60" },
            { "RetentionDaysNas", "30" },     // 0 = unlimited
            { "RetentionDaysLocal", "7" },
            { "MaxCopiesNas", "0" },          // 0 = unlimited
            { "MaxCopiesLocal", "0" },
            { "Language", "fr" },
            // Bidirectional / real-time sync
            { "SyncLeft", "" },
            { "SyncRight", "" },
            { "SyncMode", "TwoWay" },
            { "SyncConflict", "Newer" },
            { "SyncVersioning", "true" },
            { "SyncRealtime", "false" },
            { "SyncFilters", "*" },
            // Destination distante (FTP / WebDAV)
            { "RemoteEnabled", "false" },
            { "RemoteType", "FTP" },
            { "RemoteHost", "" },
            { "RemotePort", "21" },
            { "RemoteUser", "" },
            { "RemotePassEnc", "" },         // mot de passe chiffre DPAPI
            { "RemoteDir", "" },             // dossier distant (FTP)
            { "RemoteUrl", "" },             // URL WebDAV
            { "RemoteSecure", "false" },
            // Securite des sauvegardes
            { "Encrypt", "false" },          // chiffrement AES-256 du zip
            { "EncryptPassEnc", "" },        // mot de passe de chiffrement (DPAPI)
            { "Checksum", "true" }           // empreinte SHA-256 + verification
        };

        public static void Load()
        {
            // Clearing first means a second Load drops any values set with Set but never saved.
            D.Clear();
            foreach (KeyValuePair<string, string> kv in Defaults) D[kv.Key] = kv.Value;
            // Any read error is swallowed, leaving the defaults plus whatever lines were applied
            // before the failure.
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string t = line.Trim();
                        // Blank lines and lines starting with # or ; are comments; the header line
                        // Save writes starts with #, so it is skipped on reload.
                        if (t.Length == 0 || t.StartsWith("#") || t.StartsWith(";")) continue;
                        int i = t.IndexOf('=');
                        // A line with no '=', or with '=' as its first character (an empty key),
                        // is ignored.
                        if (i <= 0) continue;
                        // Only the first '=' splits, so values may contain '='; e.g. "Prefix =
                        // A=B" gives key Prefix with value "A=B". When a key appears twice, the
                        // later line wins.
                        D[t.Substring(0, i).Trim()] = t.Substring(i + 1).Trim();
                    }
                }
            }
            catch { }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Dir);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# Configuration ValleLia & Backup");
            // Writes every key in the live table, defaults included, one key=value per line.
            foreach (KeyValuePair<string, string> kv in D) sb.AppendLine(kv.Key + "=" + kv.Value);
            File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Returns the live value, then the default, then an empty string for unknown keys, so the
        /// result is never null.
        /// </summary>
        public static string Get(string k) { return D.ContainsKey(k) ? D[k] : (Defaults.ContainsKey(k) ? Defaults[k] : ""); }
        /// <summary>
        /// Null is stored as an empty string, which keeps Get from ever returning null.
        /// </summary>
        public static void Set(string k, string v) { D[k] = v ?? ""; }
        /// <summary>
        /// True only for text that bool.TryParse reads as true ("true" in any case); "1", "yes" or
        /// empty text give false.
        /// </summary>
        public static bool GetBool(string k) { bool r; return bool.TryParse(Get(k), out r) && r; }
        /// <summary>
        /// Non-numeric or empty text gives 0; e.g. "7 days" gives 0.
        /// </summary>
        public static int GetInt(string k) { int r; return int.TryParse(Get(k), out r) ? r : 0; }
    }
}
