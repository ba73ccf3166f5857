/*
 * Holds the flat list of records for the top of a folder tree and passes queries up and down that
 * tree. Upward queries, including IsEditMode, go through ParentListener, so it must be set before
 * they are used. Loading, sorting and the edited-order pass each build a new collection and assign
 * it through the RecordList setter, which calls SetProperty. Status counts and the full record set
 * are gathered from children by QueryChild messages. saveAnno writes each record's annotation data
 * into a zip archive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Windows.Controls;
using Base;

namespace Editor
{
    public class RootFolder : FileFolder
    {
        private ObservableCollection<Record> _RecordList;

        /// <summary>
        /// Callers replace the whole collection rather than reorder it in place, so each change
        /// goes through SetProperty.
        /// </summary>
        public ObservableCollection<Record> RecordList { get => _RecordList; set { _RecordList = value; SetProperty(nameof(RecordList)); } }
        public override string LocalPath => "";
        public override string RootPath => Folder;
        public override string Filter => _Filter;
        private string _Filter;
        private bool _IsStopped;

        public override bool IsStopped { get => _IsStopped; set => _IsStopped = value; }
        /// <summary>
        /// The listener's result is cast straight to bool, so it must return a boxed bool for this
        /// message.
        /// </summary>
        public override bool IsEditMode => (bool)ParentListener(this, Msg.IsEditMode, null);
        public int TotalBooks { get; set; }
        public int InitBooks { get; set; }
        public int ErrorBooks { get; set; }
        public Func<BaseFolder, Msg, object, object> ParentListener;

        public RootFolder(BaseFolder parent, string folder, string filter) : base(parent, folder) { _Filter = filter; }

        public override void init()
        {
            base.init();
            loadRecordList(null);
        }

        /// <summary>
        /// A BaseFolder argument limits the list to that folder's own records. Anything else, null
        /// included, collects every record in the tree through Msg.allRecord.
        /// </summary>
        public void loadRecordList(object param)
        {
            if (param is BaseFolder r)
                RecordList = new ObservableCollection<Record>(r.recordList);
            else
            {
                List<Record> tmplist = new List<Record>();
                QueryChild(Msg.allRecord, tmplist);
                RecordList = new ObservableCollection<Record>(tmplist);
            }
        }

        public override object QueryParent(BaseFolder folder, Msg msg, object param = null) => ParentListener(folder, msg, param);

        public override void QueryChild(Msg msg, object param = null, object param1 = null)
        {
            // Children fill one fresh counter object. The three totals are copied from it and
            // announced in a single SetProperty call.
            if (msg == Msg.infoStatus)
            {
                infoRecordsStatus info = new infoRecordsStatus();
                base.QueryChild(msg, info);
                TotalBooks = info.total;
                InitBooks = info.init;
                ErrorBooks = info.error;
                SetProperty(nameof(TotalBooks), nameof(InitBooks), nameof(ErrorBooks));
            }
            else if (msg == Msg.tryselect)
            {
                var param_ = param?.ToString();
                if (param_ != null)
                {
                    // Matches the whole file name without regard to case, and only within the
                    // current RecordList. Only the first match is sent upward, and no match sends
                    // nothing.
                    Record frecord = RecordList.FirstOrDefault(rec => string.Compare(param_, rec.FullFileName, true) == 0);
                    if (frecord != null) QueryParent(this, Msg.tryselect, frecord);
                }
            }
            else base.QueryChild(msg, param, param1);
        }

        internal void syncAnno(Dictionary<string, ZipArchiveEntry> annoDict)
        {
            foreach (var rec in RecordList)
                rec.TryAnno(annoDict);
        }

        public bool sort(DataGridColumn column)
        {
            int sortidx = -1;
            // sortidx stays -1 when SortMemberPath is not a name in desc, because the parse
            // failure is swallowed.
            try { sortidx = (int)Enum.Parse(typeof(Base.desc), column.SortMemberPath); } catch { }
            void sortArranger(GenericSort comparer)
            {
                // OrderBy keeps records with equal keys in their current order. resetDirection
                // runs only after the sorted list has been built.
                RecordList = new ObservableCollection<Record>(RecordList.OrderBy(rec => rec, comparer));
                comparer.resetDirection();
            }
            void prepare(int sort, int sort_1, int sortdigit)
            {
                foreach (Record rec in RecordList) rec.prepareSort(sort, sort_1, sortdigit);
            }
            // Each case prepares every record with up to three key indexes, where -1 means no key,
            // and then picks the comparer mode that reads them. For "size", author and title come
            // first, and the size index goes in the last slot. A path not listed here leaves the
            // order unchanged, yet the method still returns true.
            switch (column.SortMemberPath)
            {
                case "file":
                    prepare(sortidx, -1, sortidx);
                    sortArranger(new GenericSort(column, sortMode.num_str));
                    break;
                case "author":
                    prepare(sortidx, (int)desc.title, -1);
                    sortArranger(new GenericSort(column, sortMode.str2));
                    break;
                case "seria":
                    prepare(sortidx, -1, (int)desc.seriaNum);
                    sortArranger(new GenericSort(column, sortMode.str_num));
                    break;
                case "size":
                    prepare((int)desc.author, (int)desc.title, sortidx);
                    sortArranger(new GenericSort(column, sortMode.num_str2));
                    break;
                case "folder":
                    prepare(sortidx, (int)desc.fileName, (int)desc.fileName);
                    sortArranger(new GenericSort(column, sortMode.str_num_str2));
                    break;
                case "rating":
                case "date":
                case "lang":
                case "title":
                case "genre":
                case "publisher":
                case "del":
                case "ext":
                    prepare(sortidx, (int)desc.author, -1);
                    sortArranger(new GenericSort(column, sortMode.num_str2));
                    break;
            }
            return true;
        }

        internal void SortEdited()
        {
            RecordList = new ObservableCollection<Record>(RecordList.OrderBy(rec => rec, new EditedSort()));
        }

        internal void saveAnno(ZipArchive arc)
        {
            // Every record of the tree, not RecordList, which a selected folder cuts down.
            List<Record> all = new List<Record>();
            QueryChild(Msg.allRecord, all);
            foreach (var rec in all)
            {
                if (rec.HasAnno)
                {
                    // A record directly under this root gets the entry name "\name", because
                    // LocalPath here is empty.
                    var path = rec.Parent.LocalPath + @"\" + rec.FileName;
                    var alldata = rec.annoData;
                    if (alldata != null)
                    {
                        // A failure to create or fill one entry is swallowed, so the loop
                        // continues with the remaining records.
                        try
                        {
                            using (var entrystream = arc.CreateEntry(path).Open())
                            {
                                alldata.CopyTo(entrystream);
                            }
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
