/*
 * Accepts an item when its Lang matches an enabled option, "ru" for Ru or "en" for En, with both
 * flags kept in the settings section.
 */
using System.Xml.Linq;

namespace LParser.Model
{
    class LanguageFilter : FilterBase
    {
        #region Свойства
        public override string Header { get { return "Язык"; } }
        public bool Ru
        {
            get { return setting.getBool("Ru"); }
            set { setting.Set("Ru", value); }
        }
        public bool En
        {
            get { return setting.getBool("En"); }
            set { setting.Set("En", value); }
        }
        #endregion

        #region Конструктор
        internal LanguageFilter(XElement sect)
            :base(sect)
        {
        }
        #endregion

        #region Реализация интерфейса
        /// <summary>
        /// The options combine with OR. Any other language is rejected, as is every item when
        /// neither flag is set, and matching is exact and case-sensitive.
        /// </summary>
        internal override bool Fit(FCommonItem item)
        {
            if (Ru && item.Lang == "ru")
                return true;
            if (En && item.Lang == "en")
                return true;
            return false;
        }
        #endregion
    }
}
