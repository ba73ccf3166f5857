/*
 * Models one filter entry: Original holds the raw value and Caption its display text, which
 * subclasses may compute. IsChecked and IsSelected raise change notifications through SetProperty,
 * while IsExpanded does not.
 */
using Base;
using LightLib;
using System;
using System.Collections.Generic;

namespace LightLib
{
    public class FilterItem : BaseNotify
    {
        public virtual string Caption
        {
            get; set;
        }

        public string Original
        {
            get; set;
        }

        public bool IsChecked
        {
            get => isChecked;
            set => this.SetProperty(ref isChecked, value, nameof(IsChecked));
        }
        private bool isChecked;

        public bool IsSelected
        {
            get => isSelected;
            set => this.SetProperty(ref isSelected, value, nameof(IsSelected));
        }
        private bool isSelected;

        public bool IsExpanded
        {
            get; set;
        }
    }
}

namespace FilterComparers
{
    class FilterItemEqualityComparer : IEqualityComparer<FilterItem>
    {
        /// <summary>
        /// Items match when Original matches ignoring case, so "Fantasy" equals "fantasy".
        /// </summary>
        public bool Equals(FilterItem a, FilterItem b) => string.Compare(a.Original, b.Original, true) == 0;
        /// <summary>
        /// Uses the same case-insensitive rule as Equals, so equal items hash alike; a null
        /// Original makes this throw.
        /// </summary>
        public int GetHashCode(FilterItem a) => StringComparer.CurrentCultureIgnoreCase.GetHashCode(a.Original);
    }
}
