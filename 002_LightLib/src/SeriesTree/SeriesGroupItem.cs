/*
 * Groups the books of one series under an author, keeping them ordered by series number.
 */
using System.Linq;

namespace SeriesTree
{
    class SeriesGroupItem : LightLib.BaseItem
    {
        public override string[] AuthorsList
        {
            get { return (parent as AuthorTree.AuthorItem).AuthorsList; }
        }

        public SeriesGroupItem()
        {
            IsExpanded = true;
        }

        /// <summary>
        /// A numbered book goes before the first child with a higher number, so adding 1, 3, then 2
        /// gives 1, 2, 3. Books numbered zero or less, or with no higher neighbour, are appended.
        /// </summary>
        public void InsertBook(LightLib.BookItem book)
        {
            if (book.SeriaDigit > 0)
            {
                LightLib.BaseItem next = childrenList.FirstOrDefault(item => (item as LightLib.BookItem).SeriaDigit > book.SeriaDigit);
                if (next != null)
                {
                    childrenList.Insert(childrenList.IndexOf(next), book);
                    return;
                }
            }
            childrenList.Add(book);
        }
    }
}
