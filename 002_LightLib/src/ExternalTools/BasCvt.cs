namespace ExternalTools
{
    /// <summary>Names in the converter kit folder.</summary>
    static class BasCvt
    {
        /// <summary>The kit folder.</summary>
        public const string KitFolder = "kit";
        /// <summary>A text file in the kit naming the tool to run.</summary>
        public const string ToolNameFile = "tool.txt";
        /// <summary>The tool's file in a per-format folder.</summary>
        public const string ToolFile = "convert.exe";
    }
}
