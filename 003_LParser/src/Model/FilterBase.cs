/*
 * Common base for the item filters: each one wraps an XML section in a SectionSetting and exposes
 * a Header, a persisted IsMarked flag and a Fit check that subclasses override.
 */
using System.Windows.Controls;
using System.Xml.Linq;

namespace LParser.Model
{
    abstract partial class FilterBase : BaseNotify
    {
        #region Свойства:статус файла
        public virtual string Header {get { return "Unknow";}}
        public bool IsMarked 
        { 
            get { return setting.getBool("IsMarked"); }
            set 
            {
                // The value is stored before the change notification is raised, so listeners that
                // read IsMarked see the new value.
                setting.Set("IsMarked",value);
                SetProperty("IsMarked");
            }
        }
        #endregion

        protected FilterBase(XElement sect) { setting = new SectionSetting(sect); }

        #region Свойства:нормальные
        protected SectionSetting setting { get; set; }
        int totalFit_ = 0;
        internal int totalFit
        {
            get { return totalFit_; }
            set { totalFit_ = value; }
        }
        #endregion

        #region Реализация интерфейса
        /// <summary>
        /// By default every item is accepted; DeletedFilter falls through to this after its own
        /// test.
        /// </summary>
        internal virtual bool Fit(FCommonItem item)
        {
            return true;
        }
        #endregion
    }
}
