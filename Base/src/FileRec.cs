using System;
using System.IO;

namespace Base
{
    /// <summary>
    /// A book on disk or inside a zip. Its path is a disk path, or the path of a zip followed by
    /// the entry's path in it ("d:\lib\a.zip\sub\b.fb2"). A zip that holds a single file, on disk
    /// or as an entry, is a nested book: the book is that file.
    /// </summary>
    public partial class FileRec : IDisposable
    {
        string diskPath;
        string innerPath = "";
        MemoryStream data;

        /// <summary>The path the record was made from.</summary>
        public string fullName { get; }
        /// <summary>The path of the book itself; for a nested book it goes on into its zip.</summary>
        public string bookName { get; private set; }
        /// <summary>The book's extension with its point.</summary>
        public string bookExt => sys.GetExtension(bookName);
        public long Size { get; private set; }
        public bool IsNested { get; private set; }
        /// <summary>The book is a file on disk of its own, in no archive.</summary>
        public bool IsSingle { get; private set; }
        public bool ExistsOnDisk => bookName != null;
        public string ErrorMsg { get; private set; }

        // FB2 books are often in windows-1251, which .NET reads only with the code pages registered;
        // the programs read every book through a FileRec.
        static FileRec() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        public FileRec(string path) : this(path, RecOpt.None) { }

        public FileRec(string path, RecOpt options)
        {
            fullName = path;
            string disk = path ?? "";
            while (disk != "" && !File.Exists(disk))
            {
                innerPath = sys.CombinePath(sys.GetFileName(disk), innerPath);
                disk = sys.GetDirectoryName(disk);
            }
            if (disk == "")
            {
                ErrorMsg = "Файл не найден: " + path;
                return;
            }
            diskPath = disk;
            find(false);
        }

        /// <summary>A file of an open archive.</summary>
        public FileRec(ArchiveBase arc, EntryBase entry)
        {
            fullName = arc.archiveFileName + "\\" + entry.Key;
            diskPath = arc.archiveFileName;
            innerPath = entry.Key;
            walk(arc, entry, diskPath, false);
        }

        /// <summary>The book's data, read on first use.</summary>
        public MemoryStream bookStream
        {
            get
            {
                if (data == null && bookName != null)
                    find(true);
                return data;
            }
        }

        void find(bool load)
        {
            try
            {
                if (innerPath == "" && !ArchiveBase.IsZip(diskPath))
                    single(load);
                else
                    using (var arc = ArchiveBase.OpenArchive(diskPath, null))
                    {
                        if (arc == null || walk(arc, innerPath, diskPath, load) == null)
                        {
                            // a zip of many files, given by its own path, is a file like any other
                            if (innerPath == "")
                                single(load);
                            else
                                ErrorMsg = "Нет в архиве: " + fullName;
                        }
                    }
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
            }
        }

        void single(bool load)
        {
            IsSingle = true;
            bookName = diskPath;
            Size = new FileInfo(diskPath).Length;
            if (load)
                data = new MemoryStream(File.ReadAllBytes(diskPath));
        }

        /// <summary>
        /// Finds the book in the archive: the entry at inner, or its only file when inner is "".
        /// An entry that is itself a zip is looked into the same way.
        /// </summary>
        EntryBase walk(ArchiveBase arc, string inner, string name, bool load)
        {
            EntryBase entry = inner != "" ? arc.FindEntry(inner) : arc.files.Count == 1 ? arc.files[0] : null;
            if (entry == null)
                return null;
            IsNested |= inner == "";
            return walk(arc, entry, name, load);
        }

        /// <summary>The book is the entry, or the only file of the zip that the entry is.</summary>
        EntryBase walk(ArchiveBase arc, EntryBase entry, string name, bool load)
        {
            name += "\\" + entry.Key;
            if (ArchiveBase.IsZip(entry.Key))
                using (var sub = ArchiveBase.OpenArchive(name, entry.GetMemStream()))
                    if (sub != null && walk(sub, "", name, load) != null)
                        return entry;
            bookName = name;
            Size = entry.Size;
            if (load)
                data = entry.GetMemStream();
            return entry;
        }

        /// <summary>The book's data as Load (or Test) read it, or null when it can't be read.</summary>
        public MemoryStream Data { get; private set; }
        public MemoryStream stFl => Data;
        /// <summary>The path of the book itself (see bookName), or the path given when it isn't found.</summary>
        public string filePath => bookName ?? fullName;

        /// <summary>The extension from the first point of the book's file name on: "a.fb2.zip" gives ".fb2.zip".</summary>
        public string extFirstDot
        {
            get
            {
                string name = sys.GetFileName(filePath);
                int p = name.IndexOf('.');
                return p < 0 ? "" : name.Substring(p);
            }
        }

        /// <summary>Reads the data the options choose (see setFilter) into Data, a copy of its own.</summary>
        public void Load(RecOpt options)
        {
            setFilter(options);
            Data = (MemoryStream)getExportOrDecodeStream();
        }

        public void Test(RecOpt options) => Load(options);

        /// <summary>
        /// The book's annotation: a description file (.fbd) of the same name beside the book, or
        /// null.
        /// </summary>
        public Stream findAnno()
        {
            return description?.bookStream;
        }

        public void Dispose()
        {
            data?.Dispose();
            data = null;
            Data?.Dispose();
            fbd?.Dispose();
        }
    }
}
