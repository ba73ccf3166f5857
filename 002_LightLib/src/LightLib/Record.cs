using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace LightLib
{
    /// <summary>
    /// One book, read from its index line (fields divided by char 4, see Base.desc).
    /// </summary>
    public class Record
    {
        public string bookLine;
        /// <summary>The library folder the record's paths are relative to (set by the model that reads it).</summary>
        public string catalog;
        /// <summary>0: original, 1: in the duplicates group, above 1: another copy.</summary>
        public int IsDuplicate;
        private string[] authors;
        private SeriaCollection seria;

        public Record(string bookLine)
        {
            this.bookLine = bookLine ?? "";
        }

        string F(desc id) => RecordBase.DescToString(bookLine, id).Trim();

        public string Title => F(desc.title);

        /// <summary>Authors "Last,First,Middle:" as "Last First Middle" each.</summary>
        public string[] AuthorsList => authors ?? (authors = RecordBase.AuthorNames(F(desc.author)));

        public string Authors => GetAuthorsString(AuthorsList);

        public static string GetAuthorsString(string[] list) => list == null ? "" : string.Join(", ", list);

        /// <summary>The series, or null for a book in none.</summary>
        public SeriaCollection Seria
        {
            get
            {
                if (seria == null && F(desc.seria) != "")
                    seria = new SeriaCollection(F(desc.seria), F(desc.seriaNum));
                return seria;
            }
        }

        public string SeriaTitle => Seria?.title;

        public int? SeriaNumber => Seria == null || Seria.digit == 0 ? (int?)null : Seria.digit;

        public string Date => F(desc.date);
        public GenresCollection Genres => F(desc.genre) == "" ? null : new GenresCollection(F(desc.genre));
        public string Language => F(desc.lang);
        public string Rating => RecordBase.Display(F(desc.rate), desc.rate) as string;
        public string Info => F(desc.keywords);
        public string Publisher => RecordBase.Display(F(desc.publisher), desc.publisher) as string;
        /// <summary>Part idx of the publisher field, counted from 1: publisher, city, year.</summary>
        public string getPublishIndex(int idx) => RecordBase.getPublisherIndex(F(desc.publisher), idx - 1);

        public string SizeToString
        {
            get
            {
                if (!long.TryParse(F(desc.size), out long n)) return "";
                return n < 1024 ? n + " B" : n < 1024 * 1024 ? (n / 1024) + " KB" : (n / 1024.0 / 1024).ToString("0.0") + " MB";
            }
        }

        /// <summary>Extension without the point.</summary>
        public string fileExt => sys.TrimPoint(F(desc.ext));

        /// <summary>The archive (folder field) that holds the book, or the book's own file.</summary>
        public string fileName => F(desc.Folder) != "" ? F(desc.Folder) : RecordBase.getKey(bookLine);

        /// <summary>The book's entry in the archive; null for a loose file.</summary>
        public string entryName => F(desc.Folder) != "" ? RecordBase.getKey(bookLine) : null;

        /// <summary>Path of the book relative to the library: archive\entry or the file.</summary>
        public string fullKey => InpXml.fullKey(bookLine);

        /// <summary>The book's path: fullKey in the library folder.</summary>
        public string bookPath => catalog == null ? fullKey : sys.CombinePath(catalog, fullKey);

        public FileRec getFileRec(bool open) => new FileRec(bookPath, open ? RecOpt.Open : RecOpt.None);

        public RecordBase getRecordBase() => new RecordBase { fullName = bookPath, bookLine = bookLine };

        /// <summary>The record as the editor sees it (its Source is the book's path).</summary>
        public RecordBase extRecord => getRecordBase();

        /// <summary>The index line the record came from; "" for one that has none.</summary>
        public string getInp() => bookLine;

        /// <summary>The key a catalog tab groups this record under.</summary>
        public object getData(dataType tab)
        {
            switch (tab)
            {
                case dataType.author: return AuthorsList;
                case dataType.genre: return Genres;
                case dataType.seria: return Seria == null ? null : new[] { Base.Series.SeriesStorage.id(SeriaTitle) };
                case dataType.language: return Language;
                case dataType.catalog: return F(desc.Folder);
                case dataType.list: return "*";
            }
            return null;
        }
    }

    /// <summary>The series of a record: title and number.</summary>
    public class SeriaCollection : IEnumerable<string>
    {
        public string title;
        public string number;
        public int digit;

        public SeriaCollection(string title, string number)
        {
            this.title = title;
            this.number = number;
            int.TryParse(number, out digit);
        }

        public List<string> GetNames() => new List<string> { title };

        public IEnumerator<string> GetEnumerator() => GetNames().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RecordCollection
    {
        public List<Record> recordList = new List<Record>();

        public void Add(Record rec) => recordList.Add(rec);

        public void Clear() => recordList.Clear();
    }
}
