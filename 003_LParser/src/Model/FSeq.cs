/*
 * Groups series rows by book: each row becomes an FSeqItem, is kept only if its sid has an entry
 * in namesDict, and is filed under its book id in seqDict, while bookInSeqDict counts kept rows
 * per sid. namesDict must be assigned from outside before addItem, and beginParse must run first
 * to create both dictionaries.
 */
using System.Collections.Generic;
using System.Windows;
namespace LParser.Model {
    internal class FSeq:TabBase {
        internal SortedDictionary<int,FSeqNameItem> namesDict;
        
        public override string TabHeader {
            get { return "Series Name"; }
        }
        SortedDictionary<int,List<FSeqItem>> _seqDict;
        internal SortedDictionary<int,int> bookInSeqDict;
        internal override void beginParse() {
            seqDict = new SortedDictionary<int,List<FSeqItem>>();
            bookInSeqDict = new SortedDictionary<int,int>();
        }
        internal SortedDictionary<int,List<FSeqItem>> seqDict {
			get { return this._seqDict;}
            set { this._seqDict = value;}
        }
        internal override void addItem(List<string> data) {
            var seitem=new FSeqItem(data);
            seitem.parent=this;
            FSeqNameItem sename=null;
            namesDict.TryGetValue(seitem.sid,out sename);
            if(sename==null) {
                return;
            }
            if(bookInSeqDict.ContainsKey(seitem.sid)) {
                bookInSeqDict[seitem.sid]++;
            } else {
                bookInSeqDict[seitem.sid]=1;
            }
            List<FSeqItem> seitems;
            if( seqDict.TryGetValue(seitem.bid,out seitems)) {
                // A series entry of type 0 goes to the front of the book's list and any other type
                // goes to the end, so type 0 entries come first.
                if (sename.type == 0)
                    seitems.Insert(0, seitem);
                else
                    seitems.Add(seitem);
            } else {
                seqDict.Add(seitem.bid,new List<FSeqItem>{seitem});
            }
        }
        internal override void postAddItems() {
        }
        internal override void endParse() {
            Items = enumSeq();
        }
        /// <summary>
        /// Lazy iterator: each time Items is enumerated, it yields every book's list in ascending
        /// book-id order.
        /// </summary>
        IEnumerable<object> enumSeq() {
            foreach(var wl in this.seqDict.Values) {
                foreach(var w in wl) {
                    yield return w;
                }
            }
        }
	}
}
