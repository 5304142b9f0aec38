/*
 * One pass of the folder sync that the Sync* settings describe, reporting every step through a
 * log callback instead of throwing. Files under each folder that match SyncFilters are paired by
 * relative path. TwoWay copies a file found on one side only to the other, and settles a file that
 * differs in size or last write time by SyncConflict: Newer (the later write wins), Left or Right.
 * Mirror makes the right folder a copy of the left one, deleting what only the right holds. With
 * SyncVersioning, a file about to be overwritten or deleted is first moved into .versions at the
 * root of its side, stamped _yyyyMMdd_HHmmss; .versions itself is never synced. File.Copy keeps
 * the source's last write time, so a second pass finds nothing to do.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DBBackupManager
{
    /// <summary>Synchronisation de deux dossiers (bidirectionnelle ou miroir), sans WinForms.</summary>
    static class SyncEngine
    {
        const string Versions = ".versions";

        public static bool Run(Action<string> log)
        {
            try
            {
                string left = Config.Get("SyncLeft");
                string right = Config.Get("SyncRight");
                log("=== Debut synchronisation ===");
                if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right) || !Directory.Exists(left) || !Directory.Exists(right))
                {
                    log("ERREUR: dossier de synchronisation introuvable: '" + left + "' / '" + right + "'");
                    return false;
                }
                bool mirror = Config.Get("SyncMode").Equals("Mirror", StringComparison.OrdinalIgnoreCase);
                string conflict = Config.Get("SyncConflict");
                bool versioning = Config.GetBool("SyncVersioning");
                string[] pats = BackupEngine.Patterns("SyncFilters");
                Dictionary<string, FileInfo> l = Scan(left, pats), r = Scan(right, pats);
                int done = 0;

                foreach (KeyValuePair<string, FileInfo> kv in l)
                {
                    FileInfo other;
                    bool toRight = true;
                    if (r.TryGetValue(kv.Key, out other))
                    {
                        if (kv.Value.Length == other.Length && kv.Value.LastWriteTimeUtc == other.LastWriteTimeUtc) continue;
                        // A tie under Newer goes to the left side.
                        toRight = mirror || conflict.Equals("Left", StringComparison.OrdinalIgnoreCase)
                            || (!conflict.Equals("Right", StringComparison.OrdinalIgnoreCase) && kv.Value.LastWriteTimeUtc >= other.LastWriteTimeUtc);
                    }
                    if (toRight) done += Copy(left, right, kv.Key, versioning, "G -> D", log);
                    else done += Copy(right, left, kv.Key, versioning, "D -> G", log);
                }
                foreach (KeyValuePair<string, FileInfo> kv in r)
                {
                    if (l.ContainsKey(kv.Key)) continue;
                    if (!mirror) { done += Copy(right, left, kv.Key, versioning, "D -> G", log); continue; }
                    try
                    {
                        if (versioning) Keep(right, kv.Key); else File.Delete(kv.Value.FullName);
                        log("Supprime (D): " + kv.Key);
                        done++;
                    }
                    catch (Exception ex) { log("  ! Echec: " + kv.Key + " -> " + ex.Message); }
                }
                log("=== Synchronisation terminee: " + done + " operation(s) ===");
                return true;
            }
            catch (Exception ex)
            {
                log("ERREUR synchronisation: " + ex.Message);
                return false;
            }
        }

        /// <summary>Matching files by relative path, in all subfolders but .versions.</summary>
        static Dictionary<string, FileInfo> Scan(string root, string[] pats)
        {
            Dictionary<string, FileInfo> d = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string pat in pats)
                foreach (string f in Directory.GetFiles(root, pat, SearchOption.AllDirectories))
                {
                    string rel = f.Substring(root.Length).TrimStart('\\', '/');
                    if (rel.Split('\\', '/')[0] != Versions) d[rel] = new FileInfo(f);
                }
            return d;
        }

        /// <summary>Copies one file, keeping the one it replaces when versioning; 1 done, 0 failed.</summary>
        static int Copy(string fromRoot, string toRoot, string rel, bool versioning, string way, Action<string> log)
        {
            try
            {
                string target = Path.Combine(toRoot, rel);
                if (versioning) Keep(toRoot, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(fromRoot, rel), target, true);
                log("Copie " + way + ": " + rel);
                return 1;
            }
            catch (Exception ex) { log("  ! Echec: " + rel + " -> " + ex.Message); return 0; }
        }

        /// <summary>Moves an existing file to .versions\rel, its name stamped before the extension.</summary>
        static void Keep(string root, string rel)
        {
            string f = Path.Combine(root, rel);
            if (!File.Exists(f)) return;
            string v = Path.Combine(root, Versions, rel);
            v = Path.Combine(Path.GetDirectoryName(v), Path.GetFileNameWithoutExtension(v) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(v));
            Directory.CreateDirectory(Path.GetDirectoryName(v));
            File.Move(f, v);
        }
    }
}
