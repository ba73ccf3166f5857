using System.Diagnostics;
using System.Windows;

namespace LightLib
{
    public static class Global
    {
        /// <summary>A line for the start screen; the program has none, so it goes to the trace.</summary>
        public static void SendSplashParammakerString(object text) => Trace.WriteLine(text);
    }

    public partial class App
    {
        /// <summary>Captions a source may not take (string table entries).</summary>
        public static readonly string[] labels = { StringDecoder.StringTable.Get(0), StringDecoder.StringTable.Get(1) };
    }
}

namespace editor
{
    public static class Util
    {
        /// <summary>A message box with the text and caption of these resource keys.</summary>
        public static void PopupMessage(string textKey, string captionKey)
        {
            MessageBox.Show(LightLib.Languages.GetString(textKey), LightLib.Languages.GetString(captionKey));
        }
    }
}

namespace LightLib
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>Short forms the screens use on WPF controls.</summary>
    public static class WpfExtends
    {
        /// <summary>The text shown, null when none.</summary>
        public static string Value(this TextBlock tb) => string.IsNullOrEmpty(tb.Text) ? null : tb.Text;

        public static void Value(this TextBlock tb, object text) => tb.Text = text?.ToString() ?? "";

        /// <summary>The entered text, trimmed.</summary>
        public static string Caption(this TextBox box) => box.Text?.Trim();

        /// <summary>The data item a list box entry shows.</summary>
        public static object ListBoxParent(this ListBoxItem item) =>
            ItemsControl.ItemsControlFromItemContainer(item)?.ItemContainerGenerator.ItemFromContainer(item) ?? item.DataContext;

        /// <summary>Edits the current cell; selectAll selects the text of its editor.</summary>
        public static bool BeginEdit(this DataGrid grid, DataGridEditingUnit unit, bool selectAll)
        {
            bool res = grid.BeginEdit();
            if (res && selectAll)
                (Keyboard.FocusedElement as TextBox)?.SelectAll();
            return res;
        }

        /// <summary>Calls the handler with the old and new value whenever that property of d changes.</summary>
        public static void RegisterPropertyChanged(this DependencyObject d, DependencyPropertyChangedEventHandler handler, DependencyProperty p)
        {
            object old = d.GetValue(p);
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(p, d.GetType()).AddValueChanged(d, (s, e) =>
            {
                object now = d.GetValue(p);
                var args = new DependencyPropertyChangedEventArgs(p, old, now);
                old = now;
                handler(d, args);
            });
        }

        /// <summary>The localised text of a key (an application resource), else the value's own text.</summary>
        public static object Localize(this object key) => Application.Current?.TryFindResource(key) as string ?? key?.ToString();
    }

    public static class Stat
    {
        public static class MainLinker
        {
            /// <summary>The program command of that name (an application resource).</summary>
            public static object GetCommand(string name) => Application.Current?.TryFindResource(name);
        }
    }

    /// <summary>Texts of application resources.</summary>
    public static class Languages
    {
        public static string GetString(string key) => Application.Current?.TryFindResource(key) as string ?? key;
    }

    /// <summary>Resource keys of captions.</summary>
    public static class _Caption
    {
        public const string OpenCatalog = "OpenCatalog";
        public const string Delete = "Delete";
    }

    /// <summary>Settings keys.</summary>
    public static class Caption
    {
        public const string _SelectFolder = "SelectFolder";
    }

    public static class DataTemplateClass
    {
        public static class Properties
        {
            public const string TemplateDeleteFromFavorites = "Удалить из «{0}»";
        }
    }

    public static class UiTemplatesClass
    {
        public static class Properties
        {
            public const string CheckedCountTemplate = "Отмечено: {0}";
        }
    }
}

namespace LightLib.Resources
{
    public static class SourceProp
    {
        public const string reservedLabel = "Это имя зарезервировано, выберите другое.";
        public const string emptyList = "Добавьте хотя бы один INPX или каталог.";
    }

    public static class Errors
    {
        public const string _Attention = "Внимание";
    }
}
