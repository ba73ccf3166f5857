/*
 * Presents a zip archive as a folder of book records and sub folders, and writes per-folder index
 * archives back into it. The ArchiveBase constructor fills records from an archive that is already
 * open, while init and initRecords open a ZipAlt on FullPath, read through it and then dispose it.
 * getStream and Size also read through Alt, so they depend on it being open at the time.
 * CreateLocalIndex runs on a worker task behind a modal progress window. For each of three index
 * names it builds an in-memory zip with getInpxData, swaps it into the archive with DotNetZip,
 * then saves the whole archive.
 */
using Base;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Editor
{
    public class ZipFolder : BaseFolder
    {
        /// <summary>
        /// The trailing backslash is removed so that LocalPath can serve as a prefix:
        /// CreateLocalIndex cuts it off a sub folder's path and appends "\\" itself.
        /// </summary>
        public override string LocalPath { get => base.LocalPath.TrimEnd('\\'); }
        public override ZipFolder ParentZipFolder { get => this; }

        public ZipFolder(BaseFolder parent, string folder) : base(parent, folder)
        { }

        internal ArchiveBase Arc { get; set; }

        public ZipFolder(FileFolder parent, ArchiveBase arc) : base(parent, sys.GetFileName(arc.archiveFileName))
        {
            Arc = arc;

            // Each entry becomes a Record holding its size and, for nested entries, its extension.
            // The FileRec is disposed as soon as those values are copied.
            var files = arc.getFiles("");
            Record rec = null;
            foreach (var en in files)
            {
                var frec = new FileRec(arc, en);
                rec = new Record
                {
                    Parent = this,
                    IsNested = frec.IsNested,
                    FullFileName = frec.fullName
                };
                rec.bookWriter(desc.size, frec.Size.ToString());
                if (frec.IsNested)
                    rec.bookWriter(desc.ext, sys.TrimPoint(frec.bookExt));

                recordList.Add(rec);
                frec.Dispose();
            }

            base.init();

            // Folders whose key starts with config.IndexDirName are kept out of the folder tree.
            var fld = arc.getFolders().Where(en => !en.Key.StartsWith(config.IndexDirName)).ToList();
            // The loop ends only when fld is empty, and nothing here removes items, so each
            // ZipSubFolder constructor has to take its own entries out of the shared list.
            while (fld.Count > 0)
                FoldersList.Add(new ZipSubFolder(this, fld));
        }

        public override void init()
        {
            try
            {
                Alt = ZipAlt.getZipAlt(FullPath, false);
                if (Alt.HasError)
                    throw new Exception(Alt.ErrorMessage);

                var fs = Alt.getFiles("").ToList();
                foreach (var f in fs)
                    recordList.Add(new Record { Parent = this, FileName = f });

                var ds = Alt.getFolders().ToList();
                while (ds.Count > 0)
                    FoldersList.Add(new ZipSubFolder(this, ds));
            }
            catch (Exception e)
            {
                // An unreadable archive is recorded in HasError and ErrorMessage rather than
                // thrown. The return skips base.init, so a failed folder never gets its base
                // setup.
                HasError = true;
                ErrorMessage = e.Message;
                return;
            }
            Alt?.Dispose();
            base.init();
        }

        public override void initRecords(bool IsInstance)
        {
            // Alt is reopened on every call. If it can't be opened, the records are left unread
            // and no error is raised.
            Alt = ZipAlt.getZipAlt(FullPath, false);
            if (Alt == null || Alt.HasError)
            {
                Alt?.Dispose();
                return;
            }
            base.initRecords(IsInstance);
            Alt.Dispose();
        }
        public ZipAlt Alt { get; set; }
        /// <summary>
        /// Returns null when Alt has never been assigned.
        /// </summary>
        public override Stream getStream(string file) => Alt?.getStream(file);

        public override int Size(Stream st, string file)
        {
            long? size = Alt?.getEntrySize(file);
            return (int)size;
        }

        internal override Stream rawData(string fileName)
        {
            Stream data = null;
            // Opens its own archive instead of using Alt, so it doesn't depend on Alt being open.
            // It returns null when the archive can't be opened or the entry isn't found.
            var arc = ArchiveBase.OpenArchive(FullPath, null);
            if (arc != null)
            {
                data = arc.FindEntry(fileName)?.GetMemStream();
                arc.Dispose(false);
            }
            return data;
        }

        public override void CreateLocalIndex(BaseFolder sub = null)
        {
            var folder = sub == null ? this : sub;
            // This gives the sub folder's path relative to the archive, with separators trimmed:
            // for a sub folder at <zip>\fb2 it is fb2, and for the archive itself it is empty, so
            // fullPath is then just LocalPath.
            var entryRootPath = sys.TrimSeparator(folder.LocalPath.Substring(LocalPath.Length));
            var fullPath = sys.TrimSeparator(LocalPath + "\\" + entryRootPath);

            var w = QueryParent(this, Msg.getWindow, null) as Window;

            var pw = new LocalProgressWindow(w);
            pw.Title = sys.GetFileName(folder.LocalPath);
            var HasError = false;

            // The work runs on a worker task while pw.ShowDialog below blocks this thread in a
            // modal loop. UI updates from the task go through config.context.Send, which that loop
            // dispatches.
            Task.Run(() =>
            {
                try
                {
                    pw.Message("Start");

                    using (var rootZipIonic = new Ionic.Zip.ZipFile(FullPath))
                    {
                        // Throws the exception from getInpxData, so a failed index, like a null
                        // result from AddEntry, aborts the whole save before any entry removed
                        // here is written, and the error is shown.
                        Func<string, Exception> editZip = (datazip) =>
                        {
                            // если какие-то предыдущие данные создавались во время правки в программе и затем - записывались, 
                            // то синхронизация файла-индекса в Архиве и отдельного файла индекса в каталоге не произойдет - т.к. старое содержимое
                            // файла-индекса не будет удалено. Поэтому удаляем при каждой записи новый файл.
                            rootZipIonic.Entries
                                .Where(en => string.Compare(en.CorrectName(), sys.TrimSeparator(entryRootPath + datazip), true) == 0)
                                .ToList().ForEach(en => { rootZipIonic.RemoveEntry(en); });

                            // The source index is read from RootPath plus the index name and is
                            // limited to entries under fullPath.
                            var sor = getInpxData(RootPath + datazip, fullPath);
                            if (sor is Exception er)
                            {
                                throw er;
                            }
                            var file = sor as Stream;
                            var en1 = rootZipIonic.AddEntry(sys.TrimSeparator(entryRootPath + datazip), file);

                            if (en1 == null)
                                throw new Exception("error - " + datazip);

                            pw.Message("OK - " + sys.TrimSeparator(datazip));
                            return null;
                        };

                        // The three indexes are written in this fixed order. A throw from any of
                        // them skips the rest and the Save, so the archive on disk is left
                        // unchanged.
                        editZip(config.bookZip);
                        editZip(config.editZip);
                        editZip(config.annoZip);

                        pw.Message("Try Finish...");
                        // The snapshot is taken after the edits so that IndexOf can map the entry
                        // being saved to its position among all entries.
                        var entryList = rootZipIonic.Entries.ToList();
                        rootZipIonic.SaveProgress += (sender, e) =>
                        {
                            var progress = entryList.IndexOf(e.CurrentEntry);
                            // Index 0 and entries missing from the snapshot (-1) leave the bar as
                            // it is.
                            if (0 < progress)
                            {
                                // Integer percent: entry 50 of 200 gives 100 * 50 / 200 = 25.
                                var value = 100 * progress / entryList.Count;
                                config.context.Send((c) => { pw.Progress = value; }, null);
                            }
                        };
                        rootZipIonic?.Save();
                        rootZipIonic?.Dispose();
                    }
                }
                catch (Exception e1)
                {
                    pw.Message("");
                    pw.Message("Error IONIC: " + e1.Message);
                    MessageBox.Show("Не удалось создать локальные индексы. Ошибка:\r\n" + e1.Message + "\r\n" +
                        "Возможно не хватает памяти для завершения операции.", "Ошибка при сохранении индексов");
                    HasError = true;
                }

                // The success lines are shown only when no exception was caught above.
                if (!HasError)
                {
                    pw.Message("");
                    pw.Message("ОК - индексы успешно созданы");
                    pw.Message("Расположение: файл - \"" + LocalPath + "\"");
                    if (!string.IsNullOrWhiteSpace(entryRootPath))
                        pw.Message("Расположение: каталог - \"" + entryRootPath + "\"");
                    config.DoEvents();
                }

                // This runs after both success and failure. CanClose is set before Close so the
                // window lets itself be closed.
                config.context.Send((c) =>
                {
                    pw.CanClose = true;
                    pw.Close();
                }, null);

            });
            pw.ShowDialog();
        }

        /// <summary>
        /// Returns either a MemoryStream holding a zip or the caught Exception. The caller tells
        /// them apart by type.
        /// </summary>
        object getInpxData(string inpxname, string fullPath)
        {
            try
            {
                var file = new Inpx(inpxname, ZipArchiveMode.Read);
                if (file.HasError)
                    throw new Exception(file.ErrorMessage);

                List<ZipArchiveEntry> entries = new List<ZipArchiveEntry>();
                foreach (var en in file.entriesDict.ToList())
                {
                    // Entries are selected by a case-insensitive prefix match of the dictionary
                    // key against fullPath.
                    if (en.Key.StartsWith(fullPath, StringComparison.OrdinalIgnoreCase))
                        entries.Add(en.Value);
                }

                var data = new MemoryStream();
                // leaveOpen is true, so disposing file1 writes the finished archive into data
                // without closing it. Position is then reset so that AddEntry reads from the
                // start.
                var file1 = new ZipArchive(data, ZipArchiveMode.Update, true);
                foreach (var entry in entries)
                {
                    // Entries with an empty Name are directory entries and carry no data.
                    if (entry.Name == "")
                        continue;

                    // The new key is the entry name with the fullPath prefix cut off, so the
                    // copied entries sit relative to the folder being indexed.
                    var ekey = sys.TrimSeparator(entry.CorrectName().Substring(fullPath.Length));
                    var newEntry = file1.CreateEntry(ekey);
                    using (var stream = entry.Open())
                        using (var merge = newEntry.Open())
                            stream.CopyTo(merge);
                }
                file.Close();
                file1.Dispose();
                data.Position = 0;
                return data;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
