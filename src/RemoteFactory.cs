/*
 * Builds the remote connector that the Remote* settings describe, and applies the retention rule
 * of BackupEngine.ApplyRetention to the copies in the remote folder. A remote copy's age is read
 * from the stamp in its name (prefix_yyyyMMdd_HHmmss), since upload times are not kept alike by
 * every server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DBBackupManager
{
    /// <summary>Connecteur distant (FTP / WebDAV) et retention distante.</summary>
    static class RemoteFactory
    {
        public static IRemoteConnector From()
        {
            string type = Config.Get("RemoteType");
            string user = Config.Get("RemoteUser");
            string pass = Sec.Unprotect(Config.Get("RemotePassEnc"));
            if (type.Equals("FTP", StringComparison.OrdinalIgnoreCase))
                return new FtpConnector(Config.Get("RemoteHost"), Config.GetInt("RemotePort"), Config.Get("RemoteDir"), Config.GetBool("RemoteSecure"), user, pass);
            if (type.Equals("WebDAV", StringComparison.OrdinalIgnoreCase))
                return new WebDavConnector(Config.Get("RemoteUrl"), user, pass);
            throw new NotSupportedException("type de destination distante inconnu: '" + type + "'");
        }

        /// <summary>
        /// Deletes the remote copies prefix_*.zip and prefix_*.zip.enc older than days, and all
        /// beyond the newest maxCopies; 0 or less turns a rule off.
        /// </summary>
        public static void Retention(IRemoteConnector rc, string prefix, int days, int maxCopies, Action<string> log)
        {
            try
            {
                Regex re = new Regex("^" + Regex.Escape(prefix) + @"_(\d{8}_\d{6})\.zip(\.enc)?$");
                List<KeyValuePair<string, DateTime>> copies = new List<KeyValuePair<string, DateTime>>();
                foreach (string n in rc.List())
                {
                    Match m = re.Match(n);
                    DateTime t;
                    if (m.Success && DateTime.TryParseExact(m.Groups[1].Value, "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
                        copies.Add(new KeyValuePair<string, DateTime>(n, t));
                }
                copies = copies.OrderByDescending(c => c.Value).ToList(); // newest first

                HashSet<string> toDelete = new HashSet<string>();
                if (days > 0)
                {
                    DateTime cutoff = DateTime.Now.AddDays(-days);
                    foreach (var c in copies) if (c.Value < cutoff) toDelete.Add(c.Key);
                }
                if (maxCopies > 0 && copies.Count > maxCopies)
                {
                    for (int i = maxCopies; i < copies.Count; i++) toDelete.Add(copies[i].Key);
                }

                foreach (string n in toDelete)
                {
                    try { rc.Delete(n); log("Retention DISTANT: supprime " + n); }
                    catch (Exception ex) { log("Retention DISTANT: echec " + n + " -> " + ex.Message); }
                }
            }
            catch (Exception ex) { log("Retention DISTANT: erreur " + ex.Message); }
        }
    }
}
