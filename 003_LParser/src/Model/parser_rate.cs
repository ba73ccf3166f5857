/*
 * Averages user ratings per book: FRate keeps one FRateItem per book id and feeds every later row
 * for that id into it, and each item sums the ratings that parse as integers. The tab's Items are
 * these items in ascending book-id order.
 */
using System.Windows;
using System.Collections.Generic;
using System;

namespace LParser.Model {
    internal class FRate:TabBase {
        SortedDictionary<int,FRateItem> _rateDict;
        internal override void beginParse() {
            rateDict = new SortedDictionary<int,FRateItem>();
        }
        internal SortedDictionary<int,FRateItem> rateDict {
			get { return this._rateDict;}
            set { this._rateDict = value;}
        }
        internal override void addItem(List<string> data) {
            int bookid = sys.tryInt(data[0]);
            FRateItem curRow;
            if(rateDict.TryGetValue(bookid, out curRow)) {
                curRow.addrate(data);
            } else {
                var item = new FRateItem(bookid, data);
                rateDict.Add(item.bid, item);
            }
        }
        internal override void postAddItems() {
            Items = rateDict.Values;
        }
	}
    internal class FRateItem {
        readonly int _bid;
        int _totalCount=0;
        int _totalRate=0;
        internal FRateItem(int bookid, List<string> data) {
            _bid = bookid;
            addrate(data);
        }
        internal void addrate(List<string> data) {
            int urate;
            // A rating that does not parse is skipped and not counted, so it does not pull the
            // average down.
            if(int.TryParse(data[2], out urate)){
                _totalCount++;
                _totalRate+=urate;
            }
        }
        [DisplayStyle(Align= HorizontalAlignment.Right)]
        public int bid {
            get { return _bid;}
        }
        [DisplayStyle(Align= HorizontalAlignment.Center)]
        public string Rate {
            get {
                // Example: ratings 4, 5 and 5 give 14/3 = 4.67, which rounds to 4.7 and shows as
                // "4.7 (3)"; with no counted ratings the division yields NaN.
                double rate=(double)_totalRate/(double)_totalCount;
                rate=Math.Round(rate*10)/10;
                return rate.ToString()+" ("+_totalCount.ToString()+")";}
        }
        internal int Inp {
            // Same average rounded to a whole number, so 14/3 gives 5.
            get { return (int)Math.Round((double)_totalRate/(double)_totalCount);}
        }
    }
}
