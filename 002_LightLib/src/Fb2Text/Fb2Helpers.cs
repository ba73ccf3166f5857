using System.IO;
using System.Xml.Linq;

namespace Fb2Text
{
    static class XDocHelper
    {
        /// <summary>The FB2 document of the stream; throws on a stream that is not XML.</summary>
        public static XDocument GetFb2Document(Stream stream) => XDocument.Load(stream);
    }

    static class Utils
    {
        /// <summary>An element of that tag with these attributes around the inner text.</summary>
        public static string TagToTag(string tag, string inner, string attributes) => "<" + tag + " " + attributes.Trim() + ">" + inner + "</" + tag + ">";
    }
}
