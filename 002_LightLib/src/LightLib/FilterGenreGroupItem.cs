/*
 * Groups genre filter items under one caption and an expanded flag; tick state lives on each item,
 * and the group only sets it across Items, reads it back, or opens itself when Init ticks a match.
 */
using System.Collections.Generic;
using System.Linq;

namespace LightLib
{
    public class FilterGenreGroupItem : FilterItem
    {
        private string groupCaption;
        private List<FilterGenreItem> items;
        private bool isExpanded;
        public string GroupCaption
        {
            get
            {
                return groupCaption;
            }
            set
            {
                groupCaption = value;
            }
        }
        public List<FilterGenreItem> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Goes through the base SetProperty, unlike the plain field writes of GroupCaption
                // and Items.
                SetProperty(ref isExpanded, value, "IsExpanded");
            }
        }
        public List<FilterGenreItem> CheckedItemsList
        {
            get
            {
                return Items.Where((item) => item.IsChecked).ToList();
            }
        }
        public void CheckAllFlag(bool value)
        {
            Items.ForEach((item) => item.IsChecked = value);
        }
        /// <summary>
        /// Gives 0 when none are ticked, 1 when all are and -1 otherwise: 2 of 3 ticked gives -1,
        /// and an empty Items list gives 0.
        /// </summary>
        public int ReadyFill()
        {
            var temp = CheckedItemsList.Count;
            if (temp == 0) return 0;
            if (temp == Items.Count) return 1;
            return -1;
        }
        public void Init(string str)
        {
            int checkedCount = 0;
            // Ticks only exact matches of Original and never clears ticks that are already set.
            foreach (var item in Items)
            {
                if (item.Original.Equals(str))
                {
                    item.IsChecked = true;
                    checkedCount++;
                }
            }
            if (checkedCount > 0)
            {
                IsExpanded = true;
            }
        }
    }
}
