/*
 * Loads author name rows keyed by author id and exposes them sorted by that id. beginParse must
 * run first to create the dictionary, addItem adds one entry per row, and postAddItems publishes
 * the dictionary's values as Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LParser.Model
{
    class FAvtorName : TabBase
    {
        internal SortedDictionary<int, FAvtorNameItem> namesList;


        internal override void beginParse()
        {
            namesList = new SortedDictionary<int, FAvtorNameItem>();
        }

        internal override void addItem(List<string> data)
        {
            FAvtorNameItem item = new FAvtorNameItem(data);
            // Add throws ArgumentException if an aid repeats, so each author id may appear only
            // once per parse.
            namesList.Add(item.aid, item);
        }

        internal override void postAddItems()
        {
            this.Items = namesList.Values;
        }
    }

    class FAvtorNameItem
    {
        public FAvtorNameItem(List<string> data)
        {
            this.aidValue = sys.tryInt(data[0]);
            // Apostrophes are stripped from each part, so in Inp the separators are the only
            // apostrophes.
            this.firstName = data[1]?.Replace("'", "");
            this.middleName = data[2]?.Replace("'", "");
            this.lastName = data[3]?.Replace("'", "");
        }
        private readonly int aidValue;
        private readonly string lastName;
        private readonly string firstName;
        private readonly string middleName;

        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int aid => aidValue;

        [DisplayStyle(Width = 150D)]
        public string LastName => lastName;

        [DisplayStyle(Width = 150D)]
        public string FirstName => firstName;

        [DisplayStyle(Width = 150D)]
        public string MiddleName => middleName;

        /// <summary>
        /// Joins the parts with comma separators, a null part counting as empty, e.g. parts A, B, C
        /// give "A, B, C"; Trim strips only whitespace, not commas.
        /// </summary>
        internal string FIO => string.Concat(new string[] { LastName, ", ", FirstName, ", ", MiddleName })
                .Replace("на/р", ", ").Trim();
        
        internal string Inp => string.Concat(new string[] { LastName, "'", FirstName, "'", MiddleName });
    }
}
