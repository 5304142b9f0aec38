/*
 * Supplies interface text in French or English from a single table keyed by string id. Each entry
 * holds the French text at index 0 and the English text at index 1. Cur selects the language, and
 * any value other than "en" falls back to French, so assigning Cur decides which column every
 * later lookup returns. S returns the key itself when an id is missing, so an unknown id shows up
 * as raw text instead of throwing. The st_active entry carries a {0} placeholder, so its text is
 * meant to go through string.Format with the task name.
 */
using System.Collections.Generic;

namespace DBBackupManager
{
    /// <summary>Bilingual (FR / EN) UI strings. Default language: French.</summary>
    static class Lang
    {
        /// <summary>
        /// Public and mutable, and compared exactly: "EN" or "en-US" select French, not English.
        /// </summary>
        public static string Cur = "fr";
        /// <summary>
        /// Column index into each entry of T: 1 when Cur is exactly "en", 0 otherwise.
        /// </summary>
        static int I { get { return Cur == "en" ? 1 : 0; } }

        /// <summary>
        /// Each array must hold at least two strings, French first, then English; a shorter array
        /// would make S throw when English is selected. Keys are case-sensitive, unlike the
        /// settings table.
        /// </summary>
        static readonly Dictionary<string, string[]> T = new Dictionary<string, string[]>
        {
            { "m_backup", new[]{ "Sauvegarde", "Backup" } },
            { "m_backup_now", new[]{ "Sauvegarder maintenant", "Back up now" } },
            { "m_restore", new[]{ "Restaurer / Relocaliser...", "Restore / Relocate..." } },
            { "m_journal", new[]{ "Voir le journal", "View log" } },
            { "m_sync", new[]{ "Synchronisation", "Sync" } },
            { "m_sync_now", new[]{ "Synchroniser maintenant", "Sync now" } },
            { "m_sync_rt", new[]{ "Synchronisation temps reel", "Real-time sync" } },
            { "m_config", new[]{ "Configuration", "Configuration" } },
            { "m_save", new[]{ "Enregistrer les parametres", "Save settings" } },
            { "m_sched_on", new[]{ "Activer la planification", "Enable schedule" } },
            { "m_sched_off", new[]{ "Desactiver la planification", "Disable schedule" } },
            { "m_openfolder", new[]{ "Ouvrir le dossier de configuration", "Open configuration folder" } },
            { "m_quit", new[]{ "Quitter", "Quit" } },
            { "m_lang", new[]{ "Langue", "Language" } },
            { "m_about", new[]{ "A propos", "About" } },
            { "g1", new[]{ "1. Sources et destinations", "1. Sources and destinations" } },
            { "g2", new[]{ "2. Fichiers et compression", "2. Files and compression" } },
            { "g3", new[]{ "3. Planification (automatisation)", "3. Scheduling (automation)" } },
            { "g4", new[]{ "4. Plan de conservation (retention)", "4. Retention plan" } },
            { "l_source", new[]{ "Dossier base de donnees (Serveur 2003, ex: \\\\SRV2003\\SQLData)", "Database folder (Server 2003, e.g. \\\\SRV2003\\SQLData)" } },
            { "l_nas", new[]{ "Destination NAS (ex: \\\\NAS\\DBBackups)", "NAS destination (e.g. \\\\NAS\\DBBackups)" } },
            { "c_local", new[]{ "Copie locale supplementaire :", "Additional local copy:" } },
            { "l_patterns", new[]{ "Filtres fichiers (ex: *.mdf;*.ldf;*.bak  -  '*' = tout) :", "File filters (e.g. *.mdf;*.ldf;*.bak  -  '*' = all):" } },
            { "c_compress", new[]{ "Compresser en ZIP", "Compress to ZIP" } },
            { "l_prefix", new[]{ "Prefixe des sauvegardes :", "Backup prefix:" } },
            { "c_encrypt", new[]{ "Chiffrer (AES-256)", "Encrypt (AES-256)" } },
            { "l_encpass", new[]{ "Passphrase :", "Passphrase:" } },
            { "c_checksum", new[]{ "Verif. integrite (SHA-256)", "Integrity check (SHA-256)" } },
            { "l_freq", new[]{ "Frequence :", "Frequency:" } },
            { "freq_daily", new[]{ "Quotidienne", "Daily" } },
            { "freq_hourly", new[]{ "Toutes les X heures", "Every X hours" } },
            { "freq_minutes", new[]{ "Toutes les X minutes", "Every X minutes" } },
            { "l_time", new[]{ "Heure (HH:mm) :", "Time (HH:mm):" } },
            { "l_hours", new[]{ "Heures :", "Hours:" } },
            { "l_minutes", new[]{ "Minutes :", "Minutes:" } },
            { "l_ret_nas", new[]{ "NAS : conserver (jours)", "NAS: keep (days)" } },
            { "l_maxcopies", new[]{ "max copies", "max copies" } },
            { "l_ret_loc", new[]{ "Local : conserver (jours)", "Local: keep (days)" } },
            { "l_max", new[]{ "max", "max" } },
            { "l_unlimited", new[]{ "(0 = illimite)", "(0 = unlimited)" } },
            { "b_save", new[]{ "Enregistrer", "Save" } },
            { "b_now", new[]{ "Sauvegarder maintenant", "Back up now" } },
            { "b_restore", new[]{ "Restaurer / Relocaliser...", "Restore / Relocate..." } },
            { "b_log", new[]{ "Journal", "Log" } },
            { "l_journal", new[]{ "Journal :", "Log:" } },
            { "browse", new[]{ "Parcourir...", "Browse..." } },
            { "st_active", new[]{ "Etat : planification ACTIVE (tache \"{0}\").", "Status: schedule ACTIVE (task \"{0}\")." } },
            { "st_inactive", new[]{ "Etat : planification inactive.", "Status: schedule inactive." } },
            { "msg_saved", new[]{ "Parametres enregistres.", "Settings saved." } },
            { "msg_sched_on", new[]{ "Planification activee.", "Schedule enabled." } },
            { "msg_sched_off", new[]{ "Planification desactivee.", "Schedule disabled." } },
            { "run_manual", new[]{ "Lancement de la sauvegarde manuelle...", "Starting manual backup..." } },
            { "done", new[]{ ">> Termine.", ">> Done." } },
            { "failed", new[]{ ">> Echec (voir journal).", ">> Failed (see log)." } },
            { "no_log", new[]{ "Aucun journal pour ce mois.", "No log for this month." } },
            { "m_remote", new[]{ "Destinations distantes (FTP/WebDAV)...", "Remote destinations (FTP/WebDAV)..." } },
            { "about_open", new[]{ "Ouvrir le site web de la plateforme ?", "Open the platform website?" } },
            { "b_cancel", new[]{ "Annuler", "Cancel" } },
            { "title_restore", new[]{ "Restaurer / Relocaliser", "Restore / Relocate" } },
            { "l_copies", new[]{ "Sauvegardes disponibles (la plus recente en tete) :", "Available backups (newest first):" } },
            { "l_target", new[]{ "Dossier cible (un autre dossier relocalise la base) :", "Target folder (another folder relocates the database):" } },
            { "b_restore_go", new[]{ "Restaurer", "Restore" } },
            { "msg_no_copy", new[]{ "Choisissez une sauvegarde et un dossier cible.", "Choose a backup and a target folder." } },
            { "title_remote", new[]{ "Destination distante", "Remote destination" } },
            { "c_remote", new[]{ "Envoyer chaque sauvegarde ZIP vers la destination distante", "Send each ZIP backup to the remote destination" } },
            { "l_rtype", new[]{ "Type :", "Type:" } },
            { "l_rhost", new[]{ "Serveur FTP :", "FTP server:" } },
            { "l_rport", new[]{ "Port :", "Port:" } },
            { "l_ruser", new[]{ "Utilisateur :", "User:" } },
            { "l_rpass", new[]{ "Mot de passe :", "Password:" } },
            { "l_rdir", new[]{ "Dossier FTP :", "FTP folder:" } },
            { "l_rurl", new[]{ "URL WebDAV :", "WebDAV URL:" } },
            { "c_rsecure", new[]{ "Connexion securisee (FTPS / TLS)", "Secure connection (FTPS / TLS)" } },
            { "l_sleft", new[]{ "Dossier gauche :", "Left folder:" } },
            { "l_sright", new[]{ "Dossier droit :", "Right folder:" } },
            { "l_smode", new[]{ "Mode :", "Mode:" } },
            { "mode_twoway", new[]{ "Bidirectionnel", "Two-way" } },
            { "mode_mirror", new[]{ "Miroir (gauche -> droite)", "Mirror (left -> right)" } },
            { "l_sconflict", new[]{ "Conflit :", "Conflict:" } },
            { "conf_newer", new[]{ "Le plus recent gagne", "Newer wins" } },
            { "conf_left", new[]{ "Gauche gagne", "Left wins" } },
            { "conf_right", new[]{ "Droite gagne", "Right wins" } },
            { "c_versioning", new[]{ "Conserver les anciennes versions (.versions)", "Keep old versions (.versions)" } },
            { "l_sfilters", new[]{ "Filtres (ex: *.mdf;*.ldf  -  '*' = tout) :", "Filters (e.g. *.mdf;*.ldf  -  '*' = all):" } }
        };

        /// <summary>
        /// Looks up the key exactly; e.g. S("m_quit") gives "Quitter" when Cur is "fr" and "Quit"
        /// when Cur is "en", while an unknown key such as S("x") gives back "x".
        /// </summary>
        public static string S(string k) { return T.ContainsKey(k) ? T[k][I] : k; }
    }
}
