/*
 * Declares small data classes across several namespaces, plus code-behind for a window that only
 * loads its XAML. Item keeps its description in a private field reached through get and set
 * methods. ItemContainer holds a list of items. TextFormat carries display settings, with its
 * weight starting at normal, and Placeholder is empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace Model
{
    class Item
    {
        public string Name { get; set; }
        string _Description;
        public string GetDescription()
        {
            return _Description;
        }
        public void SetDescription(string a)
        {
            _Description = a;
        }
    }
}

namespace Containers
{
    class ItemContainer
    {
        public List<Model.Item> Items { get; set; }
    }
}

namespace Defaults
{
    class Placeholder
    {
    }
}

namespace Formatting
{
    class TextFormat
    {
        public FontWeight fontWeight { get; set; } = FontWeights.Normal;
        public bool underline { get; set; }
        public string Header { get; set; }
        public string Caption { get; set; }
        public object Content { get; set; }
        public object Inline { get; set; }
    }
}

namespace LightLib
{
    /// <summary>
    /// FormatWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FormatWindow : Window
    {
        public FormatWindow()
        {
            InitializeComponent();
        }
    }

}
