using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LParser.Model
{
    /// <summary>
    /// A list of records in parse order; the position in this list is what each record shows as its
    /// number.
    /// </summary>
    class EntityCollection : List<EntityData>
    {
        /// <summary>
        /// インデックス取得
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal int getIndex(EntityData item)
        {
            // Finds the item by reference equality, since EntityData does not override Equals, so
            // each call is a linear scan and returns -1 when the item is absent.
            return this.IndexOf(item);
        }
        TabBase Parent;
        internal EntityCollection(TabBase parent) { Parent = parent; }
    }

    class EntityData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="capacity"></param>
        internal EntityData(EntityCollection parent,int capacity)
        {
            Parent = parent;
            // The capacity only presizes the list; more fields can still be added past it.
            datalist = new List<string>(capacity);
        }
        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="data"></param>
        internal void Add(string data)
        {
            datalist.Add(data);
        }

        public override string ToString()
        {
            // Shown as the 1-based position in the parent list plus the first field, e.g. index 2
            // with first field "abc" gives "3: abc ...". Needs at least one field and a Parent;
            // otherwise the index access or the lookup throws. An item not in its parent gives
            // "0: ...".
            return (Parent.getIndex(this) + 1).ToString() + ": " + (datalist[0].ToString()) + " ...";
        }

        EntityCollection Parent;
        private List<string> _datalist;
        /// <summary>
        /// データリスト
        /// </summary>
        public List<string> datalist { get { return this._datalist; } set { this._datalist = value; } }
    }

    /// <summary>
    /// 表示属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayStyleAttribute : System.Attribute
    {
        private string header;
        private double width;
        private HorizontalAlignment align;
        private bool isFormatInt;
        private string sortPath;
        private bool isHidden;
        private bool isComboBox;
        private string itemsSource;

        /// <summary>
        /// Defaults mean no header text, zero width, centered, no integer format, no sort path,
        /// visible and a plain column with no item source.
        /// </summary>
        public DisplayStyleAttribute()
        {
            Header=string.Empty;
            Width=0;
            Align=HorizontalAlignment.Center;
            IsFormatInt=false;
            SortPath=string.Empty;
            IsHidden=false;
            IsComboBox=false;
            ItemsSource=string.Empty;
        }
        /// <summary>
        /// ヘッダータイトル
        /// </summary>
        public string Header
        {
            get { return header; }
            set { header=value; }
        }
        /// <summary>
        /// 幅
        /// </summary>
        public double Width
        {
            get { return width; }
            set { width=value; }
        }
        /// <summary>
        /// 表示（寄せ方向）
        /// </summary>
        public HorizontalAlignment Align
        {
            get { return align; }
            set { align=value; }
        }
        /// <summary>
        /// 整数フォーマットにする
        /// </summary>
        public bool IsFormatInt
        {
            get { return isFormatInt; }
            set { isFormatInt=value; }
        }
        /// <summary>
        /// 非表示
        /// </summary>
        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden=value; }
        }

        /// <summary>
        /// コンボ表示にする
        /// </summary>
        public bool IsComboBox
        {
            get { return isComboBox; }
            set { isComboBox=value; }
        }
        /// <summary>
        /// ソースパス
        /// </summary>
        public string ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource=value; }
        }
        /// <summary>
        /// ソートパス
        /// </summary>
        public string SortPath
        {
            get { return sortPath; }
            set { sortPath=value; }
        }
    }

}
