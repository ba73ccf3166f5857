/*
 * Holds the parsed book catalogue as display items and keeps a running count and size of the items
 * currently chosen. A parse is bracketed by beginParse, which drops the old items and sequence
 * priority, and endParse, which wraps each parsed book in an item and builds a new
 * SequencePriority from the sequence names. Filter runs, filter cancels and manual toggles change
 * the items' IsFit flags and then recount, so the totals and their change notifications follow
 * every selection change. getFit hands out the chosen items in book-id order, numbered from one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LParser.Model 
    {
    class FCommon :BaseNotify
        {
        IEnumerable<FCommonItem> items  = null;
        public IEnumerable<FCommonItem> Items { 
            get { return items; }
            // Raising the Items notification lets bound views refresh, including when beginParse
            // sets it to null.
            set { items = value; this.SetProperty("Items");}
            }
        public FilterManager filter { get; set; }
        public MarkManager mark { get; set; }
        internal SequencePriority seqPriority { get; set; }
        public string TabHeader 
            {
            get 
                {
                return "FHeaderTitleContent";
                }
            }
                
        /// <summary>
        /// This folder is passed to the SequencePriority built in endParse, so it has to be set
        /// before endParse runs.
        /// </summary>
        internal string Dir = null;
        /// <summary>
        /// This is invoked after seqPriorityFirst reorders the sequences, and null means no
        /// listener.
        /// </summary>
        internal Action PriorityChanged=null;
        internal List<FBookItem> booksList=null;
        internal SortedDictionary<int,List<FAvtorItem> > avtorDict=null;
        internal SortedDictionary<int,FAvtorNameItem > avtorNameList=null;
        internal SortedDictionary<int,FSeqNameItem> seqNameDict = null;
        internal SortedDictionary<int, List<FSeqItem>> seqDict = null;
        internal SortedDictionary<int, int> bookInSeqDict = null;
        internal SortedDictionary<int, FGenreNameItem> genreNameDict = null;
        internal SortedDictionary<int, List<FGenreItem>> genreDict = null; 
        internal SortedDictionary<int, FRateItem> rateDict = null;
        internal FCommon()
            {
            }
            internal void Close()
            {
            seqPriority?.Close();
            }
            internal void beginParse()
            {
            // Items is cleared first so views show nothing while the dictionaries are rebuilt, and
            // the old priority is closed before endParse makes a new one.
            Items=null;
            seqPriority?.Close();
            seqPriority = null;
            }
        internal void endParse()
            {
            // Needs seqNameDict and booksList to be filled by the parse before this runs.
            seqPriority = new SequencePriority(Dir, seqNameDict.Values) { parent = this };
            // The list is sized to the book count, with one item per book in booksList order.
            List<FCommonItem> list = new List<FCommonItem>(booksList.Count);
            foreach (var vitem in booksList)
                {
                list.Add(new FCommonItem(this,vitem));
                }
            Items=list;
            // The totals are recomputed because the new items bring their own IsFit state.
            countFit();
            }
        internal void applyFilter()
            {
            filter.run(Items);
            countFit();
            }
        internal void cancelFilter()
            {
            filter.clear(Items);
            countFit();
            }
        /// <summary>
        /// With state null, each item's flag is flipped on its own, so a mixed list stays mixed but
        /// reversed; otherwise every item gets the given value.
        /// </summary>
        internal void changeFit(IEnumerable<FCommonItem> list,bool? state = null)
            {
            foreach (var item in list)
                {
                if(state == null)
                    item.IsFit=!item.IsFit;
                else
                    item.IsFit = (bool)state;
                }
            countFit();
            }
        int fitcount;
        public int FitCount 
            {
            get {return this.fitcount;}
            set { this.fitcount= value; this.SetProperty("TabHeader"); }
            }
        long fitsize;
        long fitsizezip;
        public long FitSize 
            {
            get { return this.fitsize; }
            set { this.fitsize = value; this.SetProperty("FitSizeShown"); }
            }
        public long FitSizeZip 
            {
            get { return this.fitsizezip; }
            set { this.fitsizezip = value; this.SetProperty("FitSizeZipShown"); }
            }
        /// <summary>The chosen books' size and estimated zip size, announced once a count is done.</summary>
        public long FitSizeShown => FitSize;
        public long FitSizeZipShown => FitSizeZip;
        /// <summary>
        /// The totals are reset through their setters, then summed into the backing fields directly
        /// so no notification fires per item, and the three SetProperty calls at the end announce
        /// the final values once. With Items null, all totals stay zero.
        /// </summary>
        private void countFit()
            {
            this.FitCount = 0;
            this.FitSize = 0;
            this.FitSizeZip = 0;
            if (Items == null)
                return ;
            foreach (var item in Items)
                {
                if (item.IsFit )
                    {
                    this.fitcount++;
                    long size = item.FileSize;
                    this.fitsize += size;
                    int koef;
                    // Each listed file type maps to a percentage of its size that is added to the
                    // zip estimate, and unlisted types count at full size. For example, a
                    // 1000-byte fb2 adds 1000 to FitSize and 1000*21/100 = 210 to FitSizeZip, with
                    // integer division truncating.
                    switch (item.FileType)
                        {
                        case "fb2":
                            koef=21;
                            break;
                        case "txt":
                            koef = 48;
                            break;
                        case "rtf":
                            koef = 40;
                            break;
                        case "epub":
                            koef = 90;
                            break;
                        case "jar":
                            koef = 40;
                            break;
                        case "lrf":
                            koef = 32;
                            break;
                        case "unknown":
                            koef = 42;
                            break;
                        default:
                            koef = 100;
                            break;
                        }
                    this.fitsizezip +=(size * koef)/100;
                    }
                }
            this.SetProperty("TabHeader");
            this.SetProperty("FitSizeShown");
            this.SetProperty("FitSizeZipShown");
            return ;
            }
        internal string saveInpFileName()
            {
            return mark.saveName(filter.timeFilter);
            }
        internal void seqPriorityFirst(FSeqNameItem seqNameItem)
            {
            // This requires endParse to have run, since seqPriority is only created there.
            seqPriority.First(seqNameItem);
            PriorityChanged?.Invoke();
            }
        internal IEnumerable<FInpItem> getFit(InpType inptype,InpxStatus status )
            {
            // The predicate also stamps each chosen item with the requested type and status, and
            // ToList makes it run once per item.
            var list = Items.Where(it =>
            {
                if (it.IsFit)
                    {
                    it.currentInpType = inptype;
                    it.inpxStatus = status;
                    }
                return it.IsFit;
            }).ToList();
            list.Sort((x,y) => x.BookId - y.BookId);
            List<FInpItem> result = new List<FInpItem>(list.Count);

            // index is the 1-based position in the sorted list, so chosen ids 7 and 3 become 3→1
            // and 7→2.
            for (int i = 0; i < list.Count; i++)
                {
                result.Add(new FInpItem { item = list[i], index = i + 1 });
                }
            return result;
            }
        }
    }
