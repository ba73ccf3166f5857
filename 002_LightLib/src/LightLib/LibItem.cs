/*
 * Indexes a record collection into catalogue items by one kind of key chosen by dataType, and each
 * item holds the records that carry that key. The LibCollection constructor feeds every shown
 * record through addRecord into a sorted dictionary, whose values become baseList. itemsList is
 * the displayed view, pointing either at baseList or at a filtered searchList built by Search.
 * Items read their caption, column widths and config name through their parent collection, and
 * Compose builds the authors for a chosen item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LightLib
{
    /// <summary>
    /// элемент библиотеки - книга или автор, или жанр, или серия, или язык
    /// LibItem - тизер для элемента каталога
    /// </summary>
    #region LibItem

    public class LibItem
    {
        private LibCollection _parent;
        private AuthorsCollection _authors;
        private RecordCollection _records;
        private object _key;
        private object _tag;

        public LibCollection parent 
        {
            get { return _parent; }
            set { _parent = value; }
        }
        public AuthorsCollection Authors
        {
            get { return _authors; }
            set { _authors = value; }
        }
        public RecordCollection Records
        {
            get { return this._records; }
            set { this._records = value; }
        }
        public Object Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public bool IsLibItem
        {
            get { return true; }
        }
        /// <summary>
        /// Genre keys are looked up in GenresDict by their string form to get the genre title.
        /// Series keys are int ids that SeriesStorage turns into names. Every other type casts Key
        /// to string.
        /// </summary>
        public string Caption
        {
            get {
                if (parent.myType == dataType.genre) return Base.TitleGenres.GenresDict[Key.ToString()].Title;
                if (parent.myType == dataType.seria) return Base.Series.SeriesStorage.name(((int)Key));
                else return (string)Key; 
            }
        }
        public object Tag
        {
            get { return this._tag; }
            set { this._tag = value; }
        }
        /// <summary>
        /// Counts only records whose IsDuplicate is exactly 0, while Copies counts those above 0.
        /// For IsDuplicate values 0, 0, 2 and -1 this gives 2 books and 1 copy, and the -1 record
        /// is counted in neither.
        /// </summary>
        public int Books
        {
            get { return Records.recordList.FindAll(rec => rec.IsDuplicate ==0).Count; }
        }
        public int Copies
        {
            get { return Records.recordList.FindAll(rec => rec.IsDuplicate > 0).Count; }
        }
        public double booksWidth { get { return parent.booksWidth; } }
        public double copiesWidth { get { return parent.copiesWidth; } }
        public string configName { get { return parent.configName; } }

        public LibItem()
        {
            Records = new RecordCollection();
        }

        public virtual void Clear()
        {
            if (Authors != null) Authors.Clear();
            Authors = null;
        }
    }
    #endregion

    /// <summary>
    /// Каталог (библиотека) 
    /// из всех книг формируем элементы по типу библиотеки:
    /// автор или жанр или серия
    /// и соответственно поиск будет только по соответствующему ключу.
    /// 
    /// если необходимо еще раз разбить каталог, то создаем из каждого пункта groupList
    /// </summary>
    public class LibCollection: System.ComponentModel.INotifyPropertyChanged
    {
        private List<LibItem> _itemsList;
        private List<LibItem> _baseList;
        private List<LibItem> _searchList;
        private List<LibCollection> _groupList;
        private string _caption;
        private dataType _type;
        /// <summary>
        /// Filled only by addRecord while the constructor runs, with one item per distinct key. Its
        /// key order becomes the order of baseList unless one of the sorts below replaces it.
        /// </summary>
        protected System.Collections.Generic.SortedDictionary<Object, LibItem> dict = new SortedDictionary<object, LibItem>();
        /// <summary>
        /// The view that is shown: after a completed build it is the same list object as baseList,
        /// and after a non-empty Search it is searchList. The setter raises PropertyChanged only
        /// when a different list is assigned.
        /// </summary>
        public List<LibItem> itemsList
        {
            get { return this._itemsList; }
            set { SetProperty(ref _itemsList, value, nameof(itemsList)); } // здесь уведомлялка для эластикконтрола и фильтра в книжном поиске, но может и еще для чего-нито
        }
        public List<LibItem> baseList { get { return this._baseList; } set { this._baseList = value; } }
        protected List<LibItem> searchList { get { return this._searchList; } set { this._searchList = value; } }
        public List<LibCollection> groupList { get { return _groupList; } set { _groupList = value; } }
        // каталог с папками - авторов и жанров, 
        // элемент {автор:книги, автор:соавторы, }, {жанр: подгруппы: книги, .....}

        public virtual string Caption { get { return _caption; } set { this._caption = value; } }
        public dataType myType { get { return _type; } set { _type = value; } }
        public virtual int Books { get { return baseList.Sum(libitem => libitem.Books); } }
        public virtual int Copies { get { return baseList.Sum(libitem => libitem.Copies); } }
        // Количество книг и экземпляров 
        public bool IsLibItem { get { return false; } }
        /// <summary>
        /// For example, an author collection gives "LibCollection.author.config", with the enum
        /// value's name between the fixed parts.
        /// </summary>
        public string configName { get { return "LibCollection." + myType.ToString() + ".config"; } }
        protected RecordCollection Records;
        public LibCollection()
        {
            baseList = new List<LibItem>();
        }
        public LibCollection(dataType type, RecordCollection rc)
        {
            myType = type;
            Records = rc;
            // Without a record source, or when the build below is left early, baseList stays
            // empty (a search finds nothing) and itemsList stays unset.
            baseList = new List<LibItem>();
            if (Records == null) return;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // With IsShowCopies off, records whose IsDuplicate is above 0 are never added, so
            // every item then reports 0 copies.
            bool isShowCopies = SettingsStore.AppSettings.IsShowCopies;
            foreach (var rec in Records.recordList)
            {
                if ((isShowCopies || rec.IsDuplicate <= 0))
                {
                    // Leave the build early when the app is closing. baseList then stays empty and
                    // itemsList unset.
                    if (MainModel.IsClosing) return;
                    var f = rec.getData(myType);
                    if (f == null && myType == dataType.list) addRecord(rec, "");
                    // Each int, each string of an array, a single string or each genre title
                    // becomes a key, so a record with two authors lands in two items. Other shapes
                    // add nothing.
                    if (f is int[]) foreach (int n in (int[])f) addRecord(rec, n);
                    if (f is string[]) foreach (var n in (string[])f) addRecord(rec, n);
                    if (f is string) addRecord(rec, (string)f);
                    if (f is Base.GenresCollection) foreach (var g in ((Base.GenresCollection)f).array) addRecord(rec, g.Title);
                }
            }
            // Language lists are ordered by Books descending, with ties broken by Copies
            // descending, so (books, copies) of (5,1), (7,0) and (5,3) become (7,0), (5,3), (5,1).
            // Authors are re-sorted with culture-aware string comparison, and series by their
            // names rather than their ids.
            baseList = dict.Values.ToList();
            if (myType == dataType.language) baseList.Sort((item1, item2) => (item1.Books == item2.Books) ? item2.Copies - item1.Copies : item2.Books - item1.Books);
            if (myType == dataType.author) baseList.Sort((item1, item2) => string.Compare((string)item1.Key, (string)item2.Key));
            if (myType == dataType.seria) baseList.Sort((item1, item2) => string.Compare(Base.Series.SeriesStorage.name((int)item1.Key), Base.Series.SeriesStorage.name((int)item2.Key)));
            itemsList = baseList;
            sw.Stop();
        }

        /// <summary>
        /// Sets the shared genre bookmark to the item's key for genre collections and clears it for
        /// all others. It then builds the item's authors from its records, passing the key as the
        /// author name when the collection is by author.
        /// </summary>
        public void Compose(LibItem item)
        {
            if (myType == dataType.genre)
                Base.Books.BookmarkWorks.Bookmark = item.Key.ToString();
            else Base.Books.BookmarkWorks.Bookmark = null;
            RecordCollection records = item.Records;
            if (myType == dataType.author)
                item.Authors = new AuthorsCollection(records, (string)item.Key);
            else item.Authors = new AuthorsCollection(records);
        }

        /// <summary>
        /// An empty or null query restores the full list. Otherwise each Caption is tested as a
        /// case-insensitive substring, so "ann" keeps "Joanna", and the matches keep baseList's
        /// order in a fresh searchList.
        /// </summary>
        public virtual void Search(string search)
        {
            if (string.IsNullOrEmpty(search)) { itemsList = baseList; return; }
            this.searchList = new List<LibItem>();
            foreach (var item in this.baseList)
            {
                if (item.Caption.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0) searchList.Add(item);
            }
            itemsList = searchList;
        }
        /// <summary>
        /// Searches the current view, not baseList, and returns the position of the first item
        /// whose key equals key, or -1. Every key is cast to T, so T must match the stored key
        /// type.
        /// </summary>
        public int IndexByKey<T>(T key)
        {
            EqualityComparer<T> eq = EqualityComparer<T>.Default;
            foreach (var item in itemsList)
            {
                if (eq.Equals(key, (T)item.Key)) return itemsList.IndexOf(item);
            }
            return -1;
        }
        public int IndexOfSeria(string seriatitle)
        {
            for (int i = 0; i < itemsList.Count; i++)
            {
                if (Base.Series.SeriesStorage.name((int)itemsList[i].Key) == seriatitle) return i;
            }
            return -1;
        }
        /// <summary>
        /// Unlike Search, this compares the raw key (series names for series) with ordinal
        /// case-insensitive substring matching and returns the first hit. An empty search matches
        /// the first item.
        /// </summary>
        public int searchIndex(string search)
        {
            foreach (var item in itemsList)
            {
                string cap;
                if (myType == dataType.seria) cap = Base.Series.SeriesStorage.name((int)item.Key);
                else cap = (string)item.Key;
                if (cap.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0) return itemsList.IndexOf(item);
            }
            return -1;
        }
        public virtual void Clear()
        {
            if (baseList != null) foreach (var item in baseList)
                    item.Clear();
            if (baseList != null) baseList.Clear();
        }

        #region set and get property in code
        public double booksWidth
        {
            get { return this._booksWidth; }
            set { this._booksWidth = value; }
        }

        public double copiesWidth
        {
            get { return this._copiesWidth; }
            set { this._copiesWidth = value; }
        }

        /// <summary>
        /// Renders the largest book count and the largest copy count in the given font, so the
        /// column widths fit those numbers. An empty list leaves the previous widths untouched.
        /// </summary>
        public virtual void setMaxWidth(Typeface tf, double fontsize)
        {
            if (baseList == null || baseList.Count == 0) return;
            int maxBooks = baseList.Max(item => item.Books);
            int maxCopies = baseList.Max(item => item.Copies);
            booksWidth = (new FormattedText(maxBooks.ToString(), System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, tf, fontsize, null).Width);
            copiesWidth = (new FormattedText(maxCopies.ToString(), System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, tf, fontsize, null).Width);
        }
        #endregion

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void SetProperty<T>(ref T field, T value, string propName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public bool UpdateBindings(object list)
        {
            return true;
        }
        #endregion

        #region search in dictionary
        private double _booksWidth;
        private double _copiesWidth;

        /// <summary>
        /// Empty string keys are dropped. The first record with a key creates the item with this
        /// collection as parent, and later records are appended to it.
        /// </summary>
        private void addRecord(Record rec, Object k)
        {
            if ((k is string) && string.IsNullOrEmpty((string)k)) return;
            LibItem item;
            if (!dict.TryGetValue(k, out item))
            {
                item = new LibItem() { parent = this }; item.Key = k; dict.Add(k, item);
            }
            item.Records.Add(rec);
        }
        #endregion

    }
}
