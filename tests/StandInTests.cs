/*
 * Checks the program's File, Directory, FileInfo and NetworkAccess classes against real folders on
 * this machine. Each test builds files with System.IO under a Linux path, then drives the
 * program's classes with the matching Windows path. It compares their results, the NativeErrorCode
 * of each thrown Win32Exception, and the files left behind. The helpers Linux and Windows turn one
 * name into both forms of the same place in the test's folder. The last test also puts a network
 * computer's shares into a SelectableFolder tree and checks a saved job's folder in it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PribeZa.Tools;
using PribeZa.Tools.IO;
using Xunit;

namespace PribeZa.Tests
{
    /// <summary>
    /// The program's file and network classes on this machine, through the stand-in in stubs/.
    /// </summary>
    public class StandInTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own fresh folder on
        /// drive X.
        /// </summary>
        readonly string _folder = TestSupport.NewDriveFolder("io");

        /// <summary>
        /// Used only to make a folder link inside a tree that is about to be deleted; it returns 0
        /// on success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int symlink(string target, string linkPath);

        /// <summary>
        /// The name's place on this machine; a name with slashes such as "tree/sub/x" passes
        /// through unchanged.
        /// </summary>
        string Linux(string name)
        {
            return TestSupport.LinuxPath(_folder) + "/" + name;
        }

        /// <summary>
        /// The same place as the program sees it, with each '/' turned into '\'.
        /// </summary>
        string Windows(string name)
        {
            return _folder + @"\" + name.Replace('/', '\\');
        }

        [Fact]
        public void ListingsComeInNameOrderAndNamesMatchWithoutRegardToCase()
        {
            System.IO.Directory.CreateDirectory(Linux("Beta"));
            System.IO.Directory.CreateDirectory(Linux("alpha"));
            TestSupport.Write(Linux("b.txt"), "bb");
            TestSupport.Write(Linux("A.txt"), "a");
            // The folder is asked for in upper case, so lookups must ignore case, while the
            // results keep the path as asked plus each entry's real name.
            var upper = _folder.ToUpper();

            // Plain ordinal order would put "Beta" before "alpha", since 'B' sorts before 'a'; the
            // listing ignores case, so "alpha" comes first.
            Assert.Equal(new[] { upper + @"\alpha", upper + @"\Beta" }, Directory.GetDirectories(upper));
            var files = Directory.GetFileInfos(upper);
            Assert.Equal(new[] { "A.txt", "b.txt" }, files.Select(f => f.Name));
            // The lengths are the byte counts of "a" and "bb".
            Assert.Equal(new long[] { 1, 2 }, files.Select(f => f.Length));
            Assert.Empty(Directory.GetFiles(Windows("alpha")));
            Assert.True(Directory.Exists(Windows("BETA")));
            Assert.False(File.Exists(Windows("BETA")));
        }

        [Fact]
        public void CopyOverwritesOnlyWhenAsked()
        {
            TestSupport.Write(Linux("source.txt"), "one");
            File.Copy(Windows("source.txt"), Windows("copy.txt"), false);
            // The source now differs from the copy, so the later asserts show whether the copy was
            // overwritten.
            System.IO.File.WriteAllText(Linux("source.txt"), "two");

            var refused = Assert.Throws<Win32Exception>(() => File.Copy(Windows("source.txt"), Windows("copy.txt"), false));
            Assert.Equal(80, refused.NativeErrorCode);
            Assert.Equal("one", System.IO.File.ReadAllText(Linux("copy.txt")));
            File.Copy(Windows("source.txt"), Windows("copy.txt"), true);
            Assert.Equal("two", System.IO.File.ReadAllText(Linux("copy.txt")));
        }

        [Fact]
        public void CopyFileReportsEachChunkAndStopsWhenCancelled()
        {
            // Three full 1 MiB chunks plus a 5-byte remainder.
            System.IO.File.WriteAllBytes(Linux("big.bin"), new byte[3 * 1024 * 1024 + 5]);
            var totals = new System.Collections.Generic.List<long>();
            File.CopyProgressEventHandler progress = (sender, e) => {
                totals.Add(e.TotalBytesTransferred);
                // At 1048576 and 2097152 the test is not greater than 2 MiB; at 3145728 it is, so
                // the third report cancels before the last 5 bytes.
                e.Cancel = e.TotalBytesTransferred > 2 * 1024 * 1024;
            };
            File.CopyProgress += progress;
            try {
                var cancelled = Assert.Throws<Win32Exception>(() => File.CopyFile(Windows("big.bin"), Windows("copy.bin")));
                Assert.Equal(1235, cancelled.NativeErrorCode);
            }
            finally {
                // CopyProgress is static, so a handler left attached would cancel the second copy
                // below and add to totals.
                File.CopyProgress -= progress;
            }
            Assert.Equal(new long[] { 1048576, 2097152, 3145728 }, totals);
            // A cancelled copy leaves no partial file behind.
            Assert.False(System.IO.File.Exists(Linux("copy.bin")));
            File.CopyFile(Windows("big.bin"), Windows("copy.bin"));
            Assert.Equal(3 * 1024 * 1024 + 5, new System.IO.FileInfo(Linux("copy.bin")).Length);
        }

        [Fact]
        public void HardLinkMakesBothNamesOneFile()
        {
            TestSupport.Write(Linux("file.txt"), "one");
            new FileInfo(Windows("file.txt")).CreateHardlinkToName(Windows("link.txt"));
            // The append goes through the link name, and the assert below reads it back through
            // the first name.
            System.IO.File.AppendAllText(Linux("link.txt"), "+");

            Assert.Equal("one+", System.IO.File.ReadAllText(Linux("file.txt")));
            // A second link onto the now existing name is refused.
            var taken = Assert.Throws<Win32Exception>(() => new FileInfo(Windows("file.txt")).CreateHardlinkToName(Windows("link.txt")));
            Assert.Equal(183, taken.NativeErrorCode);
        }

        [Fact]
        public void MoveRenamesButNotOntoAnExistingName()
        {
            TestSupport.Write(Linux("from.txt"), "from");
            TestSupport.Write(Linux("other.txt"), "other");
            File.Move(Windows("from.txt"), Windows("to.txt"));

            Assert.Equal("from", System.IO.File.ReadAllText(Linux("to.txt")));
            Assert.False(System.IO.File.Exists(Linux("from.txt")));
            var refused = Assert.Throws<Win32Exception>(() => File.Move(Windows("to.txt"), Windows("other.txt")));
            Assert.Equal(183, refused.NativeErrorCode);
        }

        [Fact]
        public void RecursiveDeleteRemovesReadOnlyFilesThatDeleteFileRefuses()
        {
            TestSupport.Write(Linux("tree/sub/locked.txt"), "x");
            var locked = new FileInfo(Windows("tree/sub/locked.txt"));
            locked.Attributes = System.IO.FileAttributes.ReadOnly;

            // A fresh FileInfo reads the attribute back from disk, not from the object that set
            // it.
            Assert.Equal(System.IO.FileAttributes.ReadOnly, new FileInfo(Windows("tree/sub/locked.txt")).Attributes);
            Assert.Equal(5, Assert.Throws<Win32Exception>(() => File.Delete(Windows("tree/sub/locked.txt"))).NativeErrorCode);
            // Without the recursive flag a non-empty folder is refused.
            Assert.Equal(145, Assert.Throws<Win32Exception>(() => Directory.Delete(Windows("tree"))).NativeErrorCode);
            // A link to a folder, as a junction on Windows, goes without what it points to.
            TestSupport.Write(Linux("elsewhere/kept.txt"), "kept");
            // The link to "elsewhere" sits inside the tree that the recursive delete removes.
            Assert.Equal(0, symlink(Linux("elsewhere"), Linux("tree/sub/junction")));
            Directory.Delete(Windows("tree"), true);
            Assert.False(System.IO.Directory.Exists(Linux("tree")));
            Assert.Equal("kept", System.IO.File.ReadAllText(Linux("elsewhere/kept.txt")));
        }

        [Fact]
        public void UpdateFileTimesCopiesTheTimesAndAttributes()
        {
            TestSupport.Write(Linux("from.txt"), "from");
            TestSupport.Write(Linux("to.txt"), "to");
            // The 700 ms part checks that the copied write time keeps its milliseconds.
            System.IO.File.SetLastWriteTime(Linux("from.txt"), new DateTime(2001, 2, 3, 4, 5, 6, 700));
            System.IO.File.SetLastAccessTime(Linux("from.txt"), new DateTime(2002, 3, 4, 5, 6, 7));
            var from = new FileInfo(Windows("from.txt"));
            from.Attributes = System.IO.FileAttributes.ReadOnly;
            var to = new FileInfo(Windows("to.txt"));

            to.UpdateFileTimes(from);

            Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 6, 700), to.LastWriteTime);
            Assert.Equal(new DateTime(2002, 3, 4, 5, 6, 7), System.IO.File.GetLastAccessTime(Linux("to.txt")));
            Assert.Equal(System.IO.FileAttributes.ReadOnly, to.Attributes);
            // A second update must not throw, even though the target now carries ReadOnly.
            to.UpdateFileTimes(from);
        }

        [Fact]
        public void MissingPathsRaiseWin32Exception()
        {
            // The FileInfo constructor itself throws for a missing file.
            Assert.Equal(2, Assert.Throws<Win32Exception>(() => new FileInfo(Windows("missing.txt"))).NativeErrorCode);
            Assert.Equal(3, Assert.Throws<Win32Exception>(() => Directory.GetDirectories(Windows("missing"))).NativeErrorCode);
            // CreateDirectory makes no missing parents, so "missing\sub" fails because "missing"
            // does not exist.
            Assert.Equal(3, Assert.Throws<Win32Exception>(() => Directory.CreateDirectory(Windows("missing/sub"))).NativeErrorCode);
        }

        [Fact]
        public void NetworkComputersAndTheirSharesAreListedAndPutInTheTree()
        {
            var computer = TestSupport.NewComputer("net");
            System.IO.Directory.CreateDirectory(TestSupport.LinuxPath(computer) + "/Music/Old");
            System.IO.Directory.CreateDirectory(TestSupport.LinuxPath(computer) + "/docs");
            // Drops the leading "\\" to get the bare computer name.
            var name = computer.Substring(2);

            Assert.Contains(name, NetworkAccess.GetNetworkComputers().Keys);
            // Drive X and the computers share one root folder (TestSupport maps "\\NAME" and "X:\"
            // both under Root), yet X must not be listed as a computer.
            Assert.DoesNotContain("X", NetworkAccess.GetNetworkComputers().Keys);
            var shares = NetworkAccess.EnumNetShares(computer);
            // Only top-level folders are shares ("Old" is not), in case-insensitive order.
            Assert.Equal(new[] { "docs", "Music" }, shares.Select(s => s.netname));
            Assert.All(shares, s => Assert.Equal(NetworkAccess.ShareType.DiskTree, s.type));
            // An unknown computer gives an empty list rather than an exception.
            Assert.Empty(NetworkAccess.EnumNetShares(@"\\NO-SUCH-COMPUTER"));

            var selectable = new SelectableFolder();
            var node = selectable.FindNodeOfFolder(computer + @"\");
            selectable.ScanThisServer(node);
            Assert.Equal(new[] { "docs", "Music" }, node.Nodes.Cast<System.Windows.Forms.TreeNode>().Select(n => n.Text));
            // After the scan the Music node holds its own subfolder "Old" as its first child.
            Assert.Equal("Old", selectable.FindNodeOfFolder(computer + @"\Music").Nodes[0].Text);

            // A saved job's folder on a share is found again in a new tree, scanning on the way.
            var job = new Setting("job");
            job.SelectedFolder.Add(computer + @"\Music\Old", true);
            selectable = new SelectableFolder();
            var tree = new System.Windows.Forms.TreeView();
            selectable.FillTree(tree);
            job.CheckTreeView(tree, selectable);
            Assert.True(selectable.FindNodeOfFolder(computer + @"\Music\Old").Checked);
            // Only the saved folder is checked; its sibling share stays unchecked.
            Assert.False(selectable.FindNodeOfFolder(computer + @"\docs").Checked);
        }
    }
}
