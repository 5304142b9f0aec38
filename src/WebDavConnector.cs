/*
 * WebDAV destination through HttpWebRequest: MKCOL creates the folder RemoteUrl, PUT uploads,
 * PROPFIND with Depth 1 lists the folder and DELETE removes a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace DBBackupManager
{
    /// <summary>Destination distante WebDAV.</summary>
    class WebDavConnector : IRemoteConnector
    {
        readonly string url;
        readonly NetworkCredential cred;

        public WebDavConnector(string url, string user, string pass)
        {
            this.url = url.TrimEnd('/') + "/";
            cred = new NetworkCredential(user, pass);
        }

        HttpWebRequest Req(string u, string method)
        {
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(u);
            r.Method = method;
            r.Credentials = cred;
            r.PreAuthenticate = true;
            return r;
        }

        public void EnsureDir()
        {
            // 405 means the folder is already there.
            try { using (Req(url, "MKCOL").GetResponse()) { } }
            catch (WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp == null || resp.StatusCode != HttpStatusCode.MethodNotAllowed) throw;
            }
        }

        public void Upload(string localPath, string remoteName)
        {
            HttpWebRequest r = Req(url + Uri.EscapeDataString(remoteName), "PUT");
            // Streamed, not held in memory: EnsureDir has already passed the login, so the
            // credentials go with this request from the start.
            r.ContentLength = new FileInfo(localPath).Length;
            r.AllowWriteStreamBuffering = false;
            using (Stream s = r.GetRequestStream())
            using (FileStream f = File.OpenRead(localPath))
                f.CopyTo(s);
            using (r.GetResponse()) { }
        }

        public List<string> List()
        {
            HttpWebRequest r = Req(url, "PROPFIND");
            r.Headers["Depth"] = "1";
            XmlDocument doc = new XmlDocument();
            using (WebResponse resp = r.GetResponse()) doc.Load(resp.GetResponseStream());
            List<string> names = new List<string>();
            // Folders, the listed one included, end with '/'; the rest are files.
            foreach (XmlNode n in doc.GetElementsByTagName("href", "DAV:"))
            {
                string href = Uri.UnescapeDataString(n.InnerText.Trim());
                if (!href.EndsWith("/")) names.Add(href.Substring(href.LastIndexOf('/') + 1));
            }
            return names;
        }

        public void Delete(string remoteName)
        {
            HttpWebRequest r = Req(url + Uri.EscapeDataString(remoteName), "DELETE");
            // An empty body, stated: without it, Mono now and then reports "Error writing headers"
            // for a file that the server has deleted.
            r.ContentLength = 0;
            using (r.GetResponse()) { }
        }
    }
}
