/*
 * Remote destinations during a zip backup, against the real FTP and WebDAV servers: the upload,
 * the remote retention and a refused login.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DBBackupManager.Tests
{
    /// <summary>
    /// The class fixture starts one Servers instance for every test in this class, so both servers
    /// start once.
    /// </summary>
    public class RemoteTests : TestBase, IClassFixture<Servers>
    {
        readonly Servers srv;

        public RemoteTests(Servers srv) { this.srv = srv; }

        void ConfigureRemote(string type, string pass, params string[] more)
        {
            // Both the FTP settings and the WebDAV RemoteUrl are always set; RemoteType picks
            // which one the run uses.
            Configure(new[] { "SourcePath", Source(), "NasPath", Dir("nas"), "RemoteEnabled", "true", "RemoteType", type,
                "RemoteHost", "127.0.0.1", "RemotePort", srv.FtpPort.ToString(), "RemoteUser", Servers.User,
                "RemotePassEnc", Sec.Protect(pass), "RemoteDir", "copies/serveur",
                "RemoteUrl", "http://127.0.0.1:" + srv.DavPort + "/copies" }.Concat(more).ToArray());
        }

        [Theory]
        [InlineData("FTP", "copies/serveur")]
        [InlineData("WebDAV", "copies")]
        public void ZipBackupIsUploadedAndOldestRemoteCopiesDropped(string type, string folder)
        {
            // FTP copies land under RemoteDir inside the FTP root, and WebDAV copies under the
            // /copies path of RemoteUrl inside the WebDAV root.
            string dir = Path.Combine(type == "FTP" ? srv.FtpRoot : srv.DavRoot, folder);
            Directory.CreateDirectory(dir);
            // The server folders outlive each test, so files left by an earlier run are cleared
            // first.
            foreach (string f in Directory.GetFiles(dir)) File.Delete(f);
            Func<int, string, string> copy = (hours, ext) =>
            {
                string old = "DB_" + DateTime.Now.AddHours(-hours).ToString("yyyyMMdd_HHmmss") + ext;
                File.WriteAllText(Path.Combine(dir, old), "ancienne");
                return old;
            };
            // Trace: the new upload plus the four DB copies make five. byAge (40 days) is past 30
            // days. Of the four left, MaxCopiesNas 3 keeps the new copy and the 1- and 2-hour ones
            // and drops byCount (3 hours), so .zip.enc counts as a copy. With autre.txt, four
            // files remain.
            string recent = copy(1, ".zip"), byCount = copy(3, ".zip.enc"), byAge = copy(24 * 40, ".zip");
            copy(2, ".zip");
            File.WriteAllText(Path.Combine(dir, "autre.txt"), "hors retention");
            ConfigureRemote(type, Servers.Pass, "RetentionDaysNas", "30", "MaxCopiesNas", "3");

            Assert.True(BackupEngine.RunBackup(Log));
            string name = Path.GetFileName(BackupEngine.ListBackups(Config.Get("NasPath"), "DB").Single());
            // The uploaded file must match the NAS copy byte for byte under the same name.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Config.Get("NasPath"), name)), File.ReadAllBytes(Path.Combine(dir, name)));
            Assert.True(File.Exists(Path.Combine(dir, recent)) && File.Exists(Path.Combine(dir, "autre.txt")));
            Assert.False(File.Exists(Path.Combine(dir, byCount)) || File.Exists(Path.Combine(dir, byAge)));
            Assert.Equal(4, Directory.GetFiles(dir).Length);
            Assert.Contains(Lines, l => l == "Retention DISTANT: supprime " + byCount);
        }

        [Fact]
        public void RefusedLoginIsLoggedAndNasCopyStillLands()
        {
            // A wrong password makes the remote step fail. RunBackup still returns true and the
            // NAS copy is still written.
            ConfigureRemote("FTP", "faux");
            Assert.True(BackupEngine.RunBackup(Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR distant"));
            Assert.Single(BackupEngine.ListBackups(Config.Get("NasPath"), "DB"));
        }
    }
}
