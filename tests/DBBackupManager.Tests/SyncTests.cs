/*
 * One-pass folder sync through SyncEngine: two-way copies and conflict rules, filters, mirror with
 * its deletions, versioning, a second pass with nothing to do and a missing folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DBBackupManager.Tests
{
    public class SyncTests : TestBase
    {
        string left, right;

        void Write(string dir, string rel, string text, int hoursAgo)
        {
            string p = Path.Combine(dir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, text);
            // The backdated write time decides which side counts as newer in a conflict.
            File.SetLastWriteTime(p, DateTime.Now.AddHours(-hoursAgo));
        }

        string Read(string dir, string rel) { string p = Path.Combine(dir, rel); return File.Exists(p) ? File.ReadAllText(p) : null; }

        void Pass(string mode, string conflict)
        {
            // Configure resets every setting on each pass. The "*.txt" filter keeps ignore.log out
            // of the sync.
            Configure("SyncLeft", left, "SyncRight", right, "SyncMode", mode, "SyncConflict", conflict, "SyncFilters", "*.txt");
            // The summary line checked after a second pass then comes from that pass only.
            Lines.Clear();
            Assert.True(SyncEngine.Run(Log));
        }

        [Theory]
        [InlineData("Newer", "gauche", "droite")]
        [InlineData("Left", "gauche", "gauche")]
        [InlineData("Right", "droite", "droite")]
        public void TwoWayCopiesBothWaysAndSettlesConflicts(string conflict, string leftNewerWinner, string rightNewerWinner)
        {
            left = Dir("g"); right = Dir("d");
            Write(left, "seul_g.txt", "g", 1);
            Write(right, Path.Combine("sous", "seul_d.txt"), "d", 1);
            Write(left, "ignore.log", "filtre", 1);
            Write(left, "a.txt", "gauche", 1);
            // Trace: a.txt is newer on the left (1 hour against 5), and b.txt is newer on the
            // right. "Newer" gives gauche for a and droite for b. "Left" always gives gauche, and
            // "Right" always gives droite.
            Write(right, "a.txt", "droite", 5);
            Write(left, "b.txt", "gauche", 5);
            Write(right, "b.txt", "droite", 1);
            Pass("TwoWay", conflict);

            Assert.Equal("g", Read(right, "seul_g.txt"));
            Assert.Equal("d", Read(left, Path.Combine("sous", "seul_d.txt")));
            Assert.Null(Read(right, "ignore.log"));
            Assert.Equal(leftNewerWinner, Read(left, "a.txt"));
            Assert.Equal(leftNewerWinner, Read(right, "a.txt"));
            Assert.Equal(rightNewerWinner, Read(left, "b.txt"));
            Assert.Equal(rightNewerWinner, Read(right, "b.txt"));
            // Versioning (on by default) kept the replaced side of each conflict.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(Root), "*", SearchOption.AllDirectories).Count(f => f.Contains(".versions")));

            // Both sides now match, so a second pass must find zero operations.
            Pass("TwoWay", conflict);
            Assert.Contains("=== Synchronisation terminee: 0 operation(s) ===", Lines);
        }

        [Fact]
        public void MirrorMakesRightACopyOfLeftAndVersionsWhatItReplaces()
        {
            left = Dir("g"); right = Dir("d");
            Write(left, "a.txt", "gauche", 5);
            // The right side is newer here, yet Mirror must still overwrite it with the left copy.
            Write(right, "a.txt", "droite plus recente", 1);
            Write(right, "orphelin.txt", "seul a droite", 1);
            Pass("Mirror", "Newer");

            Assert.Equal("gauche", Read(right, "a.txt"));
            Assert.Null(Read(right, "orphelin.txt"));
            Assert.Null(Read(left, "orphelin.txt"));
            // The replaced content and the deleted orphan are both kept under .versions on the
            // right. They are sorted by text so the check does not depend on file order.
            string[] kept = Directory.GetFiles(Path.Combine(right, ".versions")).Select(f => File.ReadAllText(f)).OrderBy(t => t).ToArray();
            Assert.Equal(new[] { "droite plus recente", "seul a droite" }, kept);

            Pass("Mirror", "Newer");
            Assert.Contains("=== Synchronisation terminee: 0 operation(s) ===", Lines);
            // A pass with nothing to do adds no version.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(right, ".versions")).Length);
        }

        [Fact]
        public void MissingFolderDoesNothing()
        {
            // The right folder is absent, so Run must return false and must not create it.
            left = Dir("g"); right = Path.Combine(Root, "absent");
            Write(left, "a.txt", "g", 1);
            Configure("SyncLeft", left, "SyncRight", right);
            Assert.False(SyncEngine.Run(Log));
            Assert.False(Directory.Exists(right));
        }
    }
}
