/*
 * Converts data by running an external tool kept in a kit folder under Dir. The constructor takes
 * Ext and the name parts from the folder name, and it sets IsOk when GetBin finds a tool.
 * ConvertTo writes the input to a temp file and runs the tool with arguments from ArgumentBuilder.
 * It waits for the tool to exit, then reads back the output file named with Ext. While the tool
 * runs, the process-wide current directory is Dir, and a finally block restores it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LightLib;

namespace ExternalTools
{
    internal class OfficeConverter : ConvertBase
    {
        private string GetBin()
        {
            string path = null;
            try
            {
                // Reads the tool's relative path from the name file. Any read error leaves path
                // null, which File.Exists reports as missing, so the fallback locations below are
                // tried.
                path = Dir + $@"\{BasCvt.KitFolder}\" + System.IO.File.ReadAllText(Dir + $@"\{BasCvt.KitFolder}\{BasCvt.ToolNameFile}").Trim();
            }
            catch
            {
            }
            if (!System.IO.File.Exists(path))
            {
                path = Dir + BasCvt.KitFolder + $@"\" + Ext + $@".7z\" + BasCvt.ToolFile;
                if (!System.IO.File.Exists(path))
                {
                    path = Dir + $@"\" + Ext + $@".7z\" + BasCvt.ToolFile;
                }
                if (!System.IO.File.Exists(path))
                    return null;
            }
            return path;
        }

        public OfficeConverter(string path)
        {
            // Example: C:\kits\Word.docx\ gives Dir C:\kits\Word.docx, FullName Word.docx, Ext
            // docx and NameWithoutExt Word. with its dot, so the inherited Header reads Word.DOCX.
            Dir = path.Trim().TrimEnd('/', '\\');
            FullName = System.IO.Path.GetFileName(Dir);
            var ind = FullName.LastIndexOf(".");
            if (ind == -1)
            {
                Ext = FullName.ToLower();
            }
            else
            {
                Ext = FullName.Substring(ind + 1).ToLower();
                NameWithoutExt = FullName.Substring(0, ind + 1);
            }
            if (Ext.EndsWith(".7z"))
            {
                return;
            }
            IsOk = GetBin() != null;
        }

        public override System.IO.Stream ConvertTo(System.IO.MemoryStream rawdata, ref string filename)
        {
            var tmp = System.IO.Directory.GetCurrentDirectory();
            try
            {
                string onePath = GetBin();

                if (!System.IO.File.Exists(onePath))
                    return null;

                var TmpName = SettingsStore.AppSettings.GetTempFolder() + @"\" + System.IO.Path.GetRandomFileName() + ".cb7";
                rawdata.Position = 0;
                System.IO.File.WriteAllBytes(TmpName, rawdata.ToArray());

                var TmpName2 = SettingsStore.AppSettings.GetTempFolder() + "\\" + System.IO.Path.GetRandomFileName() + "." + Ext;
                // The tool runs with Dir as its working directory, and the finally block puts the
                // previous directory back even on failure.
                System.IO.Directory.SetCurrentDirectory(Dir);
                var td = new ArgumentBuilder(Dir);
                ProcessStartInfo MyPSI = new ProcessStartInfo();
                MyPSI.FileName = GetBin();
                MyPSI.WindowStyle = ProcessWindowStyle.Hidden;
                MyPSI.Arguments = td.BuildArguments(TmpName, TmpName2);

                var bat = System.Diagnostics.Process.Start(MyPSI);

                bat.EnableRaisingEvents = true;
                // Blocks with no timeout until the tool exits. Its exit code is not checked, only
                // the output file.
                bat.WaitForExit();

                MemoryStream ms = new MemoryStream();
                // If the tool wrote no output file, OpenRead throws and the outer catch returns
                // null.
                using (var f2 = System.IO.File.OpenRead(TmpName2))
                    f2.CopyTo(ms);

                ms.Position = 0;

                try
                {
                    System.IO.File.Delete(TmpName);
                    System.IO.File.Delete(TmpName2);
                }
                catch
                {
                }

                // Empty output counts as failure; the temp files are already deleted.
                if (ms.Length == 0)
                    return null;

                filename += Ext;
                return ms;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                System.IO.Directory.SetCurrentDirectory(tmp);
            }
        }

        public override ConvertBase Clone(dataType a)
        {
            // Rebuilding from Dir recomputes Ext, the name parts and IsOk, so Header comes out the
            // same as in the source.
            return new OfficeConverter(Dir) { data = a, };
        }

        private class ArgumentBuilder
        {
            /// <summary>
            /// Reads argsList.txt from the kit folder as CRLF-separated lines and drops empty ones.
            /// If the file cannot be read, ArgsList stays null and the default arguments apply.
            /// </summary>
            public ArgumentBuilder(string folder)
            {
                string args;
                try
                {
                    args = System.IO.File.ReadAllText(folder + $@"\{BasCvt.KitFolder}\argsList.txt");
                }
                catch
                {
                    return;
                }
                ArgsList = args.Split(new string[] { $"\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            private System.Collections.Generic.List<string> ArgsList { get; set; }

            public string BuildArguments(string inputPath, string outputPath)
            {
                var o = new System.Text.StringBuilder();
                // The list is used only if it has at least two lines. Each line containing $1 or
                // $2 is replaced whole by the quoted input or output path, and other lines are
                // kept, each after a space. For example, lines a, $1, -o$2 give: a "in" "out".
                if (ArgsList != null && ArgsList.Count > 1)
                {
                    foreach (var t in ArgsList)
                        if (t.IndexOf("$1") != -1)
                            o.Append(" \"" + inputPath + "\"");
                        else if (t.IndexOf("$2") != -1)
                            o.Append(" \"" + outputPath + "\"");
                        else
                            o.Append(" " + t);
                }
                else
                {
                    o.Append(" x \"" + inputPath + "\" \"" + outputPath + "\" -y");
                }

                return o.ToString();
            }
        }
    }
}
