/*
 * Represents one author, or one set of co-authors, as a tree node. Records are added one at a time
 * and counted as books or copies by their IsDuplicate value. BuildItems later turns them into
 * child nodes: it sorts the records by title and places each one in a duplicates group, in a
 * series group or directly under the author. It then orders those children with series groups
 * first and appends the resulting books to a shared order list. Initialize should run before
 * records are added, because it sets the authors and resets both counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;
using System.Linq;

namespace AuthorTree
{
    class AuthorItem : LightLib.BaseItem
    {
        public List<LightLib.Record> GetRecords() { return this.records.recordList; }
        LightLib.RecordCollection records = new LightLib.RecordCollection();
        LightLib.AuthorsCollection collectionRef;
        int books;
        int copies;
        /// <summary>
        /// Only when there is more than one author, this builds one trimmed line per author: the
        /// 1-based index, a string from the string table, then the name. Two authors give two
        /// lines, starting with 1 and 2. A single author gives null.
        /// </summary>
        public override string SubAuthorsList  
        { 
            get
            {
                if (this.AuthorsList.Count() > 1)
                {
                    var sb = new StringBuilder();
                    for (int i = 0; i < this.AuthorsList.Count(); i++)
                    {
                        sb.AppendLine($"{i + 1}{StringDecoder.StringTable.eeVlRkjkjF(-274782054 ^ -274785840)}{this.AuthorsList[i]}".Trim());
                    }
                    return sb.ToString().Trim();
                }

                return null;
 
            } 
        }

        public LightLib.AuthorsCollection GetCollectionRef() { return this.collectionRef; }
        public void SetCollectionRef(LightLib.AuthorsCollection collection) { this.collectionRef = collection; }



        public AuthorItem()
        {
        }

        public void Initialize(string[] authors, bool isSingleAuthor, LightLib.AuthorsCollection collection, LightLib.IModelAction modelAction)
        {   
            AuthorsList = authors;
            Header = LightLib.Record.GetAuthorsString(authors);
            IsSingleAuthor = isSingleAuthor;
            this.SetCollectionRef(collection);
            Model = modelAction;
            // The counters restart at zero, so later AddRecord calls count only the records added
            // after this call.
            this.Books =this.Copies = 0;
            IsExpanded = true;
        }

        public int Books 
        { 
            get { return books; }
            set { books = value; }
        }

        public int Copies
        { 
            get { return copies; }
            set { copies = value; }
        }

        public void AddRecord(LightLib.Record record)
        {
            this.records.Add(record);
            // A positive IsDuplicate counts the record as a copy. Zero or a negative value counts
            // it as a book.
            if (record.IsDuplicate > 0)
                this.Copies++;
            else
                this.Books++;
        }

        public void BuildItems(List<LightLib.BaseItem> orderList, bool groupSeries)
        {
            List<LightLib.BaseItem> childrenInner = new List<LightLib.BaseItem>();
            List<LightLib.BaseItem> duplList = new List<LightLib.BaseItem>();
            // The duplicates group is created up front but is attached as a child only if at least
            // one book lands in it.
            DuplicatesTree.DuplicatesGroupItem dupl = new DuplicatesTree.DuplicatesGroupItem() { parent = this, Model = this.Model };
            
            // Sorting by title, ignoring case, sets the order books are placed in. Within a series
            // group, InsertBook can still move numbered books ahead by series number.
            records.recordList.Sort((rec1, rec2) => string.Compare(rec1.Title, rec2.Title, StringComparison.InvariantCultureIgnoreCase));
            foreach (var rec in records.recordList)
            {
                var book = new LightLib.BookItem(rec, this.Model, AuthorsList, IsSingleAuthor);
                book.seriaCollection = rec.Seria;

                // Only IsDuplicate equal to 1 goes to the duplicates group. Any other value falls
                // through to series or direct placement.
                if (book.IsDuplicate == 1)
                {
                    book.parent = dupl;
                    duplList.Add(book);
                    continue;
                }
                // Books without a series title, or all books when grouping is off, hang directly
                // under the author.
                if (rec.SeriaTitle == null || !groupSeries)
                {
                    book.parent = this;
                    childrenInner.Add(book);
                    continue;
                }
                    
                // A linear search finds a series group whose header matches the series title,
                // ignoring case. The first record of a series creates the group, including its
                // seriaCollection, and later records reuse it.
                SeriesTree.SeriesGroupItem presentSeria = null;
                foreach (var i in childrenInner)
                {
                    SeriesTree.SeriesGroupItem seria = i as SeriesTree.SeriesGroupItem;
                    if (seria != null)
                        if (string.Compare(seria.Header, rec.SeriaTitle, true) == 0)
                        {
                            presentSeria = seria;
                            break;
                        }

                }
                if (presentSeria == null)
                {
                    presentSeria = new SeriesTree.SeriesGroupItem() { Header = rec.SeriaTitle, parent = this, Model = this.Model, seriaCollection = rec.Seria };
                    childrenInner.Add(presentSeria);
                }
                book.parent = presentSeria;

                presentSeria.InsertBook(book);
            }
            // Series groups sort before books. Within each kind, headers compare ordinally,
            // ignoring case. For example, [book "A", series "Z"] becomes [series "Z", book "A"].
            childrenInner.Sort((item1, item2) =>
            {
                if (item1 is SeriesTree.SeriesGroupItem)
                {
                    if (item2 is SeriesTree.SeriesGroupItem)
                        return string.Compare(item1.Header, item2.Header, StringComparison.OrdinalIgnoreCase);
                    else
                        return -1;
                }
                if (item2 is LightLib.BookItem)
                    return string.Compare(item1.Header, item2.Header, StringComparison.OrdinalIgnoreCase);
                else
                    return 1;
            });
            // The duplicates group is appended after the sort, so it is the last child when
            // present.
            if (duplList.Count > 0)
            {
                dupl.childrenList.AddRange(duplList);
                childrenInner.Add(dupl);
            }
            this.childrenList = childrenInner;
            // The order list receives books in display order: the contents of series groups first,
            // then direct books, then the contents of the duplicates group.
            foreach (LightLib.BaseItem it in this.childrenList)
                if (it is LightLib.BookItem)
                    orderList.Add(it as LightLib.BookItem);
                else
                if (it is SeriesTree.SeriesGroupItem)
                    orderList.AddRange((it as SeriesTree.SeriesGroupItem).childrenList);
                else
                if (it is DuplicatesTree.DuplicatesGroupItem)
                    orderList.AddRange((it as DuplicatesTree.DuplicatesGroupItem).childrenList);
        }

        /// <summary>
        /// Clears the base state and the records, then drops the record collection itself.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            records.Clear();
            this.records = null;
        }

        public override void startCollection(IList items)
        {
            base.startCollection(items);
        }
    }
}
