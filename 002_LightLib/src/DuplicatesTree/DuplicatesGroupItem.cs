/*
 * Groups an author's duplicate books under one expanded node whose header comes from the string
 * table; its authors are those of the parent author node.
 */
namespace DuplicatesTree
{
    class DuplicatesGroupItem : LightLib.BaseItem
    {
        public override string[] AuthorsList
        {
            get { return (parent as AuthorTree.AuthorItem).AuthorsList; }
        }

        public DuplicatesGroupItem()
        {
            Header = StringDecoder.StringTable.eeVlRkjkjF(-831635456 ^ -831622852);
            IsExpanded = true;
        }

        public void AddBook(LightLib.BookItem book)
        {
            childrenList.Add(book);
        }
    }
}
