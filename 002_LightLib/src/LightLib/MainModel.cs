using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Base;
using MessageBus;
using SettingsStore;

namespace LightLib
{
    /// <summary>
    /// The library model: reads the chosen source (its INPX files, a favourite's lines, or the
    /// catalog folders of a source without INPX) into records, applies the selected filter and
    /// answers each tab with its collection. Runs on the caller's thread; InitProgress refreshes
    /// itself through the changed callback on each Update.
    /// </summary>
    public class MainModel : ILinker
    {
        public static MainModel instance;
        /// <summary>Set while the program closes; long builds stop when they see it.</summary>
        public static bool IsClosing;

        BaseData current;
        SourceData lastSource;
        FilterData filter;
        readonly RecordCollection allRecords = new RecordCollection();
        RecordCollection records = new RecordCollection();
        readonly Dictionary<dataType, LibCollection> tabs = new Dictionary<dataType, LibCollection>();
        bool isBusy, isCancelled;
        readonly Dictionary<string, string> catalogOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public MainModel()
        {
            instance = this;
            MessageRouter.Register(this);
        }

        /// <summary>A command among the application's resources (the mode bar's), or null.</summary>
        public object FindNode(string name) => Stat.MainLinker.GetCommand(name);

        public void CommandExecute(string name) => (FindNode(name) as LinkCommand)?.Execute();

        /// <summary>No part of the program keeps JSON data: nothing to load.</summary>
        public static void LoadJsonData(string path, bool startLib) { }

        /// <summary>Timing log of a build step.</summary>
        public static void AddProcessLine(Stopwatch sw)
        {
            Debug.WriteLine(new StackFrame(1).GetMethod()?.Name + ": " + sw.ElapsedMilliseconds + " ms");
        }

        public void MsgListener(Message msg)
        {
            switch (msg.action)
            {
                case actType.load:
                    switch (msg.data)
                    {
                        case dataType.sourceData:
                        case dataType.favoriteData:
                            Load(msg.param as BaseData, msg.param1 is bool f && f, false);
                            break;
                        case dataType.FavBooksDeleted:
                            Load(msg.param as BaseData, false, true);
                            break;
                        case dataType.filterData:
                            SetFilter(msg.param as FilterData, true);
                            break;
                        case dataType.LibCollection:
                            msg.result = msg.param is dataType.search ? new SearchResults.SearchCollection(records, msg.param1 ?? "") : GetTab((dataType)msg.param);
                            msg.Handled = true;
                            break;
                        case dataType.LibItem:
                            var item = msg.param as LibItem;
                            // The caller reads item.Authors on its next line; one built before is kept.
                            if (item != null && item.Authors == null) item.parent.Compose(item);
                            break;
                    }
                    break;
                case actType.unload:
                    switch (msg.data)
                    {
                        case dataType.sourceData:
                        case dataType.favoriteData:
                            current = null;
                            DropTabs();
                            allRecords.Clear();
                            records = new RecordCollection();
                            MessageRouter.SendMessage(actType.ShowViewer, dataType.none, null);
                            break;
                        case dataType.filterData:
                            SetFilter(null, true);
                            break;
                        case dataType.LibCollection:
                            if (msg.param is dataType t && tabs.TryGetValue(t, out var lib)) { lib.Clear(); tabs.Remove(t); }
                            break;
                        case dataType.LibItem:
                            (msg.param as LibItem)?.Clear();
                            break;
                    }
                    break;
                case actType.Request:
                    switch (msg.data)
                    {
                        case dataType.currentData: msg.result = current; msg.Handled = true; break;
                        case dataType.Model: msg.result = !isBusy; msg.Handled = true; break;
                        case dataType.IsBusy: msg.result = isBusy; msg.Handled = true; break;
                    }
                    break;
                case actType.CanExecute:
                    if (msg.data == dataType.IsShowCopies || msg.data == dataType.IsSeriesShow)
                        msg.result = !isBusy;
                    break;
                case actType.Execute:
                    // The tabs read these settings when they are built; ViewSourceModel reloads its tab.
                    if (msg.data == dataType.IsShowCopies)
                        AppSettings.IsShowCopies = !AppSettings.IsShowCopies;
                    if (msg.data == dataType.IsSeriesShow)
                    {
                        var key = StringDecoder.StringTable.eeVlRkjkjF(330303344 << 5 ^ 1979768692);
                        AppSettings.SetValue(key, !AppSettings.ReadBool(key, true).GetValueOrDefault(true));
                    }
                    if (msg.data == dataType.IsShowCopies || msg.data == dataType.IsSeriesShow)
                        DropTabs();
                    break;
            }
        }

        /// <summary>
        /// Makes data the current one; its records are read again unless it is the current one
        /// and unmodified. With canFilter the selected filter is asked for and applied.
        /// </summary>
        void Load(BaseData data, bool canFilter, bool force)
        {
            if (data == null) return;
            if (data is SourceData s) lastSource = s;
            // A favourite reads its catalogs through the source it was opened from.
            else if (lastSource != null) data.parentSourceData = lastSource;
            bool silent = data.IsSilentInit;
            if (force || data != current || data.IsModified)
            {
                isBusy = true;
                isCancelled = false;
                if (!silent)
                {
                    MessageRouter.SendMessage(actType.init, dataType.Model, true);
                    MessageRouter.SendMessage(actType.init, dataType.cancelAction, new Action<int>(n => isCancelled = true));
                    MessageRouter.SendMessage(actType.Update, dataType.Model, data.Caption);
                }
                try { Read(data, silent); }
                finally
                {
                    isBusy = false;
                    data.IsModified = false;
                    data.IsSilentInit = false;
                    if (!silent) MessageRouter.SendMessage(actType.init, dataType.Model, false);
                }
            }
            current = data;
            // A quiet rebuild keeps the filter and leaves the view to its caller; a load asks for
            // the selected filter when allowed.
            SetFilter(force ? filter : canFilter ? MessageRouter.SendMessage(actType.Request, dataType.filterData) as FilterData : null, !silent);
        }

        void Read(BaseData data, bool silent)
        {
            DropTabs();
            allRecords.Clear();
            catalogOf.Clear();
            if (data is FavoriteData fav)
            {
                // Its books lie where the library's own loading puts them: beside the source's INPX, else in its catalog.
                var near = fav.parentSourceData?.inpxList?.Select(Path.GetDirectoryName).FirstOrDefault() ?? fav.parentSourceData?.Catalog;
                foreach (var line in fav.xml.lines)
                    Add(line, fav.parentSourceData, near);
                return;
            }
            var inpx = data.inpxList ?? new List<string>();
            for (int i = 0; i < inpx.Count && !IsClosing && !isCancelled; i++)
            {
                if (!silent) MessageRouter.SendMessage(actType.Update, dataType.Model, i * 100.0 / inpx.Count);
                ReadInpx(inpx[i], data);
            }
            // Catalog folders give records of their own only where no INPX indexes them.
            if (inpx.Count == 0)
                foreach (var folder in data.catalogs ?? new List<string>())
                    ReadCatalog(folder);
        }

        /// <summary>An INPX: a zip of .inp files, one book per line (both layouts 001's reader knows).</summary>
        void ReadInpx(string path, BaseData data)
        {
            var inpx = new Editor.InpxLibrusec(path, ZipArchiveMode.Read);
            try
            {
                if (inpx.HasError) return;
                inpx.read();
                var near = Path.GetDirectoryName(path);
                foreach (var folder in inpx.LinesDict)
                    foreach (var l in folder.Value.Values)
                    {
                        // A 14-field line names no archive: it is the .inp entry's, as a .zip.
                        var line = l;
                        if (RecordBase.DescToString(line, desc.Folder).Trim() == "")
                            RecordBase.WriteToLine(ref line, desc.Folder, folder.Key);
                        Add(line, data, near);
                    }
            }
            finally { inpx.Close(); }
        }

        /// <summary>The books of a folder: loose files and the files of its zip archives.</summary>
        void ReadCatalog(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (IsClosing || isCancelled) return;
                var rel = file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar, '\\', '/');
                var ext = Path.GetExtension(file).ToLower();
                if (ext == ".inpx" || rel.Split(Path.DirectorySeparatorChar, '\\').Contains(Param.IgnoredFolderName)) continue;
                if (ext != Param.ArchiveExtension)
                {
                    using (var rec = new FileRec(file)) Add(BookLine(rec, rel, ""), null, folder);
                    continue;
                }
                using (var arc = ArchiveBase.OpenZipArchive(file, false))
                    if (arc != null)
                        foreach (var e in new[] { "" }.Concat(arc.getFolders().Select(d => d.Key)).SelectMany(arc.getFiles))
                            using (var rec = new FileRec(arc, e)) Add(BookLine(rec, e.Key, rel.Replace('/', '\\')), null, folder);
            }
        }

        /// <summary>The book's index line (read from it by BaseLoader), named by its path in the catalog.</summary>
        static string BookLine(FileRec rec, string name, string archive)
        {
            var line = BaseLoader.BookLine(rec);
            RecordBase.WriteToLine(ref line, desc.fileName, name.Substring(0, name.Length - Path.GetExtension(name).Length));
            RecordBase.WriteToLine(ref line, desc.ext, sys.TrimPoint(Path.GetExtension(name)));
            RecordBase.WriteToLine(ref line, desc.Folder, archive);
            return line;
        }

        /// <summary>
        /// The record's library folder: the source's catalog that holds its file, else near; none
        /// for a line that names its file in full (a favourite's book added from disk).
        /// </summary>
        void Add(string line, BaseData source, string near)
        {
            var rec = new Record(line);
            if (Path.IsPathRooted(rec.fileName)) rec.catalog = null;
            else if (!catalogOf.TryGetValue(rec.fileName, out rec.catalog))
                catalogOf[rec.fileName] = rec.catalog = source?.catalogs?.FirstOrDefault(c => !string.IsNullOrEmpty(c) && File.Exists(Path.Combine(c, rec.fileName))) ?? near;
            allRecords.Add(rec);
        }

        void SetFilter(FilterData data, bool show)
        {
            filter = data;
            if (filter != null) filter.parentSourceData = current?.parentSourceData;
            DropTabs();
            var langs = Languages(filter?.Language);
            var genres = filter == null || filter.Genre == "" || filter.Genre == "#NULL" ? null
                : new HashSet<string>(filter.Genre.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()));
            records = new RecordCollection();
            foreach (var rec in allRecords.recordList)
                if ((langs == null || langs.Contains(rec.Language)) && (genres == null || (rec.Genres?.array.Any(g => genres.Contains(g.Title)) ?? false)))
                    records.Add(rec);
            if (current != null && show) MessageRouter.SendMessage(actType.ShowViewer, dataType.none, current);
        }

        /// <summary>
        /// The languages of a filter: "JC" and the ticked names one after another; "JO" (all),
        /// "JK" (none ticked) or nothing leave the language free.
        /// </summary>
        internal static HashSet<string> Languages(string code)
        {
            if (code == null || !code.StartsWith("JC")) return null;
            var known = Properties.Resources.LanguagesList.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).OrderByDescending(l => l.Length).ToList();
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i < code.Length;)
            {
                var k = known.FirstOrDefault(l => l != "" && string.CompareOrdinal(code, i, l, 0, l.Length) == 0);
                if (k == null) { i++; continue; }
                set.Add(k);
                i += k.Length;
            }
            return set;
        }

        LibCollection GetTab(dataType type)
        {
            if (tabs.TryGetValue(type, out var old)) old.Clear();
            var lib = type == dataType.genre ? new GenreGroups.GenreLibCollection(type, records) : new LibCollection(type, records);
            tabs[type] = lib;
            return lib;
        }

        void DropTabs()
        {
            foreach (var lib in tabs.Values) lib.Clear();
            tabs.Clear();
        }
    }
}
