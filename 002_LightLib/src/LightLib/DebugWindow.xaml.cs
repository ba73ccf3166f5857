/*
 * A window that lists debug messages in a list box, where each call to Message appends one more
 * line.
 */
using System.Windows;
using System.Windows.Controls;
using Base;

namespace LightLib
{
    /// <summary>
    /// Логика взаимодействия для DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
        }

        public void Message(string msg)
        {
			lbox.Items.Add(msg);
        }
    }
}
