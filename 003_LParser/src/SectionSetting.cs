/*
 * Reads and writes typed values as text in named child elements of one XML element, creating
 * elements on demand; typed getters fall back to defaults instead of throwing on missing or
 * malformed text.
 */
namespace LParser
{
using System.Windows;
using System.Xml.Linq;

    internal class SectionSetting
    {
        internal XElement root { get; set; }

        internal SectionSetting(XElement rt)
        {
            root = rt;
        }

        /// <summary>
        /// Returns the existing child or adds an empty one, so repeated calls share one element;
        /// unlike _get, this needs a non-null root.
        /// </summary>
        internal XElement section (string name)
        {
            XElement c;
            c= root.Element(name);
            if (null != c)
                return c;
            c = new XElement(name);
            root.Add(c);
            return (c);
        }

        string _get(string prop)
        {
            XElement d = root?.Element(prop);
            if (null == d)
                return (null);
            return d.Value;
        }
        internal string getStr (string prop)
        {
            return _get(prop);
        }
        internal int getInt(string prop, int? def = null)
        {
            int value;
            if (int.TryParse(_get(prop), out value))
                return (value);
            // Example: text "abc" with def 5 returns 5, and without def it returns 0.
            return (def.HasValue ? def.Value : 0);
        }
        internal bool getBool(string prop)
        {
            bool value;
            if (bool.TryParse(_get(prop), out value))
                return (value);
            return (false);
        }

        double? _getdouble(string prop)
        {
            double value;
            if (double.TryParse(_get(prop), out value))
                return (value);
            return (null);
        }

        internal double getDoubleOrZero(string prop)
        {
            var v = _getdouble(prop);
            if (null != v) return (v.Value);
            return (0.0);
        }
        internal double getDoubleOrNan(string prop)
        {
            var v = _getdouble(prop);
            if (null != v) return (v.Value);
            // Unlike getDoubleOrZero, an unset value stays distinguishable from a stored 0.
            return (double.NaN);
        }
        internal void Set (string prop, object value)
        {
            if (string.IsNullOrWhiteSpace(prop))
                return;
            var el = root.Element(prop);
            if (null == el)
            {
                el = new XElement(prop);
                root.Add(el);
            }
            // Null is stored as empty text, which the getters read back as missing; ToString and
            // TryParse both use the current culture.
            el.Value = (null == value ? "" : value.ToString());
        }
    }
}
