/*
 * Reads a SQL dump, decompressing it first when the name ends in .gz, and turns each parenthesized
 * row on an INSERT INTO line into an EntityData with one value per Shema item. The readers share
 * curline and curpos: each one starts at its value's first character and leaves the cursor past
 * the separator that follows. parse sets collection before any row is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;

namespace LParser.Model {
    class SqlParser {
        string fileName{get;set;}
        Shema shema{get;set;}
        internal string Error{get;set;}    
        internal SqlParser(string file,Shema sh) {
            fileName=file;
            shema=sh;
        }

        /// <summary>
        /// On any exception this returns false and stores the message in Error; rows already added
        /// to col stay there.
        /// </summary>
        internal bool parse(EntityCollection col) {
            collection=col;
            try {
                IEnumerable<string> enumerable;
                if(fileName.EndsWith(".gz",StringComparison.OrdinalIgnoreCase)) {
                    var stream=new StreamReader(new GZipStream(File.OpenRead(fileName),CompressionMode.Decompress));
                    var list=new List<string>(300);
                    string line;
                    while((line=stream.ReadLine())!=null) list.Add(line);
                    enumerable=list;
                }else enumerable=File.ReadAllLines(fileName);                 
                foreach(var curline in enumerable){
                    if(!curline.StartsWith("INSERT INTO ")) continue;
                    this.curline=curline;
                    // 12 is the length of "INSERT INTO ", so the row search starts right after
                    // that prefix.
                    curpos=12;            
                    readline();            
                }
            }catch(Exception ex) {
                Error=ex.Message;
                return false;
            }                
            return true;
        } 

        int curpos;
        EntityCollection collection;
        string curline;

        void readline() {    
            var pos=curline.IndexOf('(',curpos);
            // Each '(' found from curpos opens a row. readentity moves curpos past that row's
            // values, so the next search finds the following row.
            while(pos>=0) {
                curpos=pos+1;
                var entity=readentity();
                collection.Add(entity);
                pos=curline.IndexOf('(',curpos);
            }
        } 

        EntityData readentity() {
            var entity=new EntityData(collection,shema.Items.Count);            
            foreach(var item in shema.Items){
                string val;
                if(item.isString) {
                    val=readString(item.len,item.IsInclude);
                }else if(item.isDigit) {
                    val=readDigit(item.len,item.IsInclude);                    
                }else val=null;    
                entity.Add(val);            

            }       
            return entity;
        }
 

        /// <summary>
        /// Consumes digits, '.', '+' and '-' plus the one character after them, usually ',' or ')'.
        /// For 42,'x' starting at 4, the loop stops after the comma and the result is 42. If the
        /// scan runs off the end of the line, an empty string is returned.
        /// </summary>
        string readDigit(int len,bool isinclude) {
            var pos=curpos;
            var result="";            
            try{
                char ch;
                do {
                    ch=curline[curpos++];
                } while(char.IsDigit(ch)||ch=='.'||ch=='+'||ch=='-');
                if(isinclude) result=curline.Substring(pos,curpos-pos-1);          
            }catch{}  
            return result;
        }    
            
        string readString(int len,bool isinclude) {
            // Skips the opening quote, or the N of NULL, so start points at the value's first
            // character.
            curpos++;
            var start=curpos;
            var escape=false;
            var count=0;
            bool isnewline=false;
            string result="";
            // A leading N marks a NULL value; it yields an empty string and skips past the next
            // comma, or to the end of the line when it is last in the line's last row.
            if(curline[curpos-1]=='N') {
                var pos=curline.IndexOf(',',curpos);
                if(pos<=0) pos=curline.Length-1;
                curpos=pos+1;
                return "";
            }
            try{
                while(true) {
                    var ch=curline[curpos++];
                    // An unescaped backslash escapes only the next character. count records that
                    // the value needs unescaping.
                    if(ch=='\\'&&!escape) {
                        escape=true;
                        count++;
                        continue;
                    }
                    if(ch=='\''&&!escape) {
                        if(isinclude) {
                            // curpos is already past the closing quote, hence the -1. For 'ab' the
                            // substring length is 2.
                            result=curline.Substring(start,curpos-start-1);
                            // Unescaping runs only when a backslash was seen; an escaped single
                            // quote is kept as a quote, and a doubled quote becomes one.
                            if(count>0) result=result.Replace(@"\\",@"\").Replace(@"\""","\"").Replace(@"\'","'").Replace("''","'");
                            if(isnewline) result=result.Replace('\u2028',' ');
                        }
                        break;
                    }
                    escape=false;
                    if(ch=='\u2028') isnewline=true;
                }
            }catch{}       
            // Skips the ',' or ')' after the closing quote, so the next reader starts on the next
            // value.
            curpos++;
            return result;
        } 
    }
}
