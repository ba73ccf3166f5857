using System;
using Base;

// BaseItem's holders: whether a reader opens a book of that extension, and a history item's line.

internal static partial class StateBox078
{
    internal static readonly Func<string, bool> Item5 = ext => Adapter.HasReader("." + ext);
    internal static bool VYQP3ufhv1(string a, Func<string, bool> f) => f(a);
}

internal static class mmok5EUw1AZuVg4sfEP
{
    /// <summary>The history item itself, whose bookLine the book is built from.</summary>
    internal static readonly Func<HistoryItem, HistoryItem> JA2U2bfQ2I = h => h;
    internal static HistoryItem VYQP3ufhv1(HistoryItem h, Func<HistoryItem, HistoryItem> f) => f(h);
}
