/*
 * Collects parsed book rows into a list, each item holding a back reference to this table, then
 * sorts it with FBookItem's own comparison and publishes the list itself as Items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace LParser.Model
{
    class FBook : TabBase
    {
        /// <summary>
        /// Supplied from outside through getAvtor; this class only stores it.
        /// </summary>
        private Func<int, List<FAvtorNameItem>> avtorGetter;
        internal List<FBookItem> itemList;
        internal Func<int, List<FAvtorNameItem>> getAvtor
        {
            get => this.avtorGetter;
            set => this.avtorGetter = value;
        }

        public FBook()
        {
            this.HasAuthor = true;
        }

        internal override void beginParse()
        {
            // Large initial capacity avoids repeated regrowth while rows are added.
            this.itemList = new List<FBookItem>(800000);
        }

        internal override void addItem(List<string> data)
        {
            var item = new FBookItem(data) { parent = this };
            this.itemList.Add(item);
        }

        internal override void postAddItems()
        {
            this.itemList.Sort();
            this.Items = this.itemList;
        }
    }
}
