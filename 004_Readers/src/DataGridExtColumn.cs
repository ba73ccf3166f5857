using System.Windows;
using System.Windows.Controls;

namespace Readers
{
    /// <summary>
    /// A text column of the history grid that keeps its width, display position and visibility
    /// in config, under "columns\c&lt;index&gt;" (the column's place in the XAML).
    /// </summary>
    public class DataGridExtColumn : DataGridTextColumn
    {
        string key;

        /// <summary>The display position stored by init; the column's own index when none is.</summary>
        public int configDisplayIndex { get; set; }

        public void init(int idx, int maxIndex)
        {
            configDisplayIndex = idx;
            int stored = config.GetInt("columns\\c" + idx + "\\index", -1);
            // A position beyond the last column (the grid had more columns once) is not used.
            if (stored >= 0 && stored <= maxIndex)
                configDisplayIndex = stored;
            double width = config.GetDouble("columns\\c" + idx + "\\width", -1.0);
            if (width >= 0.0)
                Width = new DataGridLength(width, DataGridLengthUnitType.Pixel);
            if (config.GetBool("columns\\c" + idx + "\\visible") == false)
                Visibility = Visibility.Collapsed;
            // Set last, so the values restored above are not written back.
            key = "columns\\c" + idx + "\\";
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (key == null)
                return;
            if (e.Property == ActualWidthProperty)
                config.SetData(key + "width", e.NewValue);
            else if (e.Property == DisplayIndexProperty)
                config.SetData(key + "index", e.NewValue);
            else if (e.Property == VisibilityProperty)
                config.SetData(key + "visible", Visibility == Visibility.Visible);
        }
    }
}
