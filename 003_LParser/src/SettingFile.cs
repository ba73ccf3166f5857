namespace LParser
{
    using System;
using System.Windows;
using System.Xml.Linq;

    internal partial class SettingFile: SectionSetting
    {
        object xml;
        object savePath;

        internal void save()
        {
            // Send runs the write synchronously on the captured user-interface context; any
            // failure is swallowed, so a failed save leaves the previous file in place.
            try { config.context.Send(ct, null); }catch(Exception){ }
        }
        /// <summary>
        /// Every change to the XML tree triggers a full save.
        /// </summary>
        void cs(object c, XObjectChangeEventArgs e)
        {
            this.save();
        }

        void ct(object c)
        {
            ((XDocument)xml).Save((string)savePath);
        }
    }
}
