using System;
using System.Collections.Generic;
using System.Windows;
namespace LParser.Model
{
    class FBookItem : IComparable
    {
        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int bid => _b;
        [DisplayStyle(Width=200)]
        public string Title => _tt;
        [DisplayStyle(Align = HorizontalAlignment.Right,IsFormatInt =true)]
        public long FileSize => _ff;
        [DisplayStyle(Align = HorizontalAlignment.Center, SortPath="TimeInt")]
        public string Time => sys.IntToDate(TimeInt);
        [DisplayStyle(IsHidden = true)]
        public int TimeInt => _t;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Lang => _l;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string SrcLang => _s;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string FileType => _f;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public char Deleted => _d;
        public string Keywords => _w;
        internal FBook parent;
        private readonly int _b;/// untuk id buku
        private readonly string _tt;/// title
        private readonly Int64 _ff;/// filesize
        private readonly int _t;/// tanggal upload yyymmdd
        private readonly string _l;/// bahasa output
        private readonly string _s;/// bahasa sumber
        private readonly string _f;/// file type
        private readonly char _d;/// '1' deleted
        private readonly string _w;
        /// <summary>
        /// Expects at least 14 fields; indexes 4, 8, 9, 11 and 12 are never read.
        /// </summary>
        public FBookItem(List<string> data)
        {
            _b = sys.tryInt(data[0]);

            Int64 zz;
            // A size that fails to parse leaves _ff at 0 rather than throwing; the entry is still
            // built.
            if (Int64.TryParse(data[1], out zz)) _ff = zz;

            _tt = data[3];
            _l = data[5];
            _s = data[6];
            _f = data[7].Trim();
            // Reads FileType, which returns _f, so the empty-type default of "epub" must come
            // after the trim above.
            if (String.IsNullOrWhiteSpace(FileType)) _f = "epub";
            // An empty deleted field counts as '0', not deleted; only the first character of a
            // longer value is kept.
            _d = System.Convert.ToChar(data[10] == "" ? '0' : data[10][0]);
            _w = data[13];
            // The date is parsed last so a bad or short date leaves _t at 0 without losing the
            // fields already set.
            try
            {
                _t = sys.DateToInt(data[2].Substring(0, 10));
            }
            catch
            {

            }
        }
        public int CompareTo(object obj)
        {
            return bid - (obj as FBookItem).bid;
        }
     
    }
    

}
