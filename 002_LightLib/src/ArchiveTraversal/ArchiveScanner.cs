/*
 * Reports, for a library root, how many entries each archive holds and how many other files each
 * folder holds. The constructor does the whole walk: for a folder it counts files that are not
 * archives, scans each archive, then recurses into subfolders. The update callback gets a name
 * relative to the root and a count. Folders that can't be listed are skipped.
 */
using System;
using System.IO;

namespace ArchiveTraversal {
	class ArchiveScanner {
		public ArchiveScanner(string lib, string path, Action<string, int> update) {
			// A folder named as the ignored folder is skipped with all it contains.
			if (path.EndsWith(Path.DirectorySeparatorChar + LightLib.Param.IgnoredFolderName))
				return;
			if (Path.GetExtension(path).ToLower() == LightLib.Param.ArchiveExtension) {
				int count = 0;
				try {
					// If the archive fails to open or read, count stays 0 and nothing is reported
					// for it.
					var zipSimple = ZipArc.ZipSimple.Open(path, FileAccess.Read);
					count = zipSimple.Entries.Count;
					zipSimple.Close(false);
				}
				catch {
				}
				// Drops the separator only for archives directly in the root: with root C:\lib,
				// C:\lib\a.zip gives a.zip, while C:\lib\x\b.zip gives \x\b.zip.
				var subPath = 1;
				if (Path.GetDirectoryName(path).Length != lib.Length)
					subPath = 0;
				if (count > 0) {
					update(path.Substring(lib.Length + subPath), count);
				}
			}
			else {
				var archives = new System.Collections.Generic.List<string>();
				var files = new System.Collections.Generic.List<string>();
				System.Collections.Generic.IEnumerable<string> entries = null;
				try {
					entries = Directory.GetFiles(path);
				}
				catch {
					return;
				}
				// Files with the archive extension are recursed into as archives; every other file
				// counts. Subfolders are walked below.
				foreach (var entry in entries) {
					if (Path.GetExtension(entry).ToLower() == LightLib.Param.ArchiveExtension)
						archives.Add(entry);
					else
						files.Add(entry);
				}

				if (files.Count > 0) {
					// Loose files in the root itself are reported under the name INPX after a
					// separator.
					if (path.Length == lib.Length) {
						update(Path.DirectorySeparatorChar + "INPX", files.Count);
					}
					else {
						update(path.Substring(lib.Length), files.Count);
					}
				}

				foreach (var archive in archives) {
					new ArchiveScanner(lib, archive, update);
				}
				try {
					foreach (var folder in Directory.GetDirectories(path)) {
						new ArchiveScanner(lib, folder, update);
					}
				}
				catch { }
			}
		}
	}
}
