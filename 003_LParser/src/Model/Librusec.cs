using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;

namespace LParser.Model
{
    /// <summary>
    /// Owns the section parsers and tabs, runs a full parse or a sequential update over them, and
    /// publishes the parse results into Common.
    /// </summary>
    class Librusec : BaseNotify
    {
        #region Параметри
        public string Dir { get; set; }
        internal SettingFile setting { get; set; }       

        internal List<string> errorList { get; set; }
        internal List<TabBase> tabsList { get; set; }
        internal Action endParseEvent { get; set; }
        #endregion
        #region Методи
        internal void Close()
        {
            network.Close();
            tabsList.ForEach(t => t.Close());
            Common.Close();
            setting.save();
        }
        internal void parse()
        {
            // Forcing a full collection before parsing frees memory left over from any earlier
            // catalogue before the new one is built.
            GC.GetTotalMemory(true);
            IsParsing = true;
            Task.Factory.StartNew(stepParse);
        }
        #endregion
        #region Поддержка процесса начало/конец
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
            // Books.parse runs alongside the other two groups. LongRunning asks the scheduler for
            // a dedicated thread so it does not hold a pool thread.
            t2 = Task.Factory.StartNew(
                () => Books.parse(), TaskCreationOptions.LongRunning);
            t1 = Task.Factory.StartNew(
                () => parseBooks());
            t3 = Task.Factory.StartNew(
                () => parseSeqBooks());
            // All three tasks must finish before Common is filled or error lists are read, because
            // the parsers write their results from other threads.
            Task.WaitAll(new Task[] { t2, t1, t3 });
            // Errors are gathered only after every parser has stopped, so errorList is written
            // from this one thread.
            tabsList.ForEach(chkError);
            // Common gets the finished collections only after the wait, so it never sees a
            // half-built index.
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
            // Milliseconds become seconds with a fraction, for example 2500 ms gives 2.5.
            parseTime = timer.ElapsedMilliseconds / 1000d;
            GC.GetTotalMemory(true);
            // A local copy keeps the null check and the call on the same delegate, even if the
            // handler is changed meanwhile.
            Action a = endParseEvent;
            if (a != null)
            {
                a();
            }
            IsParsing = false;
        }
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
            // Seq.parse reads series names, so this assignment must come after SeqName.parse and
            // before Seq.parse within this task.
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
        internal void update(bool IsCommand)
        {
            if (IsCommand)
            {
                // Only a command toggles the state. Other callers start or cancel updates
                // according to the current IsUpdating.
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
        private void chknet(bool state)
        {
            HasInternet = state;
            // Network state can arrive before the tabs are assigned.
            if (tabsList != null)
            {
                tabsList.ForEach(tab => tab.OnInternet(state));
            }
        }
        private void upd()
        {
            IsUpdating = true;
            foreach (TabBase t in tabsList)
            {
                // The flag is checked before each tab, so a cancel stops the remaining tabs. The
                // tab already running is stopped through cancelUpdate.
                if (IsUpdating)
                {
                    currentUpdating = t;
                    t.startUpdate();
                }
            }
            currentUpdating = null;
            IsUpdating = false;
            // The end event is posted through config.context rather than invoked on this worker
            // thread.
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
        object currentupdating;
        public TabBase currentUpdating
        {
            get { return (TabBase)currentupdating; }
            set
            {
                currentupdating = value;
                SetProperty("currentUpdating");
            }
        }
        double parsetime;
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
