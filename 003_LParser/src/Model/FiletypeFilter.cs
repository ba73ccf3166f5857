/*
 * Accepts an item when an enabled option matches its FileType: Fb2 lets through items typed
 * exactly "fb2", and NonFb2 lets through all others. Both flags live in the settings section.
 */
using System.Xml.Linq;

namespace LParser.Model
{
    class FiletypeFilter : FilterBase
    {
        #region Свойства
        public override string Header { get { return "filetype"; } }
        public bool Fb2 
        {  
            get { return setting.getBool("Fb2"); } 
            set { setting.Set("Fb2", value); }
        }
        public bool NonFb2 
        {
            get { return setting.getBool("NonFb2"); }
            set { setting.Set("NonFb2", value); }
        }
        #endregion

        #region Конструктор
        internal FiletypeFilter(XElement sect)
            :base(sect)
        {
        }
        #endregion

        #region Реализация интерфейса
        /// <summary>
        /// The two flags combine with OR, so with both false every item is rejected. The match is
        /// exact and case-sensitive, so "FB2" counts as non-fb2.
        /// </summary>
        internal override bool Fit(FCommonItem item)
        {
            if (Fb2 && item.FileType == "fb2")
                return true;
            if (NonFb2 && item.FileType != "fb2")
                return true;
            return false;
        }
        #endregion
    }
}
