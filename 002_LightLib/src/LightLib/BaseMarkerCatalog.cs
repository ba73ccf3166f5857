using Base;

namespace LightLib
{
    public partial class BaseMarker
    {
        /// <summary>What a path of a list of files is: a book, with its index line, or not.</summary>
        protected class CatalogItem
        {
            public bool IsBook;
            public LoaderInfo.Book Book;
        }

        /// <summary>
        /// The path as an entry of a list: a book file (on disk or in a zip) is a book, its index
        /// line made from the file (BaseLoader.BookLine); anything not found is not.
        /// </summary>
        protected CatalogItem _Loadcatalog(string path)
        {
            using (var rec = new FileRec(path))
                return !rec.ExistsOnDisk ? new CatalogItem()
                    : new CatalogItem { IsBook = true, Book = new LoaderInfo.Book { FullFileName = path, bookLine = BaseLoader.BookLine(rec) } };
        }
    }
}
