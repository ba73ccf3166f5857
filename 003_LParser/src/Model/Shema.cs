/*
 * Describes a row layout through chained calls: str and dig each append one ShemaItem and return
 * the same Shema. Items keeps the columns in call order, and rows are read in that order.
 */
using System.Collections.Generic;

namespace LParser.Model {
    class Shema {
        internal List<ShemaItem> Items;

        internal Shema str(string name,int len,bool isInclude=true) {
            Items.Add(new ShemaItem{isString=true
            ,name=name,len=len,IsInclude=isInclude});
            return this;
        }

        internal Shema dig(string name,int len,bool isinclude=true) {
            Items.Add(new ShemaItem{
                isString=false,name=name,len=len
                ,IsInclude=isinclude
            });       
            return this;
        }
        public Shema() {
            Items=new List<ShemaItem>();
        }
    }    

    class ShemaItem{
        internal bool isString{get;set;}
        /// <summary>
        /// Each item is exactly one of string or numeric, because isDigit is derived from isString.
        /// </summary>
        internal bool isDigit=>!isString;
        internal string name{get;set;}
        internal int len{get;set;}
        internal bool IsInclude{get;set;}
    }


}
