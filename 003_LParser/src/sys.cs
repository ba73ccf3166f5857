using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace LParser
{
    static class sys
    {
        public static T FindVisualChild<T>(object obj) where T : class
        {
            for (int c = 0; c < VisualTreeHelper.GetChildrenCount((DependencyObject)obj); c++)
            {
                DependencyObject child = VisualTreeHelper.GetChild((DependencyObject)obj, c);
                if (child != null && child is T)
                {
                    return child as T;
                }
                else
                {
                    T childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }
        public static DataGridCell GetCell(object dataGrid, object rowContainer, int column)
        {
            DataGridCellsPresenter presenter = null;
            if (rowContainer != null)
            {
                // A row whose template is not applied yet has no cells presenter, so the template
                // is applied and the search repeated.
                presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    ((FrameworkElement)rowContainer).ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell != null) return cell;

                    // Cells are virtualized too: when the column's cell is missing, scroll it into
                    // view before asking for the container again.
                    if (((DataGrid)dataGrid).ItemContainerGenerator.Status !=
                                        GeneratorStatus.ContainersGenerated)
                    {
                        ((DataGrid)dataGrid).
                          ScrollIntoView(rowContainer, ((DataGrid)dataGrid).Columns[column]);
                    }

                    return presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                }
            }
            return null;
        }
        public static DataGridRow SetFocusRowItem(object datagrid, object item)
        {
            DataGridRow Row = null;
            EventHandler handler = null;

            if (datagrid == null || item == null)
            {
                return null;
            }

            // Runs at once and again on every generator status change, since the row container may
            // not exist until the grid has generated it after scrolling.
            handler = (sender, e) =>
            {
                DataGridCell dataGridCell;
                Row = ((DataGrid)datagrid).ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                // No container yet: scroll to ask the grid to generate it, then wait for the next
                // status change. A throw from ScrollIntoView is swallowed so the handler keeps
                // waiting.
                if (Row == null && ((DataGrid)datagrid).ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    try
                    {
                        ((DataGrid)datagrid).ScrollIntoView(item);
                    }
                    catch (System.Exception)
                    {
                    }
                    return;
                }

                dataGridCell = GetCell(datagrid, Row, 0);
                // The handler detaches itself only once a cell is found and focused; until then it
                // stays subscribed.
                if (dataGridCell != null)
                {
                    ((DataGrid)datagrid).SelectedItem = Row.Item;
                    dataGridCell.Focus();
                    dataGridCell.IsSelected = true;
                    ((DataGrid)datagrid).ItemContainerGenerator.StatusChanged -= handler;
                }
            };
            ((DataGrid)datagrid).ItemContainerGenerator.StatusChanged += handler ;
            handler?.Invoke(null, null);
            // Holds the row only if the first synchronous run found it; otherwise it is null and
            // focusing finishes later from the handler.
            return Row;
        }
        
        public static XElement getElement(this object parent, object name)
        {
            XElement ret;
            if (parent == null)
            {
                return null;
            }

            if (parent is object)
            {
                ret = ((XContainer)parent).Element((XName)(string)name);
            }
            else
            {
                ret = null;
            }

            if (ret == null)
            {
                ret = new XElement((XName)(string)name);
                ((XContainer)parent).Add(ret);
            }

            return ret;

        }
        public static long getLong(this object parent, object name)
        {
            long ret;
            if (long.TryParse((string)parent.getElement(name)?.Value, out ret))
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }
        public static string getValue(this object parent, object name)
        {
            var ele = parent.getElement(name);
            return (string)ele?.Value;
        }
        public static DateTime getDate(this object parent, object name)
        {
            if (DateTime.TryParse((string)(parent.getElement(name)?.Value), out DateTime ret))
            {
                return ret;
            }
            else
            {
                return new DateTime();
            }
        }
        public static bool getBool(this object parent, object name)
        {
            bool ret;
            if (bool.TryParse((string)parent.getElement(name)?.Value, out ret))
            {
                return ret;
            }
            else
            {
                return false;
            }
        }
        public static XElement setValue(this object parent, object name, object value)
        {
            var ret = parent.getElement(name);
            ret.Value = value != null ? value.ToString() : null;
            return ret;
        }

        public static int tryInt(object s)
        {
            int ret;
            if (int.TryParse((string)s,out ret))
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }
        public static int DateToInt(object str)
        {
            string s;
            s = ((string)str).Replace("-", string.Empty);
            if (s.Length < 8)
            {
                int l = 8 - s.Length;
                s = s + new string('0', l);
            }
            return tryInt(s);
        }
        public static string IntToDate(int dat)
        {
            string s = "";
            s = dat.ToString();
            if (s.Length > 4)
            {
                s = s.Insert(4, "-");
            }
            if (s.Length > 7)
            {
                s = s.Insert(7, "-");
            }
            return s;
        }
        public static string GetFileName(object fname)
        {
            if (string.IsNullOrWhiteSpace((string)fname))
            {
                return "";
            }
            var position = ((string)fname).LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            if (position == -1)
                return (string)fname;
            if (position == ((string)fname).Length - 1)
                return "";
            return ((string)fname).Substring(position + 1);
        }

        public static string GetFileNameWithoutExtension(object fname)
        {

            // Only the last dot separates the extension, so "a.tar.gz" gives "a.tar" and ".cfg"
            // gives "".
            if (string.IsNullOrWhiteSpace((string)(fname = GetFileName(fname))))
                return "";
            var position = ((string)fname).LastIndexOf('.');
            if (position == -1)
                return (string)fname; // no dot, return all
            return ((string)fname).Substring(0, position);
        }
        public static string GetExtension(object fname)
        {
            if (string.IsNullOrWhiteSpace((string)fname))
                return "";
            for (int i = ((string)fname).Length - 1; i >= 0; i--)
            {
                var c = ((string)fname)[i];
                if (c == '.')
                    return ((string)fname).Substring(i, ((string)fname).Length - i);
                if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)
                    break;
            }
            return "";
        }

        public static string GetDirectoryName(object path)
        {
            if (string.IsNullOrWhiteSpace((string)path))
                return "";

            var position = ((string)path).LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            if (position == -1) {
                return "";
            }

            return ((string)path).Substring(0, position);
        }
        public static string TrimSeparator(this object str)
        {
            return ((string)str).Trim(new char[] { '\\', '/' }).Trim();
        }
        public static string TrimPoint(this object str)
        {
            return ((string)str).Trim(new char[] { '.' }).Trim();
        }
        public static bool Contains(this object str, int startindex, char ch)
        {
            return ((string)str).Substring(startindex).Contains(ch);
        }
    }
}
