// Stand-in for TriLib's StandaloneFileBrowser (not the real library): no desktop dialog here, the chosen path is read from standard input.
using System;
using System.Collections.Generic;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public ExtensionFilter(string name, params string[] extensions) { }
    }

    public class ItemWithStream
    {
        public string Name { get; set; }
    }

    public static class StandaloneFileBrowser
    {
        // Prints the title, then the next input line is the chosen path; an empty line or end of input cancels.
        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Console.Out.WriteLine(title);
            var line = Console.In.ReadLine()?.Trim().Trim('"');
            var items = new List<ItemWithStream>();
            if (!string.IsNullOrEmpty(line)) items.Add(new ItemWithStream { Name = line });
            return items;
        }
    }
}
