/*
 * Keeps an ordered priority list of series, persisted as a text file with one series name per
 * line, where line order is the priority. The constructor reads the file and gives each matching
 * series its 1-based line number as Priority. First moves a series to the top and shifts the rest,
 * and Save sorts by Priority and rewrites the file. managerItems builds display rows with book
 * counts from parent, which must be set before it is called.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace LParser.Model
{
    internal class SequencePriority
    {
        /// <summary>
        /// Родительский объект - FCommon
        /// </summary>
        internal FCommon parent;
        /// <summary>
        /// Файл директории со списком серий. Каждая строка в нём - имя серии
        /// </summary>
        string file;
        /// <summary>
        /// Список серий с установленной ранее приоритетностью
        /// </summary>
        internal List<FSeqNameItem> priorityList;

        internal SequencePriority(string dir, IEnumerable<FSeqNameItem> nameItems)
        {
            priorityList = new List<FSeqNameItem>();
            // dir is joined by plain concatenation, so it must already end with a path separator.
            file = dir + "seqSort.dat";
            try
            {
                if (File.Exists(file))
                {
                    List<string> list = File.ReadAllLines(file).ToList();
                    foreach (FSeqNameItem item in nameItems)
                    {
                        // A name listed twice takes the position of its first occurrence; e.g.
                        // lines A,B,A give A priority 1.
                        if (list.Contains(item.seqname))
                        {
                            item.Priority = list.IndexOf(item.seqname) + 1;
                            priorityList.Add(item);
                        }
                    }
                    sort();
                }
                else
                {
                    // With no file, priorityList stays empty.
                    File.Create(file).Close();
                }
            }
            catch { }
        }

		/// <summary>
		/// устанавливает элементу добавленной серии приоритет Первоочердности
		/// Сдвигает список
		/// </summary>
		internal void First(FSeqNameItem firstItem)
		{
			if (priorityList.Contains(firstItem))
				priorityList.Remove(firstItem);
			// Removing first keeps firstItem from being shifted; e.g. priorities 1,2,3 become
			// 2,3,4 and the new item takes 1. A gap left by the removed item remains, but the
			// order is kept.
			shift();
            firstItem.Priority = 1;
            priorityList.Insert(0, firstItem);
            Save();
		}

		private void shift()
		{
			int index;
			for (index = 0; index < priorityList.Count; index++)
			{
				FSeqNameItem fSeqItem = priorityList[index];
				fSeqItem.Priority = fSeqItem.Priority + 1;
			}
		}

		/// <summary>
		/// сохраняет файл приоритетов и очищает список
		/// </summary>
		internal void Close()
        {
            Save();
            priorityList.Clear();
        }

        /// <summary>
        /// сохраняет файл приоритетов
        /// </summary>
		internal void Save()
		{
			try
			{
				sort();
				File.WriteAllLines(file, priorityList.Select((FSeqNameItem n) => $"{n.seqname}"));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// сортирует список
		/// </summary>
		private void sort()
        {
            //сортирует по приоритету
            priorityList.Sort((FSeqNameItem item1, FSeqNameItem item2) => item1.Priority - item2.Priority);
        }

        internal IEnumerable<SeqNameManagerItem> managerItems()
        {
            List<SeqNameManagerItem> list = new List<SeqNameManagerItem>();
            sort();
            foreach (FSeqNameItem item in priorityList)
            {
                SeqNameManagerItem manager = new SeqNameManagerItem();
                manager.nameitem = item;
                // A series with no entry in bookInSeqDict keeps books at 0.
                if (parent.bookInSeqDict.TryGetValue(item.sid, out int b))
                {
                    manager.books = b;
                }
                // The index is the position in the sorted list plus one, not the stored Priority,
                // so gaps in Priority do not appear here.
                manager.index = priorityList.IndexOf(item) + 1;
                list.Add(manager);
            }
            return list;
        }
    }
}
