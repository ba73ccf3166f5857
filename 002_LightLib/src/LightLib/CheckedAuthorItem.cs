/*
 * Wraps an AuthorTree.AuthorItem as a group header: the header is copied once from its first
 * author name, and IsSelected reads the source live, re-raising its change notice for bindings.
 */
using System.ComponentModel;
using System.Linq;

namespace LightLib
{
    public class CheckedAuthorItem : BaseItem
    {
        private AuthorTree.AuthorItem original;

        internal AuthorTree.AuthorItem GetSource()
        {
            return original;
        }

        internal void SetSource(AuthorTree.AuthorItem a)
        {
            original = a;
        }

        internal CheckedAuthorItem(AuthorTree.AuthorItem original)
        {
            SetSource(original);

            // A null list gives null > 0, which is false, so Header stays unset.
            if(original.AuthorsList?.Count() > 0)
                Header = original.AuthorsList[0];

            original.PropertyChanged += Original_PropertyChanged;

        }

        private void Original_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AuthorTree.AuthorItem.IsSelected))
                SetProperty(nameof(IsSelected));
        }

        public bool IsSelected
        {
            get
            {
                return GetSource().IsSelected;
            }
        }

    }
}
