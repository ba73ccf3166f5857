/*
 * Groups parsed rows into per-bid lists in a sorted dictionary, then exposes them as one flat
 * sequence ordered by bid and, within a bid, by arrival; beginParse must run before addItem.
 */
using System.Collections.Generic;

namespace LParser.Model
{
	internal class FGenre : TabBase
	{
		internal override void beginParse()
		{
			genreDict = new SortedDictionary<int, List<FGenreItem>>();
		}
		internal SortedDictionary<int, List<FGenreItem>> genreDict { get; set; }

		internal override void addItem(List<string> data)
		{
            FGenreItem item = new FGenreItem(data);
            if (genreDict.TryGetValue(item.bid, out List<FGenreItem> items))
            {
                items.Add(item);
				return;
            }
            genreDict.Add(item.bid, new List<FGenreItem>() { item });
		}

		internal override void postAddItems()
		{
			// Items is lazy, so it walks genreDict on each enumeration and reflects later changes.
			Items = getItems();
		}

		IEnumerable<object> getItems()
		{
			foreach (List<FGenreItem> items in genreDict.Values)
			{
				foreach (FGenreItem item in items)
				{
					yield return item;
				}
			}
		}
	}
}
