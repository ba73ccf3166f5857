/*
 * Builds and serves the author tree for a record collection. The constructor groups records into
 * author nodes: either all under one owner node, or keyed by each record's Authors string in a
 * sorted map. It then builds each node's children and a flat book order list. StartCollection
 * fills an observable list for display. QueryModel lets items insert or remove rows in that list,
 * or forward history requests to the outer model. Lookups search either the author nodes or the
 * visible list. Clear empties the map and, on the UI context, the visible list and the nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace LightLib
{
    public class AuthorsCollection : IModelAction, INotifyPropertyChanged
    {
        public IModelAction? model
        {
            get { return modelAction; }
            set { modelAction = value; }
        }
        IModelAction? modelAction;
        SortedDictionary<string, AuthorTree.AuthorItem>? GetAuthorMap() { return this.authorMap; }
        void SetAuthorMap(SortedDictionary<string, AuthorTree.AuthorItem>? map) { this.authorMap = map; }

        SortedDictionary<string, AuthorTree.AuthorItem>? authorMap;
        ObservableCollection<BaseItem>? authorItems;
        public ObservableCollection<BaseItem>? authorItemsList
        {
            get { return authorItems; }
            // The setter goes through SetProperty, which raises PropertyChanged, named by a
            // string-table value, only when the instance actually changes.
            set { this.SetProperty(ref authorItems, value, StringDecoder.StringTable.eeVlRkjkjF(unchecked(-(-75652763)) ^ 75657161)); }
        }

        List<BaseItem>? booksOrder;
        public List<BaseItem>? booksOrderList
        {
            get { return booksOrder; }
            set { booksOrder = value; }
        }

        internal List<AuthorTree.AuthorItem>? GetAuthorNodes() { return this.authorNodes; }
        internal void SetAuthorNodes(List<AuthorTree.AuthorItem>? nodes) { this.authorNodes = nodes; }

        List<AuthorTree.AuthorItem>? authorNodes;
        string? bookIdName;
        public string? BookIdName
        {
            get { return bookIdName; }
            set { bookIdName = value; }

        }

        int authorsCount;
        public int AuthorsCount
        {
            get { return authorsCount; }
            set { authorsCount = value; }
        }

        /// <summary>
        /// Counts distinct names across all author nodes, so a name shared by several co-author
        /// sets counts once. Nodes [A,B] and [B,C] give 3. The author nodes must already be set.
        /// </summary>
        void CountAuthors()
        {
            var sw = Stopwatch.StartNew();
            var editors = new HashSet<string>();
            foreach (var ws in this.GetAuthorNodes())
            {
                foreach (var ed in ws.AuthorsList)
                    editors.Add(ed);
            }
            MainModel.AddProcessLine(sw);
            this.AuthorsCount = editors.Count;
        }
        string? configNameValue;
        public string? configName
        {
            get { return configNameValue; }
            set { configNameValue = value; }
        }


        internal AuthorTree.AuthorItem? GetRootAuthor() { return this.rootAuthor; }
        internal void SetRootAuthor(AuthorTree.AuthorItem? author) { this.rootAuthor = author; }

        AuthorTree.AuthorItem? rootAuthor;
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public AuthorsCollection()
        {
        }


        public AuthorsCollection(RecordCollection rc, string? owner = null)
        {
            this.PropertyChanged = delegate (object a, PropertyChangedEventArgs b) { };
            this.SetAuthorMap(new SortedDictionary<string, AuthorTree.AuthorItem>());
            SettingsStore.AppSettings.SetRevision(0);
            this.SetRootAuthor(null);
            // With an owner, every record goes to one single-author node, which is also the only
            // map entry. Without one, AddToAuthor splits records by their Authors string.
            if (owner != null)
            {
                var s = new string[] { owner };
                this.SetRootAuthor(new AuthorTree.AuthorItem());
                this.GetRootAuthor().Initialize(s, true, this, this);
                this.GetAuthorMap().Add(owner, this.GetRootAuthor());
            }

            
            var isShowCopies = SettingsStore.AppSettings.IsShowCopies;

            var swPerformLibrary = Stopwatch.StartNew();
            foreach (var rec in rc.recordList)
            {
                // Records with IsDuplicate above zero are skipped unless the setting to show
                // copies is on.
                if (isShowCopies || rec.IsDuplicate <= 0)
                {
                    if (this.GetRootAuthor() != null)
                        this.GetRootAuthor().AddRecord(rec);
                    else
                        this.AddToAuthor(rec);
                    // Returning here when the application closes leaves the author nodes and
                    // booksOrderList unset.
                    if (MainModel.IsClosing)
                        return;
                }
            }
            // Nodes are taken in the sorted map's key order, which fixes the order of the authors
            // and of booksOrderList.
            this.SetAuthorNodes(this.GetAuthorMap().Values.ToList());
            this.CountAuthors();
            MainModel.AddProcessLine(swPerformLibrary);
            var swPerfomBookOrder = Stopwatch.StartNew();

            // The capacity equals the record count, since each kept record becomes at most one
            // book entry.
            this.booksOrderList = new List<BaseItem>(rc.recordList.Count);
            var seriesSetting = SettingsStore.AppSettings.ReadBool(StringDecoder.StringTable.eeVlRkjkjF(330303344 << 5 ^ 1979768692), null);
            // A missing setting means series grouping is on.
            bool isSeries = seriesSetting != null ? seriesSetting.GetValueOrDefault(true) : true;
            foreach (var ws in this.GetAuthorNodes())
            {
                if (MainModel.IsClosing)
                    return;
                ws.BuildItems(this.booksOrderList, isSeries);
            }
            MainModel.AddProcessLine(swPerfomBookOrder);
        }

        public void StartCollection()
        {
            ObservableCollection<BaseItem>? newAuthorItemsList = null;
            // The observable list is created through a synchronous Send on the UI context, before
            // the nodes add their rows to it.
            SettingsStore.AppSettings.UiContext.Send(
                delegate { newAuthorItemsList = new ObservableCollection<BaseItem>(); }, null);
            foreach (var ws in this.GetAuthorNodes())
            {
                ws.startCollection(newAuthorItemsList);
            }
            // A new list instance is built each time, so this assignment raises PropertyChanged.
            this.authorItemsList = newAuthorItemsList;
        }

        public void Clear()
        {
            this.GetAuthorMap()?.Clear();
            this.SetAuthorMap(null);

            if (this.authorItemsList == null) return;
            // ClearItems runs synchronously on the UI context because it modifies the observable
            // list.
            SettingsStore.AppSettings.UiContext.Send(this.ClearItems, null);
        }

        /// <summary>
        /// Passes the authors, series title and title to SelectionSet. The first element must equal
        /// an author item's header in the visible list.
        /// </summary>
        public BaseItem? FindItem(Record rec)
        {
            if (rec == null)
                return null;
            return this.SelectionSet(new string[] { rec.Authors, rec.SeriaTitle, rec.Title });
        }

        /// <summary>
        /// Returns the first non-null match, trying nodes in map order.
        /// </summary>
        public BaseItem? FindByKey(string key)
        {
            if (key == null) return null;
            foreach (var ws in this.GetAuthorNodes())
            {
                var itm = ws.FindBookByKey(key);
                if (itm != null)
                    return itm;
            }
            return null;
        }

        public BaseItem? FindByRecord(Record rec)
        {
            foreach (var ws in this.GetAuthorNodes())
            {
                var itm = ws.FindBookRecord(rec);
                if (itm != null)
                    return itm;
            }
            return null;
        }

        /// <summary>
        /// Only the first author of each node is compared, ignoring case. A co-author node [A,B]
        /// matches "A" but not "B".
        /// </summary>
        public BaseItem? FindAuthor(string name)
        {
            foreach (var ws in this.GetAuthorNodes())
            {
                if (string.Equals(ws.AuthorsList[0], name, StringComparison.OrdinalIgnoreCase))
                    return ws;
            }
            return null;
        }

        /// <summary>
        /// Only top-level entries of the visible list are checked.
        /// </summary>
        public BookItem? GetFirstBook()
        {
            foreach (var item in this.authorItemsList)
                if (item is BookItem)
                    return item as BookItem;
            return null;
        }

        /// <summary>
        /// Headers are compared with ==, so the match is case-sensitive. Any exception from the
        /// search, such as a null list or an empty array, yields null.
        /// </summary>
        public BaseItem? SelectionSet(string[] ms)
        {
            BaseItem? item = null;
            try
            {
                item = this.authorItemsList.FirstOrDefault<BaseItem>(item => item is AuthorTree.AuthorItem && item.Header == ms[0]);
            }
            catch (Exception)
            {
                return null;
            }
            if (item == null)
                return null;
            return item.SelectionsSet(ms);
        }

        /// <summary>
        /// The visible list is rebuilt after the expand state changes, so its rows reflect the new
        /// state.
        /// </summary>
        public void ExpandCollapse(bool expand)
        {
            foreach (var ws in this.authorItemsList)
                ws.ExpandCollapse(expand);
            this.StartCollection();
        }
        /// <summary>
        /// Returns null except for forwarded history requests. For addnew, the item in param[0] is
        /// inserted right after an anchor, and the new index is written to the ResultQuery in
        /// param[2]. With an instance anchor at index 4, the item goes to 5. With index 4 passed
        /// directly, it also goes to 5.
        /// </summary>
        public object? QueryModel(actType act, dataType data, params object?[] param)
        {
            BaseItem item;
            ResultQuery rezq;
            int n;
            switch (act)
            {
                case actType.addnew:
#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8604
                    item = param[0] as BaseItem;
                    rezq = param[2] as ResultQuery;
                    switch (data)
                    {
                        case dataType.instance:
                            n = this.authorItemsList.IndexOf(param[1] as BaseItem);
                            this.authorItemsList.Insert(n + 1, item);
                            rezq.value = n + 1;
                            break;
                        case dataType.index:
                            n = (int)param[1] + 1;
                            this.authorItemsList.Insert(n, item);
                            rezq.value = n;
                            break;
                    }
                    break;
                // For an index removal, param[1] rows directly after the item in param[0] are
                // removed. With the item at 2 and a count of 3, position 3 is removed three times.
                case actType.remove:
                    if (data == dataType.index)
                    {
                        n = this.authorItemsList.IndexOf(param[0] as BaseItem);
                        var N = (int)param[1];

                        while (--N >= 0)
                            this.authorItemsList.RemoveAt(n + 1);

                    }
                    if (data == dataType.instance)
                        this.authorItemsList.Remove(param[0] as BaseItem);
                    break;
                case actType.Request:
                    if (data == dataType.historyItemRec)
                        return this.model.QueryModel(actType.Request, dataType.historyItemRec, param[0]);
                    if (data == dataType.historyItemPath)
                        return this.model.QueryModel(actType.Request, dataType.historyItemPath, param[0]);
                    break;
            }
            return null;
        }
        /// <summary>
        /// Returns true only when the value changed and the event was raised.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName)
        {
            if (!(global::System.Collections.Generic.EqualityComparer<T>.Default).Equals(field, value))
            {
                field = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
                else
                    return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records with the same Authors string share one node. The first such record creates it
        /// from its AuthorsList, with the single-author flag off.
        /// </summary>
        void AddToAuthor(Record record)
        {
            AuthorTree.AuthorItem auth;
            if (!this.GetAuthorMap().TryGetValue(record.Authors, out auth))
            {
                auth = new AuthorTree.AuthorItem();
                auth.Initialize(record.AuthorsList, false, this, this);
                this.GetAuthorMap().Add(record.Authors, auth);
            }
            auth.AddRecord(record);

        }

        /// <summary>
        /// Runs on the UI context: it empties the visible list, clears every node, then empties the
        /// node list.
        /// </summary>
        void ClearItems(object? state)
        {
            this.authorItemsList.Clear();
            foreach (var ws in this.GetAuthorNodes())
            {
                ws.Clear();
            }
            this.GetAuthorNodes().Clear();
        }

    }
}
