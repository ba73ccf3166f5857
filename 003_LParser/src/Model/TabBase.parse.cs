/*
 * Parses the tab's dump with SqlParser into a fresh EntityCollection, then passes each row's data
 * list to the overridable addItem and ends with postAddItems. The whole run is timed into
 * parseTime, and the collection is dropped once its rows are consumed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LParser.Model
{
    partial class TabBase
    {
        // 解析sql
        internal virtual bool parse()
        {
            var watch = Stopwatch.StartNew();
            IsParsing = true;
            Error = null;
            Items = null;
            parseTime = 0;
            parser = new SqlParser(sqlName, shema);
            collection = new EntityCollection(this);
            // On failure, Items stays null and the parser's message goes to Error.
            bool result = parser.parse(collection);
            if (result)
            {
                initItems();
            }
            else
            {
                Error = parser.Error;
            }

            watch.Stop();
            // Milliseconds become seconds; 2500 ms gives 2.5.
            parseTime = watch.ElapsedMilliseconds / 1000d;
            IsParsing = false;
            return result;
        }

        // 解析数据
        internal virtual void initItems()
        {
            foreach (var d in collection)
            {
                try
                {
                    // A row whose handling throws is skipped, so one bad row does not stop the
                    // rest.
                    addItem(d.datalist);
                }
                catch (Exception)
                {
                }
            }
            collection.Clear();
            collection = null;
            postAddItems();
        }

        internal virtual void addItem(List<string> data)
        {

        }


        internal virtual void postAddItems()
        {
        }

        internal virtual void endParse()
        {
        }

        internal virtual void beginParse()
        {
        }
    }
}
