/*
 * Gets a genre item's caption by looking up Original in TitleGenres.GenresDict, returning null for
 * a null entry.
 */
using Base;

namespace LightLib
{
    public class FilterGenreItem : FilterItem
    {
        public override string Caption
        {
            get
            {
                var genre = TitleGenres.GenresDict[this.Original];

                if (genre == null)
                {
                    return null;
                }

                return genre.Title;
            }
        }
    }
}
