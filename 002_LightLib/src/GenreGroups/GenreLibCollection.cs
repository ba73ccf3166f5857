/*
 * Splits the genre catalogue into one sub-collection per genre heading. The base constructor first
 * indexes the records by genre title. Then each heading from TitleGenres gets a group listing its
 * genres, so the groups, not the base list, are what Clear and setMaxWidth work on.
 */
using LightLib;
using System.Collections.Generic;
using System.Windows.Media;
using Base;

namespace GenreGroups
{
    internal class GenreLibCollection : LibCollection
    {

        public GenreLibCollection(dataType type, RecordCollection records) : base(type, records)
        {
            groupList = new List<LibCollection>();
            foreach (Base.TitleGenre titleGenre in Base.TitleGenres.GenresList)
            {
                LibCollection group = new LibCollection() { myType = type };
                group.itemsList = group.baseList;
                groupList.Add(group);
                group.Caption = titleGenre.Title;
                foreach (Base.Genre genre in titleGenre.GenreList)
                {
                    LibItem found;
                    LibItem item = new LibItem() { Key = genre.Title, parent = group };
                    // A genre with no indexed records keeps the empty RecordCollection from the
                    // LibItem constructor and still appears with zero counts. A matched genre
                    // shares the base item's records.
                    if (dict.TryGetValue(item.Key, out found))
                    {
                        item.Records = found.Records;
                    }
                    group.baseList.Add(item);
                }
            }
        }

        public override void Clear()
        {
            foreach (var item in groupList)
            {
                item.Clear();
            }
        }

        public override void setMaxWidth(Typeface typeface, double fontSize)
        {
            foreach (var group in groupList)
                group.setMaxWidth(typeface, fontSize);
        }
    }
}
