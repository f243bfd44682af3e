/*
 * Builds a WinForms folder tree covering fixed, network and removable drives plus computers found
 * on the network, with a hashtable from each node's full path (its Tag) to the node so rescans and
 * lookups reuse existing nodes instead of duplicating them. The constructor performs the first
 * scan; ReScanFolder adds only roots not yet known and lists one level beneath each. Deeper levels
 * are filled on demand: ScanThisFolder adds child directories then files, ScanThisServer adds a
 * computer's drive and folder shares. FillTree attaches the root nodes to a TreeView. Image index
 * 0 marks files, 1 folders and drives, 3 computers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PribeZa.Tools.IO;

namespace PribeZa.Tools
{
	public class SelectableFolder
	{
		/// <summary>
		/// Every node created anywhere in this class is registered here under its full path, which
		/// is what keeps repeated scans from adding duplicates.
		/// </summary>
		private Hashtable _nodesHash;
		/// <summary>
		/// Holds only top-level nodes (drive roots and computers); children hang off these nodes.
		/// </summary>
		private List<TreeNode> _dirNodes;

		public SelectableFolder()
		{
			ScanFolder();
		}

		private void ScanFolder()
		{
			_dirNodes = new List<TreeNode>();
			_nodesHash = new Hashtable();
			ReScanFolder();
		}

		public void ReScanFolder() {
			TreeNode tn;
			foreach (System.IO.DriveInfo item in System.IO.DriveInfo.GetDrives()) {
				if (item.DriveType == System.IO.DriveType.Fixed || item.DriveType == System.IO.DriveType.Network || item.DriveType == System.IO.DriveType.Removable) {

					if (!_nodesHash.ContainsKey(item.RootDirectory.FullName)) {

						tn = new TreeNode(item.RootDirectory.FullName, 1, 1);
						tn.Tag = item.RootDirectory.FullName;
						_dirNodes.Add(tn);
						_nodesHash.Add(item.RootDirectory.FullName, tn);
					}
				}
				// DoEvents keeps the UI responsive while drive and network enumeration runs on the
				// UI thread.
				Application.DoEvents();
			}

			foreach (TreeNode item in _dirNodes) {
				ScanThisFolder(item, false);
				Application.DoEvents();
			}

			foreach (string item in NetworkAccess.GetNetworkComputers().Keys) {
				// The local machine is skipped because its drives were already added as local
				// roots.
				if (item != System.Environment.MachineName) {
					CheckAndAddServerName(item, @"\\" + item + @"\");
				}
				Application.DoEvents();
			}
		}

		private bool CheckAndAddServerName(string comp, string dirName)
		{
			if (!_nodesHash.ContainsKey(dirName)) {
				TreeNode tn = new TreeNode(comp, 3, 3);
				tn.Tag = dirName;
				_dirNodes.Add(tn);
				_nodesHash.Add(dirName, tn);

				return true;
			}
			return false;
		}

		public bool AddComputer(string computerPath)
		{
			// Drops the leading two backslashes, e.g. "\\host\share\dir" gives parts[0] "host",
			// and only "\\host\" is registered.
			string onlyPath = computerPath.Substring(2);
			string[] parts = onlyPath.Split(new System.Char[]{'\\'});
			return CheckAndAddServerName(parts[0], @"\\" + parts[0] + @"\");
		}

		public void ScanThisServer(TreeNode tn)
		{
			List<NetworkAccess.ShareInfo> disks = NetworkAccess.EnumNetShares(@"\\" + tn.Text);
			SortedList<string, string> comDisks = new SortedList<string, string>();
			SortedList<string, string> shares = new SortedList<string, string>();
			foreach (NetworkAccess.ShareInfo item in disks) {
				// A name containing "$" is kept only when it is exactly two characters, such as
				// "C$"; longer names with "$" are ignored.
				if (item.netname.IndexOf(@"$") >= 0) {
					if (item.netname.Length == 2) { //共有ディスクの場合
						// Tag already ends with a backslash, so the key becomes e.g. "\\host\C$";
						// SortedList gives alphabetical order.
						comDisks.Add((string)tn.Tag + item.netname, item.netname);
					}
				} else if (item.type == 0) { //共有フォルダ（ファイルは除く）の場合
					shares.Add((string)tn.Tag + item.netname, item.netname);
				}
			}

			TreeNode newTn;
			foreach (string key in comDisks.Keys) {
				newTn = new TreeNode(comDisks[key], 1, 1);
				newTn.Tag = key;
				tn.Nodes.Add(newTn);
				// An existing path entry is repointed to this newly created node.
				if (_nodesHash.ContainsKey(newTn.Tag)) {
					_nodesHash[newTn.Tag] = newTn;
				} else {
					_nodesHash.Add(newTn.Tag, newTn);
				}
				ScanThisFolder(newTn, false);
			}

			foreach (string key in shares.Keys) {
				newTn = new TreeNode(shares[key], 1, 1);
				newTn.Tag = key;
				tn.Nodes.Add(newTn);
				if (_nodesHash.ContainsKey(newTn.Tag)) {
					_nodesHash[newTn.Tag] = newTn;
				} else {
					_nodesHash.Add(newTn.Tag, newTn);
				}
				ScanThisFolder(newTn, false);
			}
		}

		/// <summary>
		/// Marks the node as scanned by setting Name to "True"; when first is true each child is
		/// scanned one level further as well.
		/// </summary>
		public void ScanThisFolder(TreeNode tn, bool first)
		{
			int idx=0;
			string folderName = (string)tn.Tag;

			tn.Name = true.ToString();

			try {
				List<DirectoryInfo> dirs = Tools.IO.Directory.GetDirectoryInfos(folderName);
				TreeNode tnc;
				foreach (DirectoryInfo item in dirs) {
					if (!_nodesHash.ContainsKey(item.FullName)) {
						string dirName = item.Name;
						tnc = new TreeNode(dirName, 1, 1);
						tnc.Tag = item.FullName;
						// New children inherit the parent's check state.
						tnc.Checked = tn.Checked;
						// Inserting at idx places directories at the front in listing order, ahead
						// of files added later.
						tn.Nodes.Insert(idx, tnc);
						_nodesHash.Add(item.FullName, tnc);
					} else {
						tnc = (TreeNode)_nodesHash[item.FullName];
					}
					idx++;
					if (first) {
						ScanThisFolder(tnc, false);
					}
				}
				ScanFilesOfFolder(tn);
			} catch (Exception ex) {
				// A failure, such as an unreadable folder, is only written to the console and
				// leaves the children added so far.
				Console.WriteLine(ex.Message);
			}
		}

		private void ScanFilesOfFolder(TreeNode tn)
		{
			// Files are inserted after all existing children, so they follow the directories.
			int idx = tn.Nodes.Count;
			string folder = (string)tn.Tag;
			try {
				List<Tools.IO.FileInfo> files = Tools.IO.Directory.GetFileInfos(folder);
				TreeNode tnc;
				foreach (Tools.IO.FileInfo item in files) {
					try {
						if (!_nodesHash.ContainsKey(item.FullName)) {
							tnc = new TreeNode(item.Name, 0, 0);
							tnc.Tag = item.FullName;
							tnc.Checked = tn.Checked;
							tn.Nodes.Insert(idx, tnc);
							_nodesHash.Add(item.FullName, tnc);
						}
						idx++;
					} catch {}
				}
			} catch {}
		}

		public void FillTree(TreeView tv)
		{
			if (tv.Nodes.Count != 0) {
				// Clearing detaches the nodes from the previous fill before the same TreeNode
				// objects are added again.
				tv.Nodes.Clear();
			}
			foreach (TreeNode item in _dirNodes) {
				tv.Nodes.Add(item);
			}
		}

		public TreeNode FindNodeOfFolder(string folderName)
		{
			// Lookup is an exact string match on the full path as stored in Tag; unknown paths
			// return null.
			if (_nodesHash.ContainsKey(folderName)) {
				return (TreeNode) _nodesHash[folderName];
			}
			return null;
		}
	}
}
