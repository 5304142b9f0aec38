/*
 * FTP destination through FtpWebRequest: binary, passive transfers, with TLS when RemoteSecure is
 * set. The folder RemoteDir is taken from the login folder and created level by level.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace DBBackupManager
{
    /// <summary>Destination distante FTP (ou FTPS).</summary>
    class FtpConnector : IRemoteConnector
    {
        readonly string host, dir;
        readonly int port;
        readonly bool secure;
        readonly NetworkCredential cred;

        public FtpConnector(string host, int port, string dir, bool secure, string user, string pass)
        {
            this.host = host; this.port = port > 0 ? port : 21; this.secure = secure;
            this.dir = dir.Replace('\\', '/').Trim('/');
            cred = new NetworkCredential(user, pass);
        }

        FtpWebRequest Req(string path, string method)
        {
            FtpWebRequest r = (FtpWebRequest)WebRequest.Create("ftp://" + host + ":" + port + "/" + path);
            r.Method = method;
            r.Credentials = cred;
            r.UseBinary = true;
            r.UsePassive = true;
            r.EnableSsl = secure;
            r.KeepAlive = false;
            return r;
        }

        /// <summary>Path of a file in the remote folder; "" gives the folder itself.</summary>
        string P(string name) { return dir.Length == 0 ? name : dir + "/" + name; }

        public void EnsureDir()
        {
            string path = "";
            foreach (string part in dir.Split('/'))
            {
                if (part.Length == 0) continue;
                path += part + "/";
                // 550 means the folder is already there; any other failure, such as a refused
                // login, goes up.
                try { using (Req(path, WebRequestMethods.Ftp.MakeDirectory).GetResponse()) { } }
                catch (WebException ex)
                {
                    FtpWebResponse resp = ex.Response as FtpWebResponse;
                    if (resp == null || resp.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable) throw;
                }
            }
        }

        public void Upload(string localPath, string remoteName)
        {
            FtpWebRequest r = Req(P(remoteName), WebRequestMethods.Ftp.UploadFile);
            using (Stream s = r.GetRequestStream())
            using (FileStream f = File.OpenRead(localPath))
                f.CopyTo(s);
            using (r.GetResponse()) { }
        }

        public List<string> List()
        {
            List<string> names = new List<string>();
            using (WebResponse resp = Req(P(""), WebRequestMethods.Ftp.ListDirectory).GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    if (line.Trim().Length > 0) names.Add(Path.GetFileName(line.Trim()));
            }
            return names;
        }

        public void Delete(string remoteName)
        {
            using (Req(P(remoteName), WebRequestMethods.Ftp.DeleteFile).GetResponse()) { }
        }
    }
}
