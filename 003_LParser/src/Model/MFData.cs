using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
#pragma warning disable 659

namespace LParser.Model {
    /// <summary>
    /// Позиции в игре
    /// </summary>
    class FSeqItem : IComparable {

        internal FSeq parent;

        readonly int _BID;
        readonly int _SID;
        readonly int _SN;
        readonly int _Sort;

        
        internal FSeqItem(List<string> data) {
            

            // With null data every field stays 0, so an entry built this way has no sequence
            // number and sorts last.
            if (data == null)
                return;
            _BID = sys.tryInt(data[0]);
            _SID = sys.tryInt(data[1]);

            Decimal dec;
            // The dump writes '.' as the decimal point, so the value parses in the invariant
            // culture. Values at or above Int32.MaxValue are clamped before the cast, and the
            // cast drops any fraction, so "12.7" becomes 12. If parsing fails, _SN stays 0.
            if(Decimal.TryParse(data[2], NumberStyles.Number, CultureInfo.InvariantCulture, out dec)) {
                if(dec >= Int32.MaxValue)
                    dec = Int32.MaxValue;
                _SN = (int) dec;
            }
            if(Decimal.TryParse(data[3], NumberStyles.Number, CultureInfo.InvariantCulture, out dec)) {
                if (dec > Int32.MaxValue)
                    dec = Int32.MaxValue;
                _Sort = (int) dec;
            }
        }


        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int bid => _BID;

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int sid => _SID;
        [DisplayStyle(Align = HorizontalAlignment.Center, Header = "Seq Num")]
        public int sn => _SN;

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public int sort => _Sort;

        public string Name => SeqNameItem?.seqname;

        [DisplayStyle(IsHidden = true)]
        public FSeqNameItem SeqNameItem {
            get {
                FSeqNameItem result = null;

                // The lookup runs on every read. It yields null when the tab, its dictionary or a
                // matching sid is absent, and Name is then null too.
                var dict = parent?.namesDict;
                if (dict != null)
                    dict.TryGetValue(this._SID, out result);

                return result;
            }
        }

        /// <summary>
        /// items without seq num go to the end
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
        public int CompareTo(object obj) {
            // Only zero versus positive sequence numbers are ordered here. Any two numbered
            // entries, or any two unnumbered ones, compare equal, so their relative order is not
            // decided by this method.
            var f = obj as FSeqItem;
            //0 in the end
            if (this.sn == 0 && f.sn > 0)
                return 1;
            if (this.sn > 0 && f.sn == 0)
                return -1;

            return 0;
        }
    }


    //define the names of seq items
    class FSeqName : TabBase {

        public override string TabHeader => "Seq Names";

        internal SortedDictionary<int, FSeqNameItem> namesDict;

        //Nothing special about this tab

        internal override void beginParse() {
            this.namesDict = new SortedDictionary<int, FSeqNameItem>();
        }

        internal override void addItem(List<string> data) {
            var sni = new FSeqNameItem(data);
            // Dictionary.Add throws on a duplicate sid, so each sid may appear only once in the
            // export.
            this.namesDict.Add(sni.sid, sni);
        }

        internal override void postAddItems() {
            // SortedDictionary yields values in ascending sid order.
            this.Items = this.namesDict.Values;
        }
    }




    //Info about seq items Name and Priority
    class FSeqNameItem {

        private readonly int _SID;

        private readonly string _Name;

        private readonly int _Type;

        private int _Priority;

        public FSeqNameItem() {
            Priority = 1;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves Priority at 0.
        /// </summary>
        public FSeqNameItem(List<string> data) {
            _SID = sys.tryInt(data[0]);
            _Name = data[1];
            // Only an exact "Time" gives 0; any other text gives 1.
            _Type = data[6] == "Time" ? 0 : 1;
        }

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int sid => _SID;
        public string seqname => _Name;

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public int type => _Type;

        [DisplayStyle(IsHidden = true)]
        public int Priority {
            get { return _Priority; }
            set { _Priority = value; }
        }
    }
}
