/*
 * Accepts items whose BookId lies in an optional inclusive range, with both bounds read from and
 * written to the filter's settings section.
 */
using System.Xml.Linq;


namespace LParser.Model
{
    class BookidFilter : FilterBase
    {
        #region Свойства
        public override string Header { get { return "bookid"; } }
        public int? From
        {
            get
            {
                var v = setting.getInt("From");
                // A stored 0 reads back as null, so zero means "no bound" and cannot itself serve
                // as a limit.
                return v == 0 ? new int?() : v;
            }
            set { setting.Set("From", value); }
        }
        public int? To
        {
            get
            {
                var v = setting.getInt("To");
                return v == 0 ? new int?() : v;
            }
            set { setting.Set("To", value); }
        }
        #endregion

        #region Конструктор
        internal BookidFilter(XElement sect)
            :base(sect)
        {
        }
        #endregion

        #region Реализация интерфейса
        internal override bool Fit(FCommonItem item)
        {
            // A null or non-positive bound makes the lifted comparison false, so that side stays
            // open. For example, From 100 and To 200 pass 150 and 200 but reject 99 and 201.
            if (From > 0 && item.BookId < From)
                return false;
            if (To > 0 && item.BookId > To)
                return false;
            return true;
        }
        #endregion
    }
}
