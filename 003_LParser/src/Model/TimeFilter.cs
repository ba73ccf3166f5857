/*
 * Accepts items whose TimeInt falls in an optional inclusive range whose bounds persist in the
 * settings section, by the same rules as the book id range.
 */
using System.Xml.Linq;


namespace LParser.Model
{
    class TimeFilter : FilterBase
    {
        #region Свойства
        public override string Header { get { return "Время, мс"; } }
        public int? From
        {
            get 
            {
                var v = setting.getInt("From");
                // Zero is stored for an empty bound and reads back as null, so 0 cannot serve as a
                // real limit.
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
        internal TimeFilter(XElement sect)
            :base(sect)
        {
        }
        #endregion

        #region Реализация интерфейса
        internal override bool Fit(FCommonItem item)
        {
            // Bounds are inclusive, and a null or non-positive one leaves that side open. With
            // From null and To 500, a TimeInt of 500 passes and 501 fails.
            if (From > 0 && item.TimeInt < From)
                return false;
            if (To > 0 && item.TimeInt > To)
                return false;
            return true;
        }
        #endregion
    }
}
