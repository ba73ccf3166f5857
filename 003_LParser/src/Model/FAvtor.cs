/*
 * Collects parsed rows that link a book id to an author id and role, grouping them by book id.
 * beginParse creates an empty SortedDictionary and must run first. addItem then appends each row
 * to the list for its bid. postAddItems sorts each group and exposes a lazy flattened sequence as
 * Items.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LParser.Model
{
    class FAvtor : TabBase
    {
        internal SortedDictionary<int, List<FAvtorItem>> booksList { get; set; }

        internal override void beginParse()
        {
            this.booksList = new SortedDictionary<int, List<FAvtorItem>>();
        }

        internal override void addItem(List<string> data)
        {
            var item = new FAvtorItem(data);
            List<FAvtorItem> exists;
            // Rows with the same bid share one list, e.g. rows with bid 5 and aids 10 and 11 both
            // land under key 5 in arrival order.
            if (this.booksList.TryGetValue(item.bid, out exists))
                exists.Add(item);
            else
                booksList.Add(item.bid, new List<FAvtorItem>() { item });
        }

        internal override void postAddItems()
        {
            foreach (List<FAvtorItem> avtorL in this.booksList.Values)
                if (avtorL != null) avtorL.Sort();
            this.Items = this.getList();
        }

        /// <summary>
        /// Iterator that walks booksList afresh on each enumeration of Items, yielding items in
        /// ascending bid order.
        /// </summary>
        private IEnumerable<Object> getList()
        {
            foreach (List<FAvtorItem> authorsl in booksList.Values)
                foreach (FAvtorItem i in authorsl)
                {
                    yield return i;
                }
        }
    }


    class FAvtorItem : IComparable
    {
        internal FAvtorItem(List<string> data)
        {
            bidValue = sys.tryInt(data[0]);
            aidValue = sys.tryInt(data[1]);
            roleValue = data[2];
        }
        private readonly int bidValue;
        private readonly int aidValue;
        private readonly string roleValue;

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int bid => bidValue;

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int aid => aidValue;

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public string role => roleValue;

        public int CompareTo(object obj)
        {
            return 0;
        }
    }
}
