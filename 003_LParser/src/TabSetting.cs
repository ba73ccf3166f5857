/*
 * Stores a tab's Url and LastModified as text children of the element it wraps, through the
 * inherited getters and Set.
 */
namespace LParser
{
    using System.Xml.Linq;

    class TabSetting: SectionSetting
    {
        internal string Url { get { return getStr("Url"); } set { Set("Url", value); } }
        internal string LastModified { get { return getStr("LastModified"); } set { Set("LastModified", value); } }

        internal TabSetting(XElement el)
            :base(el)
        {
        }
    }
}
