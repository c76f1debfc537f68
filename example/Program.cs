/*
 * Loads the XML file named by the first argument, prints its element names as a tree indented two
 * spaces per level, and saves to the second argument when one is given. The exit code is 1 for a
 * missing argument, a failed load or a failed save, and 0 otherwise.
 */
using System;
using System.IO;
using EvreVia;

namespace EvreVia.Example
{
    ///
    /// IN.xml の要素ツリーを表示し、OUT.xml があれば保存する
    /// 
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- IN.xml [OUT.xml]");
                return 1;
            }

            BaseXml xml = new BaseXml();
            bool loaded;
            // The using block closes the file before the tree is walked, so the load result is
            // kept in loaded and checked after the block.
            using (FileStream stream = File.OpenRead(args[0]))
            {
                loaded = xml.Load(stream);
            }
            if (!loaded)
            {
                Console.Error.WriteLine("not loaded: " + args[0]);
                return 1;
            }

            Print(xml, 0);

            // Because of the short-circuit, Save is only called when an output path is given.
            if (args.Length > 1 && !xml.Save(args[1]))
            {
                return 1;
            }
            return 0;
        }

        // 今の階層の要素を順に表示し、一段下に進入して同じことをする
        private static void Print(BaseXml xml, int depth)
        {
            while (xml.FindNode())
            {
                string name = xml.GetNodeName();
                if (string.IsNullOrEmpty(name))
                {
                    // An element with an empty name is skipped without descending, so IntoNode and
                    // OutNode stay paired.
                    continue;
                }
                // For example, depth 2 gives four spaces of indent.
                Console.WriteLine(new string(' ', depth * 2) + name);
                xml.IntoNode();
                Print(xml, depth + 1);
                // OutNode brings the cursor back to this level, so the next FindNode in the loop
                // moves on to the following sibling.
                xml.OutNode();
            }
        }
    }
}
