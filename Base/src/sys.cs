using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Base
{
    /// <summary>
    /// Path, string and visual-tree helpers. Paths are Windows paths: both '\' and '/' divide them.
    /// </summary>
    public static class sys
    {
        static readonly char[] separators = { '\\', '/' };

        /// <summary>The number of separators in an index line: its last field is publisher.</summary>
        public static int descCount => (int)desc.publisher;

        public static string TrimSeparator(string str) => (str ?? "").Trim(separators).Trim();

        public static string TrimPoint(string str) => (str ?? "").Trim('.').Trim();

        /// <summary>Joins two path parts with one '\'; an empty part is left out.</summary>
        public static string CombinePath(string path, string name)
        {
            path = TrimSeparator(path);
            name = TrimSeparator(name);
            if (path == "")
                return name;
            return name == "" ? path : path + "\\" + name;
        }

        public static string GetFileName(string fname)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return "";
            return fname.Substring(fname.LastIndexOfAny(separators) + 1);
        }

        /// <summary>Only the last point starts the extension: "a.tar.gz" gives "a.tar".</summary>
        public static string GetFileNameWithoutExtension(string fname)
        {
            fname = GetFileName(fname);
            int position = fname.LastIndexOf('.');
            return position < 0 ? fname : fname.Substring(0, position);
        }

        /// <summary>The extension with its point, or "".</summary>
        public static string GetExtension(string fname)
        {
            fname = GetFileName(fname);
            int position = fname.LastIndexOf('.');
            return position < 0 ? "" : fname.Substring(position);
        }

        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";
            int position = path.LastIndexOfAny(separators);
            return position < 0 ? "" : path.Substring(0, position);
        }

        /// <summary>
        /// Drops the chars Windows refuses in a file name; for a path the separators and ':' stay.
        /// </summary>
        public static string removeInvalidChars(string name, bool isPath = false)
        {
            string invalid = isPath ? "<>\"|?*" : "<>\"|?*\\/:";
            return new string((name ?? "").Where(c => c >= ' ' && invalid.IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// True when the stream holds the same bytes as the file; the stream is left at its start.
        /// </summary>
        public static bool EqualsFiles(Stream stream, string file)
        {
            try
            {
                stream.Position = 0;
                using (var fs = File.OpenRead(file))
                {
                    if (fs.Length != stream.Length)
                        return false;
                    int a;
                    while ((a = stream.ReadByte()) >= 0)
                        if (a != fs.ReadByte())
                            return false;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                stream.Position = 0;
            }
        }

        /// <summary>Opens the picture, saved as a temporary PNG, in the program the system shows pictures with; the file goes when it closes.</summary>
        public static void showImage(BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            try
            {
                using (var fs = File.Create(file))
                    encoder.Save(fs);
                var process = new Process { StartInfo = new ProcessStartInfo(file) { UseShellExecute = true }, EnableRaisingEvents = true };
                process.Exited += (s, e) => { try { File.Delete(file); } catch { } };
                process.Start();
            }
            catch { }
        }

        /// <summary>The entry's full name with '\' as separator.</summary>
        public static string CorrectName(this ZipArchiveEntry entry) => entry.FullName.Replace('/', '\\');

        // The type arguments are only bound to classes: a constraint naming a WPF type would load
        // WPF with sys, and the path and string helpers above are used where there is none.
        public static T FindVisualChild<T>(DependencyObject obj) where T : class
        {
            for (int c = 0; c < VisualTreeHelper.GetChildrenCount(obj); c++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, c);
                if (child is T found)
                    return found;
                T childItem = FindVisualChild<T>(child);
                if (childItem != null)
                    return childItem;
            }
            return null;
        }

        public static T FindVisualParent<T>(DependencyObject element) where T : class
        {
            DependencyObject parent = null;
            // GetParent throws for elements outside the visual tree such as content elements; the
            // logical parent is used then.
            try
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            catch
            {
                try
                {
                    parent = LogicalTreeHelper.GetParent(element);
                }
                catch { }
            }
            if (parent == null)
                return null;
            return parent as T ?? FindVisualParent<T>(parent);
        }

        static DataGridCell GetCell(DataGrid dataGrid, DataGridRow row, int column)
        {
            if (row == null)
                return null;
            // A row whose template is not applied yet has no cells presenter.
            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }
            if (presenter == null)
                return null;
            if (presenter.ItemContainerGenerator.ContainerFromIndex(column) is DataGridCell cell)
                return cell;
            // Cells are virtualized too: the column is scrolled into view before asking again.
            dataGrid.ScrollIntoView(row, dataGrid.Columns[column]);
            return presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
        }

        /// <summary>
        /// Selects the item's row and focuses its first cell. A row not generated yet is scrolled
        /// to, and the focus follows when the grid has generated it.
        /// </summary>
        public static DataGridRow SetFocusRowItem(DataGrid datagrid, object item)
        {
            if (datagrid == null || item == null)
                return null;
            DataGridRow row = null;
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                row = datagrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row == null && datagrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    try { datagrid.ScrollIntoView(item); } catch { }
                    return;
                }
                var cell = GetCell(datagrid, row, 0);
                if (cell != null)
                {
                    datagrid.SelectedItem = row.Item;
                    cell.Focus();
                    cell.IsSelected = true;
                    datagrid.ItemContainerGenerator.StatusChanged -= handler;
                }
            };
            datagrid.ItemContainerGenerator.StatusChanged += handler;
            handler(null, null);
            return row;
        }

        public static DataGridRow SetFocusRowIndex(DataGrid datagrid, int index)
        {
            if (datagrid == null || index < 0 || index >= datagrid.Items.Count)
                return null;
            return SetFocusRowItem(datagrid, datagrid.Items[index]);
        }
    }
}
