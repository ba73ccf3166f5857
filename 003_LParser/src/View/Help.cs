using System.Windows;
using System.Windows.Controls;

namespace LParser.View
{
    /// <summary>
    /// The F1 window: the keys the book grid handles.
    /// </summary>
    public class Help : Window
    {
        public Help()
        {
            Title = "Help";
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new TextBlock
            {
                Margin = new Thickness(10),
                Text = "Space, Enter — отметить / снять отметку (несколько строк — отметить)\nInsert — отметить\nDelete — снять отметку\nF1 — справка"
            };
        }
    }
}
