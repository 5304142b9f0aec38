/*
 * Backup, restore, retention, the --run start and the schedule, through BackupEngine, Scheduler
 * and the program itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DBBackupManager.Tests
{
    public class BackupTests : TestBase
    {
        [Fact]
        public void ZipBackupIsListedAndRestored()
        {
            string src = Source(), nas = Dir("nas"), target = Path.Combine(Root, "cible");
            Configure("SourcePath", src, "NasPath", nas, "Checksum", "false");
            // RunBackup writes one copy to the NAS folder. ListBackups with the "DB" prefix must
            // find exactly that copy. Checksum is off here, whereas the encrypted test below keeps
            // the default and expects a .sha256 sidecar.
            Assert.True(BackupEngine.RunBackup(Log));
            string copy = BackupEngine.ListBackups(nas, "DB").Single();
            Assert.EndsWith(".zip", copy);
            Assert.True(BackupEngine.Restore(copy, target, Log));
            AssertSameFiles(src, target);
        }

        [Fact]
        public void EncryptedCopyIsRestoredAndTamperingOrWrongPassphraseRefused()
        {
            string src = Source(), nas = Dir("nas");
            // The passphrase is stored in its protected form with Sec.Protect, as the program
            // keeps it in the settings. The encrypted copy gets the .zip.enc ending checked below.
            Configure("SourcePath", src, "NasPath", nas, "Encrypt", "true", "EncryptPassEnc", Sec.Protect("phrase secrete"));
            Assert.True(BackupEngine.RunBackup(Log));
            string copy = BackupEngine.ListBackups(nas, "DB").Single();
            Assert.EndsWith(".zip.enc", copy);
            Assert.True(File.Exists(copy + ".sha256"));
            Assert.True(BackupEngine.Restore(copy, Path.Combine(Root, "ok"), Log));
            AssertSameFiles(src, Path.Combine(Root, "ok"));
            // An extraction that fails leaves no decrypted zip behind in the temp folder.
            Directory.CreateDirectory(Path.Combine(Root, "occupee", "base.mdf"));
            // Source writes a file named base.mdf at the root of the target. A directory of that
            // name is created there first, so the decryption succeeds but the extraction cannot
            // write that file.
            Assert.False(BackupEngine.Restore(copy, Path.Combine(Root, "occupee"), Log));
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "lds_restore_*"));

            // A different passphrase alone must make the restore fail at decryption and log that
            // failure.
            Config.Set("EncryptPassEnc", Sec.Protect("autre phrase"));
            Assert.False(BackupEngine.Restore(copy, Path.Combine(Root, "mauvaise"), Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR: dechiffrement echoue"));
            // The right passphrase goes back so that the tampering checks below fail for the
            // copy's content and not for the passphrase.
            Config.Set("EncryptPassEnc", Sec.Protect("phrase secrete"));

            byte[] data = File.ReadAllBytes(copy);
            // This flips the lowest bit of the middle byte; in a 1000-byte copy, byte 500 changes.
            // The file no longer matches its .sha256 sidecar.
            data[data.Length / 2] ^= 1;
            File.WriteAllBytes(copy, data);
            Assert.False(BackupEngine.Restore(copy, Path.Combine(Root, "alteree"), Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR integrite"));
            // Without its sidecar, the damaged copy is still refused by the decryption.
            File.Delete(copy + ".sha256");
            // The decryption error logged for the wrong passphrase must not satisfy the assertion
            // below, so only this run's lines are kept.
            Lines.Clear();
            Assert.False(BackupEngine.Restore(copy, Path.Combine(Root, "sans_empreinte"), Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR: dechiffrement echoue"));
            // GetFiles needs the target folder to exist, and it must hold no file at its top
            // level, so nothing half-written remains.
            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "sans_empreinte")));
            // MainForm reads whatever config.ini holds.
            Assert.Equal("", Sec.Unprotect("pas un secret"));
        }

        [Fact]
        public void FolderModeCopiesTheTreeToNasAndLocal()
        {
            string src = Source(), nas = Dir("nas"), local = Path.Combine(Root, "local");
            // With Compress off, each copy is a folder, so ListBackups returns a directory that
            // AssertSameFiles compares like the source tree.
            Configure("SourcePath", src, "NasPath", nas, "Compress", "false", "LocalCopyEnabled", "true", "LocalCopyPath", local);
            Assert.True(BackupEngine.RunBackup(Log));
            AssertSameFiles(src, BackupEngine.ListBackups(nas, "DB").Single());
            string copy = BackupEngine.ListBackups(local, "DB").Single();
            AssertSameFiles(src, copy);
            Assert.True(BackupEngine.Restore(copy, Path.Combine(Root, "cible"), Log));
            AssertSameFiles(src, Path.Combine(Root, "cible"));
        }

        [Fact]
        public void RetentionDropsCopiesByAgeAndByCount()
        {
            string src = Source(), nas = Dir("nas"), local = Dir("local");
            // Writes a placeholder file and moves its last write time the given number of hours
            // back.
            Func<string, string, int, string> old = (dir, name, hours) =>
            {
                string p = Path.Combine(dir, name);
                File.WriteAllText(p, "ancienne");
                File.SetLastWriteTime(p, DateTime.Now.AddHours(-hours));
                return p;
            };
            // NAS: by age only; local: by count only.
            string aged = old(nas, "DB_20200101_000000.zip", 40 * 24);
            File.WriteAllText(aged + ".sha256", "x");
            string recent = old(nas, "DB_20261201_010000.zip", 1);
            // Though as old as aged, this file must survive, so retention does not count the
            // DB_OLD_ prefix as a copy of "DB".
            string otherPrefix = old(nas, "DB_OLD_20200101_000000.zip", 40 * 24);
            old(local, "DB_20200101_000000.zip", 40 * 24);
            old(local, "DB_20261201_020000.zip", 2);
            string newest = old(local, "DB_20261201_010000.zip", 1);
            // Trace: on the NAS, aged (40 days) is past 30 days and goes with its sidecar, while
            // recent (1 hour) stays. Locally, three old files plus the new copy make four.
            // MaxCopiesLocal 2 keeps the new copy and newest (1 hour) and drops the 2-hour and
            // 2020 files.
            Configure("SourcePath", src, "NasPath", nas, "RetentionDaysNas", "30", "MaxCopiesNas", "0",
                "LocalCopyEnabled", "true", "LocalCopyPath", local, "RetentionDaysLocal", "0", "MaxCopiesLocal", "2");
            Assert.True(BackupEngine.RunBackup(Log));
            Assert.False(File.Exists(aged) || File.Exists(aged + ".sha256"));
            Assert.True(File.Exists(recent) && File.Exists(otherPrefix));
            Assert.Equal(2, BackupEngine.ListBackups(local, "DB").Count);
            Assert.True(File.Exists(newest));
        }

        [Fact]
        public void MissingSourceOrDestinationFailsTheRun()
        {
            Configure("SourcePath", Path.Combine(Root, "absent"), "NasPath", Dir("nas"));
            Assert.False(BackupEngine.RunBackup(Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR: dossier source introuvable"));
            // With NasPath empty and no other destination set here, the run must fail before
            // copying.
            Configure("SourcePath", Source(), "NasPath", "");
            Assert.False(BackupEngine.RunBackup(Log));
            Assert.Contains(Lines, l => l.StartsWith("ERREUR: aucune destination"));
        }

        [Fact]
        public void RunArgumentBacksUpWithoutWindow()
        {
            string nas = Dir("nas");
            Configure("SourcePath", Source(), "NasPath", nas);
            string output;
            // The --run start must back up without a window and exit with 0 on success. Its
            // console output and the day's log file both carry the success line.
            Assert.Equal(0, RunProgram(out output));
            Assert.Single(BackupEngine.ListBackups(nas, "DB"));
            Assert.Contains("=== Sauvegarde terminee avec succes ===", output);
            Assert.Contains("=== Sauvegarde terminee avec succes ===", File.ReadAllText(Logger.CurrentLogFile));
            Configure("SourcePath", "", "NasPath", nas);
            // An empty source makes the same start exit with 1.
            Assert.Equal(1, RunProgram(out output));
        }

        static int RunProgram(out string output)
        {
            // The assembly path is quoted so a path with spaces stays one argument for mono.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" --run")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // Standard output is read to its end before WaitForExit, so a full pipe cannot
                // block the child while the test waits for it.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void ScheduleIsEnabledReportedAndDisabled()
        {
            // This creates a real schedule entry and removes it again. Exists must change from
            // true to false across the two calls, and msg is shown if either call fails.
            Configure("ScheduleType", "Minutes", "IntervalMinutes", "15");
            string msg;
            Assert.True(Scheduler.Create(out msg), msg);
            Assert.True(Scheduler.Exists());
            Assert.True(Scheduler.Delete(out msg), msg);
            Assert.False(Scheduler.Exists());
        }
    }
}
