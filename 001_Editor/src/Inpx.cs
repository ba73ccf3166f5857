/*
 * Wraps a zip index archive, keeping two case-insensitive maps: entry name to archive entry, and a
 * per-entry or per-folder map from record key to full text line. BaseInpx opens the file and
 * switches between Read and Update by disposing and reopening, which rebuilds the entry map.
 * Callers must call reOpen(Update) before changing entries. Inpx parses and rewrites one lines
 * entry per folder. InpxLibrusec recognises two line layouts by counting char 4 separators on the
 * first line. InpxMake buffers appended lines and writes data.inp and collection.info only when
 * Close runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Windows.Shell;
using Base;

namespace Editor
{
	// for reading original only, no update

	public class BaseInpx
	{
		/// <summary>
		/// The open archive. It is replaced on every reopen, so entries taken from an earlier
		/// instance belong to a disposed archive.
		/// </summary>
		public ZipArchive zipfile;
		public string InpxFile { get; set; }
		public string baseDir { get; set; }

		public bool HasError { get; set; } = false;
		public string ErrorMessage { get; set; } = null;

		/// <summary>
		/// For Inpx the keys are entry names. For InpxLibrusec they are folder or local paths. Each
		/// value maps a record key to its full line.
		/// </summary>
		public  Dictionary<string, Dictionary<string, string>> LinesDict { get; set; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Rebuilt by readEntries after every successful open. When two names collide after
		/// CorrectName, only the first is kept.
		/// </summary>
		public  Dictionary<string, ZipArchiveEntry> entriesDict { get; set; } = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Holds the directory of every .inp entry in which adding a line threw, for example
		/// because of a repeated key.
		/// </summary>
		public HashSet<string> duplicateSet = new HashSet<string>(); // folders with bad lines

		public ZipArchiveMode currentMode { get; set; }

		/// <summary>
		/// Returns null when the name is not present.
		/// </summary>
		public ZipArchiveEntry getEntry(string name)
		{
			entriesDict.TryGetValue(name, out var result);
			return result;
		}

		// the entry names of the index archives are read as CP866
		static BaseInpx() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		public BaseInpx()
		{ }

		/// <summary>
		/// Opens a read-only archive from a stream. Any failure is recorded in HasError and
		/// ErrorMessage instead of being thrown.
		/// </summary>
		public BaseInpx(Stream stream)
		{
			try
			{	zipfile = new ZipArchive(stream, ZipArchiveMode.Read, false);
				readEntries();
				HasError = (zipfile == null);
			}
			catch(Exception er)
			{	HasError = true;
				ErrorMessage = er.Message;
			}
		}

		public BaseInpx(string inpxfile, ZipArchiveMode arcmode)
		{	InpxFile = inpxfile;
			currentMode = arcmode;
			Debug.WriteLine("open from BaseInpx.");
			open();
		}

		void readEntries()
		{	entriesDict.Clear();
			foreach(var entry in zipfile.Entries)
			{	string key = entry.CorrectName();
				if(!entriesDict.ContainsKey(key)) entriesDict.Add(key, entry);
			}
		}

		/// <summary>
		/// The loop normally runs once. It repeats only when the user chooses to retry after an
		/// access or sharing error. In Update mode a missing directory and file are created as an
		/// empty zip, which is then reopened. In Read mode a missing file leaves an empty entry map
		/// and no error. Read mode decodes entry names as CP866.
		/// </summary>
		public void open()
		{
			while(true)
			{
				try  // retry when exception "... used by another process..."
				{
					string dir = Path.GetDirectoryName(InpxFile);
					if(!Directory.Exists(dir) && currentMode == ZipArchiveMode.Update)
						Directory.CreateDirectory(dir);

					if(!File.Exists(InpxFile) && currentMode == ZipArchiveMode.Update)
					{	// create zip
						try
						{	zipfile = ZipFile.Open(InpxFile, ZipArchiveMode.Update);
							zipfile.Dispose();
						}
						catch(Exception er)
						{	HasError = true;
							ErrorMessage = er.Message;
							break;
						}
					}

					HasError = false;
					ErrorMessage = null;

					try
					{	if(!File.Exists(InpxFile) && currentMode == ZipArchiveMode.Read)
						{	entriesDict.Clear();
							break; // its works for new Selected Folder
						}
					} catch { break; }

					if(currentMode == ZipArchiveMode.Read)
						 zipfile = ZipFile.Open(InpxFile, currentMode, Encoding.GetEncoding("CP866"));
					if(currentMode == ZipArchiveMode.Update)
						zipfile = ZipFile.Open(InpxFile, currentMode);

					Debug.Assert(zipfile != null);
					readEntries();
				}
				catch(Exception e)
				{	HasError = true;
					ErrorMessage = e.Message;
					zipfile?.Dispose();

					// For access denied or sharing violation, a Yes answer restarts the whole
					// open. A No answer leaves HasError set.
					if(e is System.UnauthorizedAccessException || e is IOException && (e.HResult & 0xFFFF) == 32) // 32: sharing violation
					{	if(msgBox.YesNo(e.Message + "\r\nФайл используется другим приложением - закройте это приложение.\r\nПовторить?", "Ошибка открытия архива")) continue;
						break;
					}
					// Any other error is reported as a damaged archive, and a failure of the
					// message box itself is ignored.
					try
					{	msgBox.Show(InpxFile + "\r\nОшибка: \"" + e.Message + "\"\r\nФайл поврежден. Данные не загружены.", "Архив поврежден");
					}
					catch {  }
				}
				break;
			}
		}

		/// <summary>
		/// When the mode is unchanged nothing is reopened and the current error state is returned.
		/// Otherwise the archive is disposed, reopened and its entries reread.
		/// </summary>
		public bool reOpen(ZipArchiveMode mode)
		{	if(currentMode == mode) return !HasError;
			currentMode = mode;

			zipfile?.Dispose();
			open();

			return !HasError;
		}

		public virtual Dictionary<string, string> readFolderLines(string folder) { return null; }
		public virtual void read() {}

		public virtual void save(string folder, string lines, initMode mode) {} //for folder minner

		/// <summary>
		/// Deletes each listed entry that exists and drops it from the map. Unknown names are
		/// skipped.
		/// </summary>
		public void syncNotUsed(List<string> notUsedList) // without out notExistList
		{	if(notUsedList.Count == 0) return;

			if(!reOpen(ZipArchiveMode.Update)) return;

			foreach(var localpath in notUsedList)
			{	if(entriesDict.TryGetValue(localpath, out var entry))
				{	entry.Delete();
					entriesDict.Remove(localpath);
				}
			}
		}

		/// <summary>
		/// Returns true only when the folder's lines entry was missing and Update mode could be
		/// opened. Example: "A\\B" checks "A\\B\\" + config.dataInpName and creates that entry
		/// empty. An empty path returns false.
		/// </summary>
		public bool IsNewFolder(string localpath)  // marked to save kods.
		{	if(localpath == "") return false;
			string fullpath = localpath + "\\" + config.dataInpName;
			if(entriesDict.ContainsKey(fullpath)) return false;
			if(!reOpen(ZipArchiveMode.Update)) return false;
			try
			{	entriesDict.Add(fullpath, zipfile.CreateEntry(fullpath)); // to save kods on write
			}
			catch {}
			return true;
		}

		/// <summary>
		/// A found path is removed from notUsedList. The paths left in the list are the ones no
		/// folder matched, which is the kind of list syncNotUsed deletes.
		/// </summary>
		public bool TryUsedFolder(string localpath, List<string> notUsedList)
		{	string fullPath = sys.CombinePath(localpath, config.dataInpName);
			if(entriesDict.ContainsKey(fullPath))
			{	notUsedList?.Remove(fullPath);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Copies the entry into a MemoryStream rewound to 0, so the result does not depend on the
		/// archive staying open. An unknown path makes entry null, the Open call throws, and null
		/// is returned.
		/// </summary>
		public Stream getStream(string path)// zipfile stream  !dispose by user for changes !!.
		{	try
			{	var entry = getEntry(path);
				var ms = new MemoryStream();
				var stream = entry.Open();
				stream.CopyTo(ms); stream.Close();
				ms.Position = 0;
				return ms;
			} catch {}
			return null;
		}

		/// <summary>
		/// The maps are set to null, so lookups on this object throw after Close.
		/// </summary>
		public virtual void Close()
		{	try { zipfile?.Dispose(); } catch {}
			entriesDict?.Clear(); entriesDict = null;
			LinesDict?.Clear(); LinesDict = null;
		}
	}


	public class Inpx : BaseInpx
	{
		public Inpx(string inpxfile, ZipArchiveMode arcmode) : base(inpxfile, arcmode) { }
		public Inpx(Stream stream) : base(stream) { }

		public override Dictionary<string, string> readFolderLines(string folder)
		{	Dictionary<string, string> Klist = null;
			var entryName = sys.CombinePath(folder, config.dataInpName);
			LinesDict?.TryGetValue(entryName, out Klist);
			return Klist;
		}

		/// <summary>
		/// Only entries with the .inp extension that yield at least one keyed line are stored.
		/// </summary>
		public override void read()
		{	foreach(var entryName in entriesDict.Keys)          // new collections of keys
			{	var keysDict = readKeyList(entryName);
				if(keysDict != null) LinesDict.Add(entryName, keysDict);
			}
		}

		/// <summary>
		/// Reads the whole entry into memory and maps each line's key to the line. Lines with an
		/// empty key are skipped. If adding a line throws, the first line is kept and the directory
		/// is noted in duplicateSet. An I/O error returns what was collected so far, and an empty
		/// result becomes null.
		/// </summary>
		Dictionary<string, string> readKeyList(string entryName)
		{	if(sys.GetExtension(entryName).ToLower() != ".inp")	return null;

			ZipArchiveEntry entry = null;
			Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			try
			{	entriesDict.TryGetValue(entryName, out entry);
				if(entry == null) return null;

				StreamReader reader = new StreamReader(entry.Open());
				string content = reader.ReadToEnd();
				reader.Close();
				StringReader sread = new StringReader(content);

				string line;

				while((line = sread.ReadLine()) != null)
				{	try
					{
						string key = RecordBase.getKey(line);
						if(key == "") continue;
						dict.Add(key, line);
					}
					catch(Exception)
					{	duplicateSet.Add(sys.GetDirectoryName(entryName));
					}
				}
				sread.Close();
			}
			catch(Exception) {  }
			return dict.Count == 0 ? null : dict;
		}

		/// <summary>
		/// Deletes every entry already named newpath, creates a fresh one and optionally copies
		/// fromentry into it. It then reparses the new entry into LinesDict. On any failure the
		/// name is dropped from the map and null is returned.
		/// </summary>
		internal ZipArchiveEntry createEntry(string newpath, ZipArchiveEntry fromentry = null)
		{	if(!reOpen(ZipArchiveMode.Update)) return null;
			ZipArchiveEntry toentry = null;
			try
			{	while(true)
				{	toentry = getEntry(newpath);
					if(toentry == null) break;
					toentry.Delete();
					entriesDict.Remove(newpath);
				}
				toentry = zipfile.CreateEntry(newpath);
				if(toentry != null) entriesDict.Add(newpath, toentry);

				if(toentry == null || fromentry == null) return toentry;

				// A zero-length source is not copied, so the new entry stays empty.
				if(fromentry.Length > 0)
				{	using(Stream frs = fromentry.Open())
					using(Stream tors = toentry.Open())
					{	frs.CopyTo(tors);
						frs.Flush();
						tors.Flush();
					}
				}
				var keysDict = readKeyList(newpath);
				if(keysDict != null) LinesDict[newpath] = keysDict;
			}
			catch(Exception)
			{	entriesDict.Remove(newpath);
				return null;
			}
			return toentry;
		}

		/// <summary>
		/// Replaces the folder's lines entry with the given text. For a paste, blank text writes
		/// nothing.
		/// </summary>
		public override void save(string folder, string lines, initMode mode)
		{	if(!reOpen(ZipArchiveMode.Update)) return;
			try
			{	if(mode == initMode.onPaste && string.IsNullOrWhiteSpace(lines)) return;               // not save
				// The root folder "" gives just config.dataInpName, because the leading backslash
				// is trimmed.
				string entryName = (folder + "\\" + config.dataInpName).TrimStart('\\');
				ZipArchiveEntry entry = getEntry(entryName);
				entry?.Delete();
				entry = createEntry(entryName);
				if(entry == null) return;
				using(StreamWriter stream = new StreamWriter(entry.Open()))
				{	stream.Write(lines);
				}
			}
			catch { }
		}
	}

	public class InpxLibrusec : BaseInpx  // to read,but 'save' never implemented
	{
		public InpxLibrusec(string inpxfile, ZipArchiveMode arcmode) : base(inpxfile, arcmode) { }

		delegate Dictionary<string, string> readKeysDelegate(string entryName, ref int format);  // format
		/// <summary>
		/// Only layout-14 results are stored here, under the entry's directory combined with the
		/// entry name changed to .zip. The other layout fills LinesDict inside readKeys.
		/// </summary>
		public override void read()
		{	foreach(var entryName in entriesDict.Keys)  // collection.inp contains full 'collection' path
			{	int format = 0;
				var dict = readKeys(entryName, ref format);  // fill kods
				if(dict != null)
				{	string localpath = null;
					if(format == 14)
					{	localpath = sys.CombinePath(sys.GetDirectoryName(entryName), Path.ChangeExtension(entryName, ".zip"));
						LinesDict.Add(localpath, dict);
					}
				}
			}
		}

		public override Dictionary<string, string> readFolderLines(string localPath)
		{	Dictionary<string, string> dict = null;
			LinesDict?.TryGetValue(localPath, out dict);
			return dict;
		}

		/// <summary>
		/// The layout is set by the count of char 4 on the first line: 14 selects the first branch,
		/// sys.descCount selects the second, and any other count returns null. In the first layout
		/// two separators are inserted at the Folder field and the Uid value is copied into LibId.
		/// In the second layout lines are grouped by their Folder value directly in LinesDict,
		/// keeping the first line per key.
		/// </summary>
		Dictionary<string, string> readKeys(string entryName, ref int format)
		{ if(Path.GetExtension(entryName).ToLower() != ".inp") return null;

			bool lfaFormat = false, lrusecFormat = false, formatdenied = true;
			var strart1 = new string((char)4, 2);// for_insert;
			int l1 = 0, l2 = 0;

			Dictionary<string, string> nline = null;

			ZipArchiveEntry entry = null;
			Dictionary<string, string> dict = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
			try
			{	entriesDict.TryGetValue(entryName, out entry);
				if(entry == null) return null;

				StreamReader reader = new StreamReader(entry.Open());
				string content = reader.ReadToEnd();
				reader.Close();
				StringReader sread = new StringReader(content);

				string line;

				while((line = sread.ReadLine()) != null)
				{	if(formatdenied)
					{	format = line.Where(c => c == 4).Count();

						if(format == 14) { lfaFormat = true; lrusecFormat = false; formatdenied = false; }

						if(format == sys.descCount) { lfaFormat = false; lrusecFormat = true; formatdenied = false; }

						if(formatdenied) return null;
					}

					if(lfaFormat)           // indexed by ID (inpx) // colFa
					{	RecordBase.lineStartLen(line, desc.Folder, out l1, out l2);    // ID to original dict
						line = line.Insert(l1, strart1);

						string key = RecordBase.getKey(line);
						if(key == "") continue;

						string uid = RecordBase.DescToString(line, desc.Uid);  // as value
						RecordBase.WriteToLine(ref line, desc.LibId, uid);

						dict.TryAdd(key, line);         // a repeated key keeps the first line
					}

					if(lrusecFormat)       // indexed by UID
					{	string key = RecordBase.getKey(line);
						if(key == "") continue;

						var folder = sys.TrimSeparator(RecordBase.DescToString(line, desc.Folder));  // separator trimmed, other trim (\\ bug) no needed
						// Locks LinesDict, which is shared by all entries filled in this branch.
						lock(LinesDict)
						{
							if(!LinesDict.TryGetValue(folder, out nline))
							{	nline = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
								LinesDict.Add(folder, nline);
							}

							if(!nline.ContainsKey(key))
							{
								nline.Add(key, line);
							}
						}
					}
				}
				sread.Close();
			}
			catch(Exception) { }

			// In this layout the local dict is never filled, so an empty, non-null dict is
			// returned.
			if(lrusecFormat) return dict;

			return dict.Count == 0 ? null : dict;
		}
	}

	/// <summary>
	/// The constructor deletes all existing entries. save only buffers text, appended as given with
	/// no separator added. Close writes the buffer and an info entry, then releases the archive.
	/// </summary>
	public class InpxMake: BaseInpx
	{
		StringBuilder Lines = new StringBuilder();

		public InpxMake(string path) : base(path, ZipArchiveMode.Update)
		{	if(!HasError)
			{	try
				{	foreach(var entry in entriesDict.Values) entry.Delete();
				}
				catch(Exception) {}
			}
		}
		public override void save(string folder, string lines, initMode mode) // for write folder minner
		{	Lines.Append(lines);
		}

		public override void Close()
		{	using(StreamWriter data = new StreamWriter(zipfile.CreateEntry("data.inp").Open()))
			{	data.Write(Lines.ToString());         // always save inp
			}

			using(StreamWriter colinfo = new StreamWriter(zipfile.CreateEntry("collection.info").Open()))
			{	colinfo.WriteLine("Generated: " + System.DateTime.Now.ToString());  // info
				// Uses the random file name without its extension.
				colinfo.WriteLine("Random name: " + sys.GetFileNameWithoutExtension(Path.GetRandomFileName()));
				colinfo.WriteLine("65537");
				colinfo.WriteLine("LightLib compatible");
				colinfo.Flush();
			}
			base.Close();
		}
	}
}
