using System;
using System.Windows;
using System.Windows.Controls;

// The holders of LinkMenuMarker's calls on WPF types (kept apart from the others, which load
// without WPF).

internal static class CommandFactory
{
    internal static readonly Func<FrameworkElement, string, object> Item1 = (e, key) => e.TryFindResource(key);
    internal static object Invoke(FrameworkElement e, string key, Func<FrameworkElement, string, object> f) => f(e, key);
}

internal static class EnumeratorCurrent
{
    internal static readonly Func<ListBox, object> Item1 = l => l.SelectedItem;
    internal static readonly Func<System.Collections.IEnumerator, object> Item2 = e => e.Current;
    internal static object Invoke(ListBox l, Func<ListBox, object> f) => f(l);
    internal static object Invoke(System.Collections.IEnumerator e, Func<System.Collections.IEnumerator, object> f) => f(e);
}

internal static class SingletonHolder126
{
    internal static readonly Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxResult> Instance = MessageBox.Show;
    internal static MessageBoxResult Invoke(string text, string caption, MessageBoxButton b, MessageBoxImage i, MessageBoxResult d, Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxResult> f) => f(text, caption, b, i, d);
}

internal static class AlertService
{
    internal static readonly Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult> Item1 = MessageBox.Show;
    internal static MessageBoxResult Invoke(string text, string caption, MessageBoxButton b, MessageBoxImage i, Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult> f) => f(text, caption, b, i);
}

internal static class ComponentLoader2
{
    /// <summary>Brings a new entry into view.</summary>
    internal static readonly Action<ListBox, object> Item1 = (l, item) => l.ScrollIntoView(item);
    internal static void Invoke(ListBox l, object item, Action<ListBox, object> f) => f(l, item);
}
