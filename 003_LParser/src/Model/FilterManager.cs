/*
 * Applies the checked filters to a set of items, setting each item's IsFit flag, and tracks the id
 * range of the items that pass. The constructor gives each filter its own section of one settings
 * file. run then collects the checked filters in a fixed order, tests every item against them, and
 * computes the minimum and maximum id, which a checked id filter's positive bounds can replace.
 * TimeActive and BookIdActive follow the filter list of the last run and are raised through
 * SetProperty at its end. clear marks every item as fitting again.
 */
using System.Collections.Generic;
using System.Windows;

namespace LParser.Model
{
    class FilterManager : BaseNotify
    {
        string Dir;
        private SettingFile setting;

        public DeletedFilter deleteFilter { get; set; }
        public TimeFilter timeFilter { get; set; }
        public BookidFilter bookidFilter { get; set; }
        public FiletypeFilter filetypeFilter { get; set; }
        public LanguageFilter langFilter { get; set; }

        /// <summary>
        /// Filters checked at the start of the last run, in the order deleted, time, id, type,
        /// language; null until run is first called, which is why the Active properties test for
        /// null.
        /// </summary>
        List<FilterBase> filterList;

        /// <summary>
        /// The five filters keep their settings in sections of one file in dir, which ends with a
        /// separator.
        /// </summary>
        internal FilterManager(string dir)
        {
            Dir = dir;
            setting = new SettingFile(dir + "FilterConfig.xml");
            deleteFilter = new DeletedFilter(setting.section("DeletedFilter"));
            timeFilter = new TimeFilter(setting.section("TimeFilter"));
            bookidFilter = new BookidFilter(setting.section("BookidFilter"));
            filetypeFilter = new FiletypeFilter(setting.section("FiletypeFilter"));
            langFilter = new LanguageFilter(setting.section("LanguageFilter"));
        }

        /// <summary>Whether the time and id filters took part in the last run.</summary>
        public bool TimeActive => filterList != null && filterList.Contains(timeFilter);
        public bool BookIdActive => filterList != null && filterList.Contains(bookidFilter);

        internal void run(IEnumerable<FCommonItem> Items)
        {
            // Rebuilt on every run, so a change to a filter's check mark takes effect on the next
            // run.
            filterList = new List<FilterBase>();
            if (deleteFilter.IsMarked) filterList.Add(deleteFilter);
            if (timeFilter.IsMarked) filterList.Add(timeFilter);
            if (bookidFilter.IsMarked) filterList.Add(bookidFilter);
            if (filetypeFilter.IsMarked) filterList.Add(filetypeFilter);
            if (langFilter.IsMarked) filterList.Add(langFilter);

            // The range starts inverted so the first fitting item sets both ends; if no item fits,
            // MinBookId stays int.MaxValue and MaxBookId int.MinValue.
            minbookid = int.MaxValue;
            maxbookid = int.MinValue;

            foreach (var item in Items)
            {
                bool fit = true;
                foreach (var f in filterList)
                {
                    // The first failing filter decides, so later filters are not asked about that
                    // item.
                    if (!f.Fit(item))
                    {
                        item.IsFit = false;
                        fit = false;
                        break;
                    }
                }
                if (!fit) continue;

                // Only fitting items widen the range; for example, fitting ids 7, 3 and 12 give a
                // minimum of 3 and a maximum of 12.
                int bookid = item.BookId;

                if (bookid > maxbookid) maxbookid = bookid;
                if (bookid < minbookid) minbookid = bookid;

                item.IsFit = true;
            }

            // A positive From or To in a checked id filter takes the place of the computed minimum
            // or maximum.
            if (bookidFilter.IsMarked)
            {
                // A null, zero or negative bound keeps the computed value; for example, From 0 and
                // To 500 with computed ids 3..12 give 3..500.
                if (bookidFilter.From != null && bookidFilter.From > 0)
                    MinBookId = bookidFilter.From;
                if (bookidFilter.To != null && bookidFilter.To > 0)
                    MaxBookId = bookidFilter.To;
            }

            SetProperty("TimeActive");
            SetProperty("BookIdActive");
        }

        internal void clear(IEnumerable<FCommonItem> Items)
        {
            // The filter list and the id range stay as the last run left them.
            foreach (var item in Items) item.IsFit = true;
            return;
        }

        int? minbookid;
        public int? MinBookId
        {
            get
            {
                return minbookid;
            }

            set
            {
                minbookid = value;

            }
        }
        int? maxbookid;
        public int? MaxBookId
        {
            get
            {
                return maxbookid;
            }
            set
            {
                maxbookid = value;
            }
        }


    }
}
