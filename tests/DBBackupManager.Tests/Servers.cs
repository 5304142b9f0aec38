/*
 * Starts the two real servers that the remote tests upload to, on free ports of 127.0.0.1: Debian's
 * pyftpdlib for FTP and rclone's WebDAV server, each serving a folder of its own, and stops them
 * when the tests are done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DBBackupManager.Tests
{
    public sealed class Servers : IDisposable
    {
        public const string User = "sauvegarde", Pass = "motdepasse";
        /// <summary>
        /// Field initializers run before the constructor, so both folders and both ports exist when
        /// Start uses them.
        /// </summary>
        public readonly string FtpRoot = Folder(), DavRoot = Folder();
        public readonly int FtpPort = FreePort(), DavPort = FreePort();
        readonly List<Process> running = new List<Process>();

        public Servers()
        {
            Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -w -d \"" + FtpRoot + "\" -u " + User + " -P " + Pass, FtpPort);
            Start("rclone", "serve webdav \"" + DavRoot + "\" --addr 127.0.0.1:" + DavPort + " --user " + User + " --pass " + Pass, DavPort);
        }

        static string Folder() { string d = Path.Combine(Path.GetTempPath(), "vb_srv_" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Start(string exe, string args, int port)
        {
            running.Add(Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }));
            // Polls up to 100 times at 100 ms, about 10 seconds, until the port accepts a
            // connection. If it never does, the fixture fails with a timeout.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException(exe + " ne repond pas sur le port " + port);
        }

        public void Dispose()
        {
            // Errors from Kill, such as a process that has already exited, are ignored so both
            // folders are still deleted.
            foreach (Process p in running) { try { p.Kill(); p.WaitForExit(); } catch { } }
            Directory.Delete(FtpRoot, true);
            Directory.Delete(DavRoot, true);
        }
    }
}
