/*
 * Shared set-up for the tests: a temporary folder per test, the settings reset to their defaults
 * and saved with the given values (RunBackup reloads config.ini), and the log lines of a run.
 * The folder is removed after each test.
 * Tests run one at a time, since the settings are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBBackupManager.Tests
{
    public abstract class TestBase : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "vb_test_" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Lines = new List<string>();

        protected void Log(string m) { Lines.Add(m); }

        public void Dispose() { if (Directory.Exists(Root)) Directory.Delete(Root, true); }

        protected string Dir(string name) { string d = Path.Combine(Root, name); Directory.CreateDirectory(d); return d; }

        /// <summary>A database folder with a file at its root and one in a subfolder.</summary>
        protected string Source()
        {
            string s = Dir("db");
            Directory.CreateDirectory(Path.Combine(s, "sub"));
            File.WriteAllText(Path.Combine(s, "base.mdf"), "donnees");
            File.WriteAllText(Path.Combine(s, "sub", "journal.ldf"), "journal");
            return s;
        }

        protected static void Configure(params string[] keyValues)
        {
            File.Delete(Config.FilePath);
            Config.Load();
            for (int i = 0; i < keyValues.Length; i += 2) Config.Set(keyValues[i], keyValues[i + 1]);
            Config.Save();
        }

        protected static void AssertSameFiles(string expected, string actual)
        {
            Assert.Equal(Directory.GetFiles(expected, "*", SearchOption.AllDirectories).Length,
                Directory.GetFiles(actual, "*", SearchOption.AllDirectories).Length);
            foreach (string f in Directory.GetFiles(expected, "*", SearchOption.AllDirectories))
                Assert.Equal(File.ReadAllText(f), File.ReadAllText(actual + f.Substring(expected.Length)));
        }
    }
}
