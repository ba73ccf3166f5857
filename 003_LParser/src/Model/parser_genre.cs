/*
 * Holds the genre tables: FGenreItem maps a book id to a genre id, and FGenreName builds the list
 * of genre names keyed by genre id. Each row arrives as a list of column strings read by position,
 * so a row shorter than the columns read throws from the list indexer.
 */
using System.Windows;
using System.Collections.Generic;

namespace LParser.Model {
    internal class FGenreItem {
        readonly int _bid;
        readonly int _gid;
        internal FGenreItem(List<string> data) {
            _bid = sys.tryInt(data[0]);
            _gid = sys.tryInt(data[1]);
        }
        [DisplayStyle(Align= HorizontalAlignment.Right)]
        public int bid {
            get { return _bid;}
        }
        [DisplayStyle(Align= HorizontalAlignment.Right)]
        public int gid {
            get { return _gid;}
        }
    }
    internal class FGenreName:TabBase {
        internal SortedDictionary<int,FGenreNameItem> namesDict;
        
        public override string TabHeader {
            get { return "Genre Name"; }
        }
        internal override void beginParse() {
            namesDict = new SortedDictionary<int,FGenreNameItem>();
        }
        internal override void addItem(List<string> data) {
            var i = new FGenreNameItem(data);
            // Add throws if a gid repeats, so each genre id may appear in one row only; the sorted
            // dictionary keeps the names in ascending gid order.
            namesDict.Add(i.gid,i);
        }
        internal override void postAddItems() {
            // Items is the dictionary's live values view, not a copy, so it reflects any later
            // change to namesDict.
            Items = namesDict.Values;
        }
	}
    internal class FGenreNameItem {
        readonly int _gid;
        readonly string _code;
        readonly string _gdesc;
        readonly string _edesc;
        readonly int _gidm;
        public FGenreNameItem(List<string> data) {
            _gid = sys.tryInt(data[0]);
            _code = data[1];
            _gdesc = data[2];
            _edesc = data[3];
            _gidm = sys.tryInt(data[4]);
        }
        [DisplayStyle(Align= HorizontalAlignment.Right)]
        public int gid {
            get { return _gid;}
        }
        public string code {
            get { return _code;}
        }
        [DisplayStyle(Width=250)]
        public string gdesc {
            get { return _gdesc;}
        }
        public string edesc {
            get { return _edesc;}
        }
        public int gidm {
            get { return _gidm;}
        }
    }
}
