using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Base.FB2Library;

namespace Base
{
    /// <summary>What a loader added: the folder the books were chosen in, and the first book.</summary>
    public class LoaderInfo
    {
        public class Book
        {
            public string FullFileName { get; set; }
            public string bookLine { get; set; }
            public override string ToString() => FullFileName;
        }

        public string inidir { get; set; }
        public Book firstSelected { get; set; }
        public int count { get; set; }
        public string Dirname => inidir;
        public Book Filename => firstSelected;
    }

    /// <summary>
    /// Adds books chosen by the user to a reading history or to a favourite (an InpXml file):
    /// the file given decides which. catalog is the folder the dialog starts in; with clear the
    /// file is emptied first.
    /// </summary>
    public abstract class BaseLoader
    {
        protected readonly string file;
        protected readonly string catalog;
        readonly bool clear;

        protected BaseLoader(string file, string catalog, bool clear)
        {
            this.file = file;
            this.catalog = catalog;
            this.clear = clear;
        }

        /// <summary>Asks for the books; null when the user cancels.</summary>
        protected abstract string[] choose(string caption);

        /// <summary>The folder the books were chosen in, and the books of the choice.</summary>
        protected abstract string folder(string[] chosen);
        protected abstract IEnumerable<string> books(string[] chosen);

        public LoaderInfo Load(object owner) => LoadAll(null);

        public LoaderInfo LoadAll(string caption)
        {
            var chosen = choose(caption);
            return chosen == null || chosen.Length == 0 ? null : Add(chosen);
        }

        /// <summary>Adds the books of the choice (files, or a folder) and saves the file.</summary>
        public LoaderInfo Add(params string[] chosen)
        {
            var info = new LoaderInfo { inidir = folder(chosen) };
            var added = books(chosen).Select(p => new LoaderInfo.Book { FullFileName = p, bookLine = BookLine(new FileRec(p)) }).ToList();
            info.count = added.Count;
            info.firstSelected = added.FirstOrDefault();
            var fav = new InpXml(file, false);
            if (fav.Available)
            {
                fav.Addfile(added.Select(b => b.bookLine).ToList(), clear, -1);
                fav.IsFolder = this is FolderLoader;
                fav.Save();
                return info;
            }
            var history = new History(file);
            if (clear)
                history.RemoveRange(history.Items, false);
            foreach (var b in added)
                if (history.GetItem(b.FullFileName, false) == null)
                    history.add(b.FullFileName, b.bookLine);
            history.Save();
            return info;
        }

        /// <summary>
        /// An index line for a book file: the file's name, type, folder and size, and from an FB2
        /// book its title, authors, genres, series and language; other books are titled by their
        /// file name.
        /// </summary>
        public static string BookLine(FileRec rec)
        {
            string line = "";
            string path = rec.bookName ?? rec.fullName;
            // a zip of one book is keyed by the book in it, the path FileRec reads it by
            string key = rec.IsNested ? path : rec.fullName;
            RecordBase.WriteToLine(ref line, desc.title, sys.GetFileNameWithoutExtension(path));
            RecordBase.WriteToLine(ref line, desc.fileName, sys.GetFileNameWithoutExtension(key));
            RecordBase.WriteToLine(ref line, desc.size, rec.Size.ToString());
            RecordBase.WriteToLine(ref line, desc.ext, sys.TrimPoint(sys.GetExtension(path)));
            RecordBase.WriteToLine(ref line, desc.Folder, sys.GetDirectoryName(key));
            if (!rec.IsFB2)
                return line;
            var fb2 = new FB2File();
            try
            {
                fb2.Load(XDocument.Load(rec.bookStream), true);
            }
            catch
            {
                return line;
            }
            var info = fb2.TitleInfo;
            if (info == null)
                return line;
            string title = info.BookTitle?.Text;
            if (!string.IsNullOrWhiteSpace(title))
                RecordBase.WriteToLine(ref line, desc.title, title.Trim());
            RecordBase.WriteToLine(ref line, desc.author, string.Concat(info.Authors.Select(a => string.Join(",", new[] { a.LastName, a.FirstName, a.MiddleName }.Select(t => t?.Text?.Trim())) + ":")));
            RecordBase.WriteToLine(ref line, desc.genre, string.Concat(info.Genres.Select(g => g.Genre + ":")));
            var seq = info.Sequences.FirstOrDefault();
            RecordBase.WriteToLine(ref line, desc.seria, seq?.Name);
            RecordBase.WriteToLine(ref line, desc.seriaNum, seq?.Number?.ToString());
            RecordBase.WriteToLine(ref line, desc.lang, info.Language);
            return line;
        }
    }

    /// <summary>Adds the chosen files.</summary>
    public class FileLoader : BaseLoader
    {
        public FileLoader(string file, string catalog, bool clear) : base(file, catalog, clear) { }

        protected override string[] choose(string caption)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Multiselect = true, InitialDirectory = catalog, Title = caption ?? "Добавить файлы" };
            return dlg.ShowDialog() == true ? dlg.FileNames : null;
        }

        protected override string folder(string[] chosen) => Path.GetDirectoryName(chosen[0]);

        protected override IEnumerable<string> books(string[] chosen) => chosen;
    }

    /// <summary>Adds every file of the chosen folder and of its subfolders.</summary>
    public class FolderLoader : BaseLoader
    {
        public FolderLoader(string file, string catalog, bool clear) : base(file, catalog, clear) { }

        protected override string[] choose(string caption)
        {
            var dlg = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = catalog, Title = caption ?? "Добавить папку" };
            return dlg.ShowDialog() == true ? new[] { dlg.FolderName } : null;
        }

        protected override string folder(string[] chosen) => chosen[0];

        protected override IEnumerable<string> books(string[] chosen) =>
            Directory.GetFiles(chosen[0], "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
    }
}
