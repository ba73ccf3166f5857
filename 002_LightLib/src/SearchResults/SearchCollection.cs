/*
 * Builds a flat result list for a free-text title search. Every record whose title contains all
 * the query words in order becomes its own item, keyed by that title, with one WordMatch per word
 * in Tag. The results are then sorted by where the words matched.
 */
using LightLib;
using System;
using System.Collections.Generic;
using System.Linq;
using WordMatching;

namespace SearchResults
{
    //это класс - каталог для поиска по справочнику
    //и входим первоначально в каталоге, содержащем все книги, 
    //а выходим - только выбранные
    class SearchCollection : LibCollection
    {
        /// <summary>
        /// The parameterless base constructor runs, so baseList stays empty and queries too short
        /// to search show an empty list.
        /// </summary>
        public SearchCollection(RecordCollection records, Object search)
        {
            Records = records;
            Search(search.ToString());
        }

        public override void Search(string search)
        {
            #region переменные для сортировки
            string[] words = search.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int len = words.Count();
            #endregion

            if (Records == null || search.Length < 3 || search.Trim().Length < 2 || len == 0) { itemsList = baseList; return; }
            #region сортировка и отбор по уровню значимости
            searchList = new List<LibItem>();
            bool isShowCopies = SettingsStore.AppSettings.IsShowCopies;
            WordMatch[] matches = new WordMatch[words.Count()];
            foreach (var rec in Records.recordList)
            {
                if ((isShowCopies || rec.IsDuplicate <= 0) )
                {
                    if (rec.Title != null)
                    {
                        // Each word is looked for case-insensitively after the end of the previous
                        // match, so word order counts: "dark tower" matches "The Dark Tower" but
                        // not "Tower of the Dark".
                        int startFrom = 0;
                        bool allFound = true;
                        for (int i = 0; i < len; i++)
                        {
                            string word = words[i];
                            int pos = rec.Title.IndexOf(word, startFrom, StringComparison.InvariantCultureIgnoreCase);
                            if (pos == -1) { allFound = false; break; }
                            if (matches[i] == null) matches[i] = new WordMatch();
                            matches[i].SetStartIndex(pos);
                            matches[i].SetLength(word.Length); startFrom = pos + word.Length;
                        }
                        if (!allFound) continue;
                        LibItem item = new LibItem() { parent = this, Tag = matches }; item.Key = rec.Title; item.Records.Add(rec);
                        searchList.Add(item);
                        // A fresh array is needed only after a match, because the stored item
                        // keeps the old one as its Tag. After a title that fails to match, the
                        // partial data is simply overwritten.
                        matches = new WordMatch[len];
                    }
                }
            }
            // Word by word, equal ranks compare start positions and unequal ranks compare ranks,
            // and the first word that differs decides, smaller first. So for "star", a title with
            // it at position 0 comes before one with it at 5.
            searchList.Sort((a1, b1) =>
            {
                int count1 = 0; int count2 = 0;
                for (int i = 0; i < len; i++)
                {
                    WordMatch cData = ((WordMatch[])a1.Tag)[i];
                    WordMatch dData = ((WordMatch[])b1.Tag)[i];
                    if (cData.GetRank() == dData.GetRank()) { count1 = cData.GetStartIndex(); count2 = dData.GetStartIndex(); }
                    else { count1 = cData.GetRank(); count2 = dData.GetRank(); }
                    if (count1 != count2) break;
                }
                if (count1 == count2) return string.Compare((string)a1.Key, (string)b1.Key, true);//чтоб "Странник" шла перед "Странник: дилогия", иначе "Странник: д" сортируется перед "Странник-"
                else return (count1 - count2);
            });
            #endregion
            itemsList = searchList;
        }
    }
}
