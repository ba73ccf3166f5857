/*
 * Builds an INPX index archive by matching a list of book items against the files found under a
 * root directory. run keys the items by their .inp file name, then either reads the zip files
 * directly in the root (zip type) or walks the directory tree, looking inside zip files too (inp17
 * type). Each matched item is removed from the lookup so it is used once, and names that match no
 * item are collected in missedList. Matches are grouped per archive or folder in inpFileDict, and
 * save writes one .inp entry per group plus info entries into an in-memory zip that is saved
 * twice. Progress is published through the notifying properties, and IsStopped is polled so a scan
 * can end early without saving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Threading.Tasks;
using ZipArc;
using System.Globalization;

namespace LParser.Model
{
    internal class InpxMaker : BaseNotify
    {
        public InpType type { get; set; }
        /// <summary>
        /// When set, names are matched only up to their first dot and the full name found is
        /// recorded on the item, e.g. 12345.fb2.zip is matched with the key 12345.
        /// </summary>
        public bool IsRev2 { get; set; }
        public string typestring { get { return type.ToString(); } }

        public string path { get; set; }
        private IEnumerable<FInpItem> Items;
        /// <summary>
        /// Items keyed by InpFileName; a key is removed once matched, so whatever remains after a
        /// scan had no file or entry found for it.
        /// </summary>
        private Dictionary<string, FInpItem> itemDict = new Dictionary<string, FInpItem>();

        private List<InpFile> inpFileList = new List<InpFile>();
        /// <summary>
        /// Groups of matched items keyed by the .inp entry name they will be written under; save
        /// walks it in key order, and a repeated key makes Add throw.
        /// </summary>
        private SortedDictionary<string, InpFile> inpFileDict = new SortedDictionary<string, InpFile>();

        /// <summary>
        /// Polled between archives, directories and .inp groups; once set, the scan returns without
        /// saving, or save stops with an error message.
        /// </summary>
        internal bool IsStopped { get; set; } = false;
        internal Action closeAction { get; set; } = null;

        /// <summary>
        /// Relative path of each file or zip entry that matched no item, prefixed with its base
        /// directory; MissedBooks mirrors its count.
        /// </summary>
        public List<string> missedList { get; set; } = new List<string>();

        private Stopwatch SW;
        internal string lastinp;
        internal string saveDir;

        /// <summary>
        /// dir is the scan root; scanned paths are cut down to relative ones with
        /// Substring(path.Length), so all of them must lie under it.
        /// </summary>
        internal InpxMaker(InpType type , IEnumerable<FInpItem> items,string dir )
        {
            this.type = type;
            Items = items;
            path = dir;
        }

        /// <summary>
        /// Ends a run by clearing IsUpdating and calling closeAction, which also happens when the
        /// scan was stopped.
        /// </summary>
        private void close()
        {
            IsUpdating = false;
            closeAction?.Invoke();
        }

        internal void run()
        {
            SW = Stopwatch.StartNew();
            StatusMessage = "コレクション情報を取得中・・・";
            IsUpdating = true;

            // A repeated InpFileName makes Add throw; the catch skips it, so the first item with
            // that name is the one matched, while every item still has its archive fields reset.
            foreach (var f in Items)
            {
                try
                {
                    itemDict.Add(f.item.InpFileName, f);
                }
                catch (Exception e) { }
                f.HasArchive = false;
                f.localpath = null;
                f.item.rev2FoundFile = null;
            }

            StatusMessage = "書庫を検索中・・・";

            // Any other type scans nothing and saves nothing; close still runs.
            if (type == InpType.zip)
            {
                run15(path);
            }
            else if (type == InpType.inp17)
            {
                run17(path);
            }
            close();
        }

        private void run15(string root)
        {
            // Only zips directly in the root are read; a failure on one archive, including a
            // duplicate group name in addinp, skips just that archive, and returning on stop also
            // skips the save.
            foreach (var zip in Directory.GetFiles(root, "*.zip", SearchOption.TopDirectoryOnly).ToList())
            {
                try
                {
                    if (IsStopped)
                        return;

                    // e.g. root C:\lib and zip C:\lib\a.zip give a.zip, which prefixes the missed
                    // entries of this archive.
                    string relativedir = zip.Substring(path.Length + 1);

                    var names = zipEntryNames(zip);

                    var l = getFitItems(names, true, relativedir);
                    addinp(true, zip, l);
                }
                catch (Exception e) { }
            }
            save();
        }
        /// <summary>
        /// Indexes one directory: loose files first, then the groups inside each remaining zip,
        /// then each subdirectory recursively; only the call for the root saves.
        /// </summary>
        private void run17(string root)
        {
            if (IsStopped)
                return;

            // The output and index folders are skipped by name at any depth, so the folder save
            // writes to is not scanned.
            string dirname = sys.GetFileName(root);
            if (dirname == config.InpxDirName)
            {
                return;
            }
            if (dirname == config.IndexDirName)
            {
                return;
            }
            // Keeps the leading separator, e.g. \sub for root\sub, and is empty for the root
            // itself.
            string basedir = root.Substring(path.Length);
            bool isroot = string.Compare(path, root) == 0;

            var names = Directory.GetFiles(root).ToList();

            // getFitItems rewrites names to hold only the files that matched no item, so the loop
            // below opens just those as possible zips; zipEntryDict returns nothing for non-zip
            // names.
            List<FInpItem> l = getFitItems(names, false, basedir);

            addinp(false, root, l);

            foreach (var zip in names)
            {
                // Each zip yields one group per inner folder, with key "" for top-level entries,
                // and each group becomes its own .inp under the zip path plus that folder.
                var dict = zipEntryDict(zip);
                foreach (var kv in dict)
                {
                    string basedir1 = zip.Substring(path.Length + 1);
                    var l1 = getFitItems(kv.Value, true, basedir1);
                    addinp(false, zip + "\\" + kv.Key, l1);
                }
                if (IsStopped)
                    return;
            }

            var dirnames = Directory.GetDirectories(root).ToList();

            foreach (var d in dirnames)
            {
                run17(d);
            }

            if (IsStopped)
                return;

            // Only the outermost call writes the index, after the whole tree has been walked.
            if (isroot)
            {
                save();
            }
        }

        /// <summary>
        /// Turns one non-empty group of matches into an .inp entry and adds its size to AddedBooks.
        /// </summary>
        private void addinp(bool isrootzip, string fullpath, List<FInpItem> list)
        {
            if (list == null || list.Count == 0)
                return;

            string entryname = sys.TrimSeparator(fullpath.Substring(path.Length));

            string InpFileName = null;

            // A top-level zip in zip mode is named by its file name alone: a.zip becomes a.inp.
            if (isrootzip && type == InpType.zip)
            {
                InpFileName = sys.GetFileNameWithoutExtension(entryname) + ".inp";
            }
            else
            {
                // Otherwise the whole relative path is kept with forward slashes, e.g.
                // sub\books.zip\a becomes sub/books.zip/a.inp, so the folder structure is carried
                // in the entry name.
                InpFileName = sys.TrimSeparator(entryname).Replace("\\", "/") + ".inp";
            }

            inpFileDict.Add(InpFileName, new InpFile(entryname, list));

            AddedBooks += list.Count;
        }

        /// <summary>
        /// Matches names against the remaining items and returns the matched ones in name order; as
        /// a side effect, Clear and AddRange below replace the caller's names with the unmatched
        /// ones, which run17 relies on.
        /// </summary>
        private List<FInpItem> getFitItems(List<string> names , bool iszip , string basedir)
        {
            List<FInpItem> l = new List<FInpItem>(7000);
            List<string> unexistList = new List<string>(7000);

            for (int index = 0; index < names.Count; index++)
            {
                string name = names[index];
                // In zip mode the name is compared as given; otherwise only its last path part is.
                string filename = (type == InpType.zip ? name : sys.GetFileName(name));

                if (string.IsNullOrWhiteSpace(filename))
                    continue;

                string filename1 = filename;
                // A name starting with a dot is kept whole, since the dot must be past index zero
                // to cut.
                if (IsRev2)
                {
                    int i = filename.IndexOf('.');
                    if (i > 0)
                    {
                        filename = filename.Substring(0, i);
                    }
                }


                if (itemDict.TryGetValue(filename, out var fitem))
                {
                    if (IsRev2)
                    {
                        fitem.item.rev2FoundFile = filename1;
                    }

                    // For archive entries INSNO is the entry's position in the list passed in,
                    // which for a zipEntryDict group is its position within that folder's group.
                    if (iszip)
                    {
                        fitem.item.INSNO = index;
                    }
                    else
                    {
                        setINSNO_EXT(name, fitem);
                    }
                    l.Add(fitem);
                    fitem.hasarchive = true;
                    if (iszip)
                    {
                        fitem.localpath = sys.GetDirectoryName(name)?.Replace('/','\\');
                    }
                    // Removing the key means a later file with the same name is reported as missed
                    // instead of matched again.
                    itemDict.Remove(filename);
                }
                else
                {
                    unexistList.Add(name);
                    // Disk files have the root and separator cut off; zip entry names are already
                    // relative.
                    string n = iszip ? name : name.Substring(path.Length + 1);                    
                    missedList.Add(sys.TrimSeparator(basedir)   + "\\" + sys.TrimSeparator(n.Replace('/','\\')));
                }
            }

            names.Clear();
            names.AddRange(unexistList);
            MissedBooks = missedList.Count;

            return l;
        }

        /// <summary>
        /// For inp17 files that are zips holding the book, sets INSNO to the position of the book
        /// inside that zip; it stays 0 when the file is not a zip, the item's own type is zip, or
        /// nothing fits.
        /// </summary>
        private void setINSNO_EXT(string entryname, FInpItem fitem)
        {
            if (type == InpType.zip)
                return;

            FCommonItem fcom = fitem.item;
            fcom.INSNO = 0;

            if (!entryname.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return;

            string ext = fcom.FileType.ToLower();
            if (ext.Equals("zip"))
                return;

            // Takes the text between the last two dots: for C:\lib\12345.fb2.zip this gives
            // rev2Ext fb2.
            if (IsRev2)
            {
                int dotlastindex = entryname.LastIndexOf('.');
                if (dotlastindex > 0)
                {
                    int dotsecondlast = entryname.LastIndexOf('.', dotlastindex - 1);
                    if (dotsecondlast > 0)
                    {
                        fcom.rev2Ext = entryname.Substring(dotsecondlast + 1, dotlastindex - dotsecondlast - 1);
                    }
                }
            }

            try
            {
                // Entry extensions, lower-cased, in the central-directory order zipEntryNames
                // reads, so the index found is the entry's position.
                var l = zipEntryNames(entryname).Select((en) => sys.TrimPoint(sys.GetExtension(en)).ToLower()).ToList();
                int s = l.IndexOf(ext);
                if (s >= 0)
                {
                    fcom.INSNO = s;
                }
                else if (l.Count == 2)
                {
                    if (l[0] == "jpg")
                    {
                        fcom.INSNO = 1;
                    }
                }
            } catch (Exception e) { }
        }

        /// <summary>
        /// Writes the info entries, then one .inp per group in key order, into a zip built in
        /// memory, and saves it under a timestamped name and under the fixed last name.
        /// </summary>
        private void save()
        {
            ZipArc.ZipSimple zip = null;
            int entriesCount = 0;

            StatusMessage = "INPXファイルを保存中・・・";
            saveDir = Path.Combine(path, config.InpxDirName);
            string savefile = Path.Combine(saveDir, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".inpx");
            lastinp = Path.Combine(saveDir, config.InpxLastName);
            MemoryStream ms = new MemoryStream();

            try
            {
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                zip = ZipArc.ZipSimple.Create(ms, null, false);
                zip.EncodeUTF8 = true;
                structureInfo(zip);
                collectionInfo(zip);
                versionInfo(zip);

                int count = 0;
                Task task = null;
                // Each .inp is compressed on a task while the next group's text is built; waiting
                // on the previous task first keeps only one AddStream on the zip at a time.
                foreach (var kv in inpFileDict)
                {
                    // Thrown to reach the catch below, which shows the message; nothing is saved.
                    if (IsStopped)
                        throw new Exception("中止しました");

                    string inpname = kv.Key;
                    StringBuilder sb = new StringBuilder();
                    foreach (FInpItem fitem in kv.Value.items)
                    {
                        string foldername = kv.Value.foldername;
                        // A group nested in folders gets a trailing backslash, e.g. sub\books.zip
                        // becomes sub\books.zip\, while a top-level name like a.zip is passed
                        // unchanged.
                        if (foldername.Contains("\\"))
                        {
                            foldername = foldername + "\\";
                        }
                        sb.AppendLine(fitem.item.currentOutputInp(foldername));
                        count++;
                    }
                    if (sb.Length > 0)
                    {
                        task?.Wait();
                        task = Task.Factory.StartNew(() =>
                        {
                            MemoryStream inpstream = new MemoryStream();
                            StreamWriter writer = new StreamWriter(inpstream);
                            writer.Write(sb.ToString());
                            writer.Flush();
                            inpstream.Position = 0;
                            zip.AddStream(ZipArc.ZipSimple.Compression.Deflate, inpname, inpstream, DateTime.Now, null);
                            // Counted inside the task; the final Wait below makes the total
                            // visible before it is checked, and a failed task surfaces from Wait
                            // into the catch.
                            entriesCount = entriesCount + 1;
                        });
                    }
                }
                task?.Wait();

                // With no non-empty group nothing is written and earlier files are left as they
                // are.
                if (entriesCount > 0)
                {
                    zip.Save(savefile);
                    zip.Save(lastinp);
                    StatusMessage = "保存しました。登録数：" + count.ToString() + " 冊";
                    SavePath = savefile + "\r\n" + lastinp;
                    SW.Stop();
                    // Seconds with two decimals, e.g. 12345 ms gives 12.35.
                    Time = (SW.ElapsedMilliseconds / 1000d).ToString("F2");
                    IsSavedOk = true;
                }
                else
                {
                    StatusMessage = "登録できる書籍がありません";
                }
            }
            catch (Exception e)
            {
                StatusMessage = "エラー：" + e.Message;
            }
            try
            {
                // Disposed after success or error alike; a failure while disposing is ignored.
                zip?.Dispose();
            }
            catch { }
            IsUpdating = false;
        }

        /// <summary>
        /// Only the inp17 index gets a structure.info listing the column order of its .inp lines.
        /// </summary>
        private void structureInfo(ZipArc.ZipSimple zip)
        {
            if (type == InpType.zip)
                return;

            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms);
            writer.WriteLine("AUTHOR;GENRE;TITLE;SERIES;SERNO;FILE;SIZE;LIBID;DEL;EXT;DATE;INSNO;FOLDER;LANG;LIBRATE;KEYWORDS;");
            writer.Flush();
            ms.Position = 0;
            zip.AddStream(ZipArc.ZipSimple.Compression.Deflate, "structure.info", ms, DateTime.Now, null);
        }

        private void versionInfo(ZipArc.ZipSimple zip)
        {
            // The version is the current date as eight digits, year first.
            string version = DateTime.Now.ToString("yyyyMMdd");
            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms);
            writer.Write(version);
            writer.Flush();
            ms.Position = 0;
            zip.AddStream(ZipArc.ZipSimple.Compression.Deflate, "version.info", ms, DateTime.Now, null);
        }

        /// <summary>
        /// Writes a name with the date, an id built from the current hour, a code chosen by type,
        /// the total of grouped items and a description, then puts the date in the zip comment too.
        /// </summary>
        private void collectionInfo(ZipArc.ZipSimple zip)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter writer = new StreamWriter(ms);
            writer.Write("LParser Collection ");
            writer.WriteLine(DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.GetCultureInfo("ja-JP")));
            writer.Write("lparser_");
            writer.WriteLine(DateTime.Now.ToString("yyyyMMddHH"));
            if (type == InpType.zip)
            {
                writer.WriteLine("65536");
            }
            if (type == InpType.inp17)
            {
                writer.WriteLine("65537");
            }
            writer.Write("Books: ");
            int count = inpFileDict.Sum((kv) => kv.Value.items.Count);
            writer.WriteLine(count.ToString());
            writer.WriteLine("LParser collection");
            writer.Flush();
            ms.Position = 0;
            zip.AddStream(ZipArc.ZipSimple.Compression.Deflate, "collection.info", ms, DateTime.Now, null);
            zip.Comment = "LParser INPX " + DateTime.Now.ToString("yyyy-MM-dd");
        }

        #region property
        /// <summary>
        /// Each setter stores the value then calls SetProperty from BaseNotify; AddedBooks grows
        /// with every group, while MissedBooks is set to the missed list's size.
        /// </summary>
        public int AddedBooks { get { return addedBook; } set { addedBook = value; SetProperty(); } }
        private int addedBook;
        public int MissedBooks { get { return missedBook; } set { missedBook = value; SetProperty(); } }
        private int missedBook;

        public string StatusMessage { get { return statusmesage; } set { statusmesage = value; SetProperty(); } }
        private string statusmesage;

        public string SavePath { get { return savepath; } set { savepath = value; SetProperty(); } }
        private string savepath;

        public bool IsUpdating { get { return isupdating; } set { isupdating = value; SetProperty(); } }
        private bool isupdating;

        public string Time { get { return time; } set { time = value; SetProperty(); } }
        private string time;

        public bool IsSavedOk { get { return issavedok; } set { issavedok = value; SetProperty(); } }
        private bool issavedok;

        /// <summary>
        /// Returns entry names in central-directory order, or an empty list for a name not ending
        /// in .zip or any failure to read it.
        /// </summary>
        private List<string>  zipEntryNames(string zip)
        {
            List<string> entries = new List<string>();
            try
            {
                if (zip.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    var C = ZipArc.ZipSimple.Open(zip, FileAccess.Read);
                    entries = C.ReadCentralDir().Select((en)=>en.FilenameInZip).ToList();
                    C.Dispose();
                    return entries;
                }
            }
            catch (Exception e) { }
            return entries;
        }

        
        
        /// <summary>
        /// Groups a zip's entries by inner folder: names without a backslash under key "", then,
        /// for each entry ending in a backslash, the entries directly inside it, judged by
        /// sys.Contains from the prefix length.
        /// </summary>
        private SortedDictionary<string , List<string> > zipEntryDict(string zip)
        {
            SortedDictionary<string, List<string>> dict = new SortedDictionary<string, List<string> >();
            
            try
            {
                if (zip.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    var C = ZipArc.ZipSimple.Open(zip, FileAccess.Read);
                    var allentrylist = C.ReadCentralDir().Select((en) => en.FilenameInZip).ToList();
                    C.Dispose();
                    var candirlist = allentrylist.Where((f) => !f.Contains("\\")).ToList();
                    if(candirlist.Count > 0)
                    {
                        dict.Add("", candirlist);   
                    }
                    // e.g. a\, a\1.fb2 and a\b\2.fb2 give the group a\ with a\1.fb2 only;
                    // a\b\2.fb2 is grouped only if a\b\ is itself an entry, and grouped names are
                    // removed so none is grouped twice.
                    var realdirlist = allentrylist.Where((f) => f.EndsWith("\\")).ToList();
                    foreach (var dirname in realdirlist)
                    {
                        allentrylist.Remove(dirname);
                        var entrylist = allentrylist.Where((f) => f.StartsWith(dirname) && (!sys.Contains(f, dirname.Length, '\\'))).ToList();
                        if (entrylist.Count > 0)
                        {
                            dict.Add(dirname, entrylist);
                            entrylist.ForEach((f) => allentrylist.Remove(f));
                        }
                    }
                    
                    return dict;
                }
            }
            catch (Exception e) { }
            return dict;
        }
        #endregion
    }
}
