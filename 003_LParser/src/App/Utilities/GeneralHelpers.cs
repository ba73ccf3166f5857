/*
 * Provides static helpers for three jobs: finding elements in the WPF visual tree and bringing a
 * DataGrid row and cell into view and focus; reading and writing named child elements of an
 * XElement; and string work on hyphenated digit dates and on file paths. In the DataGrid path,
 * GetRowForItem finds the row container, then GetCellContainer uses FindVisualChild to reach the
 * cells presenter inside that row. Every XElement getter goes through GetOrCreateElement, so
 * reading a missing value also adds an empty child element. Parse failures return defaults (0,
 * false, DateTime.MinValue) instead of throwing.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;
using System.Windows.Controls;

namespace App.Utilities
{
    internal static class GeneralHelpers
    {
        /// <summary>
        /// Searches depth-first in pre-order: each direct child is tested, and if it is not a T,
        /// its whole subtree is searched before the next sibling. The first match wins, and null
        /// means none was found.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(dependencyObject);
            for (int childindex = 0; childindex < childrenCount; childindex++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, childindex);
                if (child != null && child is T tchild)
                {
                    return tchild;
                }
                else
                {
                    var result = FindVisualChild<T>(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        public static DataGridCell GetCellContainer(DataGrid grid, DataGridRow row, int index)
        {
            if (row != null)
            {
                var presenter = FindVisualChild<DataGridCellsPresenter>(row);

                // A row whose template has not been applied has no visual children, so
                // ApplyTemplate builds them and the search is retried once.
                if (presenter == null)
                {
                    row.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(row);
                }
                if (presenter != null)
                {
                    var cell = presenter.ItemContainerGenerator.ContainerFromIndex(index) as DataGridCell;

                    // The cell may not exist yet because of virtualization. Scrolling its row and
                    // column into view asks the grid to generate it, and the lookup is then
                    // repeated. The result can still be null.
                    if (cell == null)
                    {
                        if (grid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                            grid.ScrollIntoView(row.Item, grid.Columns[index]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(index) as DataGridCell;
                    }
                    return cell;
                }
            }

            return null;
        }

        public static DataGridRow GetRowForItem(DataGrid grid, object item)
        {
            if (grid == null || item == null)
            {
                return null;
            }

            DataGridRow found_row = null;

            // Declared before it is assigned so that the lambda can unsubscribe itself at the end.
            EventHandler func = null;
            func = (s, e) =>
            {
                found_row = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;

                // If the row is not realized and generation is still pending, scrolling requests
                // it and this attempt ends. The handler runs again on the next StatusChanged.
                // Exceptions from ScrollIntoView are ignored.
                if (found_row == null && grid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    try
                    {
                        grid.ScrollIntoView(item);
                    }
                    catch (Exception)
                    { }

                    return;
                }

                var cell = GeneralHelpers.GetCellContainer(grid, found_row, 0);

                if (cell == null)
                {
                    return;
                }

                grid.SelectedItem = found_row.Item;
                cell.Focus();
                cell.IsSelected = true;
                // Unsubscribes only after a cell was focused and selected. Until then, every
                // status change retries.
                grid.ItemContainerGenerator.StatusChanged -= func;
            };

            grid.ItemContainerGenerator.StatusChanged += func;
            // Makes the first attempt synchronously. The method returns whatever this first call
            // found, so it can return null even though a later StatusChanged call still selects
            // the row.
            func(null, null);

            return found_row;
        }

        /// <summary>
        /// Returns the first child with this name, or appends a new empty one, which changes the
        /// tree. A null element gives null.
        /// </summary>
        public static XElement GetOrCreateElement(this XElement element, string name)
        {
            if (element == null)
                return null;
            XElement res = element?.Element(name);
            if (res == null)
            {
                res = new XElement(name);
                element.Add(res);
            }
            return res;
        }

        public static long GetLongValue(this XElement element, string name)
        {
            // Missing or non-numeric content gives 0. For example, "abc" yields 0, and an absent
            // element is created empty and also yields 0.
            if (long.TryParse(GetOrCreateElement(element, name)?.Value, out long value))
            {
                return value;
            }
            else
            {
                return 0;
            }
        }

        public static string GetStringValue(this XElement element, string name)
        {
            return GetOrCreateElement(element, name)?.Value;
        }
        public static DateTime GetDateTimeValue(this XElement element, string name)
        {
            if (DateTime.TryParse(GetOrCreateElement(element, name)?.Value, out DateTime value))
            {
                return value;
            }
            else
            {
                return new DateTime();
            }
        }
        public static bool GetBoolValue(this XElement element, string name)
        {
            if (bool.TryParse(GetOrCreateElement(element, name)?.Value, out bool value))
            {
                return value;
            }
            else
            {
                return false;
            }
        }
        public static XElement SetElementValue(this XElement element, string name, object value)
        {
            var res = GetOrCreateElement(element, name);
            // Stores the value's ToString text in the element, creating the element first if
            // needed.
            res.Value = value != null ? value.ToString() : null;
            return res;
        }

        public static int ParseInt(string str)
        {

            if (int.TryParse(str, out int value))
            {
                return value;
            }
            return 0;

        }

        /// <summary>
        /// Strips hyphens and right-pads with zeros to eight digits before parsing. For example,
        /// "1234-5" becomes "12345", then "12345000", then 12345000. Longer input is not cut, and a
        /// value above int's range parses to 0.
        /// </summary>
        public static int ParseDateDigits(string str)
        {
            string dateStr = str.Replace("-", string.Empty);
            if (dateStr.Length < 8)
            {
                int addZero = 8 - dateStr.Length;
                dateStr += new string('0', addZero);
            }
            return ParseInt(dateStr);
        }

        /// <summary>
        /// Inserts a hyphen after the fourth character, then at index 7, because the first hyphen
        /// shifted the rest. For example, 12345678 gives "1234-56-78" and 12345 gives "1234-5".
        /// </summary>
        public static string IntToDate(int dat)
        {
            var res = dat.ToString();
            if (res.Length > 4)
            {
                res = res.Insert(4, "-");
            }
            if (res.Length > 7)
            {
                res = res.Insert(7, "-");
            }
            return res;
        }

        public static string GetFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "";
            // Accepts both separator characters on any platform. A path ending in a separator has
            // no file name and gives "".
            var lastSepIndex = path.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            if (lastSepIndex == -1)
            {
                return path;
            }
            else
            {
                if (lastSepIndex == path.Length - 1)
                {
                    return "";
                }
                else
                {
                    return path.Substring(lastSepIndex + 1);
                }
            }
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            var file = GetFileName(path);
            if (string.IsNullOrWhiteSpace(file))
            {
                return "";
            }
            else
            {
                // Cuts at the last dot only. For example, "a.tar.gz" gives "a.tar" and ".hidden"
                // gives "".
                var lastDotIndex = file.LastIndexOf('.');
                if (lastDotIndex == -1)
                {
                    return file;
                }
                else
                {
                    return file.Substring(0, lastDotIndex);
                }
            }
        }

        public static string GetExtension(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return "";
            // Scans backward and stops at the first separator, so dots in directory names are
            // ignored. For example, "dir.v1/file" gives "". The returned extension includes the
            // dot.
            for (int i = path.Length - 1; i >= 0; i--)
            {
                char current = path[i];
                if (current == '.')
                {
                    return path.Substring(i, path.Length - i);
                }
                else if (current == Path.DirectorySeparatorChar || current == Path.AltDirectorySeparatorChar)
                {
                    break;
                }
            }

            return "";
        }

        public static string GetDirectoryName(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath)) return "";
            // A separator at index 0, as in "/file", gives "".
            var lastSepIndex = filepath.LastIndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            if (lastSepIndex == -1)
            {
                return "";
            }
            else
            {
                return filepath.Substring(0, lastSepIndex);
            }
        }

        public static string TrimPathSeparators(this string path)
        {
            // Slashes are trimmed before whitespace, so surrounding spaces protect them. For
            // example, " /a/ " gives "/a/".
            return path.Trim('\\', '/').Trim();
        }

        public static string TrimDots(this string path)
        {
            return path.Trim('.').Trim();
        }

        public static bool SubstringContains(this string str, int index, char c)
        {
            // An index equal to the length searches an empty string and returns false. A larger
            // index makes Substring throw.
            return str.Substring(index).Contains(c);
        }

    }
}
