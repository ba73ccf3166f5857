/*
 * Chooses the Book template for BookItem entries and the Caption template for any other non-null
 * item, so one items control can show two kinds of entry.
 */
using System.Windows;
using System.Windows.Controls;
using LightLib;

namespace TemplateSelectors
{
  internal class BookTemplateSelector : DataTemplateSelector
  {
    DataTemplate book;

    DataTemplate caption;

    public DataTemplate Book
    {
      get
      {
        return this.book;
      }
      set
      {
        this.book = value;
      }
    }

    public DataTemplate Caption
    {
      get
      {
        return this.caption;
      }
      set
      {
        this.caption = value;
      }
    }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      if (item != null)
      {
        if (item is BookItem)
        {
          return this.Book;
        }
        return this.Caption;
      }
      // A null item defers to the base selector, which returns null.
      return base.SelectTemplate(item, container);
    }
  }

}
