using System;
using System.Collections.Generic;
using System.Windows;
namespace LParser.Model
{
    class FBookItem : IComparable
    {
        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int bid => _bid;
        [DisplayStyle(Width=200)]
        public string Title => _title;
        [DisplayStyle(Align = HorizontalAlignment.Right,IsFormatInt =true)]
        public long FileSize => _fileSize;
        [DisplayStyle(Align = HorizontalAlignment.Center, SortPath="TimeInt")]
        public string Time => sys.IntToDate(TimeInt);
        [DisplayStyle(IsHidden = true)]
        public int TimeInt => _timeInt;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Lang => _lang;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string SrcLang => _srcLang;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string FileType => _fileType;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public char Deleted => _deleted;
        public string Keywords => _keywords;
        internal FBook parent;
        private readonly int _bid;/// untuk id buku
        private readonly string _title;/// title
        private readonly Int64 _fileSize;/// filesize
        private readonly int _timeInt;/// tanggal upload yyymmdd
        private readonly string _lang;/// bahasa output
        private readonly string _srcLang;/// bahasa sumber
        private readonly string _fileType;/// file type
        private readonly char _deleted;/// '1' deleted
        private readonly string _keywords;
        /// <summary>
        /// Expects at least 14 fields; indexes 4, 8, 9, 11 and 12 are never read.
        /// </summary>
        public FBookItem(List<string> data)
        {
            _bid = sys.tryInt(data[0]);

            Int64 size;
            // A size that fails to parse leaves _fileSize at 0 rather than throwing; the entry is
            // still built.
            if (Int64.TryParse(data[1], out size)) _fileSize = size;

            _title = data[3];
            _lang = data[5];
            _srcLang = data[6];
            _fileType = data[7].Trim();
            // Reads FileType, which returns _fileType, so the empty-type default of "epub" must
            // come after the trim above.
            if (String.IsNullOrWhiteSpace(FileType)) _fileType = "epub";
            // An empty deleted field counts as '0', not deleted; only the first character of a
            // longer value is kept.
            _deleted = data[10] == "" ? '0' : data[10][0];
            _keywords = data[13];
            // The date is parsed last so a bad or short date leaves _timeInt at 0 without losing
            // the fields already set.
            try
            {
                _timeInt = sys.DateToInt(data[2].Substring(0, 10));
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
