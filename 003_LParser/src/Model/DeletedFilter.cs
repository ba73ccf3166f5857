/*
 * Rejects items whose Deleted mark is '1' or higher and hands every other item to the base check,
 * which accepts it.
 */
using System.Windows.Controls;
using System.Xml.Linq;

namespace LParser.Model
{
    class DeletedFilter : FilterBase
    {
        #region Свойства:статус файла
        public override string Header { get { return "М.у.д"; } }
        #endregion

        #region Реализация интерфейса
        internal override bool Fit(FCommonItem item)
        {
            // The comparison is by character code, so '0' passes and '1' fails.
            if (item.Deleted >= '1')
                return false;
            return base.Fit(item);
        }
        #endregion

        #region Конструктор
        internal DeletedFilter(XElement set)
            :base(set)
        {
        }
        #endregion
    }
}
