namespace Base
{
    public static class config
    {
        /// <summary>The folder of a library that holds its index archives.</summary>
        public static string IndexDirName => "_index";

        /// <summary>The annotations archive, as a path to add after the library folder.</summary>
        public static string annoZip => "\\" + IndexDirName + "\\anno.zip";
    }
}
