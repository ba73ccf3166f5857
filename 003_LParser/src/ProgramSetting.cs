/*
 * Window position and size are kept as child elements of the settings root; setting one triggers a
 * file save, and a missing or unparseable value reads as NaN, not zero.
 */
namespace LParser
{
    internal class ProgramSetting: SettingFile
    {
        internal double Left { get { return getDoubleOrNan("Left"); } set { Set("Left", value); } }
        internal double Top { get { return getDoubleOrNan("Top"); } set { Set("Top", value); } }
        internal double Width { get { return getDoubleOrNan("Width"); } set { Set("Width", value); } }
        internal double Height { get { return getDoubleOrNan("Height"); } set { Set("Height", value); } }

        internal ProgramSetting(string file)
            :base(file)
        {
        }

    }
}
