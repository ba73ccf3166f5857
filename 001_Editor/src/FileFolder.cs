/*
 * Builds a tree of folders and records from a disk directory, opening zip archives found there as
 * folders. FileFolder scans files first, then recurses into subdirectories. ZipSubFolder builds
 * folders inside an archive from a shared list of paths, and each constructor removes the entries
 * it consumed. Its stream, size and raw-data calls pass paths up to the owning ZipFolder.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Editor
{
	public class FileFolder : BaseFolder
	{
		public FileFolder(BaseFolder parent, string folder) : base(parent, folder)
		{
		}

		public override void init()
		{
			_init();
		}

		/// <summary>
		/// If listing files or subdirectories throws, the method returns at once without the sort
		/// or base.init().
		/// </summary>
		public override void _init()
		{
			try
			{
				List<string> files = null;
				try { files = Directory.GetFiles(FullPath).ToList(); } catch { return; }
				foreach (string fil in files)
				{
					// A stop ends this loop, and the subfolder loop checks it too, but the sort
					// and base.init() still run.
					if (IsStopped)
						break;

					Record rcd = null;

					FileRec file = new FileRec(fil, RecOpt.info | RecOpt.nested);
					if (file.IsNested)
					{
						rcd = new Record
						{
							Parent = this,
							IsNested = true,
							FullFileName = file.fullName
						};
						rcd.bookWriter(desc.ext, sys.TrimPoint(file.bookExt));
					}
					else
					{
						// A file that is not nested is tried as a zip archive. An archive that
						// opens becomes a ZipFolder child, kept only when it has no HasError; any
						// other file becomes a plain record.
						ArchiveBase arc = ArchiveBase.OpenZipArchive(fil, false);
						if (arc != null)
						{
							ZipFolder folder = new ZipFolder(this, arc);
							if (!folder.HasError)
								FoldersList.Add(folder);
							try
							{
								arc.Dispose(false);
							}
							catch
							{
							}
						}
						else
						{
							rcd = new Record
							{
								Parent = this,
								FullFileName = fil
							};
						}
					}
					file?.Dispose();
					if (rcd != null)
						recordList.Add(rcd);
				}

				List<string> subfolders = null;
				try { subfolders = Directory.GetDirectories(FullPath).ToList(); } catch { return; }
				foreach (string subfolder in subfolders)
				{
					if (IsStopped)
						break;

					// The index directory is skipped, matched by name without regard to case, and
					// a subfolder that throws while scanning is dropped.
					if (string.Compare(sys.GetFileName(subfolder), config.IndexDirName, true) != 0)
					{
						try
						{
							FileFolder fold = new FileFolder(this, sys.GetFileName(subfolder));
							fold.init();
							FoldersList.Add(fold);
						}
						catch { }
					}
				}

				// A FileFolder sorts before a folder of another type, and folders of the same type
				// sort by Folder name.
				FoldersList.Sort(delegate (BaseFolder f, BaseFolder f1)
				{
					if (f.GetType() != f1.GetType())
						return f is FileFolder ? -1 : 1;

					return string.Compare(f.Folder, f1.Folder);
				});
			}
			catch (Exception)
			{
			}

			base.init();
		}

		internal override Stream rawData(string fileName)
		{
			// Collapsing the doubled backslash lets a FullPath that ends in a separator still
			// work. The whole file is copied into memory before it is closed; a missing or empty
			// file, or any exception, gives null.
			string fullPath = (this.FullPath + "\\" + fileName).Replace("\\\\", "\\");
			if (!File.Exists(fullPath))
				return null;
			try
			{
				FileStream st = File.Open(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
				if (st == null)
					return null;

				MemoryStream mem = new MemoryStream();
				st.CopyTo(mem);
				st.Close();
				if (mem.Length == 0)
					return null;
				
				mem.Position = 0;
				return mem;
			}
			catch
			{
			}

			return null;
		}
	}

	class ZipSubFolder : BaseFolder
	{
		public override string LocalPath
		{
			get
			{
				return base.LocalPath.TrimEnd('\\');
			}
		}

		public override ZipFolder ParentZipFolder
		{
			get
			{
				return Parent.ParentZipFolder;
			}
		}

		public override string ZipSubPath
		{
			get
			{
				return sys.TrimSeparator($"{Parent.ZipSubPath}\\{Folder}");
			}
		}

		/// <summary>
		/// Builds the subfolder for the first entry and removes that folder's entries from the
		/// shared list at the end. The while loop below depends on this removal to finish.
		/// </summary>
		public ZipSubFolder(BaseFolder parent, List<EntryBase> folders)
		{
			Parent = parent;
			EntryBase first = folders[0];

			if (parent is ZipSubFolder)
				Folder = sys.TrimSeparator(first.Key.Substring(ZipSubPath.Length));
			else
				Folder = first.Key;
			// Index folders are not scanned, but their entries are still removed from the list at
			// the end.
			if (Folder.StartsWith(config.IndexDirName))
				HasError = true;
			else
			{
				// A backslash must follow the key, so a sibling such as "ab" is not taken as a
				// child of "a".
				List<EntryBase> sub = folders.Where(f => f.Key.StartsWith(first.Key) && f.Key.Length > first.Key.Length && f.Key[first.Key.Length] == '\\').ToList();
				while (sub.Count > 0)
				{
					ZipSubFolder folder = new ZipSubFolder(this, sub);
					if (!folder.HasError)
						FoldersList.Add(folder);
				}

				foreach (EntryBase file in ParentZipFolder.Arc.getFiles(ZipSubPath))
				{
					FileRec f = new FileRec(ParentZipFolder.Arc, file);
					Record rcd = new Record
					{
						Parent = this,
						IsNested = f.IsNested,
						FullFileName = f.fullName
					};

					rcd.bookWriter(desc.size, f.Size.ToString());
					if (f.IsNested)
						rcd.bookWriter(desc.ext, sys.TrimPoint(f.bookExt));

					recordList.Add(rcd);
					f.Dispose();
				}

				base.init();
			}

			folders.RemoveAll(f => f.Key == ZipSubPath || f.Key.StartsWith(ZipSubPath + "\\"));
		}

		public ZipSubFolder(BaseFolder parent, List<string> folders)
		{
			Parent = parent;
			string first = folders[0];
			// Folder is the first path segment. For example, ["a\b", "a\b\c", "d"] gives Folder
			// "a", takes the first two entries and leaves ["d"] for the next pass.
			int idx = first.IndexOf(@"\");
			if (idx == -1)
				idx = first.Length;

			Folder = first.Substring(0, idx);

			// The folder itself and the paths under it, not a sibling whose name starts the same.
			bool inFolder(string f) => f == Folder || f.StartsWith(Folder + "\\");

			List<string> sub = folders.Where(inFolder).Select(f => sys.TrimSeparator(f.Substring(idx))).Where(f => f != "" && !f.StartsWith(config.IndexDirName)).ToList();
			while (sub.Count > 0)
			{
				FoldersList.Add(new ZipSubFolder(this, sub));
			}

			foreach (var file in ParentZipFolder?.Alt?.getFiles(ZipSubPath))
			{
				Record rcd = new Record
				{
					Parent = this,
					FileName = sys.GetFileName(file)
				};
				recordList.Add(rcd);
			}

			folders.RemoveAll(inFolder);
		}

		public override Stream getStream(string file)
		{
			return ParentZipFolder.getStream((ZipSubPath + "\\" + file).Replace("\\\\", "\\"));
		}

		public override int Size(Stream st, string file)
		{
			return ParentZipFolder.Size(st, (ZipSubPath + "\\" + file).Replace("\\\\", "\\"));
		}

		internal override Stream rawData(string fileName)
		{
			return ParentZipFolder.rawData((ZipSubPath + "\\" + fileName).Replace("\\\\", "\\"));
		}

		public override void CreateLocalIndex(BaseFolder sub = null)
		{
			ParentZipFolder.CreateLocalIndex(this);
		}
	}
}
