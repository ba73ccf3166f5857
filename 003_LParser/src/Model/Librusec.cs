/*
 * Loads a book library's dump tables, parses them in parallel and runs their network updates,
 * publishing progress flags for binding. create sets up the settings file, one tab per table with
 * its column layout and a file watcher, the shared FCommon object and the network callback. parse
 * runs stepParse on a worker task, which starts Books alone and the other tables in two chains.
 * When all three finish, it hands their lists and dictionaries to Common and raises endParseEvent.
 * update starts or cancels a pass that calls startUpdate on each tab in tabsList order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LParser.Model
{
    class Librusec : BaseNotify
    {
        #region Параметри
        public string Dir { get; set; }
        /// <summary>
        /// Loaded from LParser.xml in the settings directory; each tab gets its own section of it,
        /// named after the tab's class.
        /// </summary>
        internal SettingFile setting { get; set; }       

        /// <summary>
        /// Receives the Error text of every tab that reports HasError after a parse; stepParse only
        /// adds to it, so errors from repeated parses accumulate.
        /// </summary>
        internal List<string> errorList { get; set; }
        internal List<TabBase> tabsList { get; set; }
        /// <summary>
        /// Raised both at the end of a parse and at the end of an update pass.
        /// </summary>
        internal Action endParseEvent { get; set; }
        #endregion
        #region Создание
        /// <summary>
        /// Builds the library as the program starts it: settings, filters, marks and seqSort.dat in
        /// dir (ending with a separator), the dumps in dataDir, and for each table its settings
        /// section, its column layout (the columns its item class reads, in dump order) and a
        /// watcher on its files.
        /// </summary>
        internal static Librusec create(string dir, string dataDir)
        {
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(dataDir);
            // Dir and setting are set here, before any tab call, because tab copies both into
            // every table it builds.
            var lib = new Librusec { Dir = dataDir, setting = new SettingFile(dir + "LParser.xml"), errorList = new List<string>() };
            lib.Books = lib.tab(new FBook { TabHeader = "Books" }, new Shema().dig("BookId", 11).dig("FileSize", 11).str("Time", 19).str("Title", 254)
                .str("Title1", 254, false).str("Lang", 3).str("SrcLang", 3).str("FileType", 4).str("Encoding", 32, false).dig("Year", 6, false)
                .str("Deleted", 1).str("Ver", 8, false).str("FileAuthor", 64, false).str("Keywords", 255));
            lib.Avtor = lib.tab(new FAvtor { TabHeader = "Authors" }, new Shema().dig("BookId", 11).dig("AvtorId", 11).str("Role", 1));
            lib.AvtorName = lib.tab(new FAvtorName { TabHeader = "Author Names" }, new Shema().dig("AvtorId", 11).str("FirstName", 99).str("MiddleName", 99).str("LastName", 99));
            lib.Seq = lib.tab(new FSeq(), new Shema().dig("BookId", 11).dig("SeqId", 11).dig("SeqNumb", 11).dig("Level", 11));
            lib.SeqName = lib.tab(new FSeqName(), new Shema().dig("SeqId", 11).str("SeqName", 254).str("Lang", 2, false).dig("Good", 11, false)
                .dig("Bad", 11, false).dig("Parent", 11, false).str("Type", 8));
            lib.Genre = lib.tab(new FGenre { TabHeader = "Genres" }, new Shema().dig("BookId", 11).dig("GenreId", 11));
            lib.GenreName = lib.tab(new FGenreName(), new Shema().dig("GenreId", 11).str("GenreCode", 45).str("GenreDesc", 99).str("GenreMeta", 45).dig("GenreMetaId", 11));
            lib.Rate = lib.tab(new FRate { TabHeader = "Rates" }, new Shema().dig("BookId", 11).dig("UserId", 11, false).str("Rate", 1));
            // The view replaces this with the tabs in its own order.
            lib.tabsList = new List<TabBase> { lib.Books, lib.AvtorName, lib.Avtor, lib.SeqName, lib.Seq, lib.GenreName, lib.Genre, lib.Rate };
            lib.Common = new FCommon { Dir = dir, filter = new FilterManager(dir), mark = new MarkManager(dir) };
            // Registered only after tabsList exists, so connection changes can be passed on to the
            // tabs.
            network.OnInternet = lib.chknet;
            return lib;
        }
        /// <summary>
        /// Fills in a table's settings section (keyed by its runtime type name), data directory and
        /// column layout, then starts watching its files. The table is returned so each call can be
        /// assigned straight to its property.
        /// </summary>
        T tab<T>(T t, Shema shema) where T : TabBase
        {
            t.setting = new TabSetting(setting.section(t.GetType().Name));
            t.Dir = Dir;
            t.shema = shema;
            t.watch();
            return t;
        }
        #endregion
        #region Методи
        /// <summary>
        /// Shuts down in order: the network first, then every tab, then Common. The settings are
        /// saved last.
        /// </summary>
        internal void Close()
        {
            network.Close();
            tabsList.ForEach(t => t.Close());
            Common.Close();
            setting.save();
        }
        internal void parse()
        {
            GC.GetTotalMemory(true);
            IsParsing = true;
            Task.Factory.StartNew(stepParse);
        }
        #endregion
        #region Поддержка процесса начало/конец
        /// <summary>
        /// Runs on a worker task. Every tab and Common get beginParse before any table parses.
        /// </summary>
        private void stepParse()
        {
            Stopwatch timer = Stopwatch.StartNew();
            parseTime = 0d;
            foreach (TabBase t in tabsList)
            {
                t.beginParse();
            }
            Common.beginParse();
            Task t1, t2, t3;
            // Books has no dependency on the other tables, so it runs alone as a long-running
            // task. The other two chains run alongside it.
            t2 = Task.Factory.StartNew(
                () => Books.parse(), TaskCreationOptions.LongRunning);
            t1 = Task.Factory.StartNew(
                () => parseBooks());
            t3 = Task.Factory.StartNew(
                () => parseSeqBooks());
            Task.WaitAll(new Task[] { t2, t1, t3 });
            // Results are read only after all three tasks have finished, so no table is still
            // filling its collections.
            tabsList.ForEach(chkError);
            Common.booksList = Books.itemList;
            Common.avtorDict = Avtor.booksList;
            Common.avtorNameList = AvtorName.namesList;
            Common.seqDict = Seq.seqDict;
            Common.seqNameDict = SeqName.namesDict;
            Common.bookInSeqDict = Seq.bookInSeqDict;
            Common.genreNameDict = GenreName.namesDict;
            Common.genreDict = Genre.genreDict;
            Common.rateDict = Rate.rateDict;
            foreach (TabBase t in tabsList)
            {
                t.endParse();
            }
            Common.endParse();
            timer.Stop();
            // Converts milliseconds to seconds, e.g. 2500 ms becomes 2.5.
            parseTime = timer.ElapsedMilliseconds / 1000d;
            GC.GetTotalMemory(true);
            // Copying the delegate to a local keeps it from turning null between the check and the
            // call. Here the handler runs on the worker thread, before IsParsing is cleared.
            Action a = endParseEvent;
            if (a != null)
            {
                a();
            }
            IsParsing = false;
        }
        /// <summary>
        /// Author names before authors and genre names before genres; this chain runs on its own
        /// task.
        /// </summary>
        private void parseBooks()
        {
            AvtorName.parse();
            Avtor.parse();
            GenreName.parse();
            Genre.parse();
        }
        private void parseSeqBooks()
        {
            Rate.parse();
            SeqName.parse();
            // Seq needs the series names, so it gets SeqName's dictionary only after SeqName.parse
            // has returned.
            Seq.namesDict = SeqName.namesDict;
            Seq.parse();
        }
        private void chkError(TabBase tab)
        {
            if (tab.HasError)
            {
                errorList.Add(tab.Error);
            }
        }
        #endregion
        #region Обновление
        /// <summary>
        /// A command call flips IsUpdating. Any call that leaves IsUpdating true starts a new pass;
        /// otherwise every tab is told to cancel.
        /// </summary>
        internal void update(bool IsCommand)
        {
            if (IsCommand)
            {
                IsUpdating = !IsUpdating;
            }
            if (IsUpdating)
            {
                Task.Factory.StartNew(() => upd());
            }
            else
            {
                foreach (TabBase t in tabsList)
                {
                    t.cancelUpdate();
                }
            }
        }
        #endregion
        #region Сетевые методы
        /// <summary>
        /// Stores the new connection state for binding and forwards it to every tab, but only once
        /// tabsList has been assigned.
        /// </summary>
        private void chknet(bool state)
        {
            HasInternet = state;
            if (tabsList != null)
            {
                tabsList.ForEach(tab => tab.OnInternet(state));
            }
        }
        /// <summary>
        /// Goes through the tabs one by one. Once a cancel clears IsUpdating, the remaining tabs
        /// are skipped, but a running startUpdate is not interrupted here.
        /// </summary>
        private void upd()
        {
            IsUpdating = true;
            foreach (TabBase t in tabsList)
            {
                if (IsUpdating)
                {
                    currentUpdating = t;
                    t.startUpdate();
                }
            }
            currentUpdating = null;
            IsUpdating = false;
            // Posting through config.context runs the end handler on that context's thread, not on
            // this worker.
            config.context.Post(raiseEndEvent, null);
        }
        private void raiseEndEvent(object state)
        {
            Action a = endParseEvent;
            if (a == null) return;
            a();
        }
        #endregion
        #region Внутренние
        public FCommon Common { get; set; }
        public FBook Books { get; set; }
        public FAvtorName AvtorName { get; set; }
        public FAvtor Avtor { get; set; }
        public FSeqName SeqName { get; set; }
        public FSeq Seq { get; set; }
        public FGenreName GenreName { get; set; }
        public FGenre Genre { get; set; }
        public FRate Rate { get; set; }
        #endregion
        #region PROPERTY
        bool isparsing;
        /// <summary>
        /// Each setter stores the value and then passes the property's own name to SetProperty, so
        /// a bound view sees every assignment.
        /// </summary>
        public bool IsParsing
        {
            get { return isparsing; }
            set
            {
                isparsing = value;
                SetProperty("IsParsing");
            }
        }
        bool hasinternet;
        public bool HasInternet
        {
            get { return hasinternet; }
            set
            {
                hasinternet = value;
                SetProperty("HasInternet");

            }
        }
        bool isupdating;
        public bool IsUpdating
        {
            get { return isupdating; }
            set
            {
                isupdating = value;
                SetProperty("IsUpdating");
            }
        }
        TabBase currentupdating;
        /// <summary>
        /// Holds the tab whose startUpdate is running, or null between passes.
        /// </summary>
        public TabBase currentUpdating
        {
            get { return currentupdating; }
            set
            {
                currentupdating = value;
                SetProperty("currentUpdating");
            }
        }
        double parsetime;
        /// <summary>
        /// Duration of the last parse in seconds; reset to 0 when a parse begins.
        /// </summary>
        public double parseTime
        {
            get { return parsetime; }
            set
            {
                parsetime = value;
                SetProperty("parseTime");
            }
        }
        #endregion
    }
}
