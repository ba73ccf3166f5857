/*
 * Picks a Style for a tree item from two inputs: the converter parameter chooses between the
 * background set and the text set, and the item's type (author, series group or duplicates group)
 * chooses within that set. The six styles are plain settable properties, so they must be assigned
 * before the converter is used. Any other parameter or item type yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace StyleConverters
{
  internal class ItemStyleConverter : IValueConverter
  {
    Style authorTextStyle;

    Style seriaTextStyle;

    Style copiesTextStyle;

    Style authorBkgStyle;

    Style seriaBkgStyle;

    Style copiesBkgStyle;

    /// <summary>
    /// Each of the six properties only wraps its field and stays null until set, and Convert then
    /// returns null for that case.
    /// </summary>
    public Style authorText
    {
      get
      {
        return this.authorTextStyle;
      }
      set
      {
        this.authorTextStyle = value;
      }
    }

    public Style seriaText
    {
      get
      {
        return this.seriaTextStyle;
      }
      set
      {
        this.seriaTextStyle = value;
      }
    }

    public Style copiesText
    {
      get
      {
        return this.copiesTextStyle;
      }
      set
      {
        this.copiesTextStyle = value;
      }
    }

    public Style authorBkg
    {
      get
      {
        return this.authorBkgStyle;
      }
      set
      {
        this.authorBkgStyle = value;
      }
    }

    public Style seriaBkg
    {
      get
      {
        return this.seriaBkgStyle;
      }
      set
      {
        this.seriaBkgStyle = value;
      }
    }

    public Style copiesBkg
    {
      get
      {
        return this.copiesBkgStyle;
      }
      set
      {
        this.copiesBkgStyle = value;
      }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The static object.Equals compares a string parameter by value, and a null parameter does
      // not match.
      if (Equals(parameter, StringDecoder.StringTable.eeVlRkjkjF(-58165569 << 5 ^ -1861292846)))
      {
        if (value is AuthorTree.AuthorItem)
        {
          return this.authorBkg;
        }
        if (value is SeriesTree.SeriesGroupItem)
        {
          return this.seriaBkg;
        }
        if (value is DuplicatesTree.DuplicatesGroupItem)
        {
          return this.copiesBkg;
        }
      }
      // An item of another type in the first block falls through to this check rather than
      // returning.
      if (Equals(parameter, StringDecoder.StringTable.eeVlRkjkjF(unchecked(-(736646377)) ^ -736653269)))
      {
        if (value is AuthorTree.AuthorItem)
        {
          return this.authorText;
        }
        if (value is SeriesTree.SeriesGroupItem)
        {
          return this.seriaText;
        }
        if (value is DuplicatesTree.DuplicatesGroupItem)
        {
          return this.copiesText;
        }
      }
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

}
