/*
 * Static helpers in three groups: WPF DataGrid navigation that searches the visual tree to reach
 * and focus a row's cell, XML extension methods that read and write child element values, and
 * string helpers for compact date numbers and path pieces. SetFocusRowItem calls GetCell, and
 * GetCell calls FindVisualChild. Every XML getter goes through getElement, so reading a missing
 * value also appends an empty element to the tree. Parse failures fall back to 0, false or the
 * default DateTime instead of throwing.
 */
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
        /// <summary>
        /// Depth-first search. Each child is tested before the search goes into that child's
        /// subtree, and only then moves to the next sibling. Returns the first match of type T, or
        /// null if no descendant matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : class
        {
            for (int c = 0; c < VisualTreeHelper.GetChildrenCount(obj); c++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, c);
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
        /// <summary>
        /// If the presenter is missing, ApplyTemplate builds the row's template and the search is
        /// repeated. If the cell container is missing and the grid has not finished generating
        /// containers, the grid scrolls to the cell and the lookup is tried once more, which can
        /// still return null.
        /// </summary>
        public static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            DataGridCellsPresenter presenter = null;
            if (rowContainer != null)
            {
                presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell != null) return cell;

                    if (dataGrid.ItemContainerGenerator.Status !=
                                        GeneratorStatus.ContainersGenerated)
                    {
                        dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                    }

                    return presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                }
            }
            return null;
        }
        /// <summary>
        /// The handler runs once right away and again on every generator StatusChanged. If the row
        /// is not yet generated, it scrolls and waits for the next status change to retry. The
        /// returned Row reflects only the first, synchronous attempt, so it can be null even when
        /// focusing succeeds later.
        /// </summary>
        public static DataGridRow SetFocusRowItem(DataGrid datagrid, object item)
        {
            DataGridRow Row = null;
            // The handler is declared as null first so the lambda can refer to itself when it
            // unsubscribes.
            EventHandler handler = null;

            if (datagrid == null || item == null)
            {
                return null;
            }

            handler = (sender, e) =>
            {
                DataGridCell dataGridCell;
                Row = datagrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (Row == null && datagrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    try
                    {
                        // Exceptions are swallowed here. A retry comes from the next StatusChanged
                        // event.
                        datagrid.ScrollIntoView(item);
                    }
                    catch (System.Exception)
                    {
                    }
                    return;
                }

                dataGridCell = GetCell(datagrid, Row, 0);
                if (dataGridCell != null)
                {
                    datagrid.SelectedItem = Row.Item;
                    dataGridCell.Focus();
                    dataGridCell.IsSelected = true;
                    // Unsubscribing only after a cell is focused keeps the handler retrying until
                    // that happens.
                    datagrid.ItemContainerGenerator.StatusChanged -= handler;
                }
            };
            datagrid.ItemContainerGenerator.StatusChanged += handler ;
            handler?.Invoke(null, null);
            return Row;
        }
        
        /// <summary>
        /// Returns the first child with this name, creating and appending an empty one if it is
        /// missing. A null parent yields null.
        /// </summary>
        public static XElement getElement(this XContainer parent, string name)
        {
            XElement ret;
            if (parent == null)
            {
                return null;
            }

            if (parent is object)
            {
                ret = parent.Element(name);
            }
            else
            {
                ret = null;
            }

            if (ret == null)
            {
                ret = new XElement(name);
                parent.Add(ret);
            }

            return ret;

        }
        /// <summary>
        /// A missing, empty or non-numeric value gives 0. For example, "42" gives 42 and "abc"
        /// gives 0.
        /// </summary>
        public static long getLong(this XContainer parent, string name)
        {
            long ret;
            if (long.TryParse(parent.getElement(name)?.Value, out ret))
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }
        public static string getValue(this XContainer parent, string name)
        {
            var ele = parent.getElement(name);
            return ele?.Value;
        }
        /// <summary>
        /// Parsing uses the current culture. Unparsable text gives default(DateTime), the same
        /// value as DateTime.MinValue.
        /// </summary>
        public static DateTime getDate(this XContainer parent, string name)
        {
            if (DateTime.TryParse(parent.getElement(name)?.Value, out DateTime ret))
            {
                return ret;
            }
            else
            {
                return new DateTime();
            }
        }
        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any letter case. So "1" gives false.
        /// </summary>
        public static bool getBool(this XContainer parent, string name)
        {
            bool ret;
            if (bool.TryParse(parent.getElement(name)?.Value, out ret))
            {
                return ret;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The value is stored through ToString, so the getters above read back whatever text that
        /// produces.
        /// </summary>
        public static XElement setValue(this XContainer parent, string name, object value)
        {
            var ret = parent.getElement(name);
            ret.Value = value != null ? value.ToString() : null;
            return ret;
        }

        /// <summary>
        /// Null, empty, non-numeric or out-of-range text all give 0.
        /// </summary>
        public static int tryInt(string s)
        {
            int ret;
            if (int.TryParse(s,out ret))
            {
                return ret;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Removes dashes and right-pads with zeros to eight digits. For example, "1234-5" becomes
        /// "12345" and then 12345000. Longer input is not cut, and a result past the int range
        /// becomes 0.
        /// </summary>
        public static int DateToInt(string str)
        {
            string s;
            s = str.Replace("-", string.Empty);
            if (s.Length < 8)
            {
                int l = 8 - s.Length;
                s = s + new string('0', l);
            }
            return tryInt(s);
        }
        /// <summary>
        /// Inverse of DateToInt. A dash goes in after the fourth digit and another after the sixth.
        /// For example, 12345678 becomes "1234-5678" and then "1234-56-78". Numbers with four
        /// digits or fewer come back unchanged.
        /// </summary>
        public static string IntToDate(int dat)
        {
            string s = dat.ToString();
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
        /// <summary>
        /// Takes the text after the last slash or backslash. For example, "a/b.txt" gives "b.txt",
        /// a trailing separator gives "", and a name with no separator comes back whole.
        /// </summary>
        public static string GetFileName(string fname)
        {
            if (string.IsNullOrWhiteSpace(fname))
            {
                return "";
            }
            var position = fname.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            if (position == -1)
                return fname;
            if (position == fname.Length - 1)
                return "";
            return fname.Substring(position + 1);
        }

        /// <summary>
        /// Cuts the name at its last dot. For example, "x.tar.gz" gives "x.tar", and ".cfg" gives
        /// "".
        /// </summary>
        public static string GetFileNameWithoutExtension(string fname)
        {

            if (string.IsNullOrWhiteSpace(fname = GetFileName(fname)))
                return "";
            var position = fname.LastIndexOf('.');
            if (position == -1)
                return fname; // no dot, return all
            return fname.Substring(0, position);
        }
        /// <summary>
        /// Scans backward and stops at a separator, so a dot in a directory name is never taken.
        /// For example, "d.v2/file" gives "". The result includes the dot.
        /// </summary>
        public static string GetExtension(string fname)
        {
            if (string.IsNullOrWhiteSpace(fname))
                return "";
            for (int i = fname.Length - 1; i >= 0; i--)
            {
                var c = fname[i];
                if (c == '.')
                    return fname.Substring(i, fname.Length - i);
                if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)
                    break;
            }
            return "";
        }

        /// <summary>
        /// Everything before the last separator. For example, "/file" gives "", and a path with no
        /// separator also gives "".
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";

            var position = path.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            if (position == -1) {
                return "";
            }

            return path.Substring(0, position);
        }
        /// <summary>
        /// Slashes are trimmed before whitespace. So in "a/ " the space shields the slash, and the
        /// result is "a/".
        /// </summary>
        public static string TrimSeparator(this string str)
        {
            return str.Trim(new char[] { '\\', '/' }).Trim();
        }
        public static string TrimPoint(this string str)
        {
            return str.Trim(new char[] { '.' }).Trim();
        }
        /// <summary>
        /// A startindex equal to the length searches the empty string and gives false. A larger
        /// startindex makes Substring throw.
        /// </summary>
        public static bool Contains(this string str, int startindex, char ch)
        {
            return str.Substring(startindex).Contains(ch);
        }
    }
}
