/*
 * Passes the raw data to Fb2Text.Fb2TextExtractor and returns the extracted text as a UTF-8
 * stream, rewound to position zero, with Ext appended to filename.
 */
using System.IO.Compression;
using System.IO;

namespace EmbeddedStreams
{
    internal class StreamPassthrough : LightLib.ConvertBase
    {
        public StreamPassthrough() { Ext = ".7z"; }
        public override Stream ConvertTo(MemoryStream rawdata, ref string filename)
        {
            var converter = new Fb2Text.Fb2TextExtractor(rawdata);
            // A null result means no conversion, so null is returned and filename stays unchanged.
            if (converter.GetExtractedText() == null)
                return null;

            filename += Ext;

            MemoryStream MyMemoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(converter.GetExtractedText()));
            MyMemoryStream.Position = 0;
            return MyMemoryStream;
        }

        public override LightLib.ConvertBase Clone(LightLib.dataType newdata)
        {
            return new StreamPassthrough() { Header = Header, data = newdata, };
        }
    }
}
