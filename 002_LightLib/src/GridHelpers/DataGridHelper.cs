/*
 * Static helpers for WPF DataGrid and TextBlock work: depth-first searches down and up the visual
 * tree, cell lookup that copes with row and column virtualization, deferred scrolling to an item,
 * a pulse animation and small string trims. GetCell uses FindVisualChild to reach a row's
 * DataGridCellsPresenter. ScrollToItem calls GetCell from a LayoutUpdated handler, so the row and
 * its first cell are tried again after each layout pass until they have been generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace GridHelpers
{
    static internal class DataGridHelper
    {
        /// <summary>
        /// Searches depth-first in pre-order: each child is tested, and its whole subtree is
        /// searched before the next sibling, so the first match in that order wins. Returns null
        /// when nothing matches, including for an element with no children.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject element) where T : System.Windows.DependencyObject
        {
            // Поиск ребенка в дереве элементов

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject visual = VisualTreeHelper.GetChild(element, i);

                if (visual != null && visual is T)
                {
                    return (T)visual;
                }
                else
                {
                    var childItem = FindVisualChild<T>(visual);
                    if (childItem != null)
                        return childItem;
                }
            }
            return null;
        }

        public static T FindVisualParent<T>(DependencyObject element) where T : System.Windows.DependencyObject
        {
            DependencyObject parent = null;
            try
            {
               // VisualTreeHelper.GetParent throws for an element that is not a Visual or
               // Visual3D, such as a content element in a document. The logical parent is then
               // used instead, and if that also fails the walk ends with null.
               parent = VisualTreeHelper.GetParent(element);
            }
            catch {
                try
                {
                    parent = LogicalTreeHelper.GetParent(element);
                }
                catch { }
            }
            if (parent == null) return null;
            if (parent is T) return (T)parent;
            // The search starts from the parent, so the element itself is never returned even when
            // it is a T.
            return FindVisualParent<T>(parent);

        }

        /// <summary>
        /// Получает ячейку DataGrid.
        /// </summary>
        /// <param name="grid">DataGrid, содержащий ячеку.</param>
        /// <param name="row">Строка DataGridRow, содержащая ячейку</param>
        /// <param name="columnIndex">Номер ячейки</param>
        /// <returns></returns>
        public static DataGridCell GetCell(DataGrid grid, DataGridRow row, int columnIndex)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(row);

                // The presenter lookup can fail when the row's template has not been applied yet,
                // so the template is applied and the search is repeated once.
                if (presenter == null)
                {
                    /// если запись виртуализируется, то нужно обновить шаблон содержащий строку, прежде чем получить DataGridCellsPresenter.
                    row.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(row);
                }

                if (presenter != null)
                {
                    // try to get the cell but it may possibly be virtualized
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;

                    if (cell == null)
                    {
                        /// теперь если ячейка все еще ее можно установить как виртуализированную.
                        if (grid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        {
                            // Scrolling the row item and the requested column into view makes the
                            // grid realize that cell, so the second ContainerFromIndex can
                            // succeed; when generation has already finished, the lookup is simply
                            // repeated.
                            grid.ScrollIntoView(row.Item, grid.Columns[columnIndex]);
                        }
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
                    }
                    return cell;
                }
            }

            return null;
        }

        public static void ScrollToIndex(DataGrid grid , int indx)
        {
            if (indx < 0) return;
            // The items are copied into a list so the index picks an item by its position in
            // grid.Items; a negative index does nothing.
            var rows = new List<object>(grid.Items.OfType<object>());
            ScrollToItem(grid, rows[indx]);
        }
        public static void ScrollToItem(DataGrid grid, object item)
        {
            if (grid == null || item == null)
                return;
            // Declared before it is assigned so the delegate can refer to itself when it
            // unsubscribes.
            EventHandler eventHandler = null;
            // Runs now and again after each layout pass until the row and first cell exist; it
            // detaches only after focusing. An item without a row is scrolled to even when the
            // generator has finished, since its row was virtualized away.
            eventHandler = delegate {
                DataGridRow rowContainer = grid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (rowContainer == null)
                {
                    try
                    {
                        grid.ScrollIntoView(item);
                    }
                    catch (Exception ) { }
                    return; 
                }
                DataGridCell cell = DataGridHelper.GetCell(grid, rowContainer, 0);
                if (cell == null)
                    return;
                // Selecting the row's item and then focusing its first cell leaves keyboard focus
                // on the target row.
                grid.SelectedItem = rowContainer.Item;
                cell.Focus();
                grid.LayoutUpdated -= eventHandler;
            };
            grid.LayoutUpdated += eventHandler;
            // Invoked once directly so a row that is already realized is handled at once; the
            // delegate ignores the null arguments.
            eventHandler(null , null);
        }


        public static void AnimateTextScale(TextBlock text, int val)
        {
            if (text == null) return;
            // A fresh transform replaces any existing RenderTransform on every call, even when val
            // is not positive and no animation starts.
            var scale = new ScaleTransform();
            text.RenderTransform = scale;
            if (val > 0)
            {
                // The scale goes from 1 to 1.8 in 350 ms and, with AutoReverse, back to 1 in
                // another 350 ms; on completion the scale is reset and the transform is removed.
                DoubleAnimation anim = new DoubleAnimation(1, 1.8, TimeSpan.FromMilliseconds(350));
                anim.AutoReverse = true;
                anim.Completed += (o, e) => { scale.ScaleX = scale.ScaleY = 1; text.RenderTransform = null; };
                scale.CenterX = text.Width / 2;
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
                // The same animation drives both axes so they grow together; only CenterX is set,
                // so the text grows out from its top edge.
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
            }
        }

        public static string TrimPathChars(this string a)
        {
            if (a == null) return null;
            // Strips every trailing backslash and space, e.g. "C:\dir\ \" becomes "C:\dir"; null
            // stays null.
            return a.TrimEnd(new char[] { '\\', ' ' });
        }
        public static string TrimLeadingDots(this string a)
        {
            // Strips all leading dots, e.g. "..config" becomes "config".
            return a.TrimStart(new char[] { '.' });
        }
        internal static string RemoveInvalidChars(string name, bool isPath)
        {
            return Base.sys.removeInvalidChars(name, isPath);
        }
    }
}
