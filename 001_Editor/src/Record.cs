using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Editor
{
    /// <summary>
    /// A book of the catalogue. bookLine is its index line, read from the book or from the index;
    /// editLine holds the fields the user changed (empty fields keep the book's value); the
    /// annotation the user made is kept as an FB2 fragment (annoData).
    /// </summary>
    public class Record : RecordBase
    {
        static readonly desc[] fileFields = { desc.fileName, desc.size, desc.ext, desc.Folder };
        string fileName, fullFileName;
        byte[] anno;

        public BaseFolder Parent { get; set; }
        public bool IsNested { get; set; }
        public recordStatus Status { get; set; }
        public string editLine { get; set; }

        /// <summary>The name of the file in its folder; the line gets its name and extension.</summary>
        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                bookWriter(desc.fileName, sys.GetFileNameWithoutExtension(value));
                bookWriter(desc.ext, sys.TrimPoint(sys.GetExtension(value)));
                bookWriter(desc.Folder, Parent?.LocalPath);
            }
        }

        public string FullFileName
        {
            get => fullFileName ?? (Parent == null || fileName == null ? null : Path.Combine(Parent.FullPath, fileName));
            set
            {
                fullFileName = value;
                FileName = sys.GetFileName(value);
            }
        }

        /// <summary>The key of the book's lines in the index archives.</summary>
        public string Key => RecordBase.getKey(bookLine);

        public bool IsEdited => HasAnno || (editLine ?? "").Any(c => c != '\u0004');
        public bool HasAnno { get; set; }

        /// <summary>The annotation fragment; a new stream on each call.</summary>
        public Stream annoData => anno == null ? null : new MemoryStream(anno, false);

        /// <summary>
        /// A field of the book. book is the author and title together; bookbody, the annotation
        /// text, is not kept.
        /// </summary>
        public string bookReader(desc id)
        {
            if (id == desc.book)
                return RecordBase.Display(bookReader(desc.author), desc.author) + " - " + bookReader(desc.title);
            return id == desc.bookbody ? "" : RecordBase.DescToString(bookLine ?? "", id);
        }

        public void bookWriter(desc id, string value)
        {
            string line = bookLine;
            RecordBase.WriteToLine(ref line, id, value);
            bookLine = line;
        }

        /// <summary>A field as shown: the edited value, else the book's.</summary>
        public string getValue(desc id)
        {
            string value = RecordBase.DescToString(editLine ?? "", id);
            return string.IsNullOrEmpty(value) ? bookReader(id) : value;
        }

        // the keys GenericSort compares; -1 and "" when a field isn't asked for or isn't a number
        public string sortString { get; set; }
        public string sortString_1 { get; set; }
        public long sortNumber { get; set; }

        public void prepareSort(int sort, int sort_1, int sortdigit)
        {
            sortString = sort < 0 ? "" : getValue((desc)sort);
            sortString_1 = sort_1 < 0 ? "" : getValue((desc)sort_1);
            sortNumber = sortdigit >= 0 && long.TryParse(getValue((desc)sortdigit), out long n) ? n : -1;
        }

        /// <summary>
        /// Reads the book: an FB2 gives its description (authors, genres, title, series, date,
        /// language, keywords, publisher); another book only its file fields. A book that can't be
        /// read gets the status processed.
        /// </summary>
        internal void read()
        {
            try
            {
                Stream data = IsNested ? new FileRec(FullFileName).bookStream : Parent.getStream(fileName);
                if (data == null)
                {
                    Status = recordStatus.processed;
                    return;
                }
                using (data)
                {
                    if (!IsNested)
                        bookWriter(desc.size, Parent.Size(data, fileName).ToString());
                    if (string.Equals(bookReader(desc.ext), "fb2", StringComparison.OrdinalIgnoreCase))
                        readFb2(data);
                }
                Status = recordStatus.book;
            }
            catch
            {
                Status = recordStatus.processed;
            }
        }

        void readFb2(Stream data)
        {
            var doc = new XmlDocument();
            using (var reader = XmlReader.Create(data, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                reader.MoveToContent();
                // only the description is read, not the book's text
                if (!reader.ReadToDescendant("description", reader.NamespaceURI))
                    throw new FormatException();
                doc.Load(reader.ReadSubtree());
            }
            XmlElement all = doc.DocumentElement;
            IEnumerable<XmlElement> els(XmlElement parent, string name) =>
                parent?.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name) ?? Enumerable.Empty<XmlElement>();
            XmlElement el(XmlElement parent, string name) => els(parent, name).FirstOrDefault();
            string text(XmlElement e) => e?.InnerText.Trim().Replace('\u0004', ' ') ?? "";

            var title = el(all, "title-info");
            if (title == null)
                throw new FormatException();
            bookWriter(desc.author, string.Concat(els(title, "author").Select(a =>
                string.Join(",", new[] { "last-name", "first-name", "middle-name" }.Select(n => text(el(a, n)).Replace(",", " ").Replace(":", " "))) + ":")));
            bookWriter(desc.genre, string.Concat(els(title, "genre").Select(g => text(g) + ":")));
            bookWriter(desc.title, text(el(title, "book-title")));
            var seq = el(title, "sequence");
            bookWriter(desc.seria, seq?.GetAttribute("name").Trim() ?? "");
            bookWriter(desc.seriaNum, seq?.GetAttribute("number").Trim() ?? "");
            var date = el(title, "date");
            bookWriter(desc.date, date == null ? "" : date.GetAttribute("value") != "" ? date.GetAttribute("value") : text(date));
            bookWriter(desc.lang, text(el(title, "lang")));
            bookWriter(desc.keywords, text(el(title, "keywords")));
            var pub = el(all, "publish-info");
            bookWriter(desc.publisher, pub == null ? "" : string.Concat(new[] { "publisher", "city", "year" }.Select(n => text(el(pub, n)).Replace(";", ".") + ";")));
            if (bookReader(desc.publisher) == ";;;")
                bookWriter(desc.publisher, "");
        }

        /// <summary>
        /// Joins the book with its line among its folder's lines in the index (by key): sync, setdata and
        /// restoreBooks/setdpdata (these only for books without data) take the line as the book's,
        /// appendToEdit as the edits. cleardata drops the book's data, clearedit and clearrecord the
        /// edits and annotation; these need no index. Returns true when a line was taken.
        /// </summary>
        public bool TryInpx(Dictionary<string, string> lines, initMode mode)
        {
            switch (mode)
            {
                case initMode.cleardata:
                    string fileLine = null;
                    foreach (var id in fileFields)
                        RecordBase.WriteToLine(ref fileLine, id, bookReader(id));
                    bookLine = fileLine;
                    Status = recordStatus.none;
                    return false;
                case initMode.clearedit:
                case initMode.clearrecord:
                    editLine = null;
                    anno = null;
                    HasAnno = false;
                    return false;
            }
            string line = null;
            if (lines?.TryGetValue(Key, out line) != true)
                return false;
            switch (mode)
            {
                case initMode.appendToEdit:
                    foreach (var id in fileFields)
                        RecordBase.WriteToLine(ref line, id, "");
                    editLine = line;
                    return true;
                case initMode.restoreBooks:
                case initMode.setdpdata:
                    if (Status.HasRecord())
                        return false;
                    break;
            }
            bookLine = line;
            bookWriter(desc.Folder, Parent?.LocalPath);
            Status = recordStatus.book;
            return true;
        }

        /// <summary>
        /// The line written for the mode: sync the book's line (when read), appendToEdit the
        /// edits with the book's key, makeNewInpx the book's line with the edits over it; or null.
        /// </summary>
        internal string getLine(initMode mode)
        {
            string line = bookLine;
            switch (mode)
            {
                case initMode.appendToEdit:
                    if ((editLine ?? "").All(c => c == '\u0004'))
                        return null;
                    line = editLine;
                    foreach (var id in fileFields)
                        RecordBase.WriteToLine(ref line, id, bookReader(id));
                    break;
                case initMode.makeNewInpx:
                    if (!Status.HasRecord())
                        return null;
                    for (desc id = desc.author; id <= desc.publisher; id++)
                        RecordBase.WriteToLine(ref line, id, getValue(id));
                    break;
                default:
                    if (!Status.HasRecord())
                        return null;
                    break;
            }
            RecordBase.WriteToLine(ref line, desc.Folder, Parent?.LocalPath);
            return line;
        }

        /// <summary>Takes the book's saved annotation out of the archive's list (what is left is unused).</summary>
        public void TryAnno(Dictionary<string, ZipArchiveEntry> annoDict)
        {
            string key = Parent?.LocalPath + "\\" + FileName;
            ZipArchiveEntry entry;
            lock (annoDict)
            {
                if (!annoDict.TryGetValue(key, out entry))
                    return;
                annoDict.Remove(key);
            }
            try
            {
                using (var s = entry.Open())
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    anno = ms.ToArray();
                    HasAnno = true;
                }
            }
            catch { }
        }

        /// <summary>Keeps the annotation fragment; null (nothing to save) drops it.</summary>
        public void saveAnno(ref XmlDocument doc)
        {
            anno = null;
            if (doc == null)
                return;
            using (var ms = new MemoryStream())
            {
                doc.Save(ms);
                anno = ms.ToArray();
            }
        }
    }
}
