/*
 * One remote destination folder (FTP or WebDAV) as the backup run and the remote retention use it.
 * Every member throws on a failure; RunBackup catches and logs it.
 */
using System.Collections.Generic;

namespace DBBackupManager
{
    /// <summary>Destination distante : dossier cible, envoi, liste et suppression des copies.</summary>
    interface IRemoteConnector
    {
        /// <summary>Creates the remote folder when it is missing.</summary>
        void EnsureDir();
        void Upload(string localPath, string remoteName);
        /// <summary>Names of the files in the remote folder.</summary>
        List<string> List();
        void Delete(string remoteName);
    }
}
