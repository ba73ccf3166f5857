using Base;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Editor
{
    /// <summary>
    /// A column of the book grid: it shows the record's field named by SortMemberPath (the edited
    /// value, else the book's) and keeps its place, as the user moves it, in the settings.
    /// </summary>
    public class DataGridExtColumn : DataGridColumn
    {
        int index = -1;

        /// <summary>The place saved for the column, or its own index.</summary>
        public int configDisplayIndex { get; private set; }

        string configName => @"datagrid\column" + index;

        public void init(int index, int lastIndex)
        {
            this.index = index;
            int i = config.GetInt(configName, index);
            configDisplayIndex = i < 0 || i > lastIndex ? index : i;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DisplayIndexProperty && index >= 0)
                config.SetData(configName, DisplayIndex);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            text.SetBinding(TextBlock.TextProperty, new Binding { Converter = FieldConverter.Instance, ConverterParameter = SortMemberPath });
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => GenerateElement(cell, dataItem);

        class FieldConverter : IValueConverter
        {
            public static readonly FieldConverter Instance = new FieldConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is Record rec) || !Enum.TryParse(parameter as string, out desc id))
                    return "";
                if (id == desc.fileName)
                    return rec.FileName;
                return RecordBase.Display(rec.getValue(id), id)?.ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
