/*
 * Wraps the raw data as the single entry of a new zip archive built in memory and returns that
 * archive stream with .zip appended to filename.
 */
using System;
using System.IO.Compression;
using System.IO;
using LightLib;

namespace ZipPackaging
{
    internal class ZipConverter : ConvertBase
    {
        public ZipConverter() { Ext = ".zip"; }
        public override Stream ConvertTo(MemoryStream rawdata, ref string filename)
        {
            MemoryStream s = new MemoryStream();
            // leaveOpen is true, so disposing the archive writes the central directory but keeps s
            // readable for the caller.
            using (ZipArchive archive = new ZipArchive(s, ZipArchiveMode.Create, true))
            {
                // The entry takes the file name of filename before ".zip" is appended to it.
                using (Stream fileToCompress = archive.CreateEntry(Path.GetFileName(filename), CompressionLevel.Optimal).Open())
                {
                    // Rewound so the whole input is copied whatever its position.
                    rawdata.Position = 0;
                    rawdata.CopyTo(fileToCompress);
                }
            }
            s.Position = 0;
            filename += ".zip";
            return s;
        }
        public override LightLib.ConvertBase Clone(LightLib.dataType newdata)
        {
            return new ZipConverter() { Header = Header, data = newdata };
        }
    }
}
