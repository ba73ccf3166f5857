using Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Editor
{
    /// <summary>
    /// Messages of the folder tree: QueryChild sends them down to every folder, QueryParent up to
    /// the root, whose ParentListener (the model, then the view) answers them.
    /// </summary>
    public enum Msg
    {
        IsEditMode, allRecord, infoStatus, tryselect, getWindow, IsBusy, initSelfRecord, initRecord,
        progress, updateDataGrid, findNotUsed, findNew, IsExists, Clear, beginInitRecord
    }

    /// <summary>What GenericSort compares: strings, numbers, or a number then strings.</summary>
    public enum sortMode
    {
        str, str2, num_str, str_num, num_str2, str_num_str2
    }

    /// <summary>The values an EditControl shows and edits: the book's and the override.</summary>
    public interface IEditor
    {
        string getBookValue(desc id);
        string getValue(desc id);
        void setValue(desc id, string value);
    }

    public static class ZipEntryExt
    {
        /// <summary>The entry's name with '\' as separator, as System.IO.Compression entries give it.</summary>
        public static string CorrectName(this Ionic.Zip.ZipEntry entry) => entry.FileName.Replace('/', '\\');
    }

    /// <summary>
    /// A folder of the catalogue: a disk folder, a zip or a folder inside a zip. It holds its books
    /// (recordList) and subfolders (FoldersList). LocalPath, the path below the catalogue folder,
    /// names the folder's lines in the index archives ("sub\data.inp").
    /// </summary>
    public class BaseFolder : INotifyPropertyChanged
    {
        bool isSelected;

        public BaseFolder Parent { get; set; }
        public string Folder { get; set; }
        public List<BaseFolder> FoldersList { get; } = new List<BaseFolder>();
        public List<Record> recordList { get; } = new List<Record>();
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>Every book of the folder and its subfolders is read (set by Msg.infoStatus).</summary>
        public bool IsCompleted { get; set; }
        public bool IsSelected { get => isSelected; set { isSelected = value; SetProperty(nameof(IsSelected)); } }

        public BaseFolder() { }

        public BaseFolder(BaseFolder parent, string folder)
        {
            Parent = parent;
            Folder = folder;
        }

        public string FullPath => Parent == null ? Folder : Path.Combine(Parent.FullPath, Folder);
        public virtual string LocalPath => sys.CombinePath(Parent?.LocalPath, Folder);
        public virtual string RootPath => Parent?.RootPath;
        public virtual string Filter => Parent?.Filter;
        public virtual bool IsStopped { get => Parent?.IsStopped ?? false; set { if (Parent != null) Parent.IsStopped = value; } }
        public virtual bool IsEditMode => Parent?.IsEditMode ?? false;
        public virtual ZipFolder ParentZipFolder => null;
        /// <summary>The folder's path inside its zip; "" outside a zip and for the zip itself.</summary>
        public virtual string ZipSubPath => "";

        /// <summary>Called once a folder has listed its books: the model counts them.</summary>
        public virtual void init()
        {
            QueryParent(this, Msg.initRecord);
        }

        public virtual void _init() { }

        /// <summary>
        /// Reads the books not read yet, this folder's first, then its subfolders'; a stop request
        /// (IsStopped) ends the walk.
        /// </summary>
        public virtual void initRecords(bool IsInstance)
        {
            if (recordList.Any(r => r.Status == recordStatus.none))
            {
                QueryParent(this, Msg.beginInitRecord);
                foreach (var rec in recordList.Where(r => r.Status == recordStatus.none))
                {
                    if (IsStopped)
                        return;
                    rec.read();
                    QueryParent(this, Msg.progress, 1);
                }
                QueryParent(this, Msg.initSelfRecord);
            }
            foreach (var folder in FoldersList)
            {
                if (IsStopped)
                    return;
                folder.initRecords(IsInstance);
            }
        }

        /// <summary>A file of the folder, read into memory, or null.</summary>
        internal virtual Stream rawData(string fileName) => null;

        /// <summary>A book of the folder, read into memory, or null.</summary>
        public virtual Stream getStream(string file)
        {
            try { return new MemoryStream(File.ReadAllBytes(Path.Combine(FullPath, file))); }
            catch { return null; }
        }

        public virtual int Size(Stream st, string file) => (int)(st?.Length ?? 0);

        /// <summary>Writes the folder's index into its zip (see ZipFolder); other folders have none.</summary>
        public virtual void CreateLocalIndex(BaseFolder sub = null) { }

        public virtual object QueryParent(BaseFolder folder, Msg msg, object param = null) => Parent?.QueryParent(folder, msg, param);

        /// <summary>
        /// Walks the tree: allRecord gathers the books into param (List&lt;Record&gt;); infoStatus adds
        /// the counts into param (infoRecordsStatus) and sets IsCompleted; findNotUsed takes each
        /// folder's entry off param1 (the unused entries of index param); findNew adds to param1 the
        /// folders that index param doesn't know; IsExists adds the folder whose LocalPath is param
        /// to param1; Clear empties the tree.
        /// </summary>
        public virtual void QueryChild(Msg msg, object param = null, object param1 = null)
        {
            switch (msg)
            {
                case Msg.allRecord:
                    (param as List<Record>)?.AddRange(recordList);
                    break;
                case Msg.infoStatus:
                    var info = new infoRecordsStatus
                    {
                        total = recordList.Count,
                        init = recordList.Count(r => r.Status != recordStatus.none),
                        error = recordList.Count(r => r.Status == recordStatus.processed)
                    };
                    foreach (var folder in FoldersList)
                        folder.QueryChild(msg, info);
                    IsCompleted = info.total == info.init;
                    if (param is infoRecordsStatus sum)
                    {
                        sum.total += info.total;
                        sum.init += info.init;
                        sum.error += info.error;
                    }
                    return;
                case Msg.findNotUsed:
                    (param as BaseInpx)?.TryUsedFolder(LocalPath, param1 as List<string>);
                    break;
                case Msg.findNew:
                    if ((param as BaseInpx)?.IsNewFolder(LocalPath) == true)
                        (param1 as List<BaseFolder>)?.Add(this);
                    break;
                case Msg.IsExists:
                    if (string.Compare(LocalPath, param as string, true) == 0)
                        (param1 as List<object>)?.Add(this);
                    break;
                case Msg.Clear:
                    recordList.Clear();
                    break;
            }
            foreach (var folder in FoldersList)
                folder.QueryChild(msg, param, param1);
            if (msg == Msg.Clear)
                FoldersList.Clear();
        }

        /// <summary>The folders from the root down to this one.</summary>
        public void FindParents(List<BaseFolder> list)
        {
            Parent?.FindParents(list);
            list.Add(this);
        }

        /// <summary>
        /// Joins the lines of an index with the books of the tree (see Record.TryInpx); then the
        /// root has the books counted again (Msg.initSelfRecord).
        /// </summary>
        public void syncInpx(BaseInpx inpx, initMode mode)
        {
            var lines = inpx?.readFolderLines(LocalPath);
            foreach (var rec in recordList)
                rec.TryInpx(lines, mode);
            foreach (var folder in FoldersList)
                folder.syncInpx(inpx, mode);
            if (Parent == null)
                QueryParent(this, Msg.initSelfRecord);
        }

        /// <summary>
        /// After syncInpx: a folder whose lines in the index name books that are gone has its
        /// lines written anew.
        /// </summary>
        public void updateSync(BaseInpx inpx, initMode mode)
        {
            var lines = inpx.readFolderLines(LocalPath);
            if (lines != null && lines.Keys.Except(recordList.Select(r => r.Key), StringComparer.OrdinalIgnoreCase).Any())
                inpx.save(LocalPath, folderLines(mode), mode);
            foreach (var folder in FoldersList)
                folder.updateSync(inpx, mode);
        }

        /// <summary>Writes the lines of every folder (see Record.getLine) into the index.</summary>
        public void writeToInpx(BaseInpx inpx, initMode mode)
        {
            inpx.save(LocalPath, folderLines(mode), mode);
            foreach (var folder in FoldersList)
                folder.writeToInpx(inpx, mode);
        }

        string folderLines(initMode mode)
        {
            var lines = new StringBuilder();
            foreach (var rec in recordList)
            {
                string line = rec.getLine(mode);
                if (line != null)
                    lines.Append(line).Append("\r\n");
            }
            return lines.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetProperty(params string[] props)
        {
            foreach (var prop in props)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public override string ToString() => Folder;
    }
}
