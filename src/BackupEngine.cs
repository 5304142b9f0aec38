/*
 * Performs one backup run, retention and restore, reporting every step through a caller-supplied
 * log callback instead of throwing. A run reloads the settings and collects the source files that
 * match the filter list. It then either builds one zip in the temp folder, optionally encrypted
 * and fingerprinted, and copies it to each enabled destination and the remote connector, or copies
 * the files as a folder tree. Both modes name copies prefix_yyyyMMdd_HHmmss, the shape ListBackups
 * and ApplyRetention search for, so retention and the restore list only see copies made with the
 * current prefix. Restore reverses any of the three forms, checking a .sha256 sidecar first when
 * one sits next to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace DBBackupManager
{
    /// <summary>Core backup / restore logic (no WinForms dependency).</summary>
    static class BackupEngine
    {
        /// <summary>
        /// Splits FilePatterns on ';' or ',' and trims each part; e.g. "*.mdf; *.ldf,,*.bak" gives
        /// {*.mdf, *.ldf, *.bak}. Blank text means all files, while text made only of separators
        /// and spaces gives an empty array and so no files. The sync reads SyncFilters the same way.
        /// </summary>
        public static string[] Patterns(string key = "FilePatterns")
        {
            string p = Config.Get(key);
            if (string.IsNullOrWhiteSpace(p)) return new string[] { "*" };
            string[] parts = p.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        /// <summary>
        /// Searches all subfolders. The set keeps a file matched by several patterns only once;
        /// e.g. with "*.bak;DB*", DB1.bak is added a single time. The order of the returned list is
        /// unspecified.
        /// </summary>
        static List<string> CollectFiles(string source)
        {
            string[] pats = Patterns();
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A lone "*" takes a single directory walk instead of the per-pattern loop.
            if (pats.Length == 1 && pats[0] == "*")
            {
                foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories)) set.Add(f);
            }
            else
            {
                foreach (string pat in pats)
                    foreach (string f in Directory.GetFiles(source, pat, SearchOption.AllDirectories)) set.Add(f);
            }
            return new List<string>(set);
        }

        /// <summary>
        /// Rebuilds the file's path relative to source under destRoot; e.g. source C:\Data, file
        /// C:\Data\sub\a.mdf and destRoot X\DB_stamp give X\DB_stamp\sub\a.mdf. This relies on file
        /// starting with the source string, as paths from CollectFiles do.
        /// </summary>
        static void CopyTree(string source, string file, string destRoot)
        {
            string rel = file.Substring(source.Length).TrimStart('\\', '/');
            string target = Path.Combine(destRoot, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Overwrites an existing target file.
            File.Copy(file, target, true);
        }

        /// <summary>Run one backup: copies SourcePath files to NasPath (and optional LocalCopyPath), then applies retention.</summary>
        public static bool RunBackup(Action<string> log)
        {
            try
            {
                // Reloads from disk so that a scheduled run uses the last saved settings.
                Config.Load();
                string source = Config.Get("SourcePath");
                string nas = Config.Get("NasPath");
                bool compress = Config.GetBool("Compress");
                bool localCopy = Config.GetBool("LocalCopyEnabled");
                string local = Config.Get("LocalCopyPath");
                string prefix = Config.Get("Prefix");
                // Falls back to DB so that file names and the retention search patterns always
                // carry a prefix.
                if (string.IsNullOrWhiteSpace(prefix)) prefix = "DB";

                log("=== Debut sauvegarde ===");
                bool remote = Config.GetBool("RemoteEnabled");

                if (string.IsNullOrWhiteSpace(source) || !Directory.Exists(source))
                {
                    log("ERREUR: dossier source introuvable: '" + source + "'");
                    return false;
                }
                // A run needs the NAS path or the remote destination; the local copy alone does
                // not count as a destination.
                if (string.IsNullOrWhiteSpace(nas) && !remote)
                {
                    log("ERREUR: aucune destination (NAS/local ou distante).");
                    return false;
                }
                // Creates missing destination folders, including intermediate ones; a failure
                // here, such as an unreachable share, ends the run through the outer catch.
                if (!string.IsNullOrWhiteSpace(nas)) Directory.CreateDirectory(nas);
                if (localCopy && !string.IsNullOrWhiteSpace(local)) Directory.CreateDirectory(local);

                // Names have one-second resolution, so two runs in the same second produce the
                // same name and the later copy overwrites the earlier one.
                string stamp = prefix + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                List<string> files = CollectFiles(source);
                log("Fichiers selectionnes: " + files.Count);

                if (compress)
                {
                    // The zip is built in the temp folder, so destinations only receive a finished
                    // file. A leftover file with the same name is removed first because
                    // ZipArchiveMode.Create needs a file that does not exist yet.
                    string tmp = Path.Combine(Path.GetTempPath(), stamp + ".zip");
                    if (File.Exists(tmp)) File.Delete(tmp);
                    string artifact = tmp;               // fichier final a copier/stocker
                    try
                    {
                        log("Compression en cours...");
                        using (ZipArchive za = ZipFile.Open(tmp, ZipArchiveMode.Create))
                        {
                            foreach (string f in files)
                            {
                                // Entry names are relative to source, so restore rebuilds the same
                                // tree. A file that cannot be read, such as a locked one, is logged
                                // and left out while the rest are still zipped.
                                string rel = f.Substring(source.Length).TrimStart('\\', '/');
                                try { za.CreateEntryFromFile(f, rel, CompressionLevel.Optimal); }
                                catch (Exception ex) { log("  ! Ignore: " + rel + " -> " + ex.Message); }
                            }
                        }

                        // --- Chiffrement AES-256 (optionnel) ---
                        bool encrypt = Config.GetBool("Encrypt");
                        // Read even when encryption is off; only Encrypt together with a non-empty
                        // result turns encryption on.
                        string encPass = Sec.Unprotect(Config.Get("EncryptPassEnc"));
                        string artifactName = stamp + ".zip";
                        // Encrypted output goes to a sibling file and is stored with the .zip.enc
                        // name, which is how Restore decides to decrypt.
                        if (encrypt && !string.IsNullOrEmpty(encPass))
                        {
                            string encFile = tmp + ".enc";
                            artifact = encFile;
                            Crypto.EncryptFile(tmp, encFile, encPass);
                            artifactName = stamp + ".zip.enc";
                            log("Chiffrement AES-256 applique.");
                        }
                        else if (encrypt)
                        {
                            // Encrypt with an empty passphrase still succeeds, but stores a plain
                            // .zip.
                            log("(info) Chiffrement demande mais passphrase vide -> non chiffre.");
                        }

                        // --- Empreinte SHA-256 (integrite) ---
                        bool checksum = Config.GetBool("Checksum");
                        // The fingerprint is taken from the final artifact, the encrypted file when
                        // encryption applied, which is the same file Restore hashes.
                        string sha = checksum ? Crypto.Sha256(artifact) : null;
                        if (checksum) log("SHA-256: " + sha.Substring(0, 16) + "...");

                        // Integer division by 1048576 truncates to whole mebibytes; e.g. a 2.9 MiB
                        // file is logged as 2.
                        long sizeMb = new FileInfo(artifact).Length / 1048576;
                        // Copies the artifact into one destination folder, overwriting any existing
                        // copy. It also writes a sidecar named after the artifact plus .sha256,
                        // holding the hash, two spaces and the file name; Restore reads the text
                        // before the first space.
                        Action<string> copyTo = dstDir =>
                        {
                            string dest = Path.Combine(dstDir, artifactName);
                            File.Copy(artifact, dest, true);
                            if (checksum) File.WriteAllText(dest + ".sha256", sha + "  " + artifactName);
                        };

                        if (!string.IsNullOrWhiteSpace(nas)) { copyTo(nas); log("Copie NAS: " + Path.Combine(nas, artifactName) + " (" + sizeMb + " Mo)"); }
                        if (localCopy && !string.IsNullOrWhiteSpace(local)) { copyTo(local); log("Copie locale: " + Path.Combine(local, artifactName)); }

                        // --- Destination distante (FTP / WebDAV) ---
                        if (remote)
                        {
                            try
                            {
                                // Remote errors are caught here, so they are logged without failing
                                // the run; the NAS and local copies already made stay in place.
                                IRemoteConnector rc = RemoteFactory.From();
                                log("Envoi distant (" + Config.Get("RemoteType") + ")...");
                                rc.EnsureDir();
                                rc.Upload(artifact, artifactName);
                                log("Upload distant OK: " + artifactName + " (" + sizeMb + " Mo)");
                                // Remote retention reuses the NAS day and copy limits.
                                RemoteFactory.Retention(rc, prefix, Config.GetInt("RetentionDaysNas"), Config.GetInt("MaxCopiesNas"), log);
                            }
                            catch (Exception ex) { log("ERREUR distant: " + ex.Message); }
                        }
                    }
                    finally
                    {
                        // Removes the plain zip and, when it differs, the encrypted file from the
                        // temp folder, even when the run fails, ignoring any delete errors.
                        try { File.Delete(tmp); } catch { }
                        if (artifact != tmp) { try { File.Delete(artifact); } catch { } }
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(nas))
                    {
                        // Folder mode copies the tree into a new folder named after the stamp; a
                        // file that fails is logged and skipped.
                        string dest = Path.Combine(nas, stamp);
                        foreach (string f in files) { try { CopyTree(source, f, dest); } catch (Exception ex) { log("  ! Ignore: " + f + " -> " + ex.Message); } }
                        log("Copie NAS (dossier): " + dest);
                    }
                    if (localCopy && !string.IsNullOrWhiteSpace(local))
                    {
                        string dest = Path.Combine(local, stamp);
                        foreach (string f in files) { try { CopyTree(source, f, dest); } catch (Exception ex) { log("  ! Ignore: " + f + " -> " + ex.Message); } }
                        log("Copie locale (dossier): " + dest);
                    }
                    // Remote upload happens only in zip mode; in folder mode it is only reported.
                    if (remote) log("(info) La destination distante necessite la compression ZIP : activez 'Compresser en ZIP'.");
                }

                // Retention
                if (!string.IsNullOrWhiteSpace(nas)) ApplyRetention(nas, Config.GetInt("RetentionDaysNas"), Config.GetInt("MaxCopiesNas"), prefix, "NAS", log);
                // Retention runs after the new copy exists, so the copy just made counts toward
                // the max-copies limit.
                if (localCopy && !string.IsNullOrWhiteSpace(local)) ApplyRetention(local, Config.GetInt("RetentionDaysLocal"), Config.GetInt("MaxCopiesLocal"), prefix, "LOCAL", log);
                log("=== Sauvegarde terminee avec succes ===");
                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the run with false after its message is logged;
                // nothing is rethrown.
                log("ERREUR FATALE: " + ex.Message);
                return false;
            }
        }

        /// <summary>Backups (files .zip / .zip.enc, and folders) matching the prefix, newest first.</summary>
        public static List<string> ListBackups(string root, string prefix)
        {
            // A missing root gives an empty list rather than an error.
            List<string> all = new List<string>();
            if (!Directory.Exists(root)) return all;
            foreach (string f in Directory.GetFiles(root, prefix + "_*.zip")) all.Add(f);
            // The second search adds encrypted copies, and the third adds folder-mode copies.
            foreach (string f in Directory.GetFiles(root, prefix + "_*.zip.enc")) all.Add(f);
            foreach (string d in Directory.GetDirectories(root, prefix + "_*")) all.Add(d);
            // Only names of the form prefix_yyyyMMdd_HHmmss are kept, so the copies of a longer
            // prefix such as DB_OLD are not taken for copies of DB.
            Regex own = new Regex("^" + Regex.Escape(prefix) + @"_\d{8}_\d{6}(\.zip(\.enc)?)?$", RegexOptions.IgnoreCase);
            all.RemoveAll(p => !own.IsMatch(Path.GetFileName(p)));
            // Sorted by last write time, newest first; an entry whose time cannot be read sorts
            // last.
            return all.OrderByDescending(p => SafeWriteTime(p)).ToList();
        }

        public static DateTime SafeWriteTime(string p)
        {
            // Picks the file or folder timestamp as appropriate. On error it returns
            // DateTime.MinValue, which also makes the entry older than any cutoff in
            // ApplyRetention.
            try { return File.Exists(p) ? File.GetLastWriteTime(p) : Directory.GetLastWriteTime(p); } catch { return DateTime.MinValue; }
        }

        /// <summary>Full path of a zip entry under targetDir, or null if the entry would land outside it.</summary>
        static string EntryTarget(string targetDir, string entryName)
        {
            // Appending the separator stops a sibling folder such as C:\TargetOld from passing the
            // prefix test for C:\Target. E.g. entry "..\x.mdf" resolves outside the root and gives
            // null, while "sub\x.mdf" gives root\sub\x.mdf.
            string root = Path.GetFullPath(targetDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) root += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? target : null;
        }

        /// <summary>
        /// Deletes the union of two independent rules: copies older than days, and every copy
        /// beyond the newest maxCopies; a value of 0 or less turns a rule off. E.g. with days 30,
        /// maxCopies 3 and five copies, the oldest of them 40 days old, indexes 3 and 4 go by count
        /// and the 40-day copy also by age, leaving three.
        /// </summary>
        public static void ApplyRetention(string root, int days, int maxCopies, string prefix, string label, Action<string> log)
        {
            try
            {
                List<string> backups = ListBackups(root, prefix); // newest first
                HashSet<string> toDelete = new HashSet<string>();

                if (days > 0)
                {
                    // Age is measured from last write time.
                    DateTime cutoff = DateTime.Now.AddDays(-days);
                    foreach (string p in backups) if (SafeWriteTime(p) < cutoff) toDelete.Add(p);
                }
                if (maxCopies > 0 && backups.Count > maxCopies)
                {
                    // The list is newest first, so the indexes from maxCopies onward are the
                    // oldest copies.
                    for (int i = maxCopies; i < backups.Count; i++) toDelete.Add(backups[i]);
                }

                foreach (string p in toDelete)
                {
                    try
                    {
                        if (File.Exists(p)) File.Delete(p);
                        else if (Directory.Exists(p)) Directory.Delete(p, true);
                        // The fingerprint sidecar is removed along with its copy; folder copies
                        // have none, so the check finds nothing.
                        try { if (File.Exists(p + ".sha256")) File.Delete(p + ".sha256"); } catch { }
                        log("Retention " + label + ": supprime " + Path.GetFileName(p));
                    }
                    catch (Exception ex) { log("Retention " + label + ": echec " + p + " -> " + ex.Message); }
                }
            }
            catch (Exception ex) { log("Retention " + label + ": erreur " + ex.Message); }
        }

        /// <summary>Restore a backup (.zip / .zip.enc / folder) into targetDir (used to relocate the DB).</summary>
        public static bool Restore(string backupPath, string targetDir, Action<string> log)
        {
            try
            {
                log("=== Restauration ===");
                log("Source: " + backupPath);
                log("Cible : " + targetDir);
                // Created before any check, so a restore that fails can still leave an empty
                // target folder.
                Directory.CreateDirectory(targetDir);

                // Verification de l'empreinte SHA-256 (si disponible)
                if (File.Exists(backupPath) && File.Exists(backupPath + ".sha256"))
                {
                    // Takes the text up to the first space as the expected hash, matching the
                    // "hash  name" sidecar format; the comparison ignores case.
                    string expected = File.ReadAllText(backupPath + ".sha256").Split(' ')[0].Trim();
                    // A mismatch aborts before anything is extracted; a missing sidecar skips the
                    // check entirely.
                    if (!string.Equals(expected, Crypto.Sha256(backupPath), StringComparison.OrdinalIgnoreCase))
                    {
                        log("ERREUR integrite: empreinte SHA-256 differente ! Restauration annulee.");
                        return false;
                    }
                    log("Integrite SHA-256 verifiee.");
                }

                // Encrypted copies are decrypted into a temp zip with a unique name, then
                // extracted the same way as a plain zip.
                if (File.Exists(backupPath) && backupPath.EndsWith(".enc", StringComparison.OrdinalIgnoreCase))
                {
                    // Sauvegarde chiffree : dechiffrer dans un zip temporaire puis extraire
                    string pass = Sec.Unprotect(Config.Get("EncryptPassEnc"));
                    // Uses the passphrase saved now, so a copy made under an earlier passphrase
                    // cannot be decrypted after the passphrase changes.
                    if (string.IsNullOrEmpty(pass)) { log("ERREUR: sauvegarde chiffree, passphrase absente."); return false; }
                    string tmp = Path.Combine(Path.GetTempPath(), "lds_restore_" + Guid.NewGuid().ToString("N") + ".zip");
                    if (!Crypto.DecryptFile(backupPath, tmp, pass)) { log("ERREUR: dechiffrement echoue (mauvaise passphrase ?)."); return false; }
                    log("Dechiffrement AES-256 OK.");
                    // The decrypted zip is deleted even when the extraction fails, so no plain
                    // copy stays in the temp folder.
                    try
                    {
                        using (ZipArchive za = ZipFile.OpenRead(tmp))
                        {
                            foreach (ZipArchiveEntry entry in za.Entries)
                            {
                                // Entries with an empty Name are folder entries and are skipped;
                                // folders are created from the file paths instead.
                                if (string.IsNullOrEmpty(entry.Name)) continue;
                                string target = EntryTarget(targetDir, entry.FullName);
                                if (target == null) { log("  ! Ignore: " + entry.FullName + " -> chemin hors de la cible"); continue; }
                                Directory.CreateDirectory(Path.GetDirectoryName(target));
                                // Overwrites existing files in the target.
                                entry.ExtractToFile(target, true);
                            }
                        }
                    }
                    finally { try { File.Delete(tmp); } catch { } }
                    log("Restauration (dechiffree) terminee.");
                }
                else if (File.Exists(backupPath) && backupPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (ZipArchive za = ZipFile.OpenRead(backupPath))
                    {
                        foreach (ZipArchiveEntry entry in za.Entries)
                        {
                            if (string.IsNullOrEmpty(entry.Name)) continue;
                            string target = EntryTarget(targetDir, entry.FullName);
                            if (target == null) { log("  ! Ignore: " + entry.FullName + " -> chemin hors de la cible"); continue; }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                    log("Restauration ZIP terminee.");
                }
                else if (Directory.Exists(backupPath))
                {
                    // Folder copies are copied file by file into the target with their relative
                    // paths, overwriting existing files; no checksum applies to folders.
                    foreach (string f in Directory.GetFiles(backupPath, "*", SearchOption.AllDirectories))
                    {
                        string rel = f.Substring(backupPath.Length).TrimStart('\\', '/');
                        string target = Path.Combine(targetDir, rel);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(f, target, true);
                    }
                    log("Restauration dossier terminee.");
                }
                else
                {
                    // Anything else, including a file with any other extension, is treated as not
                    // found.
                    log("ERREUR: sauvegarde introuvable.");
                    return false;
                }
                log("=== Restauration reussie ===");
                return true;
            }
            catch (Exception ex)
            {
                log("ERREUR restauration: " + ex.Message);
                return false;
            }
        }
    }
}
