/*
 * Copies whole zip streams into the index archive and deletes every entry it currently lists. Both
 * methods first switch the archive to Update mode with reOpen and stop if that fails. Errors
 * inside the copy or delete loops are swallowed, and copyFrom stops at the first entry it cannot
 * create.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Windows;
using System.IO;
using System.IO.Compression;
using Base;

namespace Editor
{
	public class Annos : Inpx
	{
		public Annos(string inpxfile, ZipArchiveMode arcmode): base(inpxfile, arcmode)
		{	if(HasError) return;
		}

		internal void syncNotUsed()
		{	if(entriesDict.Count == 0) return;
			var dels = entriesDict.Keys.ToList();
			if(!reOpen(ZipArchiveMode.Update)) return;
			try
			{	foreach(var name in dels)
					if(entriesDict.TryGetValue(name, out var result)) result.Delete();
			} catch {}
		}

		internal void copyFrom(Stream stream, string localPath)
		{	if(!reOpen(ZipArchiveMode.Update) || stream == null) return;
			try
			{	var zfile = new ZipArchive(stream, ZipArchiveMode.Read, false, Encoding.GetEncoding("CP866"));

				foreach(var entry in zfile.Entries)
				{	string filename = localPath + "\\" + entry.CorrectName();

					// createEntry replaces any entry with the same name, so copying a stream twice
					// overwrites the earlier copy rather than adding a second entry.
					var toentry = createEntry(filename);
					if(toentry == null) return;
					using(Stream source =  entry.Open())
					using(Stream target =  toentry.Open())
					{	source.CopyTo(target);
						target.Flush();
					}
					if(!entriesDict.ContainsKey(filename)) entriesDict.Add(filename, toentry);
				}
			}
			catch(Exception){}
		}
	}
}
