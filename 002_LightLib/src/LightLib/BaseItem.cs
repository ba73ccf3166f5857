/*
 * Models a tree of authors, series groups and books that is shown as a flat list of rows, with
 * parent and child links, expansion, a three-state check mark and property-change notices on each
 * node. startCollection lists the visible nodes in order and marks each listed node as loaded.
 * From then on, expanding a loaded node asks the model through Model.QueryModel to insert its
 * visible descendants after its last visible row, and collapsing asks it to remove them as one
 * counted block. Checking a node pushes the value down to every descendant, sending a Checked
 * message for each book, and then recomputes each ancestor's state on the way up. BookItem is the
 * leaf: it takes its display columns from its Record and never expands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Text;
using System.Windows;
using Base;
using SettingsStore;
using MessageBus;
using static SettingsStore.AppSettings;

namespace LightLib {
    /// <summary>
    /// A tree node that other items can derive from. It owns its childrenList and links back to its
    /// parent, and its row in the list appears only while every ancestor is expanded.
    /// </summary>
    public class BaseItem : INotifyPropertyChanged {
        #region private property
        private BaseItem _parent;
        private List<BaseItem> _children;
        private string _header;
        private readonly string _date;
        private readonly string _genresRus;
        private readonly string _language;
        private readonly string _size;
        private readonly string _rating;
        private readonly string _file;
        private readonly string _fileType;
        private readonly string _seria;
        private readonly string _seriaNum;
        /// <summary>
        /// BookItem reads Seria, SeriaNum and SeriaDigit from this object.
        /// </summary>
        public SeriaCollection seriaCollection;
        private readonly string _info;
        private readonly string _entryName;
        private readonly string _publisher;
        private string[] _authors;
        private bool _isSingleAuthor = false;
        private string _subAuthors = null;
        private readonly bool _isFB2;
        private readonly bool _isEPUB;
        private readonly bool _hasReader;
        #endregion

        #region public property
        public BaseItem parent { get => _parent; set => _parent = value;}
        public List<BaseItem> childrenList {get => _children; set => _children = value; }
        #region influence view
        public virtual string Header { get => _header; set {_header = value; } } // sorted 0
        public virtual string Date => _date; // sorted 1
        public virtual string GenresRus => _genresRus;
        public virtual string Language => _language;
        public virtual string Size => _size;
        public virtual string Rating => _rating;
        public virtual string File => _file;
        public virtual string FileType  => _fileType;
        public virtual string Seria => _seria;
        public virtual string SeriaNum => _seriaNum;
        public virtual string Info => _info;
        public virtual string entryName => _entryName;
        public virtual string Publisher => _publisher;
        public virtual string[] AuthorsList { get => _authors; set => _authors = value; }
        public virtual bool IsSingleAuthor { get => _isSingleAuthor; set => _isSingleAuthor = value; }
        public virtual string SubAuthorsList { get => _subAuthors; set => _subAuthors = value; }
        #endregion
        public virtual bool IsCaption => true;
        public virtual bool IsFB2 => _isFB2;
        public virtual bool IsEPUB => _isEPUB;
        public virtual bool HasReader => _hasReader;
        public virtual HistoryItem historyItem { get => _history; set { _history = value;} }
        #endregion
        private HistoryItem _history;
        private IModelAction _model;
        public IModelAction Model { get => _model; set => _model = value; }
        /// <summary>
        /// The indent of the row. It adds Space for each level below a root and one more Space for
        /// a book. For example, a book under a series under a root author gets 0 + Space + Space +
        /// Space.
        /// </summary>
        public double SpaceWidth {
            get {
                double width = 0;
                if (parent != null) {
                    width = parent.SpaceWidth + Space;
                }
                if (this is BookItem) { width += Space; }
                return width;
            }
        }
        private int _baseID;
        public int BaseID { get => _baseID; set => _baseID = value; }
        /// <summary>
        /// Walks upward from this node and writes headers into ms: slot 0 gets the author, slot 1
        /// the series and slot 2 the book. ms needs at least three elements, and slots with no
        /// matching node on the path keep their old values.
        /// </summary>
        public virtual void SelectionsGet(ref string[] ms) {
            if (this is BookItem) { ms[2] = Header; }
            if (this is SeriesTree.SeriesGroupItem) { ms[1] = Header; }
            if (this is AuthorTree.AuthorItem) { ms[0] = Header; }
            if (parent != null) { parent.SelectionsGet(ref ms); }
        }
        /// <summary>
        /// Replays a path saved by SelectionsGet and expands each node it passes. An author first
        /// looks for a series whose header equals ms[1], then for a direct book matching ms[2]. The
        /// method returns the deepest node it reaches, which is this node when nothing matches.
        /// </summary>
        public virtual BaseItem SelectionsSet(string[] ms) {
            IsExpanded = true;
            if (this is AuthorTree.AuthorItem) {
                // string.Equals here is an ordinal, case-sensitive match.
                BaseItem ss = childrenList.Find((item) =>
                                             {
                                                 return item is SeriesTree.SeriesGroupItem &&
                                                        string.Equals(item.Header, ms[1]);
                                             });
                if (ss != null) { return ss.SelectionsSet(ms); }

                BaseItem ee = childrenList.Find((item) => {return item is BookItem &&
                                                               string.Equals(item.Header, ms[2]);});
                if (ee != null) { return ee.SelectionsSet(ms); }
            }
            if (this is SeriesTree.SeriesGroupItem) {
                BaseItem ee = childrenList.Find((item) => {return item is BookItem &&
                                                               string.Equals(item.Header, ms[2]);});
                if (ee != null) { return ee.SelectionsSet(ms); }
            }
            return (this);
        }

        /// <summary>
        /// Depth-first search that compares each book's Record by reference. On a hit it expands
        /// the node that holds the book and that node's parent, then returns the book. It returns
        /// null when nothing matches.
        /// </summary>
        internal virtual BaseItem FindBookRecord(Record rec) {
            foreach (BaseItem item in childrenList) {
                if (item is BookItem) {
                    if ((item as BookItem).bookRecord != rec) { continue; }
                    if (parent != null) { parent.IsExpanded = true; }
                    IsExpanded = true;
                    return item;
                }
                else {
                    BaseItem fd = item.FindBookRecord(rec);
                    if (fd != null) { return fd; }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Works like FindBookRecord but matches the record's fullKey against a, ignoring case.
        /// </summary>
        internal BaseItem FindBookByKey(string a) {
            foreach (BaseItem item in childrenList) {
                if (item is BookItem) {
                    string str = (item as BookItem).bookRecord.fullKey;
                    if (string.Compare(a, str, true) != 0) { continue; }
                    if (parent != null) { parent.IsExpanded = true; }
                    IsExpanded = true;
                    return item;
                }
                else {
                    BaseItem fd = item.FindBookByKey(a);
                    if (fd != null) { return fd; }
                }
            }
            return null;
        }
        #region почему то стоит в середине?!
        private bool? _isChecked = false;
        /// <summary>
        /// Starts with a no-op handler, so the first subscriber is combined onto it.
        /// </summary>
        private event PropertyChangedEventHandler _propertyChanged = delegate { };
        #endregion
        #region constructors
        /// <summary>
        /// Each new item takes the current revision as its BaseID and moves the shared revision
        /// forward by one.
        /// </summary>
        public BaseItem() {
            childrenList = new List<BaseItem>();
            int r = AppSettings.GetRevision();
            AppSettings.SetRevision(r + 1);
            BaseID = r;
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Stays false until this item's rows are in the model. Until then, changing IsExpanded
        /// only flips the flag and raises the notice.
        /// </summary>
        private bool _CompleteLoad {get;set;}
        protected bool _IsExpanded;
        /// <summary>
        /// Set while a check state is being written as part of propagation. It keeps the IsChecked
        /// setter from propagating again and lets null through.
        /// </summary>
        private bool queryChecked;
        /// <summary>
        /// Appends rows in pre-order, and enters children only when this node is expanded. Children
        /// under a collapsed node are not marked loaded here; visualizeChildren marks them later.
        /// </summary>
        public virtual void startCollection(IList list) {
            list.Add(this);
            if (IsExpanded) {
                foreach (var ch in childrenList) {
                    ch.startCollection(list);
                }
            }
            _CompleteLoad = true;
        }
        /// <summary>
        /// Clears depth-first, so each descendant, BookItem included, can drop its own data before
        /// the list is emptied.
        /// </summary>
        public virtual void Clear() {
            foreach (var item in childrenList) {
                item.Clear();
            }
            childrenList.Clear();
        }
        #region ключи
        /// <summary>
        /// The first press collapses an expanded node and returns null, so the selection stays put.
        /// A press on a collapsed node moves to the parent, which is null at a root.
        /// </summary>
        public virtual BaseItem KeyLeft() {
            if (IsExpanded) {
                IsExpanded = false;
                return null;
            }
            return parent;
        }
        /// <summary>
        /// The first press expands and returns null. The next press moves to the first child, or
        /// returns null when there are no children.
        /// </summary>
        public virtual BaseItem KeyRight() {
            if (!IsExpanded) {
                IsExpanded = true;
                return null;
            }
            if (childrenList.Count > 0) { return childrenList.First(); }
            return null;
        }
        #endregion
        /// <summary>
        /// Hook that returns its input unchanged here. BookItem passes most of its text columns
        /// through it.
        /// </summary>
        public virtual string emptyOrstr(string str) => str;
        /// <summary>
        /// The last row this subtree shows: it follows the last child down while nodes are expanded
        /// and have children.
        /// </summary>
        public BaseItem getLastVisual() {
            if (IsExpanded && childrenList.Count > 0) {
                return childrenList.Last().getLastVisual();
            }
            return this;
        }
        /// <summary>
        /// Inserts the rows of the children one after another. The first child is placed after the
        /// instance root, and res.value returns the index that the next child is placed at. If a
        /// child expanded its own subtree, root becomes that subtree's last row and i is reset, so
        /// the next sibling is placed after that instance. For example, with children A (collapsed)
        /// and B (expanded, holding B1 and B2) and then C: A goes after this node, B goes by index,
        /// B then inserts B1 and B2, root becomes B2, and C goes after B2.
        /// </summary>
        public void visualizeChildren() {
            if (IsExpanded) {
                BaseItem root = this;
                int i = -1;
                ResultQuery res = new ResultQuery();
                foreach (BaseItem cur in childrenList) {
                    if (i == -1) {
                        Model.QueryModel(actType.addnew, dataType.instance, cur, root, res);
                    }
                    else {
                        Model.QueryModel(actType.addnew, dataType.index, cur, i, res);
                    }
                    i = (int)(res.value);
                    // The child's rows are now in the model, so its own expanding and collapsing
                    // change them from here on.
                    cur._CompleteLoad = true;
                    cur.visualizeChildren();
                    root = cur.getLastVisual();
                    if (cur != root) { i = -1; }
                }
            }
        }
        /// <summary>
        /// Counts the rows under this node and asks the model to remove that many, keyed on this
        /// item. It runs after _IsExpanded is already false, which is fine because the count reads
        /// only the children's flags.
        /// </summary>
        private void collapse() {
            int i = 0;
            countExpanded(ref i, true);
            Model.QueryModel(actType.remove, dataType.index, this, i);
        }

        /// <summary>
        /// Adds one for each child, plus the rows of that child's subtree when the child is
        /// expanded. For example, a collapsed A and an expanded B with two children give 1 + 2 + 1
        /// = 4.
        /// </summary>
        protected void countExpanded(ref int count, bool force = false) {
            foreach (BaseItem cur in childrenList) {
                if (cur.IsExpanded) { 
                    cur.countExpanded(ref count);
                }
                count++;
            }
        }
        /// <summary>
        /// The model changes only when SetProperty reports a change and the item is already loaded.
        /// </summary>
        public virtual bool IsExpanded {
            get => _IsExpanded;
            set {
                if (SetProperty(ref _IsExpanded, value, nameof(IsExpanded))) {
                    if (IsExpanded == true) {
                        if (_CompleteLoad) { visualizeChildren(); }
                    }
                    else {
                        if (_CompleteLoad) { collapse(); }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the flags of the whole subtree directly. It raises no notices and sends nothing to
        /// the model.
        /// </summary>
        public virtual void ExpandCollapse(bool expand) {
            _IsExpanded = expand;
            foreach (BaseItem item in childrenList) {
                item.ExpandCollapse(expand);
            }
        }
        #endregion

        /// <summary>
        /// Raising queryChecked first stops the IsChecked setter from starting another round of
        /// propagation. Each BookItem reached also sends a Checked message.
        /// </summary>
        protected virtual void VirtualChecked(bool value) {
            queryChecked = true;
            IsChecked = value;
            if (this is BookItem) { MessageRouter.SendMessage(actType.Checked, dataType.Book, this, null, null); }
            foreach (BaseItem item in childrenList) {
                item.VirtualChecked(value);
            }
            queryChecked = false;
        }
        /// <summary>
        /// Sets this node's state from its descendants, skipping duplicate-group subtrees, and then
        /// repeats up the ancestors. The three tests run in order, so the last true one wins: 1 of
        /// 3 checked gives null, 0 gives false, and 3 gives true. With no counted children, total
        /// and check are both 0, so the result is true.
        /// </summary>
        protected void QueryCheckedState() {
            int total = 0;
            int check = 0;
            foreach (BaseItem item in childrenList) {
                if (item is DuplicatesTree.DuplicatesGroupItem) { continue; }
                item.CountCheckedState(ref total, ref check);
            }
            queryChecked = true;
            if (total != check) { IsChecked = null; }
            if (check == 0) { IsChecked = false; }
            if (total == check) { IsChecked = true; }
            queryChecked = false;
            if (parent != null) { parent.QueryCheckedState(); }
        }

        /// <summary>
        /// Counts this node and its descendants. A null state counts toward total but not toward
        /// check.
        /// </summary>
        protected void CountCheckedState(ref int total, ref int check) {
            total++;
            if (IsChecked.HasValue) {
                if (IsChecked.Value) { check++; }
            }
            foreach (BaseItem item in childrenList) {
                if (item is DuplicatesTree.DuplicatesGroupItem) { continue; }
                item.CountCheckedState(ref total, ref check);
            }
        }
     
        /// <summary>
        /// Outside propagation, a null from a caller becomes false, so users can only check or
        /// uncheck. Only QueryCheckedState can set the mixed state.
        /// </summary>
        public bool? IsChecked {
            get => _isChecked;
            set {
                if ((value == null) && (queryChecked == false)) {
                    value = false;
                }
                if (SetProperty(ref _isChecked, value, nameof(IsChecked))) {
                    if (queryChecked == false) {
                        // value is never null here, because a null outside propagation was already
                        // turned into false.
                        VirtualChecked((bool)value);
                        if (parent != null) { parent.QueryCheckedState(); }
                    }
                }
            }
        }

        /// <summary>
        /// Climbs parents until it reaches an AuthorItem. A node must have one among its ancestors,
        /// or the walk reaches a null parent.
        /// </summary>
        public virtual BaseItem GetAuthor() {
            if (this is AuthorTree.AuthorItem) { return this; }
            return parent.GetAuthor();
        }
        private bool _IsSelected;
        public bool IsSelected {
            get => _IsSelected; set => SetProperty(ref _IsSelected, value, nameof(IsSelected));
        }
        #region PropertyChanged revrite simplify
        /// <summary>
        /// Handlers are stored in _propertyChanged, the field that both SetProperty overloads
        /// invoke.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged {
            add { _propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value); }
            remove {   _propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);}
        }

        /// <summary>
        /// Returns true only when the value differed and a handler list is present. Callers such as
        /// IsExpanded rely on this before touching the model.
        /// </summary>
        public bool SetProperty<T>(ref T field, T value, string propName) {
            if (!EqualityComparer<T>.Default.Equals(field, value)) {
                field = value;
                if (_propertyChanged != null) {
                    _propertyChanged(this, new PropertyChangedEventArgs(propName));
                }
                else return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Raises a notice for the calling member without changing any field. BookItem's HasFbd and
        /// historyItem use it.
        /// </summary>
        public void SetProperty([CallerMemberName] string name = null) {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }

    /// <summary>
    /// A leaf row for one book. Almost every column is read from bookRecord, so its fields in the
    /// base class stay unused.
    /// </summary>
    public class BookItem : BaseItem {
        internal Record bookRecord;
        /// <summary>
        /// The author under which this book is listed. SubAuthors reads element 0.
        /// </summary>
        private string[] _ownerAuthor;
        private bool _hasFbd = false;
        private bool? _has;
        private HistoryItem _history;
        public string[] ownerAuthor {
            get => _ownerAuthor; set => _ownerAuthor = value; }
        #region influence view
        public string Authors => bookRecord.Authors;
        /// <summary>
        /// Assignments are ignored because the title comes from the record.
        /// </summary>
        public override string Header { get => bookRecord?.Title; set { } }
        /// <summary>
        /// Only in single-author mode with several authors does this build a marker from the
        /// owner's 1-based position and the total count. For example, the second of three authors
        /// gives a = 2 and len = 3. If the owner is not in the list, IndexOf gives -1, so a is 0.
        /// </summary>
        public virtual string SubAuthors {
            get {
                if (IsSingleAuthor) {
                    int len = bookRecord.AuthorsList.Count();
                    if (len > 1) {
                        int a = Array.IndexOf(bookRecord.AuthorsList, ownerAuthor[0]) + 1;
                        string addData = StringDecoder.StringTable.eeVlRkjkjF(12506) + a.ToString() + StringDecoder.StringTable.eeVlRkjkjF(12528) + len.ToString() + StringDecoder.StringTable.eeVlRkjkjF(4254);
                        return addData;
                    }
                }
                return null;
            }
        }

        public override string SubAuthorsList {
            get {
                StringBuilder enumline = new StringBuilder();
                // Each author is appended through the Line extension, and addParenthesis wraps the
                // whole text.
                Array.ForEach(bookRecord.AuthorsList, (str) => {enumline.Line(str);});
                return enumline.ToString().addParenthesis();
            }
        }
        public int IsDuplicate { get => bookRecord.IsDuplicate; }
        /// <summary>
        /// Prefers the publish value with index 3, and falls back to the record's Date when that is
        /// empty.
        /// </summary>
        public override string Date {
            get { string res = bookRecord?.getPublishIndex(3); 
                    return !string.IsNullOrEmpty(res) ? res : emptyOrstr(bookRecord?.Date); }
        }
        public override string GenresRus => bookRecord?.Genres?.ToString();
        public override string Language => emptyOrstr(bookRecord?.Language);
        public override string Size => bookRecord?.SizeToString;
        public override string Rating => emptyOrstr(bookRecord?.Rating);
        /// <summary>
        /// Ignores case. A missing record or extension compares as null, which never equals "fb2",
        /// so the result is false.
        /// </summary>
        public override bool IsFB2 => (string.Compare(bookRecord?.fileExt, "fb2", true) == 0);
        public override bool IsEPUB => (string.Compare(bookRecord?.fileExt, "epub", true) == 0);
        public bool HasFbd {
            get => _hasFbd;
            set {
                _hasFbd = value;
                SetProperty();
            }
        }
        public override string FileType => emptyOrstr(bookRecord?.fileExt);
        public string Seria => seriaCollection == null ? null : seriaCollection.title;
        public string SeriaNum => seriaCollection == null ? null : seriaCollection.number;
        /// <summary>
        /// Unlike Seria and SeriaNum, this needs seriaCollection to be set.
        /// </summary>
        public int SeriaDigit => seriaCollection.digit;
        public override string Info => emptyOrstr(bookRecord?.Info);
        /// <summary>
        /// Without an entry name, the file name goes through NotInArc; otherwise it is shown as
        /// stored.
        /// </summary>
        public override string File {
            get {
                if (bookRecord?.entryName == null) {
                    return emptyOrstr((bookRecord?.fileName).NotInArc());
                }
                else {
                    return emptyOrstr(bookRecord?.fileName);
                }
            }
        }
        /// <summary>
        /// Without an entry name, the file name goes through NotInLib; otherwise the entry name is
        /// shown.
        /// </summary>
        public override string entryName {
            get {
                if (bookRecord?.entryName == null) {
                    return emptyOrstr((bookRecord?.fileName).NotInLib());
                }
                else {
                    return emptyOrstr(bookRecord?.entryName);
                }
            }
        }
        public override string Publisher => emptyOrstr(bookRecord?.Publisher);
        public override bool IsCaption => false;
        public int Number { get; set; }
        #endregion
        public override bool HasReader {
            // Looked up once per item by the extension with a dot prepended, such as "fb2"
            // becoming ".fb2", and cached in _has.
            get { if (_has == null) { _has = Adapter.HasReader("." + bookRecord.fileExt); }
                    return (bool)_has;
            }
        }
        public override string[] AuthorsList => bookRecord.AuthorsList;
        /// <summary>
        /// Fetched from the model on first read, by the full name of the record's file, and then
        /// cached. The setter stores nothing and only raises a notice named historyItem.
        /// </summary>
        public override HistoryItem historyItem {
            get {
                if (bookRecord == null) { return null; }
                if (_history == null) {
                    _history = Model.QueryModel(actType.Request, dataType.historyItemPath, bookRecord.getFileRec(false).fullName) as HistoryItem;
                }
                return _history;
            }
            set { SetProperty(); }
        }
        #region constructors
        public BookItem(){ }
        /// <summary>
        /// Model is taken from an untyped object, so anything that is not an IModelAction leaves
        /// Model null.
        /// </summary>
        internal BookItem(Record rec, object model, string[] owner, bool single) {
            bookRecord = rec; ownerAuthor = owner; Model = model as IModelAction; IsSingleAuthor = single; }
        /// <summary>
        /// Rebuilds the record from the saved history line. Model is not set, so historyItem must
        /// not be read from an item built this way.
        /// </summary>
        public BookItem(HistoryItem hitem) {
            var rec = new Record(hitem.bookLine); 
            // The library folder is the part of the history's path before the record's own key.
            string path = hitem.filePath;
            // Ignores case. For example, a path "lib/x/book" with key "x/book" sets catalog to
            // "lib/". When the path does not end with the key, catalog keeps whatever the Record
            // constructor set.
            if (path.EndsWith(rec.fullKey, StringComparison.OrdinalIgnoreCase)) rec.catalog = path.Substring(0, path.Length - rec.fullKey.Length);
            bookRecord = rec;
        }
        #endregion
        #region overrides modification
        /// <summary>
        /// A book never expands: reads are always false and writes are dropped. KeyRight returns
        /// null and startCollection does not go below it.
        /// </summary>
        public override bool IsExpanded { get => false; set { } }
        #endregion
        /// <summary>
        /// A book sits directly under an author or under a series within one. The as casts give
        /// null when neither holds.
        /// </summary>
        internal AuthorTree.AuthorItem GetAuthorItem() {
            if (parent is AuthorTree.AuthorItem) { return (parent as AuthorTree.AuthorItem); }
            else { return (parent.parent as AuthorTree.AuthorItem); }
        }
        /// <summary>
        /// Drops the record after the base clears the children, so later reads of the columns see a
        /// null bookRecord.
        /// </summary>
        public override void Clear() {
            base.Clear();
            bookRecord = null;
        }
    }
}
