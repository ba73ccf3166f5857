using System;
using System.IO.Compression;
using System.IO;
using LightLib;

namespace ZipPackaging
{
    internal class ZipConverter : ConvertBase
    {
        public ZipConverter() { Ext = ".zip"; }
        public override Stream ConvertTo(MemoryStream a, ref string b)
        {
            MemoryStream s = new MemoryStream();
            // leaveOpen keeps s usable; disposing the archive first writes the central directory
            // before s is returned.
            using (ZipArchive archive = new ZipArchive(s, ZipArchiveMode.Create, true))
            {
                // The entry takes the file name of b before ".zip" is appended to it.
                using (Stream fileToCompress = archive.CreateEntry(Path.GetFileName(b), CompressionLevel.Optimal).Open())
                {
                    a.Position = 0;
                    a.CopyTo(fileToCompress);
                }
            }
            s.Position = 0;
            b += ".zip";
            return s;
        }
        public override LightLib.ConvertBase Clone(LightLib.dataType a)
        {
            return new ZipConverter() { Header = Header, data = a };
        }
    }
}
