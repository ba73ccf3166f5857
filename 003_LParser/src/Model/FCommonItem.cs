/*
 * Wraps one book record and turns it into grid-ready text by looking up its authors, genres,
 * series and rating in dictionaries held by the parent FCommon, keyed by the book id. Series are
 * reordered on every read by priorities stored on their name items, and setting FirstSeq asks the
 * parent to change those priorities and then raises change notifications for the dependent
 * columns. INP lines come from makeInpDict, which builds a map of every field name to its text;
 * inp15 or inp17 picks the field order and makeInp joins the values with a separator.
 * currentInpType, inpxStatus and extPath must be set before output, since they choose the layout
 * and the FOLDER field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace LParser.Model
{
    class FCommonItem : BaseNotify
    {
#pragma warning disable
        /// <summary>
        /// Source of every lookup dictionary and of the mark settings; all derived properties read
        /// through it on each access, so nothing is cached here.
        /// </summary>
        internal FCommon parent;
        FBookItem book;

        /// <summary>
        /// The setter raises a notification even when the value is unchanged.
        /// </summary>
        bool isfit;
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public bool IsFit { get { return isfit; } set { isfit = value; SetProperty(nameof(IsFit)); } }

        /// <summary>
        /// Raw, unordered series entries for this book; stays null when the parent has no series
        /// dictionary or no entry for this book.
        /// </summary>
        List<FSeqItem> seqitemlist;

        internal FCommonItem(FCommon parent, FBookItem book)
        {
            this.parent = parent;
            this.book = book;
            // When seqDict is null the null-conditional skips the call and seqitemlist keeps its
            // default null; a missing key also leaves it null.
            parent.seqDict?.TryGetValue(book.bid, out seqitemlist);
        }

        public InpType currentInpType;
        public InpxStatus inpxStatus;
        public string extPath;
                                               
        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int BookId { get { return book.bid; } }

        [DisplayStyle(Width = 200)]
        public string Title { get { return book.Title; } }

        [DisplayStyle(Width = 200, Header = "Avtor")]
        public string Avtors
        {
            get
            {
                List<FAvtorItem> al;
                // A book with no author entry gives an empty string; authors whose id is absent
                // from avtorNameList are silently skipped.
                if (parent.avtorDict.TryGetValue(book.bid, out al))
                {
                    StringBuilder ret = new StringBuilder(200);
                    foreach (FAvtorItem ali in al)
                    {
                        // Only authors with an empty role are shown in this column; makeInpDict,
                        // by contrast, includes every role.
                        if (ali.role != "")
                        {
                            continue;
                        }
                        FAvtorNameItem aa;
                        if (parent.avtorNameList.TryGetValue(ali.aid, out aa))
                        {
                            ret.Append(aa.FIO + "|");
                        }
                    }
                    return ret.ToString().TrimEnd(new char[] { ',', ' ' });
                }
                return "";
            }
        }

        [DisplayStyle(Width = 150)]
        public string Genre
        {
            get
            {
                List<FGenreItem> gl;
                StringBuilder ret;
                // Genre descriptions are joined with "/" and the trailing slash is trimmed, so two
                // genres A and B give "A/B".
                if (parent.genreDict.TryGetValue(book.bid, out gl))
                {
                    ret = new StringBuilder();
                    foreach (FGenreItem gi in gl)
                    {
                        FGenreNameItem ga;
                        if (parent.genreNameDict.TryGetValue(gi.gid, out ga))
                        {
                            ret.Append(ga.gdesc + "/");
                        }
                    }
                    return ret.ToString().TrimEnd(new char[] { '/', ' ' });
                }
                return "";
            }
        }

        [DisplayStyle(Header = "Размер", Align = HorizontalAlignment.Right, IsFormatInt = true)]
        public long FileSize { get { return book.FileSize;} }

        /// <summary>
        /// Ordering rule: a single entry or a list with no positive priority comes back as is;
        /// otherwise positive priorities come first in ascending order, then priority-zero entries
        /// in their original order. Priorities 0, 3, 1 give the order 1, 3, 0.
        /// </summary>
        List<FSeqItem> seqItemList
        {
            get
            {
                if (seqitemlist == null)
                {
                    return null;
                }
                if (seqitemlist.Count == 1)
                {
                    return seqitemlist;
                }
                List<FSeqItem> result = seqitemlist.Where(s => s.SeqNameItem.Priority > 0).ToList();
                if (result.Count == 0)
                {
                    return seqitemlist;
                }
                result.Sort((x, y) => x.SeqNameItem.Priority - y.SeqNameItem.Priority);
                result.AddRange(seqitemlist.Where(s => s.SeqNameItem.Priority == 0));
                return result;
            }
        }

        [DisplayStyle(Width = 200)]
        public string Seq
        {
            get
            {
                // Series names in priority order joined with "/", or empty when the book has no
                // series.
                if (SeqPriorList == null)
                {
                    return "";
                }
                StringBuilder ret = new StringBuilder(200);
                foreach (FSeqItem q in SeqPriorList)
                {
                    ret.Append(q.Name + "/");
                }
                return ret.ToString().TrimEnd(new char[] { '/', ' ' });
            }
        }

        /// <summary>
        /// The getter recomputes the ordered list each time; the setter ignores its value and only
        /// raises notifications for this and three dependent properties, which is how FirstSeq
        /// refreshes the view after a priority change.
        /// </summary>
        [DisplayStyle(IsComboBox = true, Width = 155, Header = "Seq Priority", SortPath = "SortSeq")]
        public List<FSeqItem> SeqPriorList { 
            get {
                return seqItemList;
            }
            set
            {
                SetProperty(new string[] { nameof(SeqPriorList), nameof(SortSeq), nameof(FirstSeq), nameof(SeqNum) });
            }
        }
        [DisplayStyle(IsHidden = true)]
        public bool IsMultiSeq
        {
            get
            {
                List<FSeqItem> sl = SeqPriorList;
                if (sl == null)
                {
                    return false;
                }
                return sl.Count() > 1;
            }
        }
        [DisplayStyle(IsHidden = true)]
        public string SortSeq
        {
            // Sort key for the Seq Priority column: the prioritized first series if there is one,
            // otherwise the first raw entry.
            get
            {
                if (seqitemlist == null)
                {
                    return null;
                }
                if (seqitemlist.Count == 1)
                {
                    return seqitemlist[0].Name;
                }
                FSeqItem s = FirstSeq;
                if (s == null)
                {
                    return seqitemlist[0].Name;
                }
                return s.Name;
            }
        }
        [DisplayStyle(IsHidden = true)]
        public FSeqItem FirstSeq
        {
            // Null for a single series or when the first ordered entry has priority zero, meaning
            // none of the book's series is prioritized; priorities 2 and 0 return the priority-2
            // entry.
            get
            {
                FSeqItem r;
                if (SeqPriorList == null)
                {
                    return null;
                }
                if (SeqPriorList.Count == 1)
                {
                    return null;
                }
                else
                {
                    r = SeqPriorList?.First();
                    if (r != null && r.SeqNameItem.Priority > 0)
                    {
                        return r;
                    }
                    return null;
                }
            }
            set
            {
                // Precondition: value must be non-null unless FirstSeq is already null, because
                // the next line reads value.SeqNameItem.
                if (value == FirstSeq) { return; }
                parent.seqPriorityFirst(value.SeqNameItem);
                SeqPriorList = null;
            }
        }

        /// <summary>
        /// Series numbers in priority order joined with "/", with zero numbers shown empty; numbers
        /// 2 and 0 give "2/". If the numbers sum to zero the column is empty.
        /// </summary>
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string SeqNum { 
            get
            {
                int i;
                StringBuilder ret;
                ret = new StringBuilder(200);
                if (SeqPriorList == null)
                {
                    return "";
                }
                i = 0;
                foreach (FSeqItem q in SeqPriorList)
                {
                    i += q.sn;
                    String sn = q.sn == 0 ? "" : q.sn.ToString();
                    ret.Append(sn + "/");
                }
                if (i == 0)
                {
                    return "";
                }
                else
                {
                    // Drops only the final "/" appended by the loop.
                    return ret.ToString().Substring(0, ret.Length - 1);
                }
            }
        }

        [DisplayStyle(Align = HorizontalAlignment.Center, SortPath = "TimeInt")]
        public string Time { get { return book.Time; } }

        [DisplayStyle(IsHidden = true)]
        public int TimeInt { get { return book.TimeInt; } }

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Lang { get { return book.Lang; } }

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string FileType { get { return book.FileType; } }

        /// <summary>
        /// A deleted flag of '0' is shown as a blank; any other character is shown as is.
        /// </summary>
        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public char Deleted { get { return book.Deleted != '0' ? book.Deleted : ' ';} }

        [DisplayStyle(Align = HorizontalAlignment.Center)]
        public string Rate {
            get
            {
                FRateItem r;
                // Empty when the parent has no rating for this book.
                if (parent.rateDict.TryGetValue(book.bid, out r))
                {
                    return r.Rate;
                }
                return "";
            }
        }

        public string Keywords
        {
            get
            {
                return book.Keywords;
            }
        }

        [DisplayStyle(IsHidden = true)]
        public string currentViewInp
        {
            get
            {
                string ret;
                // The bullet separator keeps fields visible on screen, while currentOutputInp uses
                // a control character for file output.
                switch (currentInpType)
                {
                    case InpType.inp15:
                        ret = inp15('•');
                        break;
                    case InpType.inp17:
                        ret = inp17('•');
                        break;
                    default:
                        ret = "";
                        break;
                }
                return ret;
            }
        }

        /// <summary>
        /// Passing "inp" leaves extPath as it was. Any other path is stored and then replaces the
        /// computed FOLDER field, both for this call and for later ones.
        /// </summary>
        internal string currentOutputInp(string path)
        {
            // The FOLDER value depends on extPath, so storing it here affects this line and every
            // later call until it is changed again.
            string ret;
            if (path != "inp")
            {
                extPath = path;
            }
            switch (currentInpType)
            {
                case InpType.inp15:
                    ret = inp15('\x04');
                    break;
                case InpType.inp17:
                    ret = inp17('\x04');
                    break;
                default:
                    ret = "";
                    break;
            }
            return ret;
        }

		/// <summary>
		/// Seventeen fields; FOLDER sits at index 12, and FILE:REV is always empty as filled in
		/// makeInpDict.
		/// </summary>
		string inp17(char separ) {
			return makeInp(separ,
					"AUTHOR", // 0//
					"GENRE", //1//
					"TITLE", // 2//
					"SERIES", // 3//
					"SERNO", // 4//
					"FILE", // 5//
					"SIZE", // 6//
					"LIBID", // 7//
					"DEL", // 8//
					"EXT", // 9//
					"DATE",  // 10//
					"INSNO", //11//
					"FOLDER", //12//
					"LANG", //13//
					"LIBRATE", // 14//
					"KEYWORDS", // 15//
					"FILE:REV" //16//
					);
		}

		/// <summary>
		/// Fifteen fields, with no FOLDER or FILE:REV and INSNO moved to the end.
		/// </summary>
		string inp15(char separ) {
			return makeInp(separ,
					"AUTHOR", // 0//
					"GENRE", //1//
					"TITLE", // 2//
					"SERIES", // 3//
					"SERNO", // 4//
					"FILE", // 5//
					"SIZE", // 6//
					"LIBID", // 7//
					"DEL", // 8//
					"EXT", // 9//
					"DATE",  // 10//
					"LANG", //11//
					"LIBRATE", // 12//
					"KEYWORDS", // 13//
					"INSNO" //14//
					);
		}

        /// <summary>
        /// Rebuilds the whole field map on each call, then looks up each requested name, so a name
        /// not added by makeInpDict throws KeyNotFoundException.
        /// </summary>
        string makeInp(char separ, params string[] param)
        {
            Dictionary<string, string> value;
            StringBuilder ret = new StringBuilder(300);
            value = makeInpDict();

            foreach (string key in param) {
                ret.Append(value[key] + separ);
            }

            // Removes the trailing separator left by the loop.
            return ret.Remove(ret.Length - 1, 1).ToString();
        }

        /// <summary>
        /// Every key used by inp15 and inp17 is added here exactly once; values are never
        /// null-guarded except where shown.
        /// </summary>
        internal Dictionary<string, string> makeInpDict()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            string au = "";
            List<FAvtorItem> avtorall;
            // Every author's Inp text is followed by ":", regardless of role; an existing entry
            // that yields only whitespace falls back to a fixed placeholder, while a missing entry
            // yields "".
            if (parent.avtorDict.TryGetValue(book.bid, out avtorall))
            {
                StringBuilder sb = new StringBuilder(200);
                foreach (FAvtorItem ai in avtorall)
                {
                    FAvtorNameItem aa;
                    if (parent.avtorNameList.TryGetValue(ai.aid, out aa))
                    {
                        sb.Append(aa.Inp + ":");
                    }
                }
                au = sb.ToString();
                if (string.IsNullOrWhiteSpace(au))
                {
                    au = "неизв.о автор:";
                }
            }
            ret.Add("AUTHOR", au);
            string ge = "";
            List<FGenreItem> gedata;
            // Genre codes, each followed by ":"; empty when the book has no genre entry.
            if (parent.genreDict.TryGetValue(book.bid, out gedata))
            {
                StringBuilder sb = new StringBuilder();
                foreach (FGenreItem gi in gedata)
                {
                    FGenreNameItem ga;
                    if (parent.genreNameDict.TryGetValue(gi.gid, out ga))
                    {
                        sb.Append(ga.code + ":");
                    }
                }
                ge = sb.ToString();
            }
            ret.Add("GENRE", ge);
            ret.Add("TITLE", Title);
            string se = "";
            // With the sequence "First" mark only the top-priority series is written; otherwise
            // all series are written in priority order.
            if (parent.mark.sequence.First)
            {
                string firstse = SeqPriorList?.First()?.Name;
                if (firstse != null)
                {
                    se = firstse;
                }
            }
            else if (SeqPriorList != null)
            {
                StringBuilder sb = new StringBuilder(200);
                foreach (FSeqItem s in SeqPriorList)
                {
                    // Each embedded quote becomes \" and every name is followed by a quote, so
                    // names A and B"C give A"B\"C".
                    sb.Append(s.Name.Replace(@"""", @"\""") + @"""");
                }
                se = sb.ToString().TrimEnd(new char[] { '\\' });
            }
            ret.Add("SERIES", se);
            string sn = "";
            if (parent.mark.sequence.First)
            {
                // Unlike SeqNum, a zero number is written here as "0".
                int? sni = SeqPriorList?.First()?.sn;
                if (sni != null)
                {
                        sn = sni.ToString();
                }
            }
            else
            {
                if (SeqPriorList != null)
                {
                    StringBuilder sb = new StringBuilder(200);
                    foreach (FSeqItem s in SeqPriorList)
                    {
                        // Numbers 2 and 0 give "2:0" after the trailing colon is trimmed.
                        sb.Append(s.sn.ToString() + ":");
                    }
                    sn = sb.ToString().TrimEnd(new char[] { ':' });
                }
            }
            
            ret.Add("SERNO", sn);
            // FILE and LIBID both carry the book id.
            ret.Add("FILE", BookId.ToString());
            ret.Add("SIZE", FileSize.ToString());
            ret.Add("LIBID", BookId.ToString());
            ret.Add("DEL", book.Deleted.ToString());
            ret.Add("EXT", FileType);
            ret.Add("DATE", Time);
            // An unset INSNO gives an empty field rather than a number.
            int? insno = INSNO;
            if (insno != null)
            {
                ret.Add("INSNO", INSNO.ToString());
            }
            else
            {
                ret.Add("INSNO", "");
            }
            string folder = "";
            // The folder is computed from mark settings only for sourceVersion with no extPath; a
            // folder state other than the three handled leaves it empty.
            if (inpxStatus == InpxStatus.sourceVersion && extPath == null)
            {
                MarkFolder fol = parent.mark.folder;
                if (fol.State == MarkFolderState.number)
                {
                    folder = fol.Path;
                }
                else if (fol.State == MarkFolderState.time)
                {
                    folder = Time.Replace(@"\", "/") + fol.suffixTime;
                }
                else if (fol.State == MarkFolderState.shorttime)
                {
                    // Takes the first seven characters of Time with slashes normalized, so Time
                    // must be at least seven characters long or Substring throws.
                    folder = Time.Replace(@"\", "/").Substring(0, 7) + fol.suffixShortTime;
                }
            }
            else
            {
                // Outside sourceVersion, or with extPath set, the stored path is used, and
                // "undefined" when none is stored.
                if (extPath == null)
                {
                    folder = "undefined";
                }
                else
                {
                    folder = extPath;
                }
            }
            ret.Add("FOLDER", folder);
            ret.Add("LANG", Lang);
            string rate = "";
            FRateItem r;
            if (parent.rateDict.TryGetValue(book.bid, out r))
            {
                // Uses the rating's Inp form, unlike the Rate column, which shows r.Rate.
                rate = r.Inp.ToString();
            }
            ret.Add("LIBRATE", rate);
            ret.Add("KEYWORDS", Keywords);
            // Always empty; only the inp17 layout writes it.
            ret.Add("FILE:REV", "");
            return ret;
        }

        /// <summary>
        /// Plain storage for externally set values; nothing in this class reads it.
        /// </summary>
        string rev2foundfile;
        [DisplayStyle(IsHidden = true)]
        public string rev2FoundFile { get { return rev2foundfile; } set { rev2foundfile = value; } }
        string rev2ext;
        [DisplayStyle(IsHidden = true)]
        public string rev2Ext { get { return rev2ext; } set { rev2ext = value; } }
        /// <summary>
        /// Set from outside; while null the INSNO field is written empty.
        /// </summary>
        int? insno;
        [DisplayStyle(IsHidden = true)]
        public int? INSNO { get { return insno; } set { insno = value; } }
        /// <summary>
        /// Book id and file type joined by a dot, so id 123 with type fb2 gives "123.fb2".
        /// </summary>
        [DisplayStyle(IsHidden = true)]
        public string InpFileName
        {
            get
            {
                return BookId.ToString() + "." + FileType;
            }
        }
    }
}
